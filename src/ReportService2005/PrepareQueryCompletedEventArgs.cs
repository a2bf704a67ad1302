using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
namespace Syrenor.SqlSpec.ReportService2005 {
 
[System.ComponentModel.DesignerCategory("code")]
[System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.0.30319.1")]
[System.Diagnostics.DebuggerStepThrough]
public class PrepareQueryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

    private object[] results;

    internal PrepareQueryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }

    /// <remarks/>
    public DataSetDefinition Result {
        get {
            RaiseExceptionIfNecessary();
            return ((DataSetDefinition)(this.results[0]));
        }
    }

    /// <remarks/>
    public bool Changed {
        get {
            RaiseExceptionIfNecessary();
            return ((bool)(this.results[1]));
        }
    }

    /// <remarks/>
    public string[] ParameterNames {
        get {
            RaiseExceptionIfNecessary();
            return ((string[])(this.results[2]));
        }
    }
}
}
