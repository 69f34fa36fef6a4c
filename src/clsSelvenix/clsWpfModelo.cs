using Microsoft.Reporting.WebForms;
using PelviVan.clsOpravy;
using PelviVan.models;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Modelo de la aplicación: sesión, permisos, huellas, impresión, respaldos de la base de
    /// datos, actualizaciones e imágenes.
    /// </summary>
    public class clsWpfModelo
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        const string Ruta = @"C:\Selvenix\PelviVan";
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>Estatus de conexión leído del archivo de estatus.</summary>
        static bool Conectado;

        /// <summary>Acceso a las tablas comunes a todas las empresas.</summary>
        clsAccesoDatosGeneral General()
        {
            return new clsAccesoDatosGeneral { Aplicacion = "WPF", DireccionBD = Ruta };
        }

        string Configuracion(string Dato, string ValorPredeterminado = "")
        {
            string Valor = General().DatoConfiguracion(out string Error, Dato, ValorPredeterminado);
            return Valor ?? ValorPredeterminado;
        }

        #region Sesión
        /// <summary>
        /// Valida al usuario primero con el servidor (NombreServidor) y, sin respuesta de este,
        /// con la tabla local usuarios, donde también vale la contraseña maestra PassM. Con el
        /// servidor se descargan los usuarios y las empresas.
        /// </summary>
        public bool InicioSesion(out string Error, string Usuario, string Contrasena, string PassM)
        {
            App.SessionAplicacion = "WPF";
            App.SessionDireccionBD = Ruta;
            App.SessionNombreBD = "pelvivan_";
            clsAccesoDatosGeneral ADG = General();
            ADG.VerificarDBG();
            ADG.NombreServidor(out Error, Usuario, Contrasena);
            bool Valido = Error == "";
            if (Valido)
            {
                App.SessionUsuario = Usuario;
                App.SessionContrasenaUsuario = Contrasena;
                controllers.SyncConfiguracion Descarga = new controllers.SyncConfiguracion(false);
                Descarga.SincronizarTablasGeneral(out string ErrorDescarga, "usuarios");
                Descarga.SincronizarTablasGeneral(out ErrorDescarga, "empresas");
                Descarga.SincronizarTablasGeneral(out ErrorDescarga, "CatalogosSAT");
                if (ErrorDescarga != "") logger.Error(ErrorDescarga, "clsWpfModelo.InicioSesion");
            }
            else
            {
                if (AD.DatoTablas("SELECT OBJECT_ID('usuarios')") == "")
                    throw new Exception("La tabla usuarios no existe, inicie sesión con conexión a internet.");
                string Guardada = AD.DatoTablas("SELECT TOP 1 Contrasena FROM usuarios WHERE Usuario = @p0 AND Estado <> 'Eliminado'", "", Usuario);
                Valido = Guardada != "" && (ADG.DesEncriptar(Guardada) == Contrasena || (PassM != "" && Contrasena == PassM));
                Error = Valido ? "" : "Usuario o contraseña incorrectos";
            }
            if (!Valido) return false;
            App.SessionUsuario = Usuario;
            App.SessionContrasenaUsuario = Contrasena;
            ADG.GuardarenConfiguraciones("UltimoUsuario", Usuario);
            return true;
        }

        public string UltimoUsuario()
        {
            return Configuracion("UltimoUsuario");
        }

        /// <summary>Empresas activas del usuario: Codigo, Sucursal y NombreComercial.</summary>
        public DataTable EmpresasDisponibles(out string Error, string Usuario, string Filtro)
        {
            return AD.RegistroConsultado(out Error, "SELECT DISTINCT E.Codigo, E.Sucursal, E.NombreComercial FROM empresas E " +
                "INNER JOIN usuarios U ON U.CodigoEmpresa = E.Codigo WHERE U.Usuario = @p0 AND E.Estado = 'Activo' " +
                "AND (E.NombreComercial LIKE @p1 OR E.Codigo LIKE @p1) ORDER BY E.NombreComercial", Usuario, "%" + Filtro + "%");
        }

        /// <summary>La empresa de la sesión; SessionCodigoEmpresa es el código sin su prefijo 'E'.</summary>
        public void ValoresSesionEmpresa(string Codigo, string Sucursal, string NombreComercial)
        {
            App.SessionCodigo = Codigo;
            App.SessionCodigoEmpresa = Codigo.Length > 0 && Codigo[0] == App.SessionEmpresaPrefix ? Codigo.Substring(1) : Codigo;
            App.SessionSucursal = Sucursal;
            App.SessionNombreComercial = NombreComercial;
        }

        /// <summary>
        /// Guarda la empresa elegida como la predeterminada; si aún no tiene datos en este equipo
        /// deja "LlenarBDEmpresa" en SessionValor01Dialogo para su carga inicial.
        /// </summary>
        public void EmpresaSeleccionada(out string Error, string CodigoEmpresa, string Usuario, string Contrasena)
        {
            Error = "";
            clsAccesoDatosGeneral ADG = General();
            ADG.GuardarenConfiguraciones("CodigoEmpresaDefault", CodigoEmpresa);
            ADG.GuardarenConfiguraciones("SucursalEmpresaDefault", App.SessionSucursal ?? "");
            ADG.GuardarenConfiguraciones("NombreComercialEmpresaDefault", App.SessionNombreComercial ?? "");
            if (AD.DatoTablas("SELECT OBJECT_ID(@p0)", "", CodigoEmpresa + "articulos") == "")
                App.SessionValor01Dialogo = "LlenarBDEmpresa";
        }

        /// <summary>Sin empresa predeterminada, el siguiente inicio de sesión pide elegirla.</summary>
        public void InicializarEmpresaDefault()
        {
            General().GuardarenConfiguraciones("CodigoEmpresaDefault", "Null");
        }

        /// <summary>Carga inicial: crea las tablas de la empresa de la sesión y las descarga.</summary>
        public void DatosInicialesEmpresa(out string Error, string CodigoEmpresa, string Usuario, string Contrasena)
        {
            AD.CrearTablasEmpresa(out Error, CodigoEmpresa);
            if (Error != "") return;
            new clsSincronizar().SincronizarDatos(out Error);
        }

        /// <summary>Detiene la instancia local de SQL Server para que se cree de nuevo.</summary>
        public void CerrarProcesoSQL()
        {
            try
            {
                Process.Start(new ProcessStartInfo("SqlLocalDB", "stop opravy -k") { CreateNoWindow = true, UseShellExecute = false })?.WaitForExit();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "clsWpfModelo.CerrarProcesoSQL");
            }
        }
        #endregion

        #region Permisos
        /// <summary>
        /// Si el usuario de la sesión tiene el permiso: su valor debe ser ValorPermitido (si se
        /// indica) y distinto de ValorNoPermitido (si se indica).
        /// </summary>
        public bool tienePermiso(string NombrePermiso, string ValorPermitido, string ValorNoPermitido = "")
        {
            return Permitido(App.SessionUsuario, NombrePermiso, ValorPermitido, ValorNoPermitido);
        }

        bool Permitido(string Usuario, string NombrePermiso, string ValorPermitido, string ValorNoPermitido)
        {
            string Valor = new ModeloSelvenix.clsSelvenix.clsAutorizacion().ValidaPermiso(Usuario, App.SessionCodigo, NombrePermiso, App.SessionCodigo);
            return (ValorPermitido == "" || Valor == ValorPermitido) && (ValorNoPermitido == "" || Valor != ValorNoPermitido);
        }

        /// <summary>Autorización de otro usuario: su contraseña y su permiso.</summary>
        public bool usuarioPermitido(out string Error, string Usuario, string Contrasena, string NombrePermiso, string ValorPermitido, string ValorNoPermitido)
        {
            if (returnPass(Usuario) != Contrasena || Contrasena == "")
            {
                Error = "Usuario o contraseña incorrectos";
                return false;
            }
            bool Resultado = Permitido(Usuario, NombrePermiso, ValorPermitido, ValorNoPermitido);
            Error = Resultado ? "" : "El usuario no tiene el permiso " + NombrePermiso;
            return Resultado;
        }

        public string UltimoAdministrador()
        {
            return Configuracion("UltimoAdministrador");
        }

        public void GuardarUltimoAdministrador(string Usuario)
        {
            General().GuardarenConfiguraciones("UltimoAdministrador", Usuario);
        }
        #endregion

        #region Huellas
        /// <summary>Huellas activas: Id, NombreUsuario, Mascara y Huella (plantilla en Base64).</summary>
        public DataTable HuellasUsuarios()
        {
            return AD.RegistroConsultado(out string Error, "SELECT Id, NombreUsuario, Mascara, Huella FROM usuarioshuellas WHERE Estado = 'Activo'") ?? new DataTable();
        }

        /// <summary>La contraseña del usuario; "" si no existe.</summary>
        public string returnPass(string Usuario)
        {
            string Guardada = AD.DatoTablas("SELECT TOP 1 Contrasena FROM usuarios WHERE Usuario = @p0", "", Usuario);
            return Guardada == "" ? "" : General().DesEncriptar(Guardada);
        }

        public string SerializacionB64(byte[] Datos)
        {
            return Convert.ToBase64String(Datos);
        }

        /// <summary>Los bytes del texto Base64; ninguno si el texto no es Base64.</summary>
        public byte[] DeserializarByte(string B64)
        {
            try
            {
                return Convert.FromBase64String(B64);
            }
            catch (FormatException)
            {
                return new byte[0];
            }
        }

        /// <summary>Desglose del documento con la descripción de cada artículo.</summary>
        public void ListarDesgloseDocumento(out string Error, out DataTable Desglose, string Folio, string Documento)
        {
            Desglose = AD.RegistroConsultado(out Error, "SELECT D.*, A.Descripcion FROM [Tabla]desglose" + Documento + " D " +
                "LEFT JOIN [Tabla]articulos A ON A.Codigo = D.CodigoArticulo WHERE D.FolioDocumento = @p0 ORDER BY D.NumeroArticulo", Folio);
        }
        #endregion

        #region Impresión
        /// <summary>
        /// Imprime el documento con su formato de impresión (FormatoImpresion de Documento) en la
        /// impresora de documentos; Extra es el cambio del cobro. Sin Imprimir solo se revisan los
        /// datos.
        /// </summary>
        public void ImpresionModoTexto(out string Error, string Folio, string Documento, string Copias, bool Imprimir, string Extra)
        {
            DataSet Datos = new clsImprimir().DatosReporte(out Error, Folio, Documento, "Texto", App.SessionCodigo);
            if (Error != "" || !Imprimir) return;
            if (Extra != "" && Datos.Tables.Contains("dtsDocumento"))
            {
                Datos.Tables["dtsDocumento"].Columns.Add("Cambio");
                foreach (DataRow Fila in Datos.Tables["dtsDocumento"].Rows) Fila["Cambio"] = Extra;
            }
            string Formato = new ConfiguracionModel().obtenerConfiguracionNoBoleana("FormatoImpresion", Documento, "");
            new clsImprimirModoTexto().ImprimirModoTexto(out Error, Datos, Copias, Formato, Configuracion("ImpresoraDocumentos", "Ticket"));
        }

        public void ImprimirDocumentoLocal(out string Error, string Folio, string Documento, string Copias, bool Imprimir)
        {
            ImpresionModoTexto(out Error, Folio, Documento, Copias, Imprimir, "");
        }

        /// <summary>
        /// Guarda el documento en PDF con su reporte (impresiones\Documento.rdlc) y, con
        /// Imprimir, lo imprime en la impresora de documentos.
        /// </summary>
        public void GuardarPDF(out string Error, string Folio, string Documento, string Copias, bool Imprimir)
        {
            DataSet Datos = new clsImprimir().DatosReporte(out Error, Folio, Documento, "PDF", App.SessionCodigo);
            if (Error != "") return;
            LocalReport Reporte = new LocalReport { ReportPath = Path.Combine(Ruta, "impresiones", Documento + ".rdlc") };
            foreach (DataTable Tabla in Datos.Tables)
                Reporte.DataSources.Add(new ReportDataSource(Tabla.TableName, Tabla));
            MemoryStream Pdf = new clsImprimirPDF().CrearPDF(out Error, Reporte);
            if (Pdf == null) return;
            string Archivo = Path.Combine(Ruta, "PDF", Documento + Folio + ".pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(Archivo));
            File.WriteAllBytes(Archivo, Pdf.ToArray());
            General().GuardarenConfiguraciones("UltimoPDF" + Documento, Archivo);
            if (Imprimir) ImprimirPDF(Configuracion("ImpresoraDocumentos", "Ticket"), Documento, Copias);
        }

        /// <summary>Vuelve a imprimir el último PDF guardado de ese Documento.</summary>
        public void ImprimirPDF(string Impresora, string Documento, string Copias)
        {
            string Archivo = Configuracion("UltimoPDF" + Documento);
            if (!File.Exists(Archivo)) return;
            for (int i = 0; i < Convert.ToInt32(Copias); i++)
                Process.Start(new ProcessStartInfo(Archivo) { Verb = "printto", Arguments = "\"" + Impresora + "\"", UseShellExecute = true, CreateNoWindow = true });
        }

        /// <summary>Abre el cajón de dinero conectado a la impresora cuando AbrirCajon es "Si".</summary>
        public void AbrirCajon(string AbrirCajon, string Impresora)
        {
            if (AbrirCajon == "Si")
                clsImpresora.SendStringToPrinter(Impresora, "\x1bp\0\x0f\x96");
        }
        #endregion

        #region Copia de la base de datos
        /// <summary>Respalda la base de datos local; devuelve el nombre del archivo.</summary>
        public string RespaldarBD(out string Error)
        {
            Error = "";
            string NombreArchivo = App.SessionCodigo + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
            if (AD.RegistroModificado("DECLARE @BD sysname = DB_NAME(); BACKUP DATABASE @BD TO DISK = @p0 WITH INIT", "", "", Path.Combine(Ruta, NombreArchivo)) == null)
                Error = "No se pudo respaldar la base de datos";
            return NombreArchivo;
        }

        /// <summary>Envía el respaldo por FTP; el envío programado queda hecho.</summary>
        public void EnviarBD(out string Error, string NombreArchivo)
        {
            new clsServidorFtp().EnviarArchivoFTP(out Error, Ruta + @"\", NombreArchivo);
            if (Error == "") App.SessionUltimoEnvioBD = EnvioBDProgramado();
        }

        /// <summary>Programa el envío de la base de datos en la siguiente venta de las próximas 24 horas.</summary>
        public void ProgramarEnvioBD(out string Error)
        {
            DateTime Hasta = AD.Fecha().AddDays(1);
            General().GuardarenConfiguraciones("EnvioBDProgramado", Hasta.ToString("yyyy-MM-dd HH:mm:ss"));
            App.SessionUltimoEnvioBD = DateTime.MinValue;
            Error = "Se programó el envío de la base de datos hasta " + Hasta.ToString("dd/MM/yyyy HH:mm");
        }

        /// <summary>Hasta cuándo está programado el envío; DateTime.MinValue si no lo está.</summary>
        public DateTime EnvioBDProgramado()
        {
            return DateTime.TryParse(Configuracion("EnvioBDProgramado"), out DateTime Fecha) ? Fecha : DateTime.MinValue;
        }
        #endregion

        #region Actualizaciones
        string Instalador(string Version)
        {
            return Path.Combine(Ruta, "actualizaciones", "PelviVan_" + Version + ".msi");
        }

        bool Descargar(out string Error, string Version)
        {
            Error = "";
            try
            {
                byte[] Archivo = new wsopravyaux.opravyaux().ActualizarAplicacion("wpf", Version);
                if (Archivo == null || Archivo.Length == 0) return false;
                Directory.CreateDirectory(Path.GetDirectoryName(Instalador(Version)));
                File.WriteAllBytes(Instalador(Version), Archivo);
                return true;
            }
            catch (Exception ex)
            {
                Error = "No se pudieron buscar actualizaciones: " + ex.Message;
                logger.Error(ex, "clsWpfModelo.Descargar");
                return false;
            }
        }

        /// <summary>Descarga la siguiente versión, si el servicio la tiene; Error dice cuál.</summary>
        public void DescargarActualizaciones(out string Error)
        {
            if (Descargar(out Error, App.VersionSiguiente))
                Error = "Nueva versión disponible: " + App.VersionSiguiente;
            else if (Error == "")
                Error = "PelviVan " + App.VersionActual + " es la versión más reciente";
        }

        /// <summary>Ejecuta el instalador de la siguiente versión (o de la beta).</summary>
        public void InstalarActualizaciones(out string Mensaje, bool EsBeta)
        {
            string Version = EsBeta ? App.VersionSiguienteBeta : App.VersionSiguiente;
            if (!File.Exists(Instalador(Version)) && !Descargar(out Mensaje, Version))
            {
                if (Mensaje == "") Mensaje = "No hay una actualización " + Version;
                return;
            }
            Mensaje = "";
            Process.Start(new ProcessStartInfo(Instalador(Version)) { UseShellExecute = true });
        }
        #endregion

        #region Archivo de estatus de conexión
        string ArchivoEstatus { get { return Path.Combine(Ruta, "estatus.txt"); } }

        public void LeerArchivoEstatus(out string Error)
        {
            Error = "";
            try
            {
                if (!File.Exists(ArchivoEstatus)) EscribirArchivoEstatus(out Error);
                Conectado = File.ReadAllText(ArchivoEstatus).Trim() == "Conectado=Si";
            }
            catch (Exception ex)
            {
                Error = "Estatus de conexión: " + ex.Message;
            }
        }

        public void EscribirArchivoEstatus(out string Error)
        {
            Error = "";
            try
            {
                Conectado = hayInternet();
                File.WriteAllText(ArchivoEstatus, "Conectado=" + (Conectado ? "Si" : "No"));
            }
            catch (Exception ex)
            {
                Error = "Estatus de conexión: " + ex.Message;
            }
        }

        /// <summary>Error avisa cuando la conexión cambió desde la última lectura.</summary>
        public void CompararArchivoEstatus(out string Error)
        {
            bool Anterior = Conectado;
            EscribirArchivoEstatus(out Error);
            if (Error == "" && Anterior != Conectado)
                Error = Conectado ? "Se restableció la conexión con el servidor" : "Se perdió la conexión con el servidor";
        }
        #endregion

        #region Catálogos e imágenes
        /// <summary>Hasta Limite registros de la tabla cuyo Codigo o Descripcion contienen el texto; la primera columna es Codigo.</summary>
        public void Listados(out string Error, out DataTable Tabla, string NombreTabla, string TextoBusqueda, int Limite)
        {
            Tabla = AD.RegistroConsultado(out Error, "SELECT TOP (@p1) Codigo, * FROM [Tabla]" + NombreTabla +
                " WHERE Codigo NOT LIKE 'x_x%' AND (Codigo LIKE @p0 OR Descripcion LIKE @p0) ORDER BY Descripcion", "%" + TextoBusqueda + "%", Limite);
        }

        public void ListarClasificaciones(out string Error, out string[] Clasificaciones)
        {
            DataTable Tabla = AD.RegistroConsultado(out Error, "SELECT DISTINCT Clasificacion FROM [Tabla]articulos " +
                "WHERE Estado = 'Activo' AND ISNULL(Clasificacion, '') <> '' ORDER BY Clasificacion");
            Clasificaciones = Tabla == null ? new string[0] : Tabla.AsEnumerable().Select(f => f[0].ToString()).ToArray();
        }

        /// <summary>Códigos y descripciones (en el mismo orden) de los artículos de la clasificación.</summary>
        public void ListarCodigosArticulos(out string Error, out string[] Codigos, out string[] Descripciones, string Clasificacion)
        {
            DataTable Tabla = Articulos(out Error, Clasificacion);
            Codigos = Tabla.AsEnumerable().Select(f => f["Codigo"].ToString()).ToArray();
            Descripciones = Tabla.AsEnumerable().Select(f => f["Descripcion"].ToString()).ToArray();
        }

        DataTable Articulos(out string Error, string Clasificacion)
        {
            return AD.RegistroConsultado(out Error, "SELECT Codigo, Descripcion FROM [Tabla]articulos WHERE Estado = 'Activo' AND Codigo NOT LIKE 'x_x%' " +
                "AND (@p0 = '' OR Clasificacion = @p0) ORDER BY Descripcion", Clasificacion) ?? new DataTable { Columns = { "Codigo", "Descripcion" } };
        }

        /// <summary>
        /// Descarga del servidor la imagen (jpg o png) de cada artículo de la clasificación a
        /// img\Codigo.
        /// </summary>
        public void DescargarImagenesArticulos(string Clasificacion = "")
        {
            Uri Servidor = new Uri(new wsopravynet.selvenix().Url);
            Directory.CreateDirectory(Path.Combine(Ruta, "img"));
            using (WebClient Cliente = new WebClient())
                foreach (DataRow Articulo in Articulos(out string Error, Clasificacion).Rows)
                    foreach (string Extension in new[] { ".jpg", ".png" })
                        try
                        {
                            string Archivo = Articulo["Codigo"] + Extension;
                            Cliente.DownloadFile(new Uri(Servidor, "/imagenes/" + App.SessionCodigo + "/" + Uri.EscapeDataString(Archivo)), Path.Combine(Ruta, "img", Archivo));
                            break;
                        }
                        catch (WebException) { }
        }

        /// <summary>La imagen del archivo; falla si el archivo no existe.</summary>
        public ImageSource CargarImagen(string Ruta)
        {
            BitmapImage Imagen = new BitmapImage();
            Imagen.BeginInit();
            Imagen.CacheOption = BitmapCacheOption.OnLoad;
            Imagen.UriSource = new Uri(Ruta, UriKind.Absolute);
            Imagen.EndInit();
            return Imagen;
        }

        /// <summary>El logotipo de la empresa de la sesión (png o jpg); null si no tiene.</summary>
        public ImageSource ImagenLogo()
        {
            foreach (string Extension in new[] { ".png", ".jpg" })
            {
                string Archivo = Path.Combine(Ruta, App.SessionCodigo + "logotipo" + Extension);
                if (File.Exists(Archivo)) return CargarImagen(Archivo);
            }
            return null;
        }

        /// <summary>La imagen de fondo de las ventas con esa opacidad; transparente si no hay.</summary>
        public Brush MostrarLogo(double Opacidad)
        {
            string Archivo = Path.Combine(Ruta, "img", Configuracion("ImagenFondo", "logo.png"));
            if (!File.Exists(Archivo)) return Brushes.Transparent;
            return new ImageBrush(CargarImagen(Archivo)) { Opacity = Opacidad, Stretch = Stretch.Uniform };
        }

        /// <summary>Copia la imagen elegida como imagen de fondo de las ventas.</summary>
        public void CopiarLogo(out string Error, string RutaOrigen, string NombreArchivo)
        {
            try
            {
                Directory.CreateDirectory(Path.Combine(Ruta, "img"));
                File.Copy(RutaOrigen, Path.Combine(Ruta, "img", NombreArchivo), true);
                General().GuardarenConfiguraciones("ImagenFondo", NombreArchivo);
                Error = "Se guardó la imagen de fondo";
            }
            catch (Exception ex)
            {
                Error = "No se pudo copiar la imagen: " + ex.Message;
            }
        }

        /// <summary>Cuenta las búsquedas de artículos (configuración ContadorBusquedas).</summary>
        public void ContadorBusquedas()
        {
            int.TryParse(Configuracion("ContadorBusquedas", "0"), out int Busquedas);
            General().GuardarenConfiguraciones("ContadorBusquedas", (Busquedas + 1).ToString());
        }

        public DataTable obtenerDocumento(string Documento, string Folio)
        {
            return AD.RegistroConsultado(out string Error, "SELECT * FROM [Tabla]documento" + Documento + " WHERE Folio = @p0", Folio) ?? new DataTable();
        }

        /// <summary>Número de piezas del documento.</summary>
        public string obtenerCantidadArticuloPorDocumento(string Documento, string Folio)
        {
            string Cantidad = AD.DatoTablas("SELECT SUM(Cantidad) FROM [Tabla]desglose" + Documento + " WHERE FolioDocumento = @p0", "", Folio);
            return Cantidad == "" ? "0" : Cantidad;
        }
        #endregion

        #region Ventas en espera
        public bool ExistenVentasEnCaptura()
        {
            string Ventas = AD.DatoTablas("SELECT COUNT(*) FROM [Tabla]documentoventa WHERE Estado = 'Capturando'");
            return Ventas != "" && Ventas != "0";
        }

        public void PonerVentasEnEspera()
        {
            AD.RegistroModificado("UPDATE [Tabla]documentoventa SET Estado = 'EnEspera' WHERE Estado = 'Capturando'");
        }

        /// <summary>Si se resuelve el nombre del servidor de los servicios web.</summary>
        public bool hayInternet()
        {
            try
            {
                Dns.GetHostEntry(new Uri(new wsopravynet.selvenix().Url).Host);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "clsWpfModelo.hayInternet");
                return false;
            }
        }
        #endregion
    }
}
