/*
 * Builds an XML document describing SSIS packages: either every package found by walking a
 * server's package storage, or one .dtsx file. SsisDoc.GetXml creates a root "database" element in
 * the DTS namespace and a per-run output folder, then Recurse walks the folders depth-first. Each
 * package is loaded, checked against the exclude list and handed to ProcessPackage, which writes
 * it out as a .dtsx file and imports its XML under a "package" element. SsisFileDoc reuses
 * ProcessPackage for a single file. When dependency detail is requested, FetchDependencies runs
 * last over the finished document and adds parent-child links found by XPath.
 */
using System;
using Syrenor.Visible;
using System.Xml;
using System.IO;
using Microsoft.SqlServer.Dts.Runtime;

namespace Syrenor.SqlSpec
{
    class SsisDoc : DocBase
    {
        protected string ssisServerName;
        protected string version;
        protected string outputDirectory;
        protected string packagePassword;
        /// <summary>
        /// Passed to Util.IsObjectExcluded for every package found through the server walk; the
        /// single-file path never reads it.
        /// </summary>
        protected XmlDocument configXml;

        public XmlDocument ConfigXml
        {
            get { return configXml; }
            set { configXml = value; }
        }

        /// <summary>
        /// used when processing a server
        /// </summary>
        public SsisDoc(string outputDirectory, string serverName, DocumentDetail detail, bool usePackageStore, string packagePassword) : this(outputDirectory, detail, packagePassword)
        {
            this.platform = Syrenor.Visible.Platform.IntegrationServer;
            this.ServerName = serverName;
            this.usePackageStore = usePackageStore;
            // The name is cut back to the machine, so "SRV\INST" becomes "SRV": the package store
            // is a per-machine service. Outside the package store ssisServerName is used only for
            // GetServerInfo and the exclude check, while ServerName is still used to list and load
            // packages.
            this.ssisServerName = (serverName.Contains("\\") ? serverName.Substring(0, serverName.IndexOf("\\")) : serverName);
        }

        /// <summary>
        /// Picks the storage API. When true, packages are listed and loaded through the DTS server
        /// package store using ssisServerName. When false, they come from SQL Server storage using
        /// the full ServerName.
        /// </summary>
        private bool usePackageStore = true;

        /// <summary>
        /// Sets neither ServerName nor platform; the server constructor and SsisFileDoc fill those
        /// in.
        /// </summary>
        public SsisDoc(string outputDirectory, DocumentDetail detail, string packagePassword)
            : base(null, 120, 0, 0, 0, false, true, false, 0, detail, "none", null)
        {
            this.outputDirectory = outputDirectory;
            this.packagePassword = packagePassword;
        }
        public override XmlDocument GetXml()
        {
            XmlDocument doc = new XmlDocument();
            string xml = "<database xmlns:DTS='www.microsoft.com/SqlServer/Dts'/>";
            doc.LoadXml(xml);
            this.DatabaseName = (usePackageStore ? "SSIS Package Store" : "SQL Server package store");
            Microsoft.SqlServer.Dts.Runtime.Application app = new Microsoft.SqlServer.Dts.Runtime.Application();
            // The version attribute comes from this call on the machine-level name, even when
            // packages are read from SQL Server storage.
            app.GetServerInfo(ssisServerName, out version);
            doc.DocumentElement.SetAttribute("name", DatabaseName);
            doc.DocumentElement.SetAttribute("server", ServerName);
            doc.DocumentElement.SetAttribute("version", version);
            doc.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
            // The field is replaced by a per-run subfolder before any package is written. For
            // example, server "SRV\INST" with the package store gives a folder named from the
            // platform name, ReplaceWacks("SRV\INST") and "SSIS Package Store".
            this.outputDirectory = Path.Combine(outputDirectory, String.Format("{0}.{1}.{2}", Syrenor.Visible.Platform.IntegrationServer.ToString(), Util.ReplaceWacks(ServerName), DatabaseName));
            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }
            Recurse(app, "/", doc);
            // Runs only after Recurse because the XPath queries read the package XML that
            // ProcessPackage has already imported.
            if (Util.GetDetail(detail, DocumentDetail.Dependency))
            {
                FetchDependencies(doc);
            }
            return doc;
        }

        /// <summary>
        /// The DTS prefix must be registered here for the XPath queries, with the same URI the root
        /// element declares. Package-level links are added first, then executable-to-executable
        /// links.
        /// </summary>
        protected void FetchDependencies(XmlDocument xml)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xml.NameTable);
            nsmgr.AddNamespace("DTS", "www.microsoft.com/SqlServer/Dts");
            AddPackageDependency("Executable", "Executable", xml, nsmgr);
            AddPackageDependency("ConnectionManager", "ConnectionManager", xml, nsmgr);
            AddExecutableDependency("Executable", "Executable", xml, nsmgr);
        }

        private void AddPackageDependency(string elementName, string type, XmlDocument xml, XmlNamespaceManager nsmgr)
        {
            // Matches the children of a package's root DTS:Executable that carry a DTSID property;
            // the trailing "/.." returns the child element itself. Each match also needs an
            // ObjectName property, because InnerText is read from that node without a check.
            XmlNodeList list = xml.SelectNodes(String.Format("/database/package/DTS:Executable/DTS:{0}/DTS:Property[@DTS:Name='DTSID']/..", elementName), nsmgr);
            foreach (XmlElement elem in list)
            {
                string DTSId = elem.SelectSingleNode("DTS:Property[@DTS:Name='DTSID']", nsmgr).InnerText;
                string objectName = elem.SelectSingleNode("DTS:Property[@DTS:Name='ObjectName']", nsmgr).InnerText;
                //package parent is the package            
                string parentName = elem.SelectSingleNode("../../@name").Value;
                Util.AddDependency(xml, Syrenor.Visible.Platform.IntegrationServer, ServerName, ServerName, DTSId, objectName, type,
                    Syrenor.Visible.Platform.IntegrationServer, ServerName, ServerName, parentName, parentName, "PACKAGE");
            }
        }

        private void AddExecutableDependency(string elementName, string type, XmlDocument xml, XmlNamespaceManager nsmgr)
        {
            // The "//" pattern matches executables nested at any depth, including the
            // package-level ones handled above. So a top-level task gets two links: one to its
            // package and one to the root executable.
            XmlNodeList list = xml.SelectNodes(String.Format("//DTS:Executable/DTS:Executable/DTS:{0}/DTS:Property[@DTS:Name='DTSID']/..", elementName), nsmgr);
            foreach (XmlElement elem in list)
            {
                string DTSId = elem.SelectSingleNode("DTS:Property[@DTS:Name='DTSID']", nsmgr).InnerText;
                string objectName = elem.SelectSingleNode("DTS:Property[@DTS:Name='ObjectName']", nsmgr).InnerText;
                //parent is the parent executable
                string parentDTSId = elem.SelectSingleNode("../DTS:Property[@DTS:Name='DTSID']", nsmgr).InnerText;
                string parentName = elem.SelectSingleNode("../DTS:Property[@DTS:Name='ObjectName']", nsmgr).InnerText;
                Util.AddDependency(xml, Syrenor.Visible.Platform.IntegrationServer, ServerName, ServerName, DTSId, objectName, type,
                    Syrenor.Visible.Platform.IntegrationServer, ServerName, ServerName, parentDTSId, parentName, "Executable");
            }
        }

        /// <summary>
        /// Depth-first walk. Flags are compared with ==, so any value other than exactly Folder or
        /// Package falls to the progress message and is skipped.
        /// </summary>
        private void Recurse(Microsoft.SqlServer.Dts.Runtime.Application app, string folder, XmlDocument xml)
        {
            //the packages in this folder
            PackageInfos pis = usePackageStore ? app.GetDtsServerPackageInfos(folder, ssisServerName) : app.GetPackageInfos(folder, ServerName, null, null);
            foreach (PackageInfo pi in pis)
            {
                if (pi.Flags == DTSPackageInfoFlags.Folder)
                {
                    //it's a folder
                    string subfolder = String.Format("{0}/{1}", folder == "/" ? "" : folder, pi.Name);
                    Recurse(app, subfolder, xml);
                }
                else if (pi.Flags == DTSPackageInfoFlags.Package)
                {
                    //it's a package
                    try
                    {
                        GetPackageInfo(xml, pi, app);
                    }
                    catch (Exception ex)
                    {
                        // A failing package is logged and the loop continues, so one bad package
                        // does not stop the rest of the folder or its siblings.
                        this.LogException(String.Format("GetPackageInfo failed for {0}, moving on to next package", pi.Name), ex);
                    }
                }
                else
                {
                    OnProgress(String.Format("unexpected value for DTSPackageInfoFlags: {0}.  Skipping object {1}", pi.Flags.ToString(), pi.Name));
                }
            }
        }

        /// <summary>
        /// The element is built before loading but is only attached in ProcessPackage, so excluded
        /// or skipped packages leave nothing in the document.
        /// </summary>
        private void GetPackageInfo(XmlDocument xml, PackageInfo pi, Microsoft.SqlServer.Dts.Runtime.Application app)
        {
            XmlElement elem = xml.CreateElement("package");
            elem.SetAttribute("name", pi.Name);
            elem.SetAttribute("xtype", "PACKAGE");
            elem.SetAttribute("folder", pi.Folder);
            elem.SetAttribute("description", pi.Description);
            elem.SetAttribute("created", pi.CreationDate.ToString());
            // The load path joins folder and name, e.g. folder "/Sales" and name "Load" give
            // "/Sales/Load".
            Package pkg = usePackageStore ? app.LoadFromDtsServer(String.Format("{0}/{1}", pi.Folder, pi.Name), ssisServerName, null) : app.LoadFromSqlServer(String.Format("{0}/{1}", pi.Folder, pi.Name), ServerName, null, null, null);
            //check excludes
            if (Util.IsObjectExcluded(pkg.Name, "PACKAGE", DatabaseName, ssisServerName, platform, configXml))
                return;
            ProcessPackage(xml, elem, pkg);
        }

        /// <summary>
        /// Password-protected packages are skipped with a progress message unless a password was
        /// supplied. Only when a package is actually written does it get a "package" element
        /// appended to the root.
        /// </summary>
        protected void ProcessPackage(XmlDocument xml, XmlElement elem, Package p)
        {
            string packageXml = null;
            if (p.ProtectionLevel == DTSProtectionLevel.EncryptAllWithPassword || p.ProtectionLevel == DTSProtectionLevel.EncryptSensitiveWithPassword)
            {
                if (String.IsNullOrEmpty(packagePassword))
                {
                    OnProgress(new ProgressEventArgs(String.Format("Skipping package {0} as it is password protected ({1})", p.Name, p.ProtectionLevel), 50));
                    return;
                }
                else
                {
                    p.PackagePassword = packagePassword;
                }

            }
            // This changes only the loaded copy, so the saved .dtsx and the imported XML leave out
            // sensitive values.
            if (p.ProtectionLevel == DTSProtectionLevel.ServerStorage)
                p.ProtectionLevel = DTSProtectionLevel.DontSaveSensitive;

            p.SaveToXML(out packageXml, null);
            //we save it to an individual file so it can be opened in BIDS
            string filename = Path.Combine(outputDirectory, Util.FixUpFileName(p.Name) + ".dtsx");
            XmlDocument pkgDoc = new XmlDocument();
            pkgDoc.LoadXml(packageXml);
            pkgDoc.Save(filename);
            //but we import it into the xml document and add it to the list of packages
            XmlNode importNode = xml.ImportNode(pkgDoc.DocumentElement, true);
            elem.AppendChild(importNode);
            xml.DocumentElement.AppendChild(elem);
        }


    }

    /// <summary>
    /// Documents one package file through the same ProcessPackage path, without folder walking or
    /// exclude checks.
    /// </summary>
    class SsisFileDoc : SsisDoc
    {
        private string fileName;

        public SsisFileDoc(string outputDirectory, string fileName, DocumentDetail detail, string packagePassword)
            : base(outputDirectory, detail, packagePassword)
        {
            this.fileName = fileName;
            // Derived once here from the file path; platform stays unset and usePackageStore is
            // never read, since GetXml is overridden.
            this.ServerName = GetServerName();
        }

        /// <summary>
        /// For a UNC path such as "\\FILESRV\share\p.dtsx", i is 0 and j is the backslash after
        /// "FILESRV", giving "FILESRV". A local path, a path without a third backslash, or an empty
        /// name falls back to the local machine name.
        /// </summary>
        public string GetServerName()
        {
            if (!String.IsNullOrEmpty(fileName))
            {
                int i = fileName.IndexOf("\\\\");
                if (i == 0 && fileName.Length > 3)
                {
                    int j = fileName.IndexOf("\\", 2);
                    if (j > 0)
                    {
                        return fileName.Substring(2, j - 2);
                    }
                }
            }
            return System.Environment.MachineName;
        }

        public override XmlDocument GetXml()
        {
            XmlDocument xDoc = new XmlDocument();
            string xml = "<database xmlns:DTS='www.microsoft.com/SqlServer/Dts'/>";
            xDoc.LoadXml(xml);
            xDoc.DocumentElement.SetAttribute("name", Path.GetFileNameWithoutExtension(fileName));
            xDoc.DocumentElement.SetAttribute("server", ServerName);
            xDoc.DocumentElement.SetAttribute("currentTime", DateTime.Now.ToString());
            // ServerName is not passed through ReplaceWacks here, since GetServerName returns a
            // host or machine name. For example, "C:\pkgs\Load.dtsx" on machine "BOX" gives a
            // folder named from the platform name, "BOX" and "Load".
            outputDirectory = Path.Combine(outputDirectory, String.Format("{0}.{1}.{2}", Syrenor.Visible.Platform.IntegrationServer.ToString(), ServerName, Util.FixUpFileName(xDoc.DocumentElement.GetAttribute("name"))));
            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }
         
            Microsoft.SqlServer.Dts.Runtime.Application app = new Microsoft.SqlServer.Dts.Runtime.Application();
            Package pkg = app.LoadPackage(fileName, null);
            XmlElement elem = xDoc.CreateElement("package");
            elem.SetAttribute("name", pkg.Name);
            elem.SetAttribute("xtype", "PACKAGE");
            elem.SetAttribute("description", pkg.Description);
            elem.SetAttribute("created", pkg.CreationDate.ToString());
            // No folder attribute is set and no exclude check runs for a file package.
            base.ProcessPackage(xDoc, elem, pkg);
            if (Util.GetDetail(detail, DocumentDetail.Dependency))
            {
                FetchDependencies(xDoc);
            }
            return xDoc;
        }

    }
}
