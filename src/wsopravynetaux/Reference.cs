namespace PelviVan.wsopravynetaux {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="selvenixSoap", Namespace="http://tempuri.org/")]
    public partial class selvenix : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public selvenix() {
            this.Url = global::PelviVan.Properties.Settings.Default.PelviVan_wsopravynetaux_selvenix;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/NombreServidor", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string NombreServidor(string Usuario, string Contrasena, string Aplicacion) {
            object[] results = this.Invoke("NombreServidor", new object[] {
                        Usuario,
                        Contrasena,
                        Aplicacion});
            return ((string)(results[0]));
        }
    }
}
