/*
 * Checks that comments edited through the extended-property providers are written back to the
 * database and read again, both by the documenters' XML and by the provider's own next fetch. Each
 * test builds a fresh database, calls FetchObjects to load the entries, changes PropValue on table
 * or column entries, and calls Save. It then checks the result through PostgreDoc or MySqlDoc2.
 * The PostgreSQL provider comes from the editor's factory by name. The MySQL provider keeps its
 * values in a side table, which must exist before anything can be fetched or saved.
 */
using System.Data;
using System.Xml;
using Syrenor.Visible;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    /// <summary>
    /// The comment editor's providers: a comment changed in the editor and saved comes back in
    /// the documenter's XML.
    /// </summary>
    public class ExtendedPropertyTests
    {
        [Fact]
        public void PostgreSQL_SavedCommentsComeBackInPostgreDoc()
        {
            // The database holds only one table with two columns, so the only entries the provider
            // can offer are this table and its columns.
            string cs = TestDatabases.CreatePgDatabase("sqlspec_editor_pg", "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40))");

            // The third argument names the property the editor works on, the same one the MySQL
            // test passes to its provider.
            ExtendedPropertyProvider p = ExtendedPropertyEditor.CreateProvider("PostgreSQL", cs, "MS_Description");
            p.FetchObjects();
            // Entries are grouped by object type, and each table entry holds its columns under
            // Children["COLUMN"]. FetchObjects must come first, or there is nothing here to find.
            ExtendedPropertyBase table = p.ExtendedProperties["TABLE"].Find(ep => ep.ObjectName == "customer");
            table.PropValue = "People who buy things";
            // The value contains a single quote, and the assertion below needs it back character
            // for character after Save.
            table.Children["COLUMN"].Find(ep => ep.ObjectName == "name").PropValue = "Full name, O'Brien style";
            p.Save();

            // Only tables and extended properties are asked for, combined as flags with a bitwise
            // OR. Every numeric argument is zero and every flag and path is false or null.
            XmlDocument xml = new PostgreDoc(cs, 60, 0, 0, 0, 0, false, false, null, DocumentDetail.Table | DocumentDetail.ExtendedProperty, null, null).GetXml();
            // contains() rather than equality, because PostgreDoc may qualify the name with its
            // schema; PostgreDocTests expects "public.customer".
            XmlElement t = (XmlElement)xml.SelectSingleNode("/database/table[@xtype='U' and contains(@name,'customer')]");
            Assert.Equal("People who buy things", t.GetAttribute("comment"));
            Assert.Equal("Full name, O'Brien style", ((XmlElement)t.SelectSingleNode("column[@name='name']")).GetAttribute("comment"));
        }

        /// <summary>
        /// The MySQL provider differs in three ways: it needs its side table, it names entries by
        /// level, and its saved value shows up as a separate element.
        /// </summary>
        [Fact]
        public void MySql_ProviderMakesItsSideTable_AndSavedCommentComesBackInMySqlDoc2()
        {
            // This connection names no database, so it can drop and recreate the test database
            // from scratch.
            using (IDbConnection c = MySqlDoc2.GetMySqlConnection("server=localhost;uid=sqlspec;pwd=sqlspec;"))
            {
                c.Open();
                TestDatabases.Execute(c, "DROP DATABASE IF EXISTS sqlspec_editor_my");
                TestDatabases.Execute(c, "CREATE DATABASE sqlspec_editor_my");
                TestDatabases.Execute(c, "CREATE TABLE sqlspec_editor_my.customer (id int, name varchar(40))");
            }
            // From here on the connection string names the new database.
            string cs = "server=localhost;database=sqlspec_editor_my;uid=sqlspec;pwd=sqlspec;";

            MySqlExtendedPropertyProvider p = new MySqlExtendedPropertyProvider(cs, "MS_Description");
            // A freshly created database has no side table yet, so this check must report false.
            Assert.False(p.CheckExtendedPropertyTableExists());
            // What FetchObjects runs when the user agrees to create the table.
            using (IDbConnection c = p.GetOpenConnection())
                TestDatabases.Execute(c, p.GetTableDDL());
            // After the provider's own DDL has run, the same check must find the table.
            Assert.True(p.CheckExtendedPropertyTableExists());

            p.FetchObjects();
            // MySQL entries are matched by LevelOneName for the table and LevelTwoName for the
            // column, not by ObjectName.
            p.ExtendedProperties["TABLE"].Find(ep => ep.LevelOneName == "customer").Children["COLUMN"].Find(ep => ep.LevelTwoName == "name").PropValue = "Full name";
            p.Save();

            // MySqlDoc2 does not put the saved value on the column as an attribute. It writes a
            // top-level extendedProperty element tied to the column by objName, objType and
            // parentObj.
            XmlDocument xml = new MySqlDoc2(cs, 60, 0, 0, 0, false, 0, DocumentDetail.Table, null, null).GetXml();
            Assert.Equal("Full name", xml.SelectSingleNode("/database/extendedProperty[@objName='name' and @objType='COLUMN' and @parentObj='customer']").InnerText);

            // The editor shows it again on the next fetch.
            p.FetchObjects();
            // A second FetchObjects rereads the side table, so the value the editor shows comes
            // from the database and not from the object edited above.
            Assert.Equal("Full name", p.ExtendedProperties["TABLE"].Find(ep => ep.LevelOneName == "customer").Children["COLUMN"].Find(ep => ep.LevelTwoName == "name").PropValue);
        }
    }
}
