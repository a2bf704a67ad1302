/*
 * These tests run DatabaseSpecGenerator end to end in XML-only mode, each into its own new temp
 * folder, and read back the database XML it saves. The PostgreSQL test needs a database built
 * through TestDatabases. The other tests need no server: one feeds saved schema XML files and one
 * gives no source at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Syrenor.Visible;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    public class DatabaseSpecGeneratorTests
    {
        /// <summary>
        /// A generator for an XML-only run into a new folder, as SqlSpecUI.GenerateSpec sets it
        /// up for /a 1; bold progress lines are collected.
        /// </summary>
        private static DatabaseSpecGenerator NewGenerator(List<string> boldLines)
        {
            DatabaseSpecGenerator g = new DatabaseSpecGenerator();
            // Only bold progress lines are kept, so the second test can check that the failed
            // source was reported there.
            g.Progress += (s, e) => { if (e.Bold) boldLines.Add(e.ProgressText); };
            g.OutputDirectory = Path.Combine(Path.GetTempPath(), "sqlspec_gen_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(g.OutputDirectory);
            g.PgDumpPath = "pg_dump";
            g.GenerateXmlOnly = true;
            return g;
        }

        private static string DatabaseXmlPath(DatabaseSpecGenerator g, Platform platform, string server, string database)
        {
            // The generator writes each database's XML into a folder named platform, server and
            // database joined by dots. The server part is passed through Util.FixLocalServerName
            // and Util.ReplaceWacks, so the name used here can differ from the one given.
            return Path.Combine(g.OutputDirectory, platform + "." + Util.ReplaceWacks(Util.FixLocalServerName(server)) + "." + database, database + ".xml");
        }

        [Fact]
        public void GenerateSpec_PostgreConnection_SavesDatabaseXmlWithoutExcludedTable()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_gen_pg",
                "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40))",
                "CREATE TABLE secret (id int PRIMARY KEY)");
            DatabaseSpecGenerator g = NewGenerator(new List<string>());
            g.Excluded.Add(new DatabaseObject(Platform.PostgreSQL, TestDatabases.PgHost, "sqlspec_gen_pg", "U", "public.secret"));
            g.AddPostgreConnectionString(cs);

            g.GenerateSpec();

            XmlDocument xml = new XmlDocument();
            xml.Load(DatabaseXmlPath(g, Platform.PostgreSQL, TestDatabases.PgHost, "sqlspec_gen_pg"));
            Assert.NotNull(xml.SelectSingleNode("/database/table[@name='public.customer']/column[@name='name']"));
            Assert.Null(xml.SelectSingleNode("/database/table[@name='public.secret']"));
        }

        [Fact]
        public void GenerateSpec_SavedXmlPath_IsSavedAgainAfterAFailedSource()
        {
            List<string> bold = new List<string>();
            DatabaseSpecGenerator g = NewGenerator(bold);
            string saved = Path.Combine(g.OutputDirectory, "saved.xml");
            File.WriteAllText(saved, "<database server='srv' name='sales'><table xtype='U' name='orders'/></database>");
            // This path does not exist, and it is added before the good one, so the run has to get
            // past a failing source to reach the saved file.
            g.AddSqliteDatabaseSchemaPath(Path.Combine(g.OutputDirectory, "missing.xml"));
            g.AddSqliteDatabaseSchemaPath(saved);

            g.GenerateSpec();

            XmlDocument xml = new XmlDocument();
            xml.Load(DatabaseXmlPath(g, Platform.SQLite, "srv", "sales"));
            Assert.NotNull(xml.SelectSingleNode("/database/table[@name='orders']"));
            // The failed source shows up only as a bold progress line naming the file, not as an
            // exception out of GenerateSpec.
            Assert.Contains(bold, line => line.Contains("missing.xml"));
        }

        [Fact]
        public void GenerateSpec_NoSource_Throws()
        {
            // No connection or schema path was added, so GenerateSpec has nothing to document and
            // is expected to throw ApplicationException.
            Assert.Throws<ApplicationException>(() => NewGenerator(new List<string>()).GenerateSpec());
        }
    }
}
