// Stand-in for System.Data.SQLite.SQLiteConnection (the System.Data.SQLite provider can't be had
// for Mono on Linux): a connection that hands every call on to Mono.Data.Sqlite, with the schema
// collections that SqliteDoc asks for.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnection : DbConnection
    {
        private readonly SqliteConnection inner;

        public SQLiteConnection(string connectionString)
        {
            inner = new SqliteConnection(connectionString);
        }

        public override string ConnectionString
        {
            get { return inner.ConnectionString; }
            set { inner.ConnectionString = value; }
        }

        public override string Database { get { return inner.Database; } }
        public override string DataSource { get { return inner.DataSource; } }
        public override string ServerVersion { get { return inner.ServerVersion; } }
        public override ConnectionState State { get { return inner.State; } }

        public override void ChangeDatabase(string databaseName) { inner.ChangeDatabase(databaseName); }
        public override void Open() { inner.Open(); }
        public override void Close() { inner.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return inner.CreateCommand();
        }

        /// <summary>
        /// The collections that SqliteDoc names: TABLECOLUMNS are the columns of the tables, and
        /// every other name is a collection of Mono.Data.Sqlite's own.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            if (string.Equals(collectionName, "TABLECOLUMNS", StringComparison.OrdinalIgnoreCase))
                collectionName = "COLUMNS";
            return inner.GetSchema(collectionName, restrictionValues);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
