<?xml version="1.0" encoding="utf-8"?>
<!-- A hierarchical search (SEARCH with TARGETOBJECT and the form's FIELDs) as object-model data, as FieldCollectionToOM.xslt does. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="FieldCollectionToOM.xslt" />
  <xsl:template match="/SEARCH">
    <xsl:call-template name="OM">
      <xsl:with-param name="TARGET" select="TARGETOBJECT" />
      <xsl:with-param name="FIELDS" select="FIELD" />
    </xsl:call-template>
  </xsl:template>
</xsl:stylesheet>
