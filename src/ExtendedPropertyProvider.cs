using System;
using System.Collections.Generic;
using System.Data;

namespace Syrenor.SqlSpec
{
    /// <summary>
    /// Reads the commentable objects of one database and writes changed comments back; one
    /// subclass per platform. The comment editor works only through these members.
    /// </summary>
    public abstract class ExtendedPropertyProvider
    {
        /// <summary>
        /// The objects read by the last FetchObjects, keyed by object type (TABLE, VIEW, ...).
        /// Null before the first fetch.
        /// </summary>
        public abstract Dictionary<string, List<ExtendedPropertyBase>> ExtendedProperties { get; }

        /// <summary>
        /// Returns an open connection to the database; the caller disposes of it.
        /// </summary>
        public abstract IDbConnection GetOpenConnection();

        /// <summary>
        /// Writes every dirty item of ExtendedProperties, children included, to the database.
        /// </summary>
        public abstract void Save();

        /// <summary>
        /// Reads the database's objects and their current comments into ExtendedProperties.
        /// </summary>
        public abstract void FetchObjects();
    }
}
