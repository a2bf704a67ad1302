using System.IO;
using System.Reflection;
using System.Xml;
using Syrenor.Visible;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    public class PageWriterTests
    {
        [Fact]
        public void DatabasePages_HaveHomeSummaryAndTablePagesWithColumnsAndForeignKey()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_html_pages",
                "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40))",
                "CREATE TABLE orders (id int PRIMARY KEY, customer_id int REFERENCES customer(id))");
            string output = Path.Combine(Path.GetTempPath(), "sqlspec_html_pages");
            if (Directory.Exists(output))
                Directory.Delete(output, true);
            string folder = Path.Combine(output, "PostgreSQL." + TestDatabases.PgHost + ".sqlspec_html_pages");
            Directory.CreateDirectory(folder);
            DocumentDetail detail = DocumentDetail.Table | DocumentDetail.ForeignKey | DocumentDetail.Constraint | DocumentDetail.ColumnDetails;
            XmlDocument config = new XmlDocument();
            config.LoadXml("<configInfo><SqlSpec/></configInfo>");
            new PostgreDoc(cs, 60, 0, 0, 50, 0, true, false, "pg_dump", detail, "none", config).GetXml().Save(Path.Combine(folder, "sqlspec_html_pages.xml"));

            DatabaseSpecGenerator g = new DatabaseSpecGenerator { OutputDirectory = output, DocumentDetail = detail, Charset = "utf-8", DescriptionPropertyName = "MS_Description" };
            typeof(DatabaseSpecGenerator).GetField("configInfo", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g, config);
            typeof(DatabaseSpecGenerator).GetMethod("WriteDatabasePages", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { Path.Combine(folder, "sqlspec_html_pages.xml") });

            Assert.True(File.Exists(Path.Combine(folder, "default.htm")));
            Assert.Contains("orders", File.ReadAllText(Path.Combine(folder, "allTables.htm")));
            Assert.Equal(2, Directory.GetFiles(folder, "table_*.htm").Length);
            string orders = File.ReadAllText(Directory.GetFiles(folder, "table_*orders.htm")[0]);
            Assert.Contains("customer_id", orders);
            Assert.Matches("<a href=\"table_[^\"]*customer.htm\">", orders);
        }
    }
}
