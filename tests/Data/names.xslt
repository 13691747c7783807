<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <xsl:text disable-output-escaping="yes">&lt;?xml version="1.0"?&gt;</xsl:text>
    <names><xsl:for-each select="//Facility"><name><xsl:value-of select="Name"/></name></xsl:for-each></names>
  </xsl:template>
</xsl:stylesheet>
