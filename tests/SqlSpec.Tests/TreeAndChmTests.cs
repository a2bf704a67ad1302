/*
 * Builds a small PostgreSQL database (two tables joined by a foreign key, plus a view), writes a
 * project file that puts both tables in one model, and runs the generator once in the fixture's
 * constructor. xUnit shares that single TreeRun across the three tests, so they only read the
 * finished output folder and never generate again. The tests check three things: that every frame
 * source and tree page exists, that the model is drawn in three styles, and that the chm file and
 * the html path are where they should be.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    /// <summary>
    /// One run of the generator over a PostgreSQL database with a model in the project file, the
    /// dot.exe and hhc.exe stand-ins of stubs/ in place, set up as SqlSpecUI.GenerateSpec does.
    /// </summary>
    public class TreeRun
    {
        internal readonly DatabaseSpecGenerator Generator = new DatabaseSpecGenerator();
        /// <summary>
        /// Field initialisers run before the constructor, so any output left by an earlier run is
        /// deleted before generation starts.
        /// </summary>
        internal readonly string OutputDirectory = TestDatabases.NewDirectory("sqlspec_tree_output");

        public TreeRun()
        {
            // Drops and recreates the database, so the PostgreSQL server from the SQLSPEC_PG_*
            // settings must be reachable. If this throws, every test of the class fails.
            string cs = TestDatabases.CreatePgDatabase("sqlspec_tree",
                "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40))",
                "CREATE TABLE orders (id int PRIMARY KEY, customer_id int REFERENCES customer(id))",
                "CREATE VIEW customer_names AS SELECT name FROM customer");
            string stubs = TestDatabases.RepositoryFolder("stubs");

            string project = Path.Combine(OutputDirectory, "project.xml");
            // The server name is PgHost and the database name matches the one just created, so the
            // model's tables resolve against the same connection that is added below.
            File.WriteAllText(project, string.Format(
                "<SqlSpec><models><model name=\"Orders\"><server name=\"{0}\" type=\"PostgreSQL\"><database name=\"sqlspec_tree\">" +
                "<object xtype=\"U\" name=\"public.customer\"/><object xtype=\"U\" name=\"public.orders\"/>" +
                "</database></server></model></models></SqlSpec>", TestDatabases.PgHost));

            // the command line's defaults, with /o, /config, /n, /gp and /hhc
            Generator.OutputDirectory = OutputDirectory;
            Generator.ConfigPath = project;
            Generator.ChmName = "sqlspec_tree";
            Generator.PgDumpPath = "pg_dump";
            // The GraphViz setting takes a folder, while the help compiler setting takes the full
            // path of the exe.
            Generator.GraphVizBinPath = Path.Combine(stubs, "dot");
            Generator.HtmlHelpCompilerPath = Path.Combine(stubs, "hhc", "hhc.exe");
            Generator.AddPostgreConnectionString(cs);
            Generator.GenerateSpec();
        }
    }

    public class TreeAndChmTests : IClassFixture<TreeRun>
    {
        private readonly TreeRun run;

        public TreeAndChmTests(TreeRun run)
        {
            this.run = run;
        }

        [Fact]
        public void EveryLinkOfTheTreeResolvesToAFile()
        {
            string dir = run.OutputDirectory;
            string links = File.ReadAllText(Path.Combine(dir, "sqlspec_tree.htm")) + File.ReadAllText(Path.Combine(dir, "tree_sqlspec_tree.htm"));
            // Captures the second string argument of each gFld call. The first argument may
            // contain escaped quotes, so gFld("a \"b\"", "x.htm") yields x.htm.
            MatchCollection pages = Regex.Matches(File.ReadAllText(Path.Combine(dir, "script", "tree_sqlspec_tree.js")), "gFld\\(\"(?:[^\"\\\\]|\\\\.)*\",\\s*\"([^\"]+)\"\\)");
            // Requiring more than five pages keeps the loop below from passing on an almost empty
            // tree.
            Assert.True(pages.Count > 5);
            // Src attributes of both the frameset page and the tree page are resolved relative to
            // the output folder.
            foreach (Match m in Regex.Matches(links, "src=\"([^\"]+)\"", RegexOptions.IgnoreCase))
                Assert.True(File.Exists(Path.Combine(dir, m.Groups[1].Value)), m.Groups[1].Value);
            foreach (Match m in pages)
                Assert.True(File.Exists(Path.Combine(dir, m.Groups[1].Value)), m.Groups[1].Value);
        }

        [Fact]
        public void ModelOfTheProjectFileIsDrawnInThreeStyles()
        {
            // Image names are built with the same FixUpFileName mapping the generator uses, not
            // written out by hand.
            string model = Util.FixUpFileName("Orders");
            foreach (string style in new string[] { "_iconsOnly", "_compact", "_detailed" })
                Assert.True(File.Exists(Path.Combine(run.OutputDirectory, "images", model + style + ".png")), style);
            // the page shows the image with its map, whose areas link the object pages
            Assert.Contains(Util.GetFilePrefixFromXtype("U") + Util.FixUpFileName("public.orders") + ".htm", File.ReadAllText(Path.Combine(run.OutputDirectory, "models", "model_detailed_" + model + ".htm")));
        }

        [Fact]
        public void ChmIsCompiledWithTheHhcStandIn()
        {
            Assert.True(File.Exists(run.Generator.ChmFilePath), run.Generator.ChmFilePath);
            Assert.Equal(Path.Combine(run.OutputDirectory, "sqlspec_tree.htm"), run.Generator.HtmlFilePath);
        }
    }
}
