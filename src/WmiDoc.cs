/*
 * Reads operating system and hardware details from a named machine over WMI and adds them to an
 * XML document. GetProperties connects to the machine's root\cimv2 namespace and runs five fixed
 * queries through one shared scope. FetchWmiStuff turns each returned instance into an element
 * named after its query, with every non-empty property stored as an attribute. The caller must
 * supply a document that already has a root element, because every result is appended to it.
 */
using System.Xml;
using System.Xml.XPath;

using System.Data.OleDb;
using System.Management;

namespace Syrenor.SqlSpec {
 internal class WmiDoc {
  string serverName;
  Syrenor.Visible.DocumentDetail detail;

  public WmiDoc(string serverName, Syrenor.Visible.DocumentDetail detail) {
   this.serverName = serverName;
   this.detail = detail;
  }

  //****************************************************************************************
  // Get machine stuff into the document
  public void GetProperties(XmlDocument xml) {
   ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", serverName));

   // Connecting before the queries means an unreachable machine fails here, before any element is
   // added.
   scope.Connect();

   FetchWmiStuff(xml, scope, @"SELECT * FROM Win32_OperatingSystem", "OperatingSystem");
   FetchWmiStuff(xml, scope, @"SELECT * FROM Win32_ComputerSystem", "ComputerSystem");
   FetchWmiStuff(xml, scope, @"SELECT * FROM Win32_Processor", "Processor");
   FetchWmiStuff(xml, scope, @"SELECT * FROM Win32_DiskDrive", "DiskDrive");
   FetchWmiStuff(xml, scope, @"SELECT * FROM Win32_LogicalDisk", "LogicalDisk");
  }


  //****************************************************************************************
  // Get more machine details from the server
  private static void FetchWmiStuff(XmlDocument xml, ManagementScope scope, string query, string elementName) {
   ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query));
   ManagementObjectCollection managementQuery = searcher.Get();

   // Each instance becomes its own element, so a machine with two processors yields two Processor
   // elements.
   foreach(ManagementObject managementResult in managementQuery) {
    XmlElement parentElement = xml.CreateElement(elementName);

    foreach(PropertyData propertyData in managementResult.Properties) {
     // A property that is null or whose text is empty produces no attribute.
     if(propertyData != null
      && propertyData.Name != null
      && propertyData.Value != null
      && !string.IsNullOrEmpty(propertyData.Value.ToString())
     ) {
      // Arrays are joined with commas, so {"a","b"} becomes "a, b".
      if(propertyData.Value is System.Array) {
       System.Array arr = (System.Array)propertyData.Value;
       string acc = string.Empty;
       foreach(object s in arr) {
        if(!string.IsNullOrEmpty(acc)) acc += ", ";
        acc += s;
       }
       parentElement.SetAttribute(propertyData.Name, acc);
      } else {
       parentElement.SetAttribute(propertyData.Name, propertyData.Value.ToString());
      }
     }
    }
    // DocumentElement is null when the document has no root, so the document needs a root element
    // before this call.
    xml.DocumentElement.AppendChild(parentElement);
   }
  }
 }
}
