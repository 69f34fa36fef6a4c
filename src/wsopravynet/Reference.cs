namespace PelviVan.wsopravynet {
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
            this.Url = global::PelviVan.Properties.Settings.Default.PelviVan_wsopravynet_selvenix;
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
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DescargaXml", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string DescargaXml(string Metodo, string Parametro, string Usuario, string Contrasena, string CodigoEmpresa, string Tabla, string Condicion, string Datos) {
            object[] results = this.Invoke("DescargaXml", new object[] {
                        Metodo,
                        Parametro,
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Tabla,
                        Condicion,
                        Datos});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/VerificarDatosSubidaBajada", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string VerificarDatosSubidaBajada(string Usuario, string Contrasena, string CodigoEmpresa, string Datos, string Aplicacion) {
            object[] results = this.Invoke("VerificarDatosSubidaBajada", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Datos,
                        Aplicacion});
            return ((string)(results[0]));
        }
    }
}
