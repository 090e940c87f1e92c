<?xml version="1.0" encoding="utf-8"?>
<!-- Sample report template: turns Report.xml into an HTML report. Its page settings are in
     Sample.xml beside it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes"/>
  <xsl:variable name="AgilentReportType" select="Compound"/>
  <xsl:variable name="AgilentReportSubType" select="Summary"/>
  <xsl:template match="/Report">
    <html>
      <body>
        <h2><xsl:value-of select="Title"/></h2>
        <p><xsl:value-of select="Description"/></p>
        <table border="1" width="100%" cellpadding="2">
          <tr><th>Compound</th><th>RT (min)</th><th>Mass</th><th>Area</th></tr>
          <xsl:for-each select="Compound">
            <tr>
              <td><xsl:value-of select="@Name"/></td>
              <td><xsl:value-of select="@RT"/></td>
              <td><xsl:value-of select="@Mass"/></td>
              <td><xsl:value-of select="@Area"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
