/*
 * Writes one SQL Server extended property for an object addressed by up to three levels, as a
 * single batch. The batch updates the property when the listing function already returns it and
 * adds it otherwise.
 */
using System;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
    public class ExtendedPropertySqlServer : ExtendedPropertyBase
    {
        // sql statement template for updating and/or adding an extended property.
        // see http://msdn.microsoft.com/en-us/library/ms180047%28SQL.90%29.aspx for details.
        // note: the docs are confusing.
        private const string updateQuery = @"
if exists (select * from ::fn_listextendedproperty ('{0}',{1},{2},{3},{4},{5},{6}))
begin
    exec sp_updateextendedproperty 
         @name='{0}'
        ,@value=N'{7}'
        ,@level0type={1}
        ,@level0name={2}
        ,@level1type={3}
        ,@level1name={4}
        ,@level2type={5}
        ,@level2name={6} 
end
else
begin
    exec sp_addextendedproperty 
         @name='{0}'
        ,@value=N'{7}'
        ,@level0type={1}
        ,@level0name={2}
        ,@level1type={3}
        ,@level1name={4}
        ,@level2type={5}
        ,@level2name={6} 
end";
        private int majorVersion;

        public ExtendedPropertySqlServer(string level0name, string level0type, string level1name, string level1type, string level2name, string level2type, string propName, string propValue, int majorVersion)
            : base(level0name, level0type, level1name, level1type, level2name, level2type, propName, propValue)
        {
            this.majorVersion = majorVersion;
        }

        /// <summary>
        /// Fills the template as follows: {0} is the property name, {1} to {6} are the level types
        /// and names as quoted literals or NULL, and {7} is the value inside an N'' Unicode
        /// literal. Empty levels become NULL, and a level-0 type of DATABASE nulls both level-0
        /// arguments so the property attaches to the database itself. Quotes are doubled, so SCHEMA
        /// and dbo become 'SCHEMA' and 'dbo', and it's becomes N'it''s'. The same arguments feed
        /// the existence check and both procedure calls.
        /// </summary>
        public override List<string> GetUpdateQuery()
        {
            string sql = String.Format(updateQuery, String.IsNullOrEmpty(this.propName) ? this.propName : this.propName.Replace("'", "''"),
                String.IsNullOrEmpty(this.level0type) || this.level0type == "DATABASE" ? "NULL" : "'" + this.level0type.Replace("'", "''") + "'", 
                String.IsNullOrEmpty(this.level0name) || this.level0type == "DATABASE" ? "NULL" : "'" + this.level0name.Replace("'", "''") + "'", 
                String.IsNullOrEmpty(this.level1type) ? "NULL" : "'" + this.level1type.Replace("'", "''") + "'", 
                String.IsNullOrEmpty(this.level1name) ? "NULL" : "'" + this.level1name.Replace("'", "''") + "'", 
                String.IsNullOrEmpty(this.level2type) ? "NULL" : "'" + this.level2type.Replace("'", "''") + "'", 
                String.IsNullOrEmpty(this.level2name) ? "NULL" : "'" + this.level2name.Replace("'", "''") + "'", 
                String.IsNullOrEmpty(this.propValue) ? String.Empty : this.propValue.Replace("'", "''"));

            return new List<String>(new string[]{ sql });
        }
    }
}
