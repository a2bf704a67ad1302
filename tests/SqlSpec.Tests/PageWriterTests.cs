/*
 * Runs the whole generator twice and checks the HTML it writes. The first run documents a live
 * PostgreSQL database with the default options. It expects a home page, the all-tables list, a
 * page per table, and a link from the orders page to the customer page through the foreign key.
 * The second run renders a saved XML database file, with a project file whose PropertyFilter
 * decides which extended properties appear.
 */
using System.IO;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    public class PageWriterTests
    {
        [Fact]
        public void FullRun_WritesHomeSummaryAndTablePagesWithColumnsAndForeignKey()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_html_pages",
                "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40))",
                "CREATE TABLE orders (id int PRIMARY KEY, customer_id int REFERENCES customer(id))");
            // Each run writes into its own output folder.
            string output = TestDatabases.NewDirectory("sqlspec_html_output");

            // the command line's defaults, with /o
            DatabaseSpecGenerator g = new DatabaseSpecGenerator { OutputDirectory = output, PgDumpPath = "pg_dump" };
            g.AddPostgreConnectionString(cs);
            g.GenerateSpec();

            // The pages sit in a folder named after the source, starting with "PostgreSQL.".
            string folder = Directory.GetDirectories(output, "PostgreSQL.*")[0];
            Assert.True(File.Exists(Path.Combine(folder, "default.htm")));
            Assert.Contains("orders", File.ReadAllText(Path.Combine(folder, "allTables.htm")));
            Assert.True(File.Exists(Path.Combine(folder, "table_" + Util.FixUpFileName("public.customer") + ".htm")));
            string orders = File.ReadAllText(Path.Combine(folder, "table_" + Util.FixUpFileName("public.orders") + ".htm"));
            // The column name must appear as the whole text of an element, not just somewhere on
            // the page.
            Assert.Contains(">customer_id<", orders);
            // The foreign key on customer_id must render as a link to the customer table's page.
            Assert.Contains("<a href=\"table_" + Util.FixUpFileName("public.customer") + ".htm\">", orders);
        }

        [Fact]
        public void ProjectFilePropertyFilter_LimitsTheExtendedPropertiesShown()
        {
            string output = TestDatabases.NewDirectory("sqlspec_audit_filter");
            string saved = Path.Combine(output, "saved.xml");
            // The saved database has server srv and name sales, which give the folder name read
            // below. Its one table carries two extended properties.
            File.WriteAllText(saved, "<database server='srv' name='sales'><table xtype='U' name='orders'/>"
                + "<extendedProperty propName='Owner' objName='orders' objType='TABLE'>team ops</extendedProperty>"
                + "<extendedProperty propName='Secret' objName='orders' objType='TABLE'>not shown</extendedProperty></database>");
            string project = Path.Combine(output, "project.ssproj");
            // The filter is a comma-separated list of property names. Owner is present and Other
            // matches nothing, so Secret is left out.
            File.WriteAllText(project, "<SqlSpec><PropertyFilter>Owner, Other</PropertyFilter></SqlSpec>");

            // as /d hands the project file on
            DatabaseSpecGenerator g = new DatabaseSpecGenerator { OutputDirectory = output, ConfigPath = project };
            // The saved XML is read instead of a live connection.
            g.AddSqliteDatabaseSchemaPath(saved);
            g.GenerateSpec();

            string page = File.ReadAllText(Path.Combine(output, "SQLite.srv.sales", "table_" + Util.FixUpFileName("orders") + ".htm"));
            Assert.Contains("team ops", page);
            // The filtered-out property's value must not reach the page.
            Assert.DoesNotContain("not shown", page);
        }
    }
}
