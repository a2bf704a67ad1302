/*
 * Holds one Informix extended property row and builds the SQL statements that replace that row in
 * the property table.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace Syrenor.SqlSpec
{
    public class ExtendedPropertyInformix : ExtendedPropertyTableBased
    {
        public ExtendedPropertyInformix(string level0name, string level0type, string level1name, string level1type, string level2name, string level2type, string propName, string propValue)
            : base(level0name, level0type, level1name, level1type, level2name, level2type, propName, propValue)
        {

        }

        public override List<string> GetUpdateQuery()
        {
            // NVL turns stored NULL levels into empty strings, so a row saved with NULL levels
            // still matches an entry whose levels are null or empty; PropName needs no NVL because
            // its column is not null.
            string delete = FormatQuery("delete from {0} where NVL(LevelZeroName,'')='{1}' and NVL(LevelZeroType,'')='{2}' and NVL(LevelOneName,'')='{3}' and NVL(LevelOneType,'')='{4}' and NVL(LevelTwoName,'')='{5}' and NVL(LevelTwoType,'')='{6}' and PropName='{7}'");
            // Values are positional: {1}-{6} are the three level name and type pairs and {7}-{8}
            // are name and value, so their order must match the property table's column order.
            string insert = FormatQuery("insert into {0} values ('{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}')");

            // The delete comes first in the list so that running the statements in order replaces
            // the old row instead of adding a second one.
            return new List<string>(new string[] { delete, insert });
        }

        private string FormatQuery(string query)
        {
            // Single quotes are doubled so each value fits inside a SQL literal, e.g. O'Brien
            // becomes O''Brien; null levels become empty strings, while propName and propValue get
            // no null check.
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
