using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
namespace Syrenor.SqlSpec.ReportService2005 {
 
[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
[System.Serializable]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(Namespace="http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
[System.Xml.Serialization.XmlRoot(Namespace="http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices", IsNullable=false)]
public partial class ServerInfoHeader : System.Web.Services.Protocols.SoapHeader {

    private string reportServerVersionNumberField;

    private string reportServerEditionField;

    private string reportServerVersionField;

    /// <remarks/>
    public string ReportServerVersionNumber {
        get {
            return this.reportServerVersionNumberField;
        }
        set {
            this.reportServerVersionNumberField = value;
        }
    }

    /// <remarks/>
    public string ReportServerEdition {
        get {
            return this.reportServerEditionField;
        }
        set {
            this.reportServerEditionField = value;
        }
    }

    /// <remarks/>
    public string ReportServerVersion {
        get {
            return this.reportServerVersionField;
        }
        set {
            this.reportServerVersionField = value;
        }
    }
}
}
