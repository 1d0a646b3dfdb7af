<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:param name="Version"/><xsl:variable name="b" select="'urn:jpk-sf:'"/>
<xsl:template match="*"><xsl:variable name="ns" select="namespace-uri()"/>
<xsl:variable name="newNs"><xsl:choose>
<xsl:when test="starts-with($ns, $b)"><xsl:value-of select="concat($b, substring-before(substring-after($ns, $b), ':'), ':', $Version)"/></xsl:when>
<xsl:otherwise><xsl:value-of select="$ns"/></xsl:otherwise></xsl:choose></xsl:variable>
<xsl:element name="{name()}" namespace="{$newNs}"><xsl:apply-templates select="@*|node()"/></xsl:element></xsl:template>
<xsl:template match="*[local-name()='KodSprawozdania']/@wersjaSchemy"><xsl:attribute name="wersjaSchemy"><xsl:value-of select="$Version"/></xsl:attribute></xsl:template>
<xsl:template match="@*|text()|comment()|processing-instruction()"><xsl:copy/></xsl:template>
</xsl:stylesheet>
