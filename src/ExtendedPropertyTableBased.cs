/*
 * Shared base for platforms that keep comments in a table of their own, whose name a static field
 * provides. Display names here leave out the level-0 part.
 */
using System;

namespace Syrenor.SqlSpec
{
    public abstract class ExtendedPropertyTableBased : ExtendedPropertyBase
    {
        protected static string extendePropertyTableName = "zzz_object_comments";
        public static string ExtendePropertyTableName
        {
            get { return ExtendedPropertyTableBased.extendePropertyTableName; }
        }

        protected bool isLevelTwoComment;

        public ExtendedPropertyTableBased(string level0name, string level0type, string level1name, string level1type, string level2name, string level2type, string propName, string propValue)
            : base(level0name, level0type, level1name, level1type, level2name, level2type, propName, propValue)
        {
            // COLUMN and INDEX at level 2 count as child comments. The base constructor already
            // called the override before this flag existed, so the name is rebuilt here.
            this.isLevelTwoComment = level2type == "COLUMN" || level2type == "INDEX";
            this.UpdateDisplayName();
        }

        public override void UpdateDisplayName()
        {
            // Child comments show parent.child, e.g. Orders.Id. Other objects show only their
            // level-1 name.
            this.objectDisplayName = this.isLevelTwoComment ? String.Format("{0}.{1}", this.level1name, this.level2name) : this.level1name;
        }
    }
}
