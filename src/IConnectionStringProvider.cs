/*
 * Exposes, for each database platform the wizard knows, the connection strings the user entered as
 * one string, with a separate char member holding the delimiter for splitting such lists. Readers
 * split a list on its delimiter to get the single entries. Nothing here parses or validates the
 * text, so an empty string simply means no entries were given.
 */
namespace Syrenor.SqlSpec
{
    /// <summary>
    /// The connections that the user entered in the wizard, each list joined by its delimiter.
    /// The browse dialogs and the object chooser read them through this interface.
    /// </summary>
    internal interface IConnectionStringProvider
    {
        string ReportServerUrls { get; }
        string SqlServerConnectionStrings { get; }
        string OracleConnectionStrings { get; }
        /// <summary>
        /// Has no delimiter member of its own in this interface, unlike each connection string
        /// list.
        /// </summary>
        string OracleSchemas { get; }
        string MySqlConnectionStrings { get; }
        string AsConnectionStrings { get; }
        string AccessConnectionStrings { get; }
        string DB2ConnectionStrings { get; }
        string PostgresqlConnectionStrings { get; }
        string PolyhedraConnectionStrings { get; }
        string InformixConnectionStrings { get; }
        string SybaseConnectionStrings { get; }
        string VistaDBConnectionStrings { get; }
        string SqlAnywhereConnectionStrings { get; }
        string RaimaConnectionStrings { get; }
        string TeradataConnectionStrings { get; }
        string SsisConnectionStrings { get; }
        string SsisSqlConnectionStrings { get; }
        /// <summary>
        /// A list of files, not connection strings; SsisFileDelimiter is the separate char for it.
        /// </summary>
        string SsisFiles { get; }
        string SQLiteConnectionStrings { get; }
        /// <summary>
        /// The delimiter members use their own spellings, such as MySQLDelimiter and
        /// AnalysisServerDelimiter, rather than the string members' names.
        /// </summary>
        char ReportServerDelimiter { get; }
        char SqlServerDelimiter { get; }
        char OracleDelimiter { get; }
        char MySQLDelimiter { get; }
        char AnalysisServerDelimiter { get; }
        char AccessDelimiter { get; }
        char DB2Delimiter { get; }
        char PostgreSQLDelimiter { get; }
        char PolyhedraDelimiter { get; }
        char InformixDelimiter { get; }
        char SybaseDelimiter { get; }
        char VistaDBDelimiter { get; }
        char SqlAnywhereDelimiter { get; }
        char RaimaDelimiter { get; }
        char TeradataDelimiter { get; }
        char SQLiteDelimiter { get; }
        char SsisDelimiter { get; }
        char SsisFileDelimiter { get; }
        char SsisSqlDelimiter { get; }
    }
}
