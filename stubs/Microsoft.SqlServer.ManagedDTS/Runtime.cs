// Stands in for the SSIS runtime (assembly Microsoft.SqlServer.ManagedDTS, namespace
// Microsoft.SqlServer.Dts.Runtime). Written from the callers in src/SchemaDocSSIS.cs.
// Application.LoadPackage really reads a .dtsx file, which is XML; the Package members read its
// package-level properties and SaveToXML gives the package back as XML. No Integration Services
// service or SQL Server package store is there, so the server calls throw.
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace Microsoft.SqlServer.Dts.Runtime
{
    #region Enums
    /// <summary>What a PackageInfo of a package store stands for.</summary>
    public enum DTSPackageInfoFlags
    {
        Folder = 1,
        Package = 2
    }

    /// <summary>How a package keeps its sensitive values; the numbers are those of the .dtsx files.</summary>
    public enum DTSProtectionLevel
    {
        DontSaveSensitive = 0,
        EncryptSensitiveWithUserKey = 1,
        EncryptSensitiveWithPassword = 2,
        EncryptAllWithUserKey = 3,
        EncryptAllWithPassword = 4,
        ServerStorage = 5
    }
    #endregion

    /// <summary>Receives the events of a load or save; only ever passed as null.</summary>
    public interface IDTSEvents { }

    #region PackageInfo
    /// <summary>A folder or package of a package store.</summary>
    public class PackageInfo
    {
        public DTSPackageInfoFlags Flags { get; internal set; }
        public string Name { get; internal set; }
        public string Folder { get; internal set; }
        public string Description { get; internal set; }
        public DateTime CreationDate { get; internal set; }
    }

    /// <summary>The folders and packages of one folder of a package store.</summary>
    public class PackageInfos : ReadOnlyCollectionBase { }
    #endregion

    #region Package
    /// <summary>
    /// A package read from its XML. The package-level properties are the DTS:Property children
    /// of the root DTS:Executable (or, in the later file format, its DTS: attributes).
    /// </summary>
    public class Package
    {
        private const string DtsNamespace = "www.microsoft.com/SqlServer/Dts";
        private XmlDocument xml;

        internal Package(XmlDocument xml)
        {
            this.xml = xml;
        }

        public string Name
        {
            get { return GetProperty("ObjectName"); }
        }

        public string Description
        {
            get { return GetProperty("Description"); }
        }

        public DateTime CreationDate
        {
            get
            {
                DateTime created;
                DateTime.TryParse(GetProperty("CreationDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out created);
                return created;
            }
        }

        public DTSProtectionLevel ProtectionLevel
        {
            get
            {
                string level = GetProperty("ProtectionLevel");
                return string.IsNullOrEmpty(level) ? DTSProtectionLevel.EncryptSensitiveWithUserKey : (DTSProtectionLevel)Enum.Parse(typeof(DTSProtectionLevel), level);
            }
            set
            {
                XmlElement property = GetPropertyElement("ProtectionLevel");
                if (property != null) property.InnerText = ((int)value).ToString();
                else xml.DocumentElement.SetAttribute("ProtectionLevel", DtsNamespace, ((int)value).ToString());
            }
        }

        /// <summary>Kept only; the stand-in decrypts nothing.</summary>
        public string PackagePassword { private get; set; }

        /// <summary>Gives the package as XML.</summary>
        public void SaveToXML(out string packageXml, IDTSEvents events)
        {
            packageXml = xml.OuterXml;
        }

        private XmlElement GetPropertyElement(string name)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                XmlElement property = node as XmlElement;
                if (property != null && property.LocalName == "Property" && property.NamespaceURI == DtsNamespace
                    && property.GetAttribute("Name", DtsNamespace) == name) return property;
            }
            return null;
        }

        private string GetProperty(string name)
        {
            XmlElement property = GetPropertyElement(name);
            if (property != null) return property.InnerText;
            return xml.DocumentElement.HasAttribute(name, DtsNamespace) ? xml.DocumentElement.GetAttribute(name, DtsNamespace) : null;
        }
    }
    #endregion

    #region Application
    /// <summary>Loads packages. Only files can be read here.</summary>
    public class Application
    {
        /// <summary>Reads a .dtsx file.</summary>
        public Package LoadPackage(string fileName, IDTSEvents events)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(fileName);
            if (xml.DocumentElement.LocalName != "Executable" || xml.DocumentElement.NamespaceURI != "www.microsoft.com/SqlServer/Dts")
                throw new XmlException(string.Format("{0} is not an Integration Services package.", fileName));
            return new Package(xml);
        }

        public void GetServerInfo(string server, out string serverVersion)
        {
            throw NoServer(server);
        }

        public PackageInfos GetDtsServerPackageInfos(string folder, string server)
        {
            throw NoServer(server);
        }

        public PackageInfos GetPackageInfos(string folder, string server, string serverUserName, string serverPassword)
        {
            throw NoServer(server);
        }

        public Package LoadFromDtsServer(string packagePath, string server, IDTSEvents events)
        {
            throw NoServer(server);
        }

        public Package LoadFromSqlServer(string packagePath, string server, string serverUserName, string serverPassword, IDTSEvents events)
        {
            throw NoServer(server);
        }

        private static Exception NoServer(string server)
        {
            return new NotSupportedException(string.Format("No Integration Services service or SQL Server package store can be reached on {0}: the SSIS runtime is not available on this system.", server));
        }
    }
    #endregion
}
