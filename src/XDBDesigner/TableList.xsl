<?xml version="1.0" encoding="utf-8"?>
<!-- Lists the tables and fields of the exported XML of the current element as an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes"/>
  <xsl:template match="/">
    <html>
      <body>
        <xsl:for-each select="//Table">
          <h3><xsl:value-of select="@Name"/><xsl:text> </xsl:text><xsl:value-of select="@Title"/></h3>
          <table border="1">
            <tr><th>字段名</th><th>标题</th><th>类型</th><th>宽度</th><th>主键</th><th>可空</th></tr>
            <xsl:for-each select="Field">
              <tr>
                <td><xsl:value-of select="@Name"/></td>
                <td><xsl:value-of select="@Title"/></td>
                <td><xsl:value-of select="@FieldType"/></td>
                <td><xsl:value-of select="@FieldWidth"/></td>
                <td><xsl:value-of select="@FieldPrimaryKey"/></td>
                <td><xsl:value-of select="@FieldNullable"/></td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
