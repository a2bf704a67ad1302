using System.Xml;
using Syrenor.Visible;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    public class PostgreDocTests
    {
        [Fact]
        public void GetXml_ReturnsTablesColumnsForeignKeyViewCodeAndComment()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_pgdoc",
                "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40) NOT NULL)",
                "CREATE TABLE orders (id int PRIMARY KEY, customer_id int REFERENCES customer(id), total numeric(10,2))",
                "CREATE VIEW big_orders AS SELECT id, total FROM orders WHERE total > 100",
                "CREATE FUNCTION order_count() RETURNS bigint AS 'SELECT count(*) FROM orders' LANGUAGE sql",
                "COMMENT ON TABLE customer IS 'People who buy things'");

            PostgreDoc doc = new PostgreDoc(cs, 60, 0, 0, 50, 0, true, false, "pg_dump", DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Function | DocumentDetail.ForeignKey | DocumentDetail.ColumnDetails | DocumentDetail.ExtendedProperty | DocumentDetail.Constraint | DocumentDetail.Index, "none", null);
            XmlDocument xml = doc.GetXml();

            Assert.NotNull(xml.SelectSingleNode("/database/table[contains(@name,'customer')]/column[@name='name']"));
            Assert.NotNull(xml.SelectSingleNode("/database/table[contains(@name,'orders')]/column[@name='customer_id']"));
            Assert.NotNull(xml.SelectSingleNode("//*[contains(@name,'orders')]//*[contains(local-name(),'foreign') or contains(local-name(),'fk')]"));
            XmlNode view = xml.SelectSingleNode("/database/view[contains(@name,'big_orders')]");
            Assert.NotNull(view);
            Assert.Contains("total", view.InnerText);
            Assert.Contains("People who buy things", xml.OuterXml);
        }
    }
}
