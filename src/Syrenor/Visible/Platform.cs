namespace Syrenor.Visible
{
    /// <summary>
    /// The kinds of source that can be documented. A name is used as it is in output folder
    /// names ("Platform.server.database"), in the exclusion list and in project files, which
    /// parse it back, so the names must not change.
    /// </summary>
    internal enum Platform
    {
        SqlServer,
        Oracle,
        MySQL,
        AnalysisServer,
        Access,
        DB2,
        PostgreSQL,
        Polyhedra,
        Informix,
        Sybase,
        VistaDB,
        SqlAnywhere,
        RaimaRdmServer,
        Teradata,
        SQLite,
        IntegrationServer,
        ReportServer
    }
}
