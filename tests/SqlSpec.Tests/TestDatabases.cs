using System;
using System.Data;
using System.Data.Odbc;
using System.IO;

namespace Syrenor.SqlSpec.Tests
{
    /// <summary>
    /// The local servers that the tests use, as .ci/run and the README's test command start them,
    /// and their folders. SQLSPEC_PG_* and SQLSPEC_MY_* point elsewhere when set.
    /// </summary>
    internal static class TestDatabases
    {
        internal static string PgHost { get { return Env("SQLSPEC_PG_HOST", "localhost"); } }
        internal static string PgUser { get { return Env("SQLSPEC_PG_USER", "sqlspec"); } }
        internal static string PgPassword { get { return Env("SQLSPEC_PG_PASSWORD", "sqlspec"); } }

        /// <summary>
        /// An ODBC connection string to a PostgreSQL database, in the form that
        /// ConnectionBrowserPostgreSQL builds.
        /// </summary>
        internal static string PgConnectionString(string database)
        {
            return string.Format("Driver={{PostgreSQL UNICODE}};Server={0};Port=5432;Database={1};Uid={2};Pwd={3};", PgHost, database, PgUser, PgPassword);
        }

        /// <summary>
        /// Creates (again) a PostgreSQL database and runs the given statements in it.
        /// </summary>
        internal static string CreatePgDatabase(string name, params string[] statements)
        {
            using (OdbcConnection c = new OdbcConnection(PgConnectionString("postgres")))
            {
                c.Open();
                Execute(c, "DROP DATABASE IF EXISTS " + name);
                Execute(c, "CREATE DATABASE " + name);
            }
            using (OdbcConnection c = new OdbcConnection(PgConnectionString(name)))
            {
                c.Open();
                Execute(c, statements);
            }
            return PgConnectionString(name);
        }

        /// <summary>Runs the statements one by one on an open connection.</summary>
        internal static void Execute(IDbConnection c, params string[] statements)
        {
            foreach (string sql in statements)
            {
                using (IDbCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// An empty folder of that name in the temp folder, made afresh.
        /// </summary>
        internal static string NewDirectory(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), name);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A folder of the repository (stubs, tests), found above the test binaries.
        /// </summary>
        internal static string RepositoryFolder(string name)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, name)))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, name);
        }

        private static string Env(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }
    }
}
