using System;

namespace Syrenor.Visible
{
    /// <summary>
    /// What a documenter fetches and the pages show. The names are written to project files as
    /// Document&lt;Name&gt; elements and the mask is stored in the registry as a number, so
    /// neither a name nor a bit may change. The Unused bits are reserved and skipped wherever
    /// the flags are listed.
    /// </summary>
    [Flags]
    internal enum DocumentDetail : ulong
    {
        None = 0,
        Assembly = 1UL << 0,
        AsymmetricKey = 1UL << 1,
        Certificate = 1UL << 2,
        ColumnDetails = 1UL << 3,
        Constraint = 1UL << 4,
        Cube = 1UL << 5,
        DatabaseProperty = 1UL << 6,
        DataSource = 1UL << 7,
        DataSourceView = 1UL << 8,
        Default = 1UL << 9,
        Dependency = 1UL << 10,
        Dimension = 1UL << 11,
        Domain = 1UL << 12,
        Endpoint = 1UL << 13,
        ForeignKey = 1UL << 14,
        Function = 1UL << 15,
        Index = 1UL << 16,
        Job = 1UL << 17,
        Login = 1UL << 18,
        MaterializedView = 1UL << 19,
        MiningStructure = 1UL << 20,
        Package = 1UL << 21,
        Permission = 1UL << 22,
        Procedure = 1UL << 23,
        Role = 1UL << 24,
        Rule = 1UL << 25,
        Schema = 1UL << 26,
        Sequence = 1UL << 27,
        ServerProperty = 1UL << 28,
        Statistic = 1UL << 29,
        SymmetricKey = 1UL << 30,
        Synonym = 1UL << 31,
        Table = 1UL << 32,
        TableUsage = 1UL << 33,
        Trigger = 1UL << 34,
        User = 1UL << 35,
        UserDefinedType = 1UL << 36,
        View = 1UL << 37,
        XmlSchemaCollection = 1UL << 38,
        Fulltext = 1UL << 39,
        Partition = 1UL << 40,
        Policy = 1UL << 41,
        ExtendedProperty = 1UL << 42,
        SystemObject = 1UL << 43,
        HiddenObject = 1UL << 44,
        DDL = 1UL << 45,
        ColumnDependency = 1UL << 46,
        ObjectSize = 1UL << 47,
        CreatedModified = 1UL << 48,
        CrossServerDependency = 1UL << 49,
        CrossDatabaseDependency = 1UL << 50,
        SchemaDependency = 1UL << 51,
        ColumnOverview = 1UL << 52,
        ParameterOverview = 1UL << 53,
        ObjectProperties = 1UL << 54,
        ParseDdlForDependency = 1UL << 55,
        Report = 1UL << 56,
        Usage = 1UL << 57,
        Wmi = 1UL << 58,
        Message = 1UL << 59,
        Unused1 = 1UL << 60,
        Unused2 = 1UL << 61,
        Unused3 = 1UL << 62,
        Unused4 = 1UL << 63
    }
}
