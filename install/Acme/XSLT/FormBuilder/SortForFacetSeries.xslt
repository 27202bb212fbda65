<?xml version="1.0" encoding="utf-8"?>
<!-- The rows of a facet series (SEARCHOUTPUTXML/TCOLLECTION/T) sorted by the column $SORTCOLUMN$ (put in before loading):
     as text, as numbers, or as dates (DAY, MONTH, YEAR, HOUR, MINUTE, SECOND children). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="SortDataType" select="'Text'" />
  <xsl:param name="SortOrder" select="'ascending'" />
  <xsl:template match="/SEARCHOUTPUTXML">
    <SEARCHOUTPUTXML>
      <xsl:for-each select="*">
        <xsl:copy>
          <xsl:choose>
            <xsl:when test="$SortDataType = 'Number'">
              <xsl:for-each select="*">
                <xsl:sort select="$SORTCOLUMN$" data-type="number" order="{$SortOrder}" />
                <xsl:copy-of select="." />
              </xsl:for-each>
            </xsl:when>
            <xsl:when test="$SortDataType = 'Date'">
              <xsl:for-each select="*">
                <xsl:sort select="concat(format-number($SORTCOLUMN$/YEAR, '0000'), format-number($SORTCOLUMN$/MONTH, '00'), format-number($SORTCOLUMN$/DAY, '00'), format-number(concat('0', $SORTCOLUMN$/HOUR), '00'), format-number(concat('0', $SORTCOLUMN$/MINUTE), '00'), format-number(concat('0', $SORTCOLUMN$/SECOND), '00'))" data-type="text" order="{$SortOrder}" />
                <xsl:copy-of select="." />
              </xsl:for-each>
            </xsl:when>
            <xsl:otherwise>
              <xsl:for-each select="*">
                <xsl:sort select="$SORTCOLUMN$" data-type="text" order="{$SortOrder}" />
                <xsl:copy-of select="." />
              </xsl:for-each>
            </xsl:otherwise>
          </xsl:choose>
        </xsl:copy>
      </xsl:for-each>
    </SEARCHOUTPUTXML>
  </xsl:template>
</xsl:stylesheet>
