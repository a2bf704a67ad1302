/*
 * Builds a single PostgreSQL COMMENT ON statement for a table, view or column, and names objects
 * by two or three dotted parts depending on their type. Unlike the DB2 and Oracle variants, it
 * keeps propName and decides both the display name and the SQL from objectType alone.
 */
using System;
using System.Collections.Generic;

namespace Syrenor.SqlSpec
{
    public class ExtendedPropertyPostgre : ExtendedPropertyBase
    {
        public ExtendedPropertyPostgre(string level0name, string level0type, string level1name, string level1type, string level2name, string level2type, string propName, string propValue)
            : base(level0name, level0type, level1name, level1type, level2name, level2type, propName, propValue)
        {
            this.UpdateDisplayName();
        }

        public override void UpdateDisplayName()
        {
            // COLUMN and PARAMETER entries show schema.parent.child, and all other types show
            // schema.object. Empty levels still produce their separators, so level-0 name public
            // with a null level-1 name gives "public.".
            switch (this.objectType)
            {
                case "COLUMN":
                case "PARAMETER":
                    this.objectDisplayName = String.Format("{0}.{1}.{2}", this.level0name, this.level1name, this.level2name);
                    break;

                default:
                    this.objectDisplayName = String.Format("{0}.{1}", this.level0name, this.level1name);
                    break;
            }
        }

        /// <returns>sql statement that updates the database</returns>
        public override List<string> GetUpdateQuery()
        {
            string query = null;

            // Each supported type maps to its own COMMENT ON form, with single quotes in the value
            // doubled. Any other type, such as PARAMETER, throws instead of producing SQL, so Save
            // fails for such an entry once it is dirty.
            switch (this.objectType)
            {
                case "COLUMN":
                    query = String.Format(@"COMMENT ON COLUMN {0}.{1}.{2} IS '{3}'", this.level0name, this.level1name, this.level2name, this.propValue.Replace("'", "''"));
                    break;

                case "TABLE":
                    query = String.Format(@"COMMENT ON TABLE {0}.{1} IS '{2}'", this.level0name, this.level1name, this.propValue.Replace("'", "''"));
                    break;

                case "VIEW":
                    query = String.Format(@"COMMENT ON VIEW {0}.{1} IS '{2}'", this.level0name, this.level1name, this.propValue.Replace("'", "''"));
                    break;

                default:
                    throw new InvalidOperationException("unknown objectType in ExtendedPropertyPostgre.GetUpdateQuery()");
            }

            return new List<string>(new string[] { query });
        }
    }
}
