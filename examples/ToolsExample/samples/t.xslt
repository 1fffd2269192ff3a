<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/"><list><xsl:for-each select="//item"><li><xsl:value-of select="@id"/>: <xsl:value-of select="."/></li></xsl:for-each></list></xsl:template>
</xsl:stylesheet>
