/*
 * Calls Util's static helpers directly, with in-memory XML and no database. It covers per-platform
 * name splitting, lookups in the exclude list, password masking and its reversible encryption, and
 * regex-based dependency discovery in object code.
 */
using System.Xml;
using Syrenor.Visible;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    public class UtilTests
    {
        [Fact]
        public void ParseName_SplitsByThePlatformsQuoting()
        {
            // Inside brackets a dot does not split the name, so part 1 is my.table.
            Assert.Equal("dbo", Util.ParseName("[dbo].[my.table]", 0, Platform.SqlServer));
            Assert.Equal("my.table", Util.ParseName("[dbo].[my.table]", 1, Platform.SqlServer));
            Assert.Equal("shop", Util.ParseName("`shop`.`order`", 0, Platform.MySQL));
            // Doubled quotes inside a quoted PostgreSQL identifier come back as single quotes.
            Assert.Equal("Order \"x\"", Util.ParseName("\"Sales\".\"Order \"\"x\"\"\"", 1, Platform.PostgreSQL));
            Assert.Equal("orders", Util.ParseName("public.orders", 1, Platform.Oracle));
            // A name with no dot has an empty part 0, not the name itself.
            Assert.Equal("", Util.ParseName("orders", 0, Platform.Informix));
            // With both flags set, the leading part and the brackets are dropped from a three-part
            // name.
            Assert.Equal("t.ix", Util.StripSchemaAndDelimiters("[dbo].[t].[ix]", true, true));
        }

        [Fact]
        public void IsObjectExcluded_ReadsTheExcludeListOfTheConfig()
        {
            // The name holds both kinds of quote, so the lookup must cope with either quote
            // character in the name.
            string odd = "it's \"odd\"";
            XmlDocument config = new XmlDocument();
            config.LoadXml("<configInfo><SqlSpec><exclude><server name='srv' type='PostgreSQL'><database name='db'>"
                + "<object name='public.a' xtype='U'/><object name='public.b' xtype='U' excludeCodeOnly='true'/>"
                + "<object name='" + odd.Replace("'", "&apos;").Replace("\"", "&quot;") + "' xtype='V'/>"
                + "</database></server></exclude></SqlSpec></configInfo>");
            XmlDocument db = new XmlDocument();
            db.LoadXml("<database><table name='public.a' xtype='U'><index name='public.a_pkey' xtype='INDEX'/></table></database>");

            Assert.True(Util.IsObjectExcluded("public.a", "U", "db", "srv", Platform.PostgreSQL, config));
            Assert.True(Util.IsObjectExcluded(odd, "V", "db", "srv", Platform.PostgreSQL, config));
            // A match needs the xtype as well as the name.
            Assert.False(Util.IsObjectExcluded("public.a", "V", "db", "srv", Platform.PostgreSQL, config));
            // The platform must match the server's type attribute.
            Assert.False(Util.IsObjectExcluded("public.a", "U", "db", "srv", Platform.Oracle, config));
            // Objects marked excludeCodeOnly are not excluded as a whole.
            Assert.False(Util.IsObjectExcluded("public.b", "U", "db", "srv", Platform.PostgreSQL, config));
            Assert.False(Util.IsObjectExcluded("public.a", "U", "db", "srv", Platform.PostgreSQL, null));
            // The index is not listed itself; it counts as excluded because the database document
            // places it under the excluded table public.a.
            Assert.True(Util.IsObjectExcluded("public.a_pkey", "INDEX", "db", "srv", Platform.PostgreSQL, config, db));
        }

        [Fact]
        public void CleanConnectionString_HidesThePasswordAndRoundTripsItsEncryption()
        {
            string cs = "Driver={PostgreSQL UNICODE};Server=h;Uid=u;Pwd=s3cret;Database=d";

            string shown = Util.CleanConnectionString(cs);
            Assert.DoesNotContain("s3cret", shown);
            // Only the value after Pwd= becomes five asterisks; the pairs around it stay in place.
            Assert.Contains("Uid=u;Pwd=*****;Database=d", shown);

            string saved = Util.CleanConnectionString(cs, "key", true);
            Assert.DoesNotContain("s3cret", saved);
            // Decrypting with the same key gives back the exact original string.
            Assert.Equal(cs, Util.CleanConnectionString(saved, "key", false));
            // An empty key leaves the string unchanged.
            Assert.Equal(cs, Util.CleanConnectionString(cs, "", true));
        }

        [Fact]
        public void FetchDependenciesUsingRegularExpressions_FindsReferencedObjectsInCode()
        {
            XmlDocument xml = new XmlDocument();
            // the user is named like the schema that the code qualifies names with
            xml.LoadXml("<database><user name='public' xtype='USER'/><table name='public.orders' xtype='U'/><table name='public.orders_old' xtype='U'/>"
                + "<table name='public.v' xtype='V'><code>create view v as select * from \"public\".\"orders\" o</code></table>"
                + "<procedure name='public.p' xtype='FN'><code>begin return (select count(*) from orders); end</code></procedure></database>");

            // configXML is static, so a project file loaded by another test could otherwise change
            // the result.
            Util.configXML = null; // as a documenter with no project file leaves it, whatever ran before
            Util.FetchDependenciesUsingRegularExpressions(xml, null, Platform.PostgreSQL);

            // The quoted "public"."orders" in the view's code resolves to the table public.orders.
            Assert.NotNull(xml.SelectSingleNode("/database/dependency[@objName='public.orders' and @xtype='U' and @dependentObjectName='public.v' and @dependentObjectType='V']"));
            Assert.NotNull(xml.SelectSingleNode("/database/dependency[@objName='public.orders' and @dependentObjectName='public.p' and @dependentObjectType='FN']"));
            // Exactly two dependencies: orders_old is not matched through its prefix, and the user
            // named public adds none.
            Assert.Equal(2, xml.SelectNodes("/database/dependency").Count);
        }
    }
}
