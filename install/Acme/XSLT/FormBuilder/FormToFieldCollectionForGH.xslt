<?xml version="1.0" encoding="utf-8"?>
<!-- A form's field collection for a hierarchical search: the FIELDs of FormToFieldCollection.xslt in a bare FIELDCOLLECTION,
     whose content goes into the form's SEARCH. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ff="urn:FormFacade" exclude-result-prefixes="ff">
  <xsl:import href="FormToFieldCollection.xslt" />
  <xsl:template match="Form">
    <FIELDCOLLECTION><xsl:call-template name="FIELDS" /></FIELDCOLLECTION>
  </xsl:template>
</xsl:stylesheet>
