using System.IO;
using System.Linq;
using System.Xml;
using Syrenor.Visible;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    public class SsisFileTests
    {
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

        [Fact]
        public void IsfFile_DocumentsPackageConnectionAndTask()
        {
            string dir = TestDatabases.NewDirectory("sqlspec_stubs_ssis");
            string file = Path.Combine(dir, "LoadOrders.dtsx");
            File.WriteAllText(file, Package);

            // As SqlSpecUI.GenerateSpec hands the /isf files to the generator.
            DatabaseSpecGenerator sqlspec = new DatabaseSpecGenerator();
            sqlspec.OutputDirectory = Path.Combine(dir, "out");
            sqlspec.DocumentDetail = DocumentDetail.Package | DocumentDetail.Dependency;
            sqlspec.GenerateXmlOnly = true;
            sqlspec.AddSsisFile(file);
            sqlspec.GenerateSpec();

            XmlDocument xml = new XmlDocument();
            xml.Load(Directory.GetFiles(sqlspec.OutputDirectory, "LoadOrders.xml", SearchOption.AllDirectories).Single());
            XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("DTS", "www.microsoft.com/SqlServer/Dts");
            XmlElement package = (XmlElement)xml.SelectSingleNode("/database/package[@name='LoadOrders']", ns);
            Assert.Equal("Copies the orders", package.GetAttribute("description"));
            Assert.NotNull(package.SelectSingleNode("DTS:Executable/DTS:ConnectionManager/DTS:Property[.='Warehouse']", ns));
            Assert.NotNull(package.SelectSingleNode("DTS:Executable/DTS:Executable/DTS:Property[.='Copy orders']", ns));
        }
    }
}
