<?xml version="1.0" encoding="utf-8"?>
<!-- Sorts the rows of a List document within their groups on one column, through the extension
     object urn:ListControl (the list's SortInfo), and numbers the rows' Order again from 1 in the
     new order. With CreateSortAttribute TRUE the sort is recorded on the List element. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:lc="urn:ListControl" exclude-result-prefixes="lc">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes"/>
  <xsl:param name="Language"/>
  <xsl:variable name="SortColumn" select="lc:GetSortColumn()"/>

  <xsl:template match="@*|node()">
    <xsl:copy><xsl:apply-templates select="@*|node()"/></xsl:copy>
  </xsl:template>

  <xsl:template match="/List">
    <xsl:copy>
      <xsl:apply-templates select="@*"/>
      <xsl:if test="lc:GetCreateSortAttribute() = 'TRUE' or @SortColumn">
        <xsl:attribute name="SortColumn"><xsl:value-of select="$SortColumn"/></xsl:attribute>
        <xsl:attribute name="SortDataType"><xsl:value-of select="lc:GetSortDataType()"/></xsl:attribute>
        <xsl:attribute name="SortOrder"><xsl:value-of select="lc:GetSortOrder()"/></xsl:attribute>
      </xsl:if>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <!-- A parent of rows: its other children first, then its rows in the new order. -->
  <xsl:template match="*[Row]">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()[not(self::Row)]"/>
      <xsl:variable name="Before" select="count(preceding::Row)"/>
      <xsl:for-each select="Row">
        <xsl:sort select="lc:SortKey(string(Column[@Name = $SortColumn]))" data-type="{lc:GetXsltDataType()}" order="{lc:GetSortOrder()}"/>
        <xsl:copy>
          <xsl:apply-templates select="@*"/>
          <xsl:attribute name="Order"><xsl:value-of select="$Before + position()"/></xsl:attribute>
          <xsl:apply-templates select="node()"/>
        </xsl:copy>
      </xsl:for-each>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
