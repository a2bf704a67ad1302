/*
 * Plain mutable holder pairing a name with a long size, with no logic beyond its two properties.
 */
#region Using directives


#endregion

namespace Syrenor.SqlSpec
{
    class LabelAndValue
    {
        private string name;
        private long size;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public long Size
        {
            get { return size; }
            set { size = value; }
        }
    }
}
