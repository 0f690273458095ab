<?xml version="1.0" encoding="utf-8"?>
<!-- The upgrade report: UpgradeHelpers' DeviceInformationList XML as an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes"/>
  <xsl:template match="/DeviceInformationList">
    <html>
      <head><title>IxteLix firmware upgrade report</title></head>
      <body>
        <img src="epack.jpg" alt=""/>
        <h1>Firmware upgrade report</h1>
        <h2>General information</h2>
        <table border="1">
          <xsl:for-each select="GeneralInformation/*">
            <tr><th><xsl:value-of select="name()"/></th><td><xsl:value-of select="."/></td></tr>
          </xsl:for-each>
        </table>
        <h2>Summary</h2>
        <table border="1">
          <xsl:for-each select="SummaryInformation/*">
            <tr><th><xsl:value-of select="name()"/></th><td><xsl:value-of select="."/></td></tr>
          </xsl:for-each>
        </table>
        <h2>Devices</h2>
        <table border="1">
          <tr>
            <th>Name</th><th>IP address</th><th>Device type</th><th>Serial number</th><th>Hardware</th>
            <th>Software</th><th>Slave id</th><th>Port</th><th>Vendor id</th><th>Upgrade status</th>
          </tr>
          <xsl:for-each select="DeviceData/DeviceInformation">
            <tr>
              <td><xsl:value-of select="name"/></td><td><xsl:value-of select="IPaddress"/></td>
              <td><xsl:value-of select="DeviceType"/></td><td><xsl:value-of select="SerialNumber"/></td>
              <td><xsl:value-of select="HardwareVersion"/></td><td><xsl:value-of select="SoftwareVersion"/></td>
              <td><xsl:value-of select="SlaveId"/></td><td><xsl:value-of select="IPport"/></td>
              <td><xsl:value-of select="VendorId"/></td><td><xsl:value-of select="UpgradeStatus"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
