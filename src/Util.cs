using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Syrenor.Visible;

namespace Syrenor.SqlSpec
{
    internal static class Util
    {
        internal static XmlDocument configXML;
        internal static string databaseName;
        internal static string serverName;
        internal static void AddAttributes(IDataReader reader, XmlElement element, int fieldCount)
        {
            throw new NotImplementedException();
        }

        internal static bool AddDependency(XmlDocument xml, string name, string xtype, string depName, string depType, Platform platform)
        {
            throw new NotImplementedException();
        }

        internal static void AddDependency(XmlDocument xml, Platform platform, string server, string database, string name, string xtype, Platform depPlatform, string depServer, string depDatabase, string depName, string depXtype)
        {
            throw new NotImplementedException();
        }

        internal static void AddDependency(XmlDocument xml, Platform platform, string server, string database, string id, string name, string xtype, Platform depPlatform, string depServer, string depDatabase, string depId, string depName, string depXtype)
        {
            throw new NotImplementedException();
        }

        internal static void AddExtendedProperty(XmlDocument xml, string value, string objName, string xtype)
        {
            throw new NotImplementedException();
        }

        internal static void AddExtendedProperty(XmlDocument xml, string value, string objName, string objType, string parentName)
        {
            throw new NotImplementedException();
        }

        internal static void AddExtendedProperty(XmlDocument xml, string value, string objName, string objType, string parentName, string propName)
        {
            throw new NotImplementedException();
        }

        internal static void AssociateWithSsproj()
        {
            throw new NotImplementedException();
        }

        internal static string CleanConnectionString(string connectionString)
        {
            throw new NotImplementedException();
        }

        internal static string CleanConnectionString(string connectionString, string encryptionKey, bool encrypt)
        {
            throw new NotImplementedException();
        }

        internal static void CreateToolTip(IContainer container, Control control, string text)
        {
            throw new NotImplementedException();
        }

        internal static void DeleteFile(string path)
        {
            throw new NotImplementedException();
        }

        internal static string EscapeStringForRegex(string s)
        {
            throw new NotImplementedException();
        }

        internal static void ExtractFileResourceToFileSystem(string resourceName, string fileName, string directory)
        {
            throw new NotImplementedException();
        }

        internal static void FetchDependenciesUsingRegularExpressions(XmlDocument xml, Dictionary<string, string> xpaths, Platform platform)
        {
            throw new NotImplementedException();
        }

        internal static string FixLocalServerName(string serverName)
        {
            throw new NotImplementedException();
        }

        internal static string FixStringForXml(string s)
        {
            throw new NotImplementedException();
        }

        internal static string FixStringForXpathAttribute(string s)
        {
            throw new NotImplementedException();
        }

        internal static string FixUpFileName(string fileName)
        {
            throw new NotImplementedException();
        }

        internal static string FixUpFileName(string fileName, string replacement)
        {
            throw new NotImplementedException();
        }

        internal static List<DatabaseObject> GetAllObjects(IConnectionStringProvider provider)
        {
            throw new NotImplementedException();
        }

        internal static void GetCell(XmlElement element, string attributeName, IDataReader reader, string columnName)
        {
            throw new NotImplementedException();
        }

        internal static string GetColorFromXtype(string xtype)
        {
            throw new NotImplementedException();
        }

        internal static bool GetDetail(DocumentDetail detail, DocumentDetail flag)
        {
            throw new NotImplementedException();
        }

        internal static string GetExceptionMessage(Exception e)
        {
            throw new NotImplementedException();
        }

        internal static string GetExceptionMessage(string message, Exception e)
        {
            throw new NotImplementedException();
        }

        internal static XmlDocument GetExclusionListAsXml(List<DatabaseObject> excluded)
        {
            throw new NotImplementedException();
        }

        internal static string GetFilePrefixFromXtype(string xtype)
        {
            throw new NotImplementedException();
        }

        internal static string GetFriendlyNameForPlatform(Platform platform)
        {
            throw new NotImplementedException();
        }

        internal static string GetFriendlyNameFromXtype(string xtype)
        {
            throw new NotImplementedException();
        }

        internal static string GetFullPath(string fileName)
        {
            throw new NotImplementedException();
        }

        internal static string GetGraphVizBinPathGui(string path)
        {
            throw new NotImplementedException();
        }

        internal static void GetHelp()
        {
            throw new NotImplementedException();
        }

        internal static string GetHhcPath()
        {
            throw new NotImplementedException();
        }

        internal static string GetMediumVersion()
        {
            throw new NotImplementedException();
        }

        internal static string GetObjectTypeFromXtype(string xtype)
        {
            throw new NotImplementedException();
        }

        internal static object GetProperty(string propertyName, IDbConnection connection)
        {
            throw new NotImplementedException();
        }

        internal static XmlDocument GetPropertyFilterAsXml(List<string> filter)
        {
            throw new NotImplementedException();
        }

        internal static string GetRegistryConfig(string name, string defaultValue)
        {
            throw new NotImplementedException();
        }

        internal static string GetVersion()
        {
            throw new NotImplementedException();
        }

        internal static bool IsObjectExcluded(string name, string xtype, string databaseName, string serverName, Platform platform, XmlDocument configXml)
        {
            throw new NotImplementedException();
        }

        internal static bool IsObjectExcluded(string name, string xtype, string databaseName, string serverName, Platform platform, XmlDocument configXml, XmlDocument databaseXml)
        {
            throw new NotImplementedException();
        }

        internal static void LaunchPage(string url)
        {
            throw new NotImplementedException();
        }

        internal static string NodeNameFromType(string xtype)
        {
            throw new NotImplementedException();
        }

        internal static string ParseName(string fullName, int part, Platform platform)
        {
            throw new NotImplementedException();
        }

        internal static string ReplaceInvalidChars(string s)
        {
            throw new NotImplementedException();
        }

        internal static string ReplaceWacks(string s)
        {
            throw new NotImplementedException();
        }

        internal static void SetAttributes(DataTable table, DataRow row, XmlElement element)
        {
            throw new NotImplementedException();
        }

        internal static void SetAttributes(DataTable table, DataRow row, XmlElement element, string parentType)
        {
            throw new NotImplementedException();
        }

        internal static void SetConsoleWindowVisibility(bool visible, string title)
        {
            throw new NotImplementedException();
        }

        internal static void SetDetailFromElement(XmlDocument doc, DocumentDetail mask, ref DocumentDetail detail)
        {
            throw new NotImplementedException();
        }

        internal static void SetRegistryConfig(string name, string value)
        {
            throw new NotImplementedException();
        }

        internal static bool ShouldFetchDDL(DocumentDetail detail, Platform platform)
        {
            throw new NotImplementedException();
        }

        internal static byte[] StreamToByteArray(Stream stream)
        {
            throw new NotImplementedException();
        }

        internal static string StripSchemaAndDelimiters(string name, bool stripSchema, bool stripDelimiters)
        {
            throw new NotImplementedException();
        }

        internal static string StripSchemaAndDelimiters(bool stripSchema, string name)
        {
            throw new NotImplementedException();
        }
    }
}
