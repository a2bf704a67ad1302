/*
 * OptionsRun is an xUnit class fixture. Its constructor builds a PostgreSQL database with rows and
 * runs the generator once with logging, deletion of auxiliary files and graphs of all objects. The
 * graph tool and help compiler are stub programs from the repository. OutputOptionsTests receives
 * that one instance and only reads what the run left behind: the PostgreSQL.* page folder, the
 * log, the .chm and the emptied auxiliary files.
 */
using System.IO;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    /// <summary>
    /// One run of the generator over a PostgreSQL database with rows, set up as
    /// SqlSpecUI.GenerateSpec does with the defaults and /o, /n, /ld, /X 1, /ga 1, /gp and /hhc.
    /// </summary>
    public class OptionsRun
    {
        internal readonly string OutputDirectory = TestDatabases.NewDirectory("sqlspec_options_output");
        /// <summary>
        /// This path is the same on every run, so it is deleted before the run. The log the tests
        /// read then comes from this run alone.
        /// </summary>
        internal readonly string LogDirectory = Path.Combine(Path.GetTempPath(), "sqlspec_options_log");
        internal readonly string Folder;

        public OptionsRun()
        {
            // Each order's customer is 1 + i % 3000. For i from 1 to 1000 that is i + 1, giving 2
            // for i = 1 and 1001 for i = 1000, always an existing customer. ANALYZE refreshes the
            // planner statistics once the rows are in.
            string cs = TestDatabases.CreatePgDatabase("sqlspec_options",
                "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40))",
                "INSERT INTO customer SELECT i, 'customer ' || i FROM generate_series(1, 3000) i",
                "CREATE TABLE orders (id int PRIMARY KEY, customer_id int REFERENCES customer(id))",
                "INSERT INTO orders SELECT i, 1 + i % 3000 FROM generate_series(1, 1000) i",
                "ANALYZE");
            string stubs = TestDatabases.RepositoryFolder("stubs");
            if (Directory.Exists(LogDirectory))
                Directory.Delete(LogDirectory, true);

            DatabaseSpecGenerator g = new DatabaseSpecGenerator
            {
                OutputDirectory = OutputDirectory,
                ChmName = "sqlspec_options",
                PgDumpPath = "pg_dump",
                LogDirectory = LogDirectory,
                DeleteAuxiliaryFiles = true,
                GraphAllObjects = true,
                GraphVizBinPath = Path.Combine(stubs, "dot"),
                HtmlHelpCompilerPath = Path.Combine(stubs, "hhc", "hhc.exe"),
            };
            g.AddPostgreConnectionString(cs);
            g.GenerateSpec();
            // The generator writes its pages in a folder whose name starts with "PostgreSQL."; the
            // first such folder is the one the tests read.
            Folder = Directory.GetDirectories(OutputDirectory, "PostgreSQL.*")[0];
        }
    }

    /// <summary>
    /// With IClassFixture, xUnit builds one OptionsRun and hands it to every test in this class, so
    /// the costly run happens once.
    /// </summary>
    public class OutputOptionsTests : IClassFixture<OptionsRun>
    {
        private readonly OptionsRun run;

        public OutputOptionsTests(OptionsRun run)
        {
            this.run = run;
        }

        [Fact]
        public void DefaultsDrawPieChartsAndSvgDependencyGraphs()
        {
            // The home page of the run must contain an SVG pie chart.
            string home = File.ReadAllText(Path.Combine(run.Folder, "default.htm"));
            Assert.Contains("<div class=\"pie\"><svg", home);
            Assert.Contains("<path d=\"M80,80", home);

            // the table's graph links the index that depends on it, in place of the table of dependents
            string customer = File.ReadAllText(Path.Combine(run.Folder, "table_" + Util.FixUpFileName("public.customer") + ".htm"));
            // The conditional comment shows the SVG to every browser except old Internet Explorer.
            Assert.Contains("<!--[if !IE]><!--><svg", customer);
            // customer_pkey is PostgreSQL's default name for the primary key index. The graph
            // links to that index's page.
            Assert.Contains("<a xlink:href=\"index_" + Util.FixUpFileName("public.customer_pkey") + ".htm\">", customer);
            Assert.DoesNotContain("<h2>dependents</h2>", customer);
        }

        [Fact]
        public void ProgressIsLoggedAndAuxiliaryFilesAreDeletedAfterTheChm()
        {
            Assert.Contains("sqlspec_options.chm", File.ReadAllText(Path.Combine(run.LogDirectory, "SqlSpec.log")));
            Assert.True(File.Exists(Path.Combine(run.OutputDirectory, "sqlspec_options.chm")));
            // "?" matches one character, so this covers every help project file with an .hh plus
            // one-letter extension, and all must be gone.
            Assert.Empty(Directory.GetFiles(run.OutputDirectory, "sqlspec_options.hh?"));
            // The graph source files in models must also be deleted once the .chm exists.
            Assert.Empty(Directory.GetFiles(Path.Combine(run.OutputDirectory, "models"), "*.dot"));
        }
    }
}
