<?xml version="1.0" encoding="utf-8"?>
<!-- A named hierarchy's values (ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE) as a form field's list items:
     <Item><Value>NAME</Value><DisplayValue>DISPLAYTEXTID, else NAME</DisplayValue></Item>. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="MODE" />
  <xsl:template match="/">
    <xsl:for-each select="ROOT/NAMEDHIERARCHYVALUECOLLECTION/NAMEDHIERARCHYVALUE">
      <Item>
        <Value><xsl:value-of select="NAME" /></Value>
        <DisplayValue>
          <xsl:choose>
            <xsl:when test="string(DISPLAYTEXTID) != ''"><xsl:value-of select="DISPLAYTEXTID" /></xsl:when>
            <xsl:otherwise><xsl:value-of select="NAME" /></xsl:otherwise>
          </xsl:choose>
        </DisplayValue>
      </Item>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
