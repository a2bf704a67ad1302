/*
 * Produces a single DB2 COMMENT ON statement for either a table-level or a column-level comment,
 * and formats the display name as two or three dotted parts.
 */
using System;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
    public class ExtendedPropertyDB2 : ExtendedPropertyBase
    {
        private bool isColumnComment;

        public ExtendedPropertyDB2(string level0name, string level0type, string level1name, string level1type, string level2name, string level2type, string propValue)
            : base(level0name, level0type, level1name, level1type, level2name, level2type, null, propValue)
        {
            // Only a level-2 type of exactly COLUMN makes this a column comment. The base
            // constructor already ran this class's UpdateDisplayName while the flag was still
            // false, so the name is rebuilt once the flag is set.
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

            // objectType is the deepest non-empty level type, so the COLUMN form is chosen only
            // for column entries and every other type gets the TABLE form. Single quotes in the
            // value are doubled, so it's becomes 'it''s'.
            switch (this.objectType)
            {
                case "COLUMN":
                    query = String.Format(@"COMMENT ON COLUMN {0}.{1}.{2} IS '{3}'", this.level0name, this.level1name, this.level2name, this.propValue.Replace("'", "''"));
                    break;

                default:
                    query = String.Format(@"COMMENT ON TABLE {0}.{1} IS '{2}'", this.level0name, this.level1name, this.propValue.Replace("'", "''"));
                    break;
            }

            return new List<string>(new string[] { query });
        }
    }
}
