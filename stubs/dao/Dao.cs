// Stands in for the DAO COM interop assembly (namespace dao: the Jet/ACE database engine).
// Written from the callers in src/AccessDoaDoc.cs. The Access database engine can't be had
// here, so DBEngineClass.CreateWorkspace throws; the rest only declares what the callers read.
using System;
using System.Collections;

namespace dao
{
    #region Enums
    /// <summary>Field and parameter data type codes.</summary>
    public enum DataTypeEnum
    {
        dbBoolean = 1, dbByte = 2, dbInteger = 3, dbLong = 4, dbCurrency = 5, dbSingle = 6,
        dbDouble = 7, dbDate = 8, dbBinary = 9, dbText = 10, dbLongBinary = 11, dbMemo = 12,
        dbGUID = 15, dbBigInt = 16, dbVarBinary = 17, dbChar = 18, dbNumeric = 19, dbDecimal = 20,
        dbFloat = 21, dbTime = 22, dbTimeStamp = 23
    }

    /// <summary>Bits of _Field.Attributes.</summary>
    public enum FieldAttributeEnum
    {
        dbFixedField = 1, dbDescending = 1, dbVariableField = 2, dbAutoIncrField = 16,
        dbUpdatableField = 32, dbSystemField = 8192, dbHyperlinkField = 32768
    }

    /// <summary>Bits of Relation.Attributes.</summary>
    public enum RelationAttributeEnum
    {
        dbRelationUnique = 1, dbRelationDontEnforce = 2, dbRelationInherited = 4,
        dbRelationUpdateCascade = 256, dbRelationDeleteCascade = 4096,
        dbRelationLeft = 0x1000000, dbRelationRight = 0x2000000
    }

    /// <summary>Workspace types.</summary>
    public enum WorkspaceTypeEnum
    {
        dbUseJet = 2
    }
    #endregion

    #region Collections
    public interface Property { object Value { get; set; } }
    public interface Properties : IEnumerable { Property this[object Item] { get; } }
    public interface Fields : IEnumerable { }
    public interface Indexes : IEnumerable { }
    public interface QueryDefs : IEnumerable { }
    public interface TableDefs : IEnumerable { }
    public interface Relations : IEnumerable { }
    public interface Parameters : IEnumerable { }
    #endregion

    #region Objects
    public interface DBEngine
    {
        Workspace CreateWorkspace(string Name, string UserName, string Password, object UseType);
    }

    public interface Workspace
    {
        Database OpenDatabase(string Name, object Options, object ReadOnly, object Connect);
        void Close();
    }

    public interface Database
    {
        string Name { get; }
        string Version { get; }
        QueryDefs QueryDefs { get; }
        TableDefs TableDefs { get; }
        Relations Relations { get; }
        void Close();
    }

    public interface _TableDef
    {
        string Name { get; }
        DateTime DateCreated { get; }
        DateTime LastUpdated { get; }
        bool Updatable { get; }
        int RecordCount { get; }
        string Connect { get; }
        string SourceTableName { get; }
        string ValidationRule { get; }
        string ValidationText { get; }
        Properties Properties { get; }
        Fields Fields { get; }
        Indexes Indexes { get; }
    }
    public interface TableDef : _TableDef { }

    public interface _Field
    {
        string Name { get; }
        short Type { get; }
        int Size { get; }
        object CollatingOrder { get; }
        short OrdinalPosition { get; }
        string SourceField { get; }
        string SourceTable { get; }
        bool AllowZeroLength { get; }
        bool Required { get; }
        string ValidationRule { get; }
        string ValidationText { get; }
        object DefaultValue { get; }
        bool DataUpdatable { get; }
        int Attributes { get; }
        string ForeignName { get; }
        Properties Properties { get; }
    }
    public interface Field : _Field { }

    public interface _Index
    {
        string Name { get; }
        bool Clustered { get; }
        int DistinctCount { get; }
        bool Foreign { get; }
        bool Unique { get; }
        bool IgnoreNulls { get; }
        bool Primary { get; }
    }
    public interface Index : _Index { }

    public interface _QueryDef
    {
        string Name { get; }
        string Connect { get; }
        DateTime DateCreated { get; }
        DateTime LastUpdated { get; }
        bool Updatable { get; }
        short Type { get; }
        string SQL { get; }
        Properties Properties { get; }
        Fields Fields { get; }
        Parameters Parameters { get; }
    }
    public interface QueryDef : _QueryDef { }

    public interface Parameter
    {
        string Name { get; }
        short Type { get; }
    }

    public interface Relation
    {
        string Name { get; }
        string Table { get; }
        string ForeignTable { get; }
        int Attributes { get; }
        Fields Fields { get; }
    }
    #endregion

    #region DBEngineClass
    /// <summary>
    /// The creatable engine. No Access database engine is there, so opening a workspace fails.
    /// </summary>
    public class DBEngineClass : DBEngine
    {
        /// <summary>
        /// Unlike the real DAO engine, which opens a Jet workspace for the given user, this stub
        /// always throws NotSupportedException, so callers can never reach a Workspace, Database or
        /// any of the interfaces above.
        /// </summary>
        public Workspace CreateWorkspace(string Name, string UserName, string Password, object UseType)
        {
            throw new NotSupportedException("The Access database engine (DAO) is not available on this system.");
        }
    }
    #endregion
}
