namespace PelviVan.wsoravycfdipro {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="opravycfdiSoap", Namespace="http://tempuri.org/")]
    public partial class opravycfdi : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public opravycfdi() {
            this.Url = global::PelviVan.Properties.Settings.Default.PelviVan_wsoravycfdipro_opravycfdi;
        }
    }
}
