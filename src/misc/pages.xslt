<?xml version="1.0" encoding="utf-8"?>
<!--
  The pages of one database XML file, or of the external objects in configInfo, as
  DatabaseSpecGenerator.Pages.cs marks them up (_page, _list, _desc, _o, _html, _c, _plan).
  All pages go into one output, each after a comment naming its file.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:h="urn:Syrenor.Visible.XsltHelper" xmlns:DTS="www.microsoft.com/SqlServer/Dts" exclude-result-prefixes="h DTS">
  <xsl:output method="html" indent="no"/>

  <xsl:param name="platform"/>
  <xsl:param name="server"/>
  <xsl:param name="database"/>
  <xsl:param name="css"/>
  <xsl:param name="hide" select="' '"/>
  <xsl:param name="propFilter"/>
  <xsl:param name="descProp"/>
  <xsl:param name="shortNames" select="0"/>
  <xsl:param name="hideServerNames" select="0"/>
  <xsl:param name="preserveTags" select="0"/>
  <xsl:param name="preserveSpaces" select="0"/>
  <xsl:param name="drawTabular" select="0"/>
  <xsl:param name="imageDir"/>
  <xsl:param name="detailsTarget"/>

  <xsl:key name="s" match="_plan/s" use="@n"/>
  <xsl:key name="page" match="*[@_page]" use="@name | @Name"/>
  <xsl:key name="list" match="*[@_list]" use="@_list"/>
  <xsl:key name="other" match="*[@_o]" use="name()"/>
  <xsl:key name="ep" match="extendedProperty" use="concat(@parentObj, '|', @objName)"/>
  <xsl:key name="dependsOn" match="dependency" use="@dependentObjectName"/>
  <xsl:key name="dependents" match="dependency" use="@objName"/>

  <xsl:template match="/">
    <xsl:for-each select="database">
      <xsl:call-template name="page">
        <xsl:with-param name="file" select="'default.htm'"/>
        <xsl:with-param name="title">
          <xsl:if test="$hideServerNames = 0 and (@server or @Server)"><xsl:value-of select="concat(@server | @Server, '.')"/></xsl:if>
          <xsl:value-of select="@name | @Name"/>
        </xsl:with-param>
      </xsl:call-template>
    </xsl:for-each>
    <xsl:for-each select="*/_plan/list">
      <xsl:call-template name="page">
        <xsl:with-param name="file" select="@file"/>
        <xsl:with-param name="title" select="@title"/>
      </xsl:call-template>
    </xsl:for-each>
    <xsl:for-each select="//*[@_page]">
      <xsl:call-template name="page">
        <xsl:with-param name="file" select="@_page"/>
        <xsl:with-param name="title" select="@name | @Name"/>
      </xsl:call-template>
    </xsl:for-each>
  </xsl:template>

  <xsl:template name="page">
    <xsl:param name="file"/>
    <xsl:param name="title"/>
    <xsl:comment>sqlspec-page:<xsl:value-of select="$file"/></xsl:comment>
    <html xmlns:v="urn:schemas-microsoft-com:vml">
      <head>
        <title><xsl:value-of select="$title"/></title>
        <link rel="stylesheet" type="text/css" href="../sqlspec.css"/>
        <xsl:if test="$css != ''"><link rel="stylesheet" type="text/css" href="../{$css}"/></xsl:if>
      </head>
      <body>
        <xsl:for-each select="/database">
          <div class="nav"><a href="default.htm"><xsl:value-of select="@name | @Name"/></a></div>
        </xsl:for-each>
        <h1><xsl:value-of select="$title"/></h1>
        <xsl:apply-templates select="." mode="body"/>
        <p class="footer"><xsl:value-of select="h:Replace(string(key('s', 'DocumentationGeneratedOn')), '{0}', string(/*/@currentTime))"/></p>
      </body>
    </html>
  </xsl:template>

  <!-- default.htm -->
  <xsl:template match="/*" mode="body">
    <xsl:call-template name="description"/>
    <xsl:call-template name="properties"/>
    <xsl:if test="_plan/list[@objects]">
      <h2><xsl:value-of select="key('s', 'DatabaseObjects')"/></h2>
      <table class="grid">
        <xsl:for-each select="_plan/list[@objects]">
          <tr><td><a href="{@file}"><xsl:value-of select="@title"/></a></td><td class="n"><xsl:value-of select="count(key('list', @file))"/></td></tr>
        </xsl:for-each>
      </table>
    </xsl:if>
    <xsl:for-each select="_plan/list[not(@objects)]">
      <div><a href="{@file}"><xsl:value-of select="@title"/></a></div>
    </xsl:for-each>
    <xsl:call-template name="largest"><xsl:with-param name="a" select="'rowcount'"/><xsl:with-param name="k" select="'LargestTablesByRowCount'"/></xsl:call-template>
    <xsl:call-template name="largest"><xsl:with-param name="a" select="'datasizeKB'"/><xsl:with-param name="k" select="'LargestTablesBySizeOnDisk'"/></xsl:call-template>
    <xsl:call-template name="largest"><xsl:with-param name="a" select="'datasizeMB'"/><xsl:with-param name="k" select="'LargestTablesBySizeOnDisk'"/></xsl:call-template>
    <xsl:for-each select="*[@_o][generate-id() = generate-id(key('other', name())[1])]">
      <xsl:variable name="rows" select="key('other', name())"/>
      <h2><xsl:call-template name="label"><xsl:with-param name="n" select="name()"/></xsl:call-template></h2>
      <xsl:choose>
        <xsl:when test="count($rows) = 1"><xsl:call-template name="properties"/></xsl:when>
        <xsl:otherwise><xsl:call-template name="grid"><xsl:with-param name="rows" select="$rows"/></xsl:call-template></xsl:otherwise>
      </xsl:choose>
    </xsl:for-each>
  </xsl:template>

  <xsl:template name="largest">
    <xsl:param name="a"/>
    <xsl:param name="k"/>
    <xsl:variable name="t" select="table[@_page and @*[name() = $a] > 0]"/>
    <xsl:variable name="pie" select="_plan/pie[@a = $a]"/>
    <xsl:if test="$t and not(contains($hide, concat(' ', $a, ' ')))">
      <h2><xsl:value-of select="key('s', $k)"/></h2>
      <xsl:if test="$pie"><div class="pie"><xsl:value-of select="$pie" disable-output-escaping="yes"/></div></xsl:if>
      <table class="grid">
        <xsl:for-each select="$t">
          <xsl:sort select="@*[name() = $a]" data-type="number" order="descending"/>
          <xsl:if test="position() &lt;= 10">
            <tr>
              <xsl:if test="$pie"><td style="background-color: {@*[name() = concat('_pie_', $a)]}">&#160;&#160;</td></xsl:if>
              <td><a href="{@_page}"><xsl:value-of select="@name"/></a></td><td class="n"><xsl:value-of select="@*[name() = $a]"/></td>
            </tr>
          </xsl:if>
        </xsl:for-each>
      </table>
    </xsl:if>
  </xsl:template>

  <!-- summary pages: objects, columns, parameters, recent changes, server-level items -->
  <xsl:template match="_plan/list" mode="body">
    <xsl:variable name="rows" select="key('list', @file)"/>
    <xsl:choose>
      <xsl:when test="count($rows) = 1 and @vertical"><xsl:for-each select="$rows"><xsl:call-template name="properties"><xsl:with-param name="skip" select="''"/></xsl:call-template></xsl:for-each></xsl:when>
      <xsl:when test="$rows"><xsl:call-template name="grid"><xsl:with-param name="rows" select="$rows"/><xsl:with-param name="cols" select="_c"/><xsl:with-param name="sort" select="count(@objects)"/><xsl:with-param name="nested" select="0"/></xsl:call-template></xsl:when>
    </xsl:choose>
  </xsl:template>

  <!-- an object's page -->
  <xsl:template match="*" mode="body">
    <xsl:variable name="parent"><xsl:if test="count(ancestor::*) > 1"><xsl:value-of select="../@name"/></xsl:if></xsl:variable>
    <xsl:variable name="eps" select="key('ep', concat($parent, '|', @name))[@propName != $descProp][$propFilter = '' or contains($propFilter, concat('|', @propName, '|'))]"/>
    <xsl:call-template name="description"/>
    <xsl:if test="@_edit or @_details">
      <div class="links">
        <xsl:if test="@_edit"><a href="{@_edit}" target="{$detailsTarget}">edit extended properties</a><xsl:text> </xsl:text></xsl:if>
        <xsl:if test="@_details"><a href="{@_details}" target="{$detailsTarget}">details</a></xsl:if>
      </div>
    </xsl:if>
    <xsl:call-template name="properties"/>
    <xsl:if test="$eps">
      <h2><xsl:value-of select="key('s', 'ExtendedProperties')"/></h2>
      <table class="props">
        <xsl:for-each select="$eps">
          <tr><th><xsl:value-of select="@propName"/></th><td><xsl:call-template name="comment"><xsl:with-param name="c" select="string(.)"/></xsl:call-template></td></tr>
        </xsl:for-each>
      </table>
    </xsl:if>
    <xsl:apply-templates select="DTS:Executable" mode="dts"/>
    <xsl:for-each select="*[_c][not(self::DTS:Executable)]">
      <xsl:sort select="number(name() != 'column')"/>
      <h2><xsl:call-template name="label"><xsl:with-param name="n" select="name()"/></xsl:call-template></h2>
      <xsl:call-template name="grid"><xsl:with-param name="rows" select="../*[name() = name(current())]"/></xsl:call-template>
    </xsl:for-each>
    <xsl:for-each select="rows[row]">
      <h2><xsl:call-template name="label"><xsl:with-param name="n" select="'rows'"/></xsl:call-template></h2>
      <table class="grid">
        <tr><xsl:for-each select="../column"><th><xsl:value-of select="@name"/></th></xsl:for-each></tr>
        <xsl:for-each select="row"><tr><xsl:for-each select="col"><td><xsl:value-of select="@value"/></td></xsl:for-each></tr></xsl:for-each>
      </table>
    </xsl:for-each>
    <xsl:for-each select="code[normalize-space()]">
      <h2><xsl:value-of select="key('s', 'Code')"/></h2>
      <pre class="code">
        <xsl:choose>
          <xsl:when test="@_html"><xsl:value-of select="@_html" disable-output-escaping="yes"/></xsl:when>
          <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
        </xsl:choose>
      </pre>
    </xsl:for-each>
    <xsl:variable name="graph" select="substring-before(@_page, '.htm')"/>
    <xsl:variable name="drawn" select="$imageDir != '' and h:FileExists($imageDir, concat($graph, '.png')) = 1"/>
    <xsl:if test="$drawn or @_graph">
      <h2><xsl:value-of select="key('s', 'DependencyGraph')"/></h2>
    </xsl:if>
    <xsl:if test="$drawn">
      <img src="../images/{$graph}.png" usemap="#{$graph}"/>
      <xsl:value-of select="h:GetFileContentsAsString(concat($imageDir, '/', $graph, '.map'))" disable-output-escaping="yes"/>
    </xsl:if>
    <xsl:if test="not($drawn) and @_graph"><div class="graph"><xsl:value-of select="@_graph" disable-output-escaping="yes"/></div></xsl:if>
    <xsl:if test="$drawTabular = 1 or not($drawn or @_graph)">
      <xsl:call-template name="dependencies"><xsl:with-param name="d" select="key('dependsOn', @name)"/><xsl:with-param name="k" select="'DependsOn_LC'"/><xsl:with-param name="name" select="'objName'"/><xsl:with-param name="type" select="'xtype'"/></xsl:call-template>
      <xsl:call-template name="dependencies"><xsl:with-param name="d" select="key('dependents', @name)"/><xsl:with-param name="k" select="'Dependents_LC'"/><xsl:with-param name="name" select="'dependentObjectName'"/><xsl:with-param name="type" select="'dependentObjectType'"/></xsl:call-template>
    </xsl:if>
  </xsl:template>

  <xsl:template name="dependencies">
    <xsl:param name="d"/>
    <xsl:param name="k"/>
    <xsl:param name="name"/>
    <xsl:param name="type"/>
    <xsl:variable name="rows" select="$d[h:IsExcluded($platform, $server, $database, string(@*[name() = $name]), string(@*[name() = $type]), '', '') = 0]"/>
    <xsl:if test="$rows">
      <h2><xsl:value-of select="key('s', $k)"/></h2>
      <table class="grid">
        <xsl:for-each select="$rows">
          <xsl:variable name="n" select="string(@*[name() = $name])"/>
          <tr>
            <td>
              <xsl:choose>
                <xsl:when test="key('page', $n)"><a href="{key('page', $n)/@_page}"><xsl:value-of select="$n"/></a></xsl:when>
                <xsl:otherwise><xsl:value-of select="$n"/></xsl:otherwise>
              </xsl:choose>
            </td>
            <td><xsl:value-of select="@*[name() = $type]"/></td>
          </tr>
        </xsl:for-each>
      </table>
    </xsl:if>
  </xsl:template>

  <!-- a table of rows, one column per _c -->
  <xsl:template name="grid">
    <xsl:param name="rows"/>
    <xsl:param name="cols" select="$rows[1]/_c"/>
    <xsl:param name="sort" select="0"/>
    <xsl:param name="nested" select="1"/>
    <xsl:variable name="c" select="$cols[not(contains($hide, concat(' ', @n, ' ')))]"/>
    <xsl:variable name="kids" select="$rows[$nested = 1]/*[not(starts-with(name(), '_')) and name() != 'code' and name() != 'rows'][@name or @colName]"/>
    <table class="grid">
      <tr>
        <xsl:for-each select="$c"><th><xsl:call-template name="label"><xsl:with-param name="n" select="@n"/></xsl:call-template></th></xsl:for-each>
        <xsl:if test="$kids"><th><xsl:call-template name="label"><xsl:with-param name="n" select="name($kids)"/></xsl:call-template></th></xsl:if>
      </tr>
      <xsl:for-each select="$rows">
        <xsl:sort select="@*[$sort = 1 and (name() = 'name' or name() = 'Name')]"/>
        <xsl:variable name="r" select="."/>
        <tr>
          <xsl:for-each select="$c">
            <td>
              <xsl:choose>
                <xsl:when test="@n = '_name'"><xsl:apply-templates select="$r" mode="link"/></xsl:when>
                <xsl:when test="@n = '_parent'"><xsl:apply-templates select="$r/.." mode="link"/></xsl:when>
                <xsl:when test="@n = '_desc'"><xsl:call-template name="comment"><xsl:with-param name="c" select="string($r/@_desc)"/></xsl:call-template></xsl:when>
                <xsl:otherwise>
                  <xsl:variable name="v" select="string($r/@*[name() = current()/@n])"/>
                  <xsl:choose>
                    <xsl:when test="$v != '' and key('page', $v)"><a href="{key('page', $v)/@_page}"><xsl:value-of select="$v"/></a></xsl:when>
                    <xsl:otherwise><xsl:value-of select="$v"/></xsl:otherwise>
                  </xsl:choose>
                </xsl:otherwise>
              </xsl:choose>
            </td>
          </xsl:for-each>
          <xsl:if test="$kids">
            <td>
              <xsl:for-each select="*[not(starts-with(name(), '_')) and name() != 'code' and name() != 'rows'][@name or @colName]">
                <xsl:if test="position() > 1">, </xsl:if>
                <xsl:value-of select="@name"/>
                <xsl:if test="not(@name)"><xsl:value-of select="@colName"/></xsl:if>
              </xsl:for-each>
            </td>
          </xsl:if>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <!-- what an Integration Services package or container holds; the later file format keeps the
       values in DTS: attributes and lists (DTS:Variables), the earlier in DTS:Property children -->
  <xsl:template match="DTS:Executable" mode="dts">
    <xsl:param name="h" select="'h2'"/>
    <xsl:variable name="cm" select="DTS:ConnectionManager | DTS:ConnectionManagers/DTS:ConnectionManager"/>
    <xsl:variable name="var" select="DTS:Variable | DTS:Variables/DTS:Variable"/>
    <xsl:variable name="ex" select="DTS:Executable | DTS:Executables/DTS:Executable"/>
    <xsl:if test="$cm">
      <xsl:element name="{$h}">Connection managers</xsl:element>
      <table class="grid">
        <tr><th><xsl:value-of select="key('s', 'Name')"/></th><th>CreationName</th><th>ConnectionString</th></tr>
        <xsl:for-each select="$cm">
          <tr>
            <td><xsl:call-template name="dts"><xsl:with-param name="n" select="'ObjectName'"/></xsl:call-template></td>
            <td><xsl:call-template name="dts"><xsl:with-param name="n" select="'CreationName'"/></xsl:call-template></td>
            <td><xsl:call-template name="dts"><xsl:with-param name="n" select="'ConnectionString'"/><xsl:with-param name="e" select="DTS:ObjectData/DTS:ConnectionManager"/></xsl:call-template></td>
          </tr>
        </xsl:for-each>
      </table>
    </xsl:if>
    <xsl:if test="$var">
      <xsl:element name="{$h}">Variables</xsl:element>
      <table class="grid">
        <tr><th><xsl:value-of select="key('s', 'Name')"/></th><th><xsl:value-of select="key('s', 'Value_LC')"/></th></tr>
        <xsl:for-each select="$var">
          <xsl:variable name="ns"><xsl:call-template name="dts"><xsl:with-param name="n" select="'Namespace'"/></xsl:call-template></xsl:variable>
          <tr>
            <td><xsl:if test="$ns != ''"><xsl:value-of select="concat($ns, '::')"/></xsl:if><xsl:call-template name="dts"><xsl:with-param name="n" select="'ObjectName'"/></xsl:call-template></td>
            <td><xsl:value-of select="DTS:VariableValue"/></td>
          </tr>
        </xsl:for-each>
      </table>
    </xsl:if>
    <xsl:if test="$ex">
      <xsl:element name="{$h}">Executables</xsl:element>
      <table class="grid">
        <tr><th><xsl:value-of select="key('s', 'Name')"/></th><th><xsl:value-of select="key('s', 'Type')"/></th><th><xsl:value-of select="key('s', 'Description')"/></th><th><xsl:value-of select="key('s', 'Properties')"/></th></tr>
        <xsl:for-each select="$ex">
          <tr>
            <td><xsl:call-template name="dts"><xsl:with-param name="n" select="'ObjectName'"/></xsl:call-template></td>
            <td><xsl:value-of select="@DTS:ExecutableType"/></td>
            <td><xsl:call-template name="dts"><xsl:with-param name="n" select="'Description'"/></xsl:call-template></td>
            <td>
              <xsl:for-each select="DTS:ObjectData/*/@*">
                <div><xsl:value-of select="concat(local-name(), ': ', .)"/></div>
              </xsl:for-each>
              <xsl:apply-templates select="." mode="dts"><xsl:with-param name="h" select="'h3'"/></xsl:apply-templates>
            </td>
          </tr>
        </xsl:for-each>
      </table>
    </xsl:if>
  </xsl:template>

  <!-- a DTS property of e, as an attribute or a DTS:Property child -->
  <xsl:template name="dts">
    <xsl:param name="n"/>
    <xsl:param name="e" select="."/>
    <xsl:value-of select="$e/@*[local-name() = $n and namespace-uri() = 'www.microsoft.com/SqlServer/Dts'] | $e/DTS:Property[@DTS:Name = $n]"/>
  </xsl:template>

  <!-- a name, linked to its page -->
  <xsl:template match="*" mode="link">
    <xsl:variable name="n" select="string(@name | @Name)"/>
    <xsl:variable name="text">
      <xsl:choose>
        <xsl:when test="$shortNames = 1 and (self::index or self::trigger)"><xsl:value-of select="h:StripSchemaAndDelimiters($n, 1)"/></xsl:when>
        <xsl:otherwise><xsl:value-of select="$n"/></xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:choose>
      <xsl:when test="@_page"><a href="{@_page}"><xsl:value-of select="$text"/></a></xsl:when>
      <xsl:when test="count(ancestor::*) = 1 and key('page', $n)"><a href="{key('page', $n)/@_page}"><xsl:value-of select="$text"/></a></xsl:when>
      <xsl:otherwise><xsl:value-of select="$text"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template name="properties">
    <xsl:param name="skip" select="' name Name comment description '"/>
    <xsl:variable name="a" select="@*[not(starts-with(name(), '_')) and not(contains($skip, concat(' ', name(), ' '))) and not(contains($hide, concat(' ', name(), ' ')))]"/>
    <xsl:if test="$a">
      <table class="props">
        <xsl:for-each select="$a">
          <tr><th><xsl:call-template name="label"><xsl:with-param name="n" select="name()"/></xsl:call-template></th><td><xsl:value-of select="."/></td></tr>
        </xsl:for-each>
      </table>
    </xsl:if>
  </xsl:template>

  <xsl:template name="description">
    <xsl:if test="@_desc">
      <div class="description"><xsl:call-template name="comment"><xsl:with-param name="c" select="string(@_desc)"/></xsl:call-template></div>
    </xsl:if>
  </xsl:template>

  <xsl:template name="comment">
    <xsl:param name="c"/>
    <xsl:choose>
      <xsl:when test="$preserveTags = 1 and h:IsCommentWellFormed($c) = '1'"><xsl:value-of select="h:FormatCommentUnsafe($c)" disable-output-escaping="yes"/></xsl:when>
      <xsl:when test="$preserveSpaces = 1"><xsl:value-of select="h:FormatCommentPreserveSpaces($c)" disable-output-escaping="yes"/></xsl:when>
      <xsl:otherwise><xsl:value-of select="h:FormatComment($c)" disable-output-escaping="yes"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- the strings resource's text for a key or element name, else the name itself -->
  <xsl:template name="label">
    <xsl:param name="n"/>
    <xsl:variable name="s" select="key('s', $n)"/>
    <xsl:value-of select="$s"/>
    <xsl:if test="not($s)"><xsl:value-of select="$n"/></xsl:if>
  </xsl:template>
</xsl:stylesheet>
