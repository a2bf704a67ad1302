/*
 * Produces a single Oracle COMMENT ON statement for a table-level or column-level comment, and
 * formats the display name as schema.object or schema.object.column.
 */
using System;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
    public class ExtendedPropertyOracle : ExtendedPropertyBase
    {
        private bool isColumnComment;

        public ExtendedPropertyOracle(string level0name, string level0type, string level1name, string level1type, string level2name, string level2type, string propValue)
            : base(level0name, level0type, level1name, level1type, level2name, level2type, null, propValue)
        {
            // A column comment is recognised only by a level-2 type of exactly COLUMN. The base
            // constructor already called the override while this flag was false, so the display
            // name is recomputed here.
            this.isColumnComment = level2type == "COLUMN";
            this.UpdateDisplayName();
        }

        public override void UpdateDisplayName()
        {
            this.objectDisplayName = isColumnComment ? String.Format("{0}.{1}.{2}", this.level0name, this.level1name, this.level2name) : String.Format("{0}.{1}", this.level0name, this.level1name);
        }

        /// <returns>sql statement that updates the database</returns>
        public override List<string> GetUpdateQuery()
        {
            string query = null;

            // Any type other than COLUMN falls to the TABLE form. The value is embedded as a
            // string literal with each single quote doubled, e.g. it's becomes 'it''s'.
            switch (this.objectType)
            {
                case "COLUMN":
                    query = String.Format(@"COMMENT ON COLUMN {0}.{1}.{2} IS '{3}'", this.level0name, this.level1name, this.level2name, this.propValue.Replace("'", "''"));
                    break;

                default: //oracle supports table, materialized view and view comments using the same syntax
                    query = String.Format(@"COMMENT ON TABLE {0}.{1} IS '{2}'", this.level0name, this.level1name, this.propValue.Replace("'", "''"));
                    break;
            }

            return new List<string>(new string[] { query });
        }
    }
}
