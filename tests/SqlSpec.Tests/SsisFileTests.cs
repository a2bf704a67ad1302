/*
 * Writes two SSIS package files, one in each of two XML layouts, hands both to the generator, and
 * checks what it makes of them. The older layout keeps names and values in DTS:Property child
 * elements. The later one keeps them in DTS: attributes and groups children in list elements. The
 * test reads the XML written for the older package and checks its package element. It then checks
 * each package's HTML page for its connection, variable and task values.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Syrenor.Visible;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    public class SsisFileTests
    {
        /// <summary>
        /// The root is the package. Inside it are one connection manager whose connection string
        /// sits in nested ObjectData, one variable, and one pipeline executable.
        /// </summary>
        private const string Package =
            "<?xml version=\"1.0\"?>" +
            "<DTS:Executable xmlns:DTS=\"www.microsoft.com/SqlServer/Dts\" DTS:ExecutableType=\"MSDTS.Package.1\">" +
            "<DTS:Property DTS:Name=\"ObjectName\">LoadOrders</DTS:Property>" +
            "<DTS:Property DTS:Name=\"DTSID\">{A0000000-0000-0000-0000-000000000001}</DTS:Property>" +
            "<DTS:Property DTS:Name=\"Description\">Copies the orders</DTS:Property>" +
            "<DTS:Property DTS:Name=\"CreationDate\" DTS:DataType=\"7\">3/18/2008 10:28:37 AM</DTS:Property>" +
            "<DTS:Property DTS:Name=\"ProtectionLevel\">1</DTS:Property>" +
            "<DTS:ConnectionManager>" +
            "<DTS:Property DTS:Name=\"ObjectName\">Warehouse</DTS:Property>" +
            "<DTS:Property DTS:Name=\"DTSID\">{A0000000-0000-0000-0000-000000000002}</DTS:Property>" +
            "<DTS:Property DTS:Name=\"CreationName\">OLEDB</DTS:Property>" +
            "<DTS:ObjectData><DTS:ConnectionManager><DTS:Property DTS:Name=\"ConnectionString\">Data Source=dw</DTS:Property></DTS:ConnectionManager></DTS:ObjectData>" +
            "</DTS:ConnectionManager>" +
            "<DTS:Variable>" +
            "<DTS:Property DTS:Name=\"ObjectName\">RowCount</DTS:Property>" +
            "<DTS:Property DTS:Name=\"DTSID\">{A0000000-0000-0000-0000-000000000003}</DTS:Property>" +
            "<DTS:VariableValue DTS:DataType=\"3\">0</DTS:VariableValue>" +
            "</DTS:Variable>" +
            "<DTS:Executable DTS:ExecutableType=\"DTS.Pipeline.1\">" +
            "<DTS:Property DTS:Name=\"ObjectName\">Copy orders</DTS:Property>" +
            "<DTS:Property DTS:Name=\"DTSID\">{A0000000-0000-0000-0000-000000000004}</DTS:Property>" +
            "</DTS:Executable>" +
            "</DTS:Executable>";

        // the later file format: names and values in DTS: attributes, children in lists
        private const string LaterPackage =
            "<?xml version=\"1.0\"?>" +
            "<DTS:Executable xmlns:DTS=\"www.microsoft.com/SqlServer/Dts\" DTS:ExecutableType=\"Microsoft.Package\" DTS:ObjectName=\"LoadSales\" DTS:DTSID=\"{B0000000-0000-0000-0000-000000000001}\">" +
            "<DTS:ConnectionManagers><DTS:ConnectionManager DTS:ObjectName=\"SalesDb\" DTS:CreationName=\"OLEDB\" DTS:DTSID=\"{B0000000-0000-0000-0000-000000000002}\">" +
            "<DTS:ObjectData><DTS:ConnectionManager DTS:ConnectionString=\"Data Source=salesdb;Initial Catalog=Sales;\"/></DTS:ObjectData>" +
            "</DTS:ConnectionManager></DTS:ConnectionManagers>" +
            "<DTS:Variables><DTS:Variable DTS:Namespace=\"User\" DTS:ObjectName=\"BatchSize\"><DTS:VariableValue DTS:DataType=\"3\">500</DTS:VariableValue></DTS:Variable></DTS:Variables>" +
            "<DTS:Executables><DTS:Executable DTS:ExecutableType=\"Microsoft.ExecuteSQLTask\" DTS:ObjectName=\"Truncate staging\" DTS:Description=\"Empties the staging table\">" +
            "<DTS:ObjectData><SQLTask:SqlTaskData xmlns:SQLTask=\"www.microsoft.com/sqlserver/dts/tasks/sqltask\" SQLTask:SqlStatementSource=\"TRUNCATE TABLE staging.sales\"/></DTS:ObjectData>" +
            "</DTS:Executable></DTS:Executables>" +
            "</DTS:Executable>";

        [Fact]
        public void IsfFile_DocumentsPackageConnectionAndTask()
        {
            string dir = TestDatabases.NewDirectory("sqlspec_stubs_ssis");
            string file = Path.Combine(dir, "LoadOrders.dtsx");
            File.WriteAllText(file, Package);
            string later = Path.Combine(dir, "LoadSales.dtsx");
            // Both files go in the same folder, each named after its package.
            File.WriteAllText(later, LaterPackage);

            // As SqlSpecUI.GenerateSpec hands the /isf files to the generator.
            DatabaseSpecGenerator sqlspec = new DatabaseSpecGenerator();
            sqlspec.OutputDirectory = Path.Combine(dir, "out");
            // Only packages and dependencies are documented; no database is involved.
            sqlspec.DocumentDetail = DocumentDetail.Package | DocumentDetail.Dependency;
            // Each file is added as its own source before the single GenerateSpec call.
            sqlspec.AddSsisFile(file);
            sqlspec.AddSsisFile(later);
            sqlspec.GenerateSpec();

            XmlDocument xml = new XmlDocument();
            // Single() fails unless exactly one LoadOrders.xml was written anywhere under the
            // output folder.
            xml.Load(Directory.GetFiles(sqlspec.OutputDirectory, "LoadOrders.xml", SearchOption.AllDirectories).Single());
            // The DTS prefix must map to the same namespace URI the package declares, or these
            // XPath queries match nothing.
            XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("DTS", "www.microsoft.com/SqlServer/Dts");
            XmlElement package = (XmlElement)xml.SelectSingleNode("/database/package[@name='LoadOrders']", ns);
            // The description attribute is taken from the package's Description property.
            Assert.Equal("Copies the orders", package.GetAttribute("description"));
            // The package element holds the original DTS:Executable markup, so the connection
            // manager's ObjectName property can still be found inside it.
            Assert.NotNull(package.SelectSingleNode("DTS:Executable/DTS:ConnectionManager/DTS:Property[.='Warehouse']", ns));
            Assert.NotNull(package.SelectSingleNode("DTS:Executable/DTS:Executable/DTS:Property[.='Copy orders']", ns));

            string page = File.ReadAllText(Directory.GetFiles(sqlspec.OutputDirectory, "package_LoadOrders.htm", SearchOption.AllDirectories).Single());
            // The connection string is shown even though it sits inside nested ObjectData in the
            // file.
            foreach (string shown in new string[] { "<td>Warehouse</td>", "<td>Data Source=dw</td>", "<td>RowCount</td>", "<td>Copy orders</td>" })
                Assert.Contains(shown, page);
            Assert.DoesNotContain(", ,", page);
            // The page for the package in the later layout is found the same way, by its package
            // name.
            page = File.ReadAllText(Directory.GetFiles(sqlspec.OutputDirectory, "package_LoadSales.htm", SearchOption.AllDirectories).Single());
            // The variable is shown as its Namespace and ObjectName joined by "::". The SQL task's
            // statement comes from the SQLTask attribute, written as name, colon, value.
            foreach (string shown in new string[] { "<td>SalesDb</td>", "<td>OLEDB</td>", "<td>User::BatchSize</td>", "<td>500</td>",
                "<td>Truncate staging</td>", "<td>Empties the staging table</td>", "SqlStatementSource: TRUNCATE TABLE staging.sales" })
                Assert.Contains(shown, page);
        }
    }
}
