// Stands in for the Analysis Management Objects (assembly Microsoft.AnalysisServices, AMO).
// Written from the callers in src/AnalysisServerDoc.cs. No Analysis Services server can be
// reached here, so a Server can't be created (AnalysisServerDoc.IsAmoInstalled then says that AMO
// is missing, as it does where AMO is not installed); the object model is only declared.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Xml;

namespace Microsoft.AnalysisServices
{
    #region Enums
    /// <summary>Processing state of a processable object.</summary>
    public enum AnalysisState { Processed, PartiallyProcessed, Unprocessed }

    /// <summary>Edition of a server.</summary>
    public enum ServerEdition { Standard, Enterprise, Developer }
    #endregion

    #region Collections
    /// <summary>A collection of AMO objects; AnalysisServerDoc walks them as ICollection.</summary>
    public class AmoCollection<T> : Collection<T> where T : MajorObject { }

    /// <summary>The databases of a server, also found by name.</summary>
    public class DatabaseCollection : AmoCollection<Database>
    {
        public Database this[string name]
        {
            get
            {
                foreach (Database db in this)
                    if (string.Compare(db.Name, name, true) == 0) return db;
                return null;
            }
        }
    }
    #endregion

    #region Base types
    /// <summary>A part of the object model, held by its parent.</summary>
    public abstract class ModelComponent
    {
        public ModelComponent Parent { get; }
    }

    /// <summary>A part of the object model that has a name.</summary>
    public abstract class NamedComponent : ModelComponent
    {
        public string Name { get; set; }
    }

    /// <summary>An object that is scripted and has dependents and references.</summary>
    public abstract class MajorObject : NamedComponent
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public DateTime CreatedTimestamp { get; }
        public DateTime LastSchemaUpdate { get; }
        public bool IsLoaded { get; }

        /// <summary>Adds the objects that depend on this one (none here) to the table.</summary>
        public Hashtable GetDependents(Hashtable dependents)
        {
            return dependents;
        }

        /// <summary>Adds the objects this one refers to (none here) to the table.</summary>
        public Hashtable GetReferences(Hashtable references, bool forMajorChildrenAlso)
        {
            return references;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>An object that can be processed.</summary>
    public interface IProcessable
    {
        DateTime LastProcessed { get; }
        AnalysisState State { get; }
    }

    /// <summary>A major object that can be processed.</summary>
    public abstract class ProcessableMajorObject : MajorObject, IProcessable
    {
        public DateTime LastProcessed { get; }
        public AnalysisState State { get; }
    }
    #endregion

    #region Server
    /// <summary>The parts of a connection string that name the server, instance and catalog.</summary>
    public class ConnectionInfo
    {
        public string Server { get; set; }
        public string InstanceName { get; set; }
        public string Catalog { get; set; }
    }

    /// <summary>An Analysis Services server. None can be reached here.</summary>
    public class Server : MajorObject, IDisposable
    {
        private const string NoServer = "No Analysis Services server can be reached: Analysis Management Objects (AMO) are not available on this system.";

        public Server()
        {
            throw new NotSupportedException(NoServer);
        }

        public DatabaseCollection Databases { get; } = new DatabaseCollection();
        public ConnectionInfo ConnectionInfo { get; } = new ConnectionInfo();
        public ServerEdition Edition { get; }
        public string ProductLevel { get; }
        public string ProductName { get; }
        public string Version { get; }

        public void Connect(string connectionString)
        {
            throw new NotSupportedException(NoServer);
        }

        public void Dispose() { }
    }
    #endregion

    #region Database objects
    public class Database : ProcessableMajorObject, IDisposable
    {
        public long EstimatedSize { get; }
        public AmoCollection<DataSourceView> DataSourceViews { get; } = new AmoCollection<DataSourceView>();
        public AmoCollection<Cube> Cubes { get; } = new AmoCollection<Cube>();
        public AmoCollection<Dimension> Dimensions { get; } = new AmoCollection<Dimension>();
        public AmoCollection<DataSource> DataSources { get; } = new AmoCollection<DataSource>();
        public AmoCollection<Assembly> Assemblies { get; } = new AmoCollection<Assembly>();
        public AmoCollection<DatabasePermission> DatabasePermissions { get; } = new AmoCollection<DatabasePermission>();
        public AmoCollection<MiningStructure> MiningStructures { get; } = new AmoCollection<MiningStructure>();

        public void Dispose() { }
    }

    public class Cube : ProcessableMajorObject
    {
        public long EstimatedRows { get; }
    }

    public class MeasureGroup : ProcessableMajorObject
    {
        public long EstimatedRows { get; }
        public long EstimatedSize { get; }
        public new Cube Parent { get; }
    }

    public class CubePermission : MajorObject
    {
        public new Cube Parent { get; }
    }

    public class DataSourceView : MajorObject
    {
        public DataSet Schema { get; } = new DataSet();
    }

    public class Dimension : ProcessableMajorObject { }
    public class DataSource : MajorObject { }
    public class Assembly : MajorObject { }
    public class DatabasePermission : MajorObject { }
    public class MiningStructure : ProcessableMajorObject { }
    #endregion

    #region Scripter
    /// <summary>Writes the XMLA create script of objects; it needs the server's definitions.</summary>
    public class Scripter
    {
        public void ScriptCreate(MajorObject[] objects, XmlWriter writer, bool includeDependentObjects)
        {
            throw new NotSupportedException("Analysis Services objects can't be scripted: Analysis Management Objects (AMO) are not available on this system.");
        }
    }
    #endregion
}
