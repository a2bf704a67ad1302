using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    public class SqlServerDocTests
    {
        /// <summary>
        /// A SQL Server database XML in SqlServerDoc's shape, handed on as the /b switch does
        /// (AddDatabaseSchemaPath), renders to the pages its tree links: schema-scoped objects,
        /// indexes, triggers and the server pages with jobs and endpoints; and the policy pages.
        /// </summary>
        [Fact]
        public void GenerateSpec_SavedSqlServerXml_RendersEveryPageTheTreeLinks()
        {
            string output = TestDatabases.NewDirectory("sqlspec_sqlserver_output");

            DatabaseSpecGenerator g = new DatabaseSpecGenerator();
            g.OutputDirectory = output;
            g.ChmName = "sqlspec_sqlserver";
            g.DocumentDetail |= Syrenor.Visible.DocumentDetail.Job | Syrenor.Visible.DocumentDetail.Endpoint | Syrenor.Visible.DocumentDetail.Message;
            g.AddDatabaseSchemaPath(Path.Combine(TestDatabases.RepositoryFolder("tests"), "SqlSpec.Tests", "data", "sqlserver_shop.xml"));
            g.GenerateSpec();

            string tree = File.ReadAllText(Path.Combine(output, "script", "tree_sqlspec_sqlserver.js"));
            MatchCollection pages = Regex.Matches(tree, "gFld\\(\"(?:[^\"\\\\]|\\\\.)*\",\\s*\"([^\"]+)\"\\)");
            foreach (Match m in pages)
                Assert.True(File.Exists(Path.Combine(output, m.Groups[1].Value)), m.Groups[1].Value);
            string folder = "SqlServer.SQLHOST.shop/";
            foreach (string page in new string[] { "Logins.htm", "DatabaseList.htm", "job_" + Util.FixUpFileName("6B0D1F2A-3C4D-4E5F-8A9B-0C1D2E3F4A5B") + ".htm",
                "endpoint_" + Util.FixUpFileName("TSQL Default TCP") + ".htm", "view_" + Util.FixUpFileName("[sales].[CustomerNames]") + ".htm",
                "index_" + Util.FixUpFileName("[dbo].[Order].[PK_Order]") + ".htm", "trigger_" + Util.FixUpFileName("[dbo].[trOrderPlaced]") + ".htm" })
                Assert.Contains(folder + page, tree);
            // SQL Server's policies have pages that default.htm links, not the tree
            Assert.True(File.Exists(Path.Combine(output, folder, "policy_" + Util.FixUpFileName("Auto close off") + ".htm")));
        }
    }
}
