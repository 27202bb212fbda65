<?xml version="1.0" encoding="utf-8"?>
<!-- A field collection as object-model data: <TCOLLECTION><T><FIELD>value</FIELD>...<REL TYPE="RELATION"><TYPE>...</TYPE></REL></T></TCOLLECTION>. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/FIELDCOLLECTION">
    <xsl:call-template name="OM">
      <xsl:with-param name="TARGET" select="@TARGETOBJECTNAME" />
      <xsl:with-param name="FIELDS" select="FIELD" />
    </xsl:call-template>
  </xsl:template>
  <xsl:template name="OM">
    <xsl:param name="TARGET" />
    <xsl:param name="FIELDS" />
    <xsl:element name="{concat($TARGET, 'COLLECTION')}">
      <xsl:element name="{$TARGET}">
        <xsl:for-each select="$FIELDS[string(@RELATIONSHIPNAME) = '']">
          <xsl:element name="{@FIELDNAME}"><xsl:value-of select="." /></xsl:element>
        </xsl:for-each>
        <xsl:for-each select="$FIELDS[string(@RELATIONSHIPNAME) != '']">
          <xsl:variable name="REL" select="@RELATIONSHIPNAME" />
          <xsl:if test="not(preceding-sibling::FIELD[@RELATIONSHIPNAME = $REL])">
            <xsl:element name="{$REL}">
              <xsl:attribute name="TYPE">RELATION</xsl:attribute>
              <xsl:element name="{@OBJECTTYPENAME}">
                <xsl:for-each select="$FIELDS[@RELATIONSHIPNAME = $REL]">
                  <xsl:element name="{@FIELDNAME}"><xsl:value-of select="." /></xsl:element>
                </xsl:for-each>
              </xsl:element>
            </xsl:element>
          </xsl:if>
        </xsl:for-each>
      </xsl:element>
    </xsl:element>
  </xsl:template>
</xsl:stylesheet>
