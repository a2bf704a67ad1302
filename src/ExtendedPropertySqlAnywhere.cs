/*
 * Holds one SQL Anywhere extended property row and builds the SQL statements that replace that row
 * in the property table.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Syrenor.SqlSpec
{
    public class ExtendedPropertySqlAnywhere : ExtendedPropertyTableBased
    {
        public ExtendedPropertySqlAnywhere(string level0name, string level0type, string level1name, string level1type, string level2name, string level2type, string propName, string propValue)
            : base(level0name, level0type, level1name, level1type, level2name, level2type, propName, propValue)
        {

        }

        public override List<string> GetUpdateQuery()
        {
            // coalesce lets stored NULL levels match empty strings, so a row keyed with NULL
            // levels is still found for an entry whose levels are null or empty; PropName is not
            // null and is compared directly.
            string delete = FormatQuery("delete from {0} where coalesce(LevelZeroName,'')='{1}' and coalesce(LevelZeroType,'')='{2}' and coalesce(LevelOneName,'')='{3}' and coalesce(LevelOneType,'')='{4}' and coalesce(LevelTwoName,'')='{5}' and coalesce(LevelTwoType,'')='{6}' and PropName='{7}'");
            // Values go in by position, three level name and type pairs then name and value, so
            // the table's column order must match the one in the provider's DDL.
            string insert = FormatQuery("insert into {0} values ('{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}')");

            // The delete must run before the insert; together they replace the row with the same
            // key and property name instead of adding another.
            return new List<string>(new string[] { delete, insert });
        }

        private string FormatQuery(string query)
        {
            // Single quotes in every value are doubled so they stay inside SQL literals, e.g.
            // O'Neil becomes O''Neil; null levels become empty strings, while propName and
            // propValue are used as given.
            string ret = string.Format(query,
                extendePropertyTableName.Replace("'", "''"),
                string.IsNullOrEmpty(level0name) ? "" : level0name.Replace("'", "''"),
                string.IsNullOrEmpty(level0type) ? "" : level0type.Replace("'", "''"),
                string.IsNullOrEmpty(level1name) ? "" : level1name.Replace("'", "''"),
                string.IsNullOrEmpty(level1type) ? "" : level1type.Replace("'", "''"),
                string.IsNullOrEmpty(level2name) ? "" : level2name.Replace("'", "''"),
                string.IsNullOrEmpty(level2type) ? "" : level2type.Replace("'", "''"),
                propName.Replace("'", "''"),
                propValue.Replace("'", "''"));

            return ret;
        }
    }
}
