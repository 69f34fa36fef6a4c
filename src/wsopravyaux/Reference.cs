namespace PelviVan.wsopravyaux {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="opravyauxSoap", Namespace="http://tempuri.org/")]
    public partial class opravyaux : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback ActualizarAplicacionOperationCompleted;
        
        /// <remarks/>
        public opravyaux() {
            this.Url = global::PelviVan.Properties.Settings.Default.PelviVan_wsopravyaux_opravyaux;
        }
        
        /// <remarks/>
        public event ActualizarAplicacionCompletedEventHandler ActualizarAplicacionCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ActualizarAplicacion", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] ActualizarAplicacion(string Aplicacion, string Version) {
            object[] results = this.Invoke("ActualizarAplicacion", new object[] {
                        Aplicacion,
                        Version});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void ActualizarAplicacionAsync(string Aplicacion, string Version) {
            this.ActualizarAplicacionAsync(Aplicacion, Version, null);
        }
        
        /// <remarks/>
        public void ActualizarAplicacionAsync(string Aplicacion, string Version, object userState) {
            if ((this.ActualizarAplicacionOperationCompleted == null)) {
                this.ActualizarAplicacionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnActualizarAplicacionOperationCompleted);
            }
            this.InvokeAsync("ActualizarAplicacion", new object[] {
                        Aplicacion,
                        Version}, this.ActualizarAplicacionOperationCompleted, userState);
        }
        
        private void OnActualizarAplicacionOperationCompleted(object arg) {
            if ((this.ActualizarAplicacionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ActualizarAplicacionCompleted(this, new ActualizarAplicacionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void ActualizarAplicacionCompletedEventHandler(object sender, ActualizarAplicacionCompletedEventArgs e);
}
