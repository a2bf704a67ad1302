/*
 * Holds one documentation comment for a database object addressed by up to three name/type levels,
 * and tracks whether it must be written back. Each instance can own children grouped by object
 * type, which forms a tree under a top-level object. Setting PropValue marks a node dirty. Save
 * then runs the statements that the subclass returns from GetUpdateQuery on the given connection,
 * clears the flag and recurses into every child, so a caller only needs to save the roots.
 * Subclasses supply the SQL and may change how the display name is built.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Syrenor.SqlSpec
{
    public abstract class ExtendedPropertyBase
    {
        /// <summary>
        /// Stays null until the first AddChild. Keys are the type strings passed there, and each
        /// list keeps its children in insertion order.
        /// </summary>
        protected Dictionary<string, List<ExtendedPropertyBase>> children;
        /// <summary>
        /// False after construction, so values loaded from the database are not written back
        /// unchanged. PropValue sets it, and Save clears it only after all of this node's
        /// statements succeed.
        /// </summary>
        protected bool dirty;
        protected string propName;
        protected string propValue;
        protected string objectDisplayName;
        protected string objectType;
        protected string objectName;
        protected string level0type;
        protected string level0name;
        protected string level1type;
        protected string level1name;
        protected string level2type;
        protected string level2name;

        public ExtendedPropertyBase(string level0name, string level0type, string level1name, string level1type, string level2name, string level2type, string propName, string propValue)
        {
            this.level0name = level0name;
            this.level0type = level0type;
            this.level1name = level1name;
            this.level1type = level1type;
            this.level2name = level2name;
            this.level2type = level2type;
            this.propName = propName;
            this.propValue = propValue;
            this.dirty = false;

            // Type and name come from the deepest level whose value is non-empty. Types SCHEMA,
            // TABLE and COLUMN give COLUMN, while a null level2type with level1type TABLE gives
            // TABLE. Types and names are picked independently, so they can come from different
            // levels.
            this.objectType = !String.IsNullOrEmpty(level2type) ? level2type : (!String.IsNullOrEmpty(level1type) ? level1type : level0type);
            this.objectName = !String.IsNullOrEmpty(level2name) ? level2name : (!String.IsNullOrEmpty(level1name) ? level1name : level0name);
            // This is a virtual call, so a subclass override runs here before the subclass
            // constructor body and sees only the base fields.
            this.UpdateDisplayName();
        }

        public Dictionary<string, List<ExtendedPropertyBase>> Children
        {
            get { return this.children; }
        }

        /// <summary>
        /// Groups the child under its own ObjectType, which is its deepest non-empty level type
        /// unless the setter changed it.
        /// </summary>
        public virtual void AddChild(ExtendedPropertyBase child)
        {
            this.AddChild(child, child.ObjectType);
        }

        /// <summary>
        /// The dictionary and the list for childType are created on demand. Adding the same child
        /// twice keeps both entries.
        /// </summary>
        public virtual void AddChild(ExtendedPropertyBase child, string childType)
        {
            if (this.children == null)
            {
                this.children = new Dictionary<string, List<ExtendedPropertyBase>>();
            }

            if (!this.children.ContainsKey(childType))
            {
                this.children.Add(childType, new List<ExtendedPropertyBase>());
            }

            this.children[childType].Add(child);
        }

        public virtual string ObjectDisplayName
        {
            get { return this.objectDisplayName; }
        }

        public virtual string ObjectType
        {
            get { return this.objectType; }
            set { this.objectType = value; }
        }

        public virtual string ObjectName
        {
            get { return this.objectName; }
            set { this.objectName = value; }
        }

        public virtual string LevelZeroName
        {
            get { return this.level0name; }
            set { this.level0name = value; }
        }

        public virtual string LevelZeroType
        {
            get { return this.level0type; }
            set { this.level0type = value; }
        }

        public virtual string LevelOneName
        {
            get { return this.level1name; }
            set { this.level1name = value; }
        }

        public virtual string LevelOneType
        {
            get { return this.level1type; }
            set { this.level1type = value; }
        }

        public virtual string LevelTwoName
        {
            get { return this.level2name; }
            set { this.level2name = value; }
        }

        public virtual string LevelTwoType
        {
            get { return this.level2type; }
            set { this.level2type = value; }
        }

        public virtual string PropName
        {
            get { return this.propName; }
            set { this.propName = value; }
        }

        // mess with the value (like adding "...doc coming soon...) and we set the dirty flag, 
        // indicating that it needs to be written to the database on Save()
        public virtual string PropValue
        {
            get { return this.propValue; }
            set 
            {
                this.propValue = value;
                this.dirty = true; 
            }
        }

        // needs write?
        public virtual bool Dirty
        {
            get { return this.dirty; }
            set { this.dirty = value; }
        }

        /// <summary>
        /// Names are joined only while the levels are contiguous from level 0. Names a, b, c give
        /// a.b.c; a, null, c gives just a; a missing level-0 name gives an empty string even if
        /// deeper names exist.
        /// </summary>
        public virtual void UpdateDisplayName()
        {
            if(!String.IsNullOrEmpty(level0name) && !String.IsNullOrEmpty(level1name) && !String.IsNullOrEmpty(level2name))
            {
                this.objectDisplayName = String.Format("{0}.{1}.{2}", level0name, level1name, level2name);
            }
            else if(!String.IsNullOrEmpty(level0name) && !String.IsNullOrEmpty(level1name))
            {
                this.objectDisplayName = String.Format("{0}.{1}", level0name, level1name);
            }
            else if(!String.IsNullOrEmpty(level0name))
            {
                this.objectDisplayName = level0name;
            }
            else
            {
                this.objectDisplayName = String.Empty;
            }
        }

        /// <summary>
        /// get stored query from impl class and run it against the database to set the comments
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public virtual void Save(IDbConnection connection)
        {
            // A clean node issues no SQL but still falls through to save its children.
            if (this.dirty)
            {
                // One command object is reused for every statement this node returns, and the
                // statements run in list order.
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    List<string> queries = this.GetUpdateQuery();
                    foreach (string query in queries)
                    {
                        cmd.CommandText = query;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // Wraps the provider error together with the failing statement text.
                            // Dirty stays true, and the remaining statements and all children are
                            // left unsaved.
                            throw new ApplicationException(String.Format("failed to add/update comment. query:\r\n{0}", query), ex);
                        }
                    }
                }

                // Cleared only after every statement has run without throwing.
                this.dirty = false;
            }

            // Children are saved even when this node is clean, which is why saving only the roots
            // reaches every dirty descendant.
            if (this.children != null)
            {
                foreach (List<ExtendedPropertyBase> list in this.children.Values)
                {
                    foreach (ExtendedPropertyBase ep in list)
                    {
                        ep.Save(connection);
                    }
                }
            }
        }

        /// <summary>
        /// update the db to add or change the comments
        /// </summary>
        /// <returns>each implementing class must provide a db-specific update query</returns>
        public abstract List<string> GetUpdateQuery();
    }
}
