<?xml version="1.0" encoding="utf-8"?>
<!-- A form's configuration (Form) as its field collection: one empty FIELD a bound field of the sections the rules show.
     RELATIONSHIPCLAUSE (";A;B;") limits related fields to those relationships. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ff="urn:FormFacade" exclude-result-prefixes="ff">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="MODE" />
  <xsl:param name="RELATIONSHIPCLAUSE" />
  <xsl:template match="/">
    <xsl:apply-templates select="descendant-or-self::Form[1]" />
  </xsl:template>
  <xsl:template match="Form">
    <FIELDCOLLECTION TARGETOBJECTNAME="{@TARGETOBJECTNAME}" TARGETOBJECTTYPE="{@TARGETOBJECTTYPE}">
      <xsl:call-template name="FIELDS" />
    </FIELDCOLLECTION>
  </xsl:template>
  <xsl:template name="FIELDS">
    <xsl:for-each select="Section">
      <xsl:variable name="SHOW">
        <xsl:choose>
          <xsl:when test="function-available('ff:ValidateRuleDefination')"><xsl:value-of select="ff:ValidateRuleDefination(string(@Order))" /></xsl:when>
          <xsl:otherwise>TRUE</xsl:otherwise>
        </xsl:choose>
      </xsl:variable>
      <xsl:if test="$SHOW = 'TRUE'">
        <xsl:for-each select="Column/Field[@FIELDNAME != '' and (string(@RELATIONSHIPNAME) = '' or $RELATIONSHIPCLAUSE = '' or contains($RELATIONSHIPCLAUSE, concat(';', @RELATIONSHIPNAME, ';')))]">
          <FIELD NAME="{@Name}" FIELDNAME="{@FIELDNAME}" OBJECTTYPENAME="{@OBJECTTYPENAME}" RELATIONSHIPNAME="{@RELATIONSHIPNAME}" DATATYPE="{@DataType}"/>
        </xsl:for-each>
      </xsl:if>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
