<?xml version="1.0" encoding="utf-8"?>
<!-- Orders the catalog jobs gathered from all tenants (CATALOGJOBCOLLECTION/CATALOGJOB) for the cataloger:
     by PRIORITY (1 first), then by SUBMITTIME (oldest first), then by CATALOGJOBID. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes"/>
  <xsl:template match="/CATALOGJOBCOLLECTION">
    <CATALOGJOBCOLLECTION>
      <xsl:for-each select="CATALOGJOB">
        <xsl:sort select="PRIORITY" data-type="number" order="ascending"/>
        <xsl:sort select="SUBMITTIME/YEAR" data-type="number"/>
        <xsl:sort select="SUBMITTIME/MONTH" data-type="number"/>
        <xsl:sort select="SUBMITTIME/DAY" data-type="number"/>
        <xsl:sort select="SUBMITTIME/HOUR" data-type="number"/>
        <xsl:sort select="SUBMITTIME/MINUTE" data-type="number"/>
        <xsl:sort select="SUBMITTIME/SECOND" data-type="number"/>
        <xsl:sort select="CATALOGJOBID" data-type="number"/>
        <xsl:copy-of select="."/>
      </xsl:for-each>
    </CATALOGJOBCOLLECTION>
  </xsl:template>
</xsl:stylesheet>
