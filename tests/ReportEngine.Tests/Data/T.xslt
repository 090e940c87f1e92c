<?xml version="1.0" encoding="utf-8"?>
<!-- Test template; its page settings are T.xml beside it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html"/>
  <xsl:variable name="AgilentReportType" select="Cpd"/>
  <xsl:template match="/R">
    <html><body><h1>Body Title</h1>
      <table border="1"><xsl:for-each select="C"><tr><td><xsl:value-of select="."/></td></tr></xsl:for-each></table>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
