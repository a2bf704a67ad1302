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
public partial class Subscription {

    private string ownerField;

    private string descriptionField;

    private System.DateTime lastExecutedField;

    private string eventTypeField;

    private bool isDataDrivenField;

    /// <remarks/>
    public string Owner {
        get {
            return this.ownerField;
        }
        set {
            this.ownerField = value;
        }
    }

    /// <remarks/>
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }

    /// <remarks/>
    public System.DateTime LastExecuted {
        get {
            return this.lastExecutedField;
        }
        set {
            this.lastExecutedField = value;
        }
    }

    /// <remarks/>
    public string EventType {
        get {
            return this.eventTypeField;
        }
        set {
            this.eventTypeField = value;
        }
    }

    /// <remarks/>
    public bool IsDataDriven {
        get {
            return this.isDataDrivenField;
        }
        set {
            this.isDataDrivenField = value;
        }
    }
}
}
