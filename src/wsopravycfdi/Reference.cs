namespace PelviVan.wsopravycfdi {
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
            this.Url = global::PelviVan.Properties.Settings.Default.PelviVan_wsopravycfdi_opravycfdi;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/generacfdi", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] generacfdi(string Usuario, string Contrasena, string CodigoEmpresa, string XML, string ARCO) {
            object[] results = this.Invoke("generacfdi", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        XML,
                        ARCO});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/cancelacfdi", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] cancelacfdi(string Usuario, string Contrasena, string CodigoEmpresa, string Folio, string TipoComprobante) {
            object[] results = this.Invoke("cancelacfdi", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Folio,
                        TipoComprobante});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/descargacfdi", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] descargacfdi(string Usuario, string Contrasena, string CodigoEmpresa, string Folio, string TipoComprobante) {
            object[] results = this.Invoke("descargacfdi", new object[] {
                        Usuario,
                        Contrasena,
                        CodigoEmpresa,
                        Folio,
                        TipoComprobante});
            return ((byte[])(results[0]));
        }
    }
}
