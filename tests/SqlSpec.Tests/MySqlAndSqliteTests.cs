/*
 * Documents a MariaDB database and a SQLite file built from the same schema, and checks the single
 * XML file the generator writes for each. Generate sets up a generator for XML only in a fresh
 * temporary folder and lets the caller add one source. It runs the generator and loads the one
 * .xml file it finds. AssertDocumented then looks for a column, the foreign key, the index and the
 * view's code in that XML. The MySQL test adds a trigger, procedures and a function, and the
 * SQLite test adds a trigger.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using Syrenor.Visible;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    /// <summary>
    /// MySQL (MariaDB here) and SQLite documented through the generator as /my and /sqlite hand
    /// their connection strings on.
    /// </summary>
    public class MySqlAndSqliteTests
    {
        /// <summary>
        /// These statements are run unchanged on both engines, so they keep to syntax MariaDB and
        /// SQLite both accept.
        /// </summary>
        private static readonly string[] schema =
        {
            "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40) NOT NULL)",
            "CREATE TABLE orders (id int PRIMARY KEY, customer_id int, total int, FOREIGN KEY (customer_id) REFERENCES customer(id))",
            "CREATE INDEX ix_orders_total ON orders (total)",
            "CREATE VIEW big_orders AS SELECT id, total FROM orders WHERE total > 100",
        };

        /// <summary>
        /// The callback must add exactly one source; the assertion below expects a single XML file
        /// in the output folder.
        /// </summary>
        private static XmlDocument Generate(Action<DatabaseSpecGenerator> addSource)
        {
            DatabaseSpecGenerator g = new DatabaseSpecGenerator();
            // The "N" format gives 32 hex digits with no dashes. Each call gets a folder of its
            // own, so the search below finds only this run's files.
            g.OutputDirectory = Path.Combine(Path.GetTempPath(), "sqlspec_mysql_" + Guid.NewGuid().ToString("N"));
            g.GenerateXmlOnly = true;
            string error = null;
            // Each bold progress message overwrites the last one. The text kept is shown as the
            // failure message if the file count is wrong.
            g.Progress += (s, e) => { if (e.Bold) error = e.ProgressText; };
            addSource(g);
            g.GenerateSpec();
            string[] files = Directory.GetFiles(g.OutputDirectory, "*.xml", SearchOption.AllDirectories);
            // No file, or more than one, means the run failed or produced something unexpected,
            // and the captured message explains which.
            Assert.True(files.Length == 1, error);
            XmlDocument xml = new XmlDocument();
            xml.Load(files[0]);
            return xml;
        }

        /// <summary>
        /// The prefix is put in front of each object name in the XPath; both tests here pass an
        /// empty one.
        /// </summary>
        private static void AssertDocumented(XmlDocument xml, string prefix)
        {
            Assert.NotNull(xml.SelectSingleNode(string.Format("/database/table[@name='{0}customer']/column[@name='name']", prefix)));
            // The foreign key may sit at any depth under the orders table, and the referenced
            // table may be written with or without the prefix.
            XmlNode fk = xml.SelectSingleNode(string.Format("/database/table[@name='{0}orders']//*[@refTable='{0}customer' or @refTable='customer']", prefix));
            Assert.NotNull(fk);
            // Either engine may write the index name in the name attribute or only as shortname.
            Assert.NotNull(xml.SelectSingleNode(string.Format("/database/table[@name='{0}orders']/index[@name='ix_orders_total' or @shortname='ix_orders_total']", prefix)));
            // The view is matched by name under any element, because its element name is not
            // fixed.
            XmlNode view = xml.SelectSingleNode(string.Format("/database/*[@name='{0}big_orders']", prefix));
            Assert.NotNull(view);
            // "100" comes from the view's WHERE clause, so finding it proves the view's definition
            // is in the XML.
            Assert.Contains("100", view.OuterXml);
        }

        [Fact]
        public void MySqlConnection_DocumentsTablesKeysIndexAndViewCode()
        {
            using (IDbConnection c = MySqlDoc2.GetMySqlConnection("server=localhost;uid=sqlspec;pwd=sqlspec;"))
            {
                c.Open();
                // USE makes the new database the default, so the shared schema below is created
                // inside it.
                TestDatabases.Execute(c, "DROP DATABASE IF EXISTS sqlspec_mysql_doc", "CREATE DATABASE sqlspec_mysql_doc", "USE sqlspec_mysql_doc");
                TestDatabases.Execute(c, schema);
                // order_total is created both as a procedure and as a function. orders_of has a
                // parameter with no IN/OUT word.
                TestDatabases.Execute(c, "CREATE TRIGGER tr_orders BEFORE INSERT ON orders FOR EACH ROW SET NEW.total = NEW.total",
                    "CREATE PROCEDURE orders_of(customer int) SELECT id FROM orders WHERE customer_id = customer",
                    "CREATE PROCEDURE order_total() SELECT sum(total) FROM orders",
                    "CREATE FUNCTION order_total() RETURNS int RETURN 1");
            }

            // The connection string now names the database, as the generator needs it to document.
            XmlDocument xml = Generate(g => g.AddMySqlConnectionString("server=localhost;database=sqlspec_mysql_doc;uid=sqlspec;pwd=sqlspec;"));

            AssertDocumented(xml, "");
            Assert.NotNull(xml.SelectSingleNode("//*[@name='tr_orders']"));
            // A procedure and a function may share a name; a parameter without a direction is IN.
            Assert.NotNull(xml.SelectSingleNode("/database/procedure[@name='order_total' and @xtype='P']"));
            // The two order_total objects are told apart only by xtype: P for the procedure, FN
            // for the function.
            Assert.NotNull(xml.SelectSingleNode("/database/procedure[@name='order_total' and @xtype='FN']"));
            Assert.NotNull(xml.SelectSingleNode("/database/procedure[@name='orders_of']/param[@name='customer' and @datatype='int' and @inOut='IN']"));
        }

        [Fact]
        public void SqliteConnection_DocumentsTablesKeysIndexAndViewCode()
        {
            // A new file name per run means SQLite creates an empty database here.
            string file = Path.Combine(Path.GetTempPath(), "sqlspec_mysql_" + Guid.NewGuid().ToString("N") + ".db");
            string cs = "Data Source=" + file + ";Version=3;";
            using (IDbConnection c = SqliteDoc.GetConnection(cs))
            {
                c.Open();
                TestDatabases.Execute(c, schema);
                // SQLite needs a BEGIN ... END body for a trigger, unlike the single-statement
                // MySQL trigger above.
                TestDatabases.Execute(c, "CREATE TRIGGER tr_orders AFTER INSERT ON orders BEGIN SELECT 1; END");
            }

            XmlDocument xml = Generate(g => g.AddSqliteConnectionString(cs));

            AssertDocumented(xml, "");
            Assert.NotNull(xml.SelectSingleNode("//*[@name='tr_orders']"));
        }
    }
}
