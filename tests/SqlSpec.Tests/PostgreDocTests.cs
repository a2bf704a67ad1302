/*
 * Builds a PostgreSQL database and asks PostgreDoc for its XML with a wide set of DocumentDetail
 * flags. The checks cover how each object appears: schema-qualified names, tables as xtype U,
 * views as xtype V with their SQL in view_definition, functions as procedure elements with xtype
 * FN, and foreign keys as constraint elements. A table comment becomes an attribute, and
 * dependencies are separate elements that include a materialized view's index.
 */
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
            string cs = TestDatabases.CreatePgDatabase("sqlspec_util_pgdoc",
                "CREATE TABLE customer (id int PRIMARY KEY, name varchar(40) NOT NULL)",
                "CREATE TABLE orders (id int PRIMARY KEY, customer_id int REFERENCES customer(id), total numeric(10,2))",
                "CREATE VIEW big_orders AS SELECT id, total FROM orders WHERE total > 100",
                "CREATE FUNCTION order_count() RETURNS bigint AS 'SELECT count(*) FROM orders' LANGUAGE sql",
                "COMMENT ON TABLE customer IS 'People who buy things'",
                "CREATE MATERIALIZED VIEW order_totals AS SELECT customer_id, sum(total) AS total FROM orders GROUP BY customer_id",
                "CREATE INDEX ix_order_totals ON order_totals (customer_id)");

            // The flags are combined with a bitwise OR, so each listed kind of detail is requested
            // and no other.
            PostgreDoc doc = new PostgreDoc(cs, 60, 0, 0, 50, 0, true, false, "pg_dump", DocumentDetail.Table | DocumentDetail.View | DocumentDetail.Function | DocumentDetail.ForeignKey | DocumentDetail.ColumnDetails | DocumentDetail.ExtendedProperty | DocumentDetail.Constraint | DocumentDetail.Index | DocumentDetail.Dependency, "none", null);
            XmlDocument xml = doc.GetXml();

            Assert.NotNull(xml.SelectSingleNode("/database/table[@xtype='U' and @name='public.customer']/column[@name='name']"));
            Assert.NotNull(xml.SelectSingleNode("/database/table[@xtype='U' and @name='public.orders']/column[@name='customer_id']"));
            Assert.NotNull(xml.SelectSingleNode("/database/table[@name='public.orders']/constraint[@isForeignKey='1' and @refTable='public.customer' and @colName='customer_id' and @refColumn='id']"));
            // A view is a table element with xtype V, and its SQL is in the view_definition
            // attribute.
            Assert.Contains("FROM orders", xml.SelectSingleNode("/database/table[@xtype='V' and @name='public.big_orders']/@view_definition").Value);
            Assert.NotNull(xml.SelectSingleNode("/database/procedure[@xtype='FN' and @name='public.order_count']"));
            // objName is the object used and dependentObjectName the one that uses it: the view
            // depends on orders.
            Assert.NotNull(xml.SelectSingleNode("/database/dependency[@objName='public.orders' and @dependentObjectName='public.big_orders' and @dependentObjectType='V']"));
            // COMMENT ON TABLE comes back as the table's comment attribute.
            Assert.Equal("People who buy things", xml.SelectSingleNode("/database/table[@name='public.customer']/@comment").Value);
            // A materialized view's index is a dependency too, and the other dependencies stay.
            Assert.NotNull(xml.SelectSingleNode("/database/dependency[@objName='public.order_totals' and @dependentObjectName='public.ix_order_totals']"));
        }
    }
}
