/*
 * Runs a point-of-sale sale screen. Article codes are typed, scanned or picked from classification
 * tabs. Each one is priced, converted to MXN and handed to clsArticulo.obtenerCantidad, which
 * returns an error text and the document folio. LlenarDesglose then reloads the line grid and
 * ActualizarTotales the totals. The current folio lives in varFolioDocumento.Text and is mirrored
 * into App.SessionFolioVentaActual after each change. Client data, price list, discount type and
 * extra fields travel between methods and popups through the _SessionValoresDocumento slots, and
 * popups report their outcome through App.SessionBotonDialogo. CobrarDocumento saves, charges or
 * sends the document, prints, resets the screen and starts a background upload.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using _Excel = Microsoft.Office.Interop.Excel;
using PelviVan.controllers;
using NLog;
using System.Drawing;
using PelviVan.clsSelvenix;
using PelviVan.ucPopups;
using PelviVan.models;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Lógica de interacción para ucDocumento.xaml
    /// </summary>
    public partial class ucDocumento : UserControl
    {
        #region variables Globales para acceso en cualquier metodo
        /// <summary>
        /// Shared out-target for the data-layer calls. Each call overwrites it, so it only reflects
        /// the most recent operation, and the background work in GuardarPDF and SolicitarEnvioBD
        /// writes to it too.
        /// </summary>
        string Error;
        string CodigoCliente;
        string SucursalCliente;
        /// <summary>
        /// Stays empty for counter sales. LlenarDesglose and cargarClienteSeleccionado fill it as
        /// "yyyy-MM-dd HH:mm:ss" text, and every obtenerCantidad and guardarDesglose call sends it
        /// with the document data.
        /// </summary>
        string FechaPrometido = "";
        /// <summary>
        /// Filled in BuscarCodigo from the article that was just found. The manual, generic and
        /// edit paths pass whatever value the last searched article left here.
        /// </summary>
        string CodigoBarras;
        string Descripcion;
        /// <summary>
        /// Static, so every open sale screen shares the printer, copy and drawer settings.
        /// UserControl_GotFocus reloads them from configuration whenever the control or one of its
        /// children gains focus.
        /// </summary>
        static string _nombreImpresora = "";
        static string _NumeroCopias= "1";
        static string _NumeroCopiasEtiquetas = "1";
        /// <summary>
        /// Whether a label is printed for an added article. Configuraciones loads it and the
        /// checkbox changes it; in manual capture mode it is switched off only for the add call
        /// itself.
        /// </summary>
        bool CheckImprimir;
        static string _AbrirCajon = "";
        static string _ImpresoraCajon = "";
        /// <summary>
        /// Last article lookup table returned by clsArticulo.manualWay. Later obtenerCantidad calls
        /// receive it as the article data, so it has to belong to the article being added or edited
        /// at that moment.
        /// </summary>
        DataTable result = new DataTable();
        /// <summary>
        /// Lines currently bound to gridDesglose and the source for the Excel export. It is set to
        /// null when the load query fails.
        /// </summary>
        DataTable Tabla = new DataTable();
        clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
        /// <summary>
        /// Only its txtDescripcionAvanzada text is read here, as the extra description for articles
        /// added by code or manually. The generic-article dialog that is actually shown is a
        /// separate instance created in agregarArticuloGenerico.
        /// </summary>
        ucArticuloGenerico UcArticuloGenerico = new ucArticuloGenerico();
        private ModeloSelvenix.clsSelvenix.clsDocumentos Documentos = new ModeloSelvenix.clsSelvenix.clsDocumentos();
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        clsConfiguracion ConfiguracionController = new clsConfiguracion();
        string ConfiguracionDesglosar = "";

        PelviVan.clsSelvenix.clsAccesoDatos Acceso = new PelviVan.clsSelvenix.clsAccesoDatos();
        
        clsCobro Cobros = new clsCobro();
        private PelviVan.clsSelvenix.clsWpfModelo WM = new PelviVan.clsSelvenix.clsWpfModelo();
        /// <summary>
        /// Static handle to the snackbar last used by MostrarSnackBar, reachable from other
        /// classes.
        /// </summary>
        public static MaterialDesignThemes.Wpf.Snackbar Snackbar;
        /// <summary>
        /// Twenty document slots shared with ucSeleccionaCliente. Slots used here: 1 client code, 2
        /// branch, 3 price list, 4 seller, 5 route, 8 a flag defaulted to "true", 10 discount type,
        /// 11 observations, 12 to 16 the five additional fields, 17 promised date and 19 article
        /// count.
        /// </summary>
        private string[] _SessionValoresDocumento = new string[20];
        private string _FormatoImpresion = "";
        private string _FormatoImpresionEtiquetas = "";
        /// <summary>
        /// Folio the control was opened with. varFolioDocumento.Text holds the folio that changes
        /// as the sale is built.
        /// </summary>
        public string FolioDoc = "";
        /// <summary>
        /// Holds "Lector de codigos" or "Captura Manual". In manual mode BuscarCodigo opens the
        /// edit dialog right after each add.
        /// </summary>
        public string ModoCaptura = "";
        /// <summary>
        /// Guard against charging twice. It is set while CobrarDocumento runs and cleared on each
        /// of its exit paths.
        /// </summary>
        public bool Cobrando = false;
        /// <summary>
        /// Moment of the previous key press in the search box. txtBuscarArticulo_KeyDown uses it to
        /// tell scanner input from typing.
        /// </summary>
        DateTime TiempoUltimoPresionado;
        private bool MostrarCambio = false;
        /// <summary>
        /// True when the Enter that started the current search came within 30 ms of the previous
        /// key. It is passed to clsArticulo and decides whether an unknown code triggers the alert
        /// sound.
        /// </summary>
        private bool seUsoLector = false;
        #endregion
        /// <summary>
        /// Builds the sale screen in one of two ways. An existing folio has its lines and client
        /// loaded; an empty folio gives a new sale with the counter client.
        /// </summary>
        public ucDocumento(string Folio, string NombreDocumento)
        {
            try
            { //INICIALIZAR FORMATOS REGIONALES DE ESPAÑOL PARA FECHAS, HORAS Y MONEDAS
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");
                InitializeComponent();
                // Classification tabs are added before the rest of the setup. Their contents are
                // built later, on first selection.
                CargarSoloFichas();
                varFolioDocumento.Text = Folio;
                App.SessionFolioVentaActual = varFolioDocumento.Text;
                FolioDoc = Folio;
                // A validation name is taken for the new sale; resetDesglose takes a fresh one
                // after each charge.
                varNombreValidacion.Text = DocumentoVenta.NombreValidacion();
                VarDiasCredito.Text = "0";
                // Focus is requested at Background priority, so it runs after the pending loading
                // and layout work instead of during construction.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => txtBuscarArticulo.Focus()));
                Configuraciones();
                result = new DataTable();
                // An empty folio means a new sale. Only the counter client from configuration is
                // loaded, and the first added article creates the document.
                if(Folio!="")
                LlenarDesglose(out Error, Folio, NombreDocumento);
                else DatosClienteSeleccionado(out Error, "", "", "");
            }
            catch (Exception e)
            {
                // Any failure during construction is only logged, so the screen can open partly
                // configured.
                logger.Error(e, "ucDocumento.ucDocumento");
            }
        }

        #region BOTONES
        /// <summary>
        /// The search button runs the same lookup as pressing Enter in the search box.
        /// </summary>
        private async void BtnBuscarArticulo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await BuscarCodigo(txtBuscarArticulo.Text);
            }
            catch (Exception ex) 
            {
                logger.Error(ex, "ucDocumento.BtnBuscarArticulo_Click");
            }
        }
        /// <summary>
        /// Turns the text in the search box into a sale line. "/" opens the generic article dialog
        /// after a permission check, "n*code" adds n units, and anything else adds one unit. The
        /// article must be Activo and a client must be loaded; its price is converted to MXN and
        /// sent to obtenerCantidad, and the returned folio is then reloaded into the grid.
        /// </summary>
        private async Task BuscarCodigo(string codigoArticulo)
        {
            try
            {
                // Blank or whitespace-only text does nothing.
                codigoArticulo = codigoArticulo.Trim();
                if (codigoArticulo != "")
                {
                    if (codigoArticulo == "/")
                    {
                        // Users who fail the Caja check get an authorization dialog.
                        // App.SessionBotonDialogo holds the outcome that is checked next.
                        await tienePermiso("Permiso para agregar el ''Articulo Generico''", "Caja", false, "", "Supervisado");
                        if (App.SessionBotonDialogo == "Aceptar")
                        {
                            agregarArticuloGenerico(null, null);
                        }
                        // Returning here keeps "/" from ever being looked up as an article code.
                        return;
                    }
                    else
                    {
                        // Apostrophes become hyphens, so "AB'12" is searched as "AB-12"; the code
                        // later goes into SQL text through EscaparSql.
                        codigoArticulo = codigoArticulo.Replace('\'', '-');
                        int cantidad = 1;
                        clsArticulo ClsArticulo = new clsArticulo();
                        ClsArticulo.seUsoLector = this.seUsoLector;
                        // "5*7501022242685" gives cantidad 5 and the code after the star, while
                        // "*7501022242685" keeps cantidad 1. A non-numeric prefix such as "x*123"
                        // makes Int32.Parse throw, so the box is cleared and nothing is added.
                        // Only the part between the first and second star is used as the code.
                        if (codigoArticulo.Contains("*"))
                        {
                            //Para multiplicar las cantidades digitadas antes de un codigo x Ej: 5*7501022242685 para inventario o venta!!!
                            string[] codigoData = codigoArticulo.Split('*');
                            if (codigoData != null && codigoData.Length > 0)
                            {
                                if (!string.IsNullOrEmpty(codigoData[0]))
                                {
                                    try
                                    {
                                        cantidad = Int32.Parse(codigoData[0]);
                                        codigoArticulo = codigoData[1];
                                    }
                                    catch
                                    {
                                        txtBuscarArticulo.Text = "";
                                        return;
                                    }
                                } else {
                                    codigoArticulo = codigoData[1];
                                }
                            }
                        }
                        // An empty table, with no columns or no rows, means the code was not found
                        // and leads to the else branch below.
                        result = await ClsArticulo.manualWay(codigoArticulo, "");
                        if (result.Columns.Count > 0 && result.Rows.Count > 0)
                        {
                            string Estatus = result.Rows[0]["Estado"].ToString();
                            // Any state other than "Activo" blocks the add, and the search text is
                            // left as it was.
                            if (Estatus != "Activo")
                            {
                                ucPopupAviso Popup = new ucPopupAviso("Este articulo se encuentra: " + Estatus, "");
                                await DialogHostEx.ShowDialog(this, Popup);
                                return;
                            }
                            // From here on the article's own Codigo is used. A scanned barcode
                            // therefore becomes the article code in the SQL lookups, the add call
                            // and the search box.
                            codigoArticulo = result.Rows[0]["Codigo"].ToString();
                            string VentaPorPesada = result.Rows[0]["VentaPorPesada"].ToString();
                            List<string> data = new List<string>();
                            string Precio = "PrecioVentaPieza";
                            // RevisarCliente reloads the counter client when none is set. It
                            // returns the price list shown in PrecioAsignado, which names the
                            // price column to read.
                            RevisarCliente(out Error, out Precio);
                            if (Error != "")
                            {
                                MessageBox.Show(Error);
                                await SeleccionarCliente();
                                return;
                            }
                            // This dialog is not shown. It is built from the session slots only to
                            // read observations, additional fields, seller, route and checkbox
                            // values for the add call.
                            ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                            PelviVan.clsSelvenix.clsAccesoDatos Acceso = new PelviVan.clsSelvenix.clsAccesoDatos();
                            CodigoBarras = Acceso.DatoTablas("SELECT CodigoBarras FROM [Tabla]Articulos WHERE Codigo='" + EscaparSql(codigoArticulo) + "'", "");
                            Descripcion = Acceso.DatoTablas("SELECT Descripcion FROM [Tabla]Articulos WHERE Codigo ='" + EscaparSql(codigoArticulo) + "'", "");

                            string Estado = "Capturando";
                            // These three price lists have no column of their own in the article
                            // row, so they use PrecioVentaPieza. Any other list name is read
                            // directly as a column; a name that is not a column makes the row
                            // indexer throw, which ends in the catch.
                            if (Precio == "General" || Precio == "Historico" || Precio == "Historico+costo")
                                Precio = "PrecioVentaPieza";
                            // data[0] --> error
                            // data[1] --> folio actualizado
                            decimal ValorUnitario = Convert.ToDecimal(result.Rows[0][Precio].ToString());
                            // The unit price is converted from the article's own currency to MXN
                            // before it is sent to the document; without an exchange rate the
                            // article is not added.
                            ValorUnitario = ClsArticulo.ConversionMonedas(out Error, ValorUnitario, result.Rows[0]["CodigoMoneda"].ToString(), "MXN");
                            if (Error != "")
                            {
                                ucPopupAviso Popup = new ucPopupAviso(Error, "");
                                await DialogHostEx.ShowDialog(this, Popup);
                                return;
                            }
                            // The label flag is forced off only for this call in manual capture
                            // mode and put back right after, so the user's setting is kept.
                            bool ImprimirEtiqueta = CheckImprimir;
                            if (ModoCaptura == "Captura Manual"){
                                CheckImprimir = false;
                            }
                            // The first argument is the line id, empty here so a new line is
                            // created; quantity, converted unit price and the article row follow.
                            // The final false is the argument the edit paths pass as true. The
                            // returned list holds an error text at index 0 and the document folio
                            // at index 1.
                            data = await ClsArticulo.obtenerCantidad
                            (
                                "", "Venta", varFolioDocumento.Text, "", varNombreValidacion.Text, "", FechaPrometido, "", VarDiasCredito.Text, "", //Datos del Documento
                                App.SessionTipoMoneda, App.SessionTipoCambio, ConfiguracionDesglosar, CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text, "", "", "",
                                SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text, //Datos del Documento
                                Estado, "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), //Datos del Documento CORREOREFERENCIA
                                Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), UcArticuloGenerico.txtDescripcionAvanzada.Text, cantidad,
                                Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked), PrecioAsignado.Text, CheckImprimir, CodigoBarras, Descripcion, result, codigoArticulo, 0, false,
                                "0", ValorUnitario, varFolioDocumento.Text, false
                            );
                            CheckImprimir = ImprimirEtiqueta;
                            // Two messages still count as an added line. Negative stock only
                            // raises a snackbar, while insufficient stock reloads the grid and
                            // then shows a popup. Any other message leaves the grid and the folio
                            // as they were.
                            if (data[0] == "") //Sin error en agregado de articulos
                            {
                                varFolioDocumento.Text = data[1];
                                App.SessionFolioVentaActual = varFolioDocumento.Text;
                                LlenarDesglose(out Error, data[1], "Venta");
                            }
                            else
                            {
                                if (data[0] == "El inventario se afectó en negativo")
                                {
                                    MostrarSnackBar("El inventario se afectó en negativo");
                                    varFolioDocumento.Text = data[1];
                                    App.SessionFolioVentaActual = varFolioDocumento.Text;
                                    LlenarDesglose(out Error, data[1], "Venta");
                                }
                                else
                                {
                                    if (data[0] == "No hay suficientes Existencias")
                                    {
                                        LlenarDesglose(out Error, data[1], "Venta");
                                        varFolioDocumento.Text = data[1];
                                        App.SessionFolioVentaActual = varFolioDocumento.Text;
                                        ucPopupAviso Popup = new ucPopupAviso("No hay suficientes Existencias", "");
                                        await DialogHostEx.ShowDialog(this, Popup);
                                    }
                                }
                            }
                            txtBuscarArticulo.Focus();
                            // Articles sold by weight clear the box. Others leave their code
                            // selected, so pressing Enter again adds one more unit.
                            if (VentaPorPesada == "1")
                                txtBuscarArticulo.Text = "";
                            else
                            {
                                txtBuscarArticulo.Text = codigoArticulo;
                            }
                            txtBuscarArticulo.SelectAll();
                        }
                        else // result es nulo
                        {
                            // Only scanner input gets the alert sound. Users who fail the Caja
                            // check then get a VentasModificar authorization dialog opened with
                            // authentication required.
                            if (seUsoLector)
                            {
                                SystemSounds.Exclamation.Play();
                                if (!WM.tienePermiso("Caja", "", "Supervisado"))
                                {
                                    await tienePermiso("No se encontro el articulo: " + codigoArticulo, "VentasModificar", true, "1","");
                                }
                            }
                            txtBuscarArticulo.Text = "";
                            txtBuscarArticulo.Focus();
                        }
                        // Manual capture opens the edit dialog for the first grid line showing
                        // this code. When no line shows it, the currently selected line is used,
                        // or a message appears if none is selected.
                        if (ModoCaptura == "Captura Manual")
                        {
                            await EdicionArticulo(codigoArticulo);
                        }
                    }
                }
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.BuscarCodigo");
            }
        }
        /// <summary>
        /// Creates a configuration row named Dato when DatoConfiguracion returns empty text for it.
        /// The stored value is valor, or the current capture-mode combo text when valor is empty.
        /// For example, existeConfig("MostrarCambio", "false") inserts ('MostrarCambio', 'false')
        /// only the first time; existing rows are not updated.
        /// </summary>
        private void existeConfig(string Dato, string valor="")
        {
            try
            {
                // This local shadows the ModoCaptura field, so the field is not touched here.
                string ModoCaptura = "";
                if (valor == "")
                    ModoCaptura = cmbModoCaptura.Text;
                else
                    ModoCaptura = valor;
                if (Acceso.DatoConfiguracion(Dato, "", "") == "")
                {
                    Acceso.RegistroModificado("INSERT INTO [Tabla]Configuraciones(Dato,Valor) VALUES('" + EscaparSql(Dato) + "','" + EscaparSql(ModoCaptura) + "')", "", "");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "ucDocumento.existeConfig");
            }
        }
        /// <summary>
        /// Loads the screen's stored settings in order: label printing, counter client and branch,
        /// capture mode, print formats, discount type, copy counts, change display and the
        /// article-button panel. An exception at any step is logged and the later steps are
        /// skipped.
        /// </summary>
        private void Configuraciones()
        {
            try
            {
                //Configuracion Imprimir Etiquetas
                string ConfiguracionImprimirEtiquetas = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='ImprimirEtiqueta'", "");
                // A missing setting leaves printing off. A stored value must be text
                // Convert.ToBoolean accepts, such as "True" or "false"; otherwise the rest of this
                // method is skipped.
                if (ConfiguracionImprimirEtiquetas == null || ConfiguracionImprimirEtiquetas == "")
                {
                    CheckImprimir = false;
                }
                else
                {
                    ImprimirEtiqueta_Check.IsChecked = Convert.ToBoolean(ConfiguracionImprimirEtiquetas);
                    CheckImprimir = Convert.ToBoolean(ConfiguracionImprimirEtiquetas);
                }
                //CLIENTE PREDEFINIDO DE VENTAS DE MOSTRADOR
                App.SessionClientePredefinido = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='ClienteMostrador'", "");
                txtDefaultUser.Text = App.SessionClientePredefinido;
                //SUCURSAL PREDEFINIDO DE VENTAS DE MOSTRADOR
                App.SessionSucursalPredefinida = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='SucursalMostrador'", "");
                txtDefaultSucursal.Text = App.SessionSucursalPredefinida;
                //MODO DE CAPTURA SELECIONAR DEL COMBOBOX
                existeConfig("ModoCaptura", "");
                ModoCaptura = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='ModoCaptura'", "");
                if (ModoCaptura == "Captura Manual")
                    cmbModoCaptura.SelectedIndex = 1;
                else
                    cmbModoCaptura.SelectedIndex = 0;
                //FORMATOS DE DOCUMENTO Y ETIQUETA CARGA DE CONFIGURACIÓN
                clsConfiguracion ConfiguracionController = new clsConfiguracion();
                clsAccesoDatosGeneral AccesoDatosGeneral = new clsAccesoDatosGeneral();
                AccesoDatosGeneral.Aplicacion = "WPF";
                string error = "";
                AccesoDatosGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                // The document format comes from clsConfiguracion under the "Venta" reference, and
                // the label format from clsAccesoDatosGeneral with "codigos0001" as its default.
                // Both are cached for the buttons that open the format files.
                string FormatoDocumentos = ConfiguracionController.obtenerConfiguracionNoBoleana("FormatoImpresion", "Venta", "");
                string FormatoEtiquetas = AccesoDatosGeneral.DatoConfiguracion(out error, "FormatoEtiquetasVenta", "codigos0001");
                txtFormatoImpresionEtiqueta.Text = FormatoEtiquetas;
                txtFormatoImpresion.Text = FormatoDocumentos;
                _FormatoImpresion = txtFormatoImpresion.Text;
                _FormatoImpresionEtiquetas = txtFormatoImpresionEtiqueta.Text;
                //TIPO DESCUENTO
                _SessionValoresDocumento[10] = ConfiguracionController.obtenerConfiguracionNoBoleana("TipoDescuento", "", "");
                if (_SessionValoresDocumento[10] != "")
                    cmbTipoDescuento.Text = _SessionValoresDocumento[10];
                else
                    _SessionValoresDocumento[10] = cmbTipoDescuento.Text;
                // Both copy counts default to "1" when not configured.
                _NumeroCopias = AccesoDatosGeneral.DatoConfiguracion(out error, "CopiasDocumentos", "1");
                _NumeroCopiasEtiquetas = AccesoDatosGeneral.DatoConfiguracion(out error, "CopiasEtiquetasVenta", "1");
                cmbNumeroCopias.Text = _NumeroCopias;
                cmbNumeroCopiasEtiquetas.Text = _NumeroCopiasEtiquetas;
                // The row is made to exist with "false" before the checkbox setting is read.
                existeConfig("MostrarCambio", "false");
                MostrarCambio = ConfiguracionController.obtenerConfiguracionCheckbox("MostrarCambio", "", "");
                MostrarCambio_Check.IsChecked = MostrarCambio;
                // When the setting is absent, the toggle's current state serves as the default, so
                // the value read back matches the screen.
                tglMostrarBotonesArticulos.IsChecked = Convert.ToBoolean(Acceso.DatoConfiguracion("MostrarBotonesArticulos", tglMostrarBotonesArticulos.IsChecked.ToString(), ""));
                if (tglMostrarBotonesArticulos.IsChecked == true)
                    expBotonesArticulos.IsExpanded = true;
                // Shows the logo at 0.25 opacity behind the line grid.
                gridDesglose.Background = WM.MostrarLogo(0.25);
            }
            catch (Exception e)
            {
                logger.Error(e, "ucDocumento.Configuraciones");
            }
        }
        /// <summary>
        /// Gives the price list to use for a new line, loading the counter client first when no
        /// client is set. Error is empty when a client is available. PrecioPreferente is the
        /// PrecioAsignado text in every case, including after an exception.
        /// </summary>
        private void RevisarCliente(out string Error, out string PrecioPreferente)
        {
            try
            {
                Error = "";
                // Only an empty code triggers the reload. DatosClienteSeleccionado leaves the code
                // empty when the counter client is not found, so the next search tries again.
                if (CodigoCliente == "")
                    DatosClienteSeleccionado(out Error, "", "", "");
                PrecioPreferente = PrecioAsignado.Text;
            }
            catch (Exception e)
            {
                logger.Error(e, "ucDocumento.RevisarCliente");
                PrecioPreferente = PrecioAsignado.Text;
                Error = e.Message;
            }
        }
        /// <summary>
        /// Opens the document format file through the program the system associates with .txt
        /// files. A missing file throws, and a snackbar names the format.
        /// </summary>
        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string Ruta = string.Format("{0}\\impresiones\\{1}.txt", "C:\\Selvenix\\PelviVan", _FormatoImpresion);
                System.Diagnostics.Process.Start(Ruta);
            }
            catch (Exception ex){
                logger.Error(ex, "ucDocumento.btnEditarFormatoImpresion_Click");
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresion);
            }
        }
        #endregion

        #region METODOS
        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal; for
        /// example, "O'Brien" becomes "O''Brien". A null value gives an empty string.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }
        /// <summary>
        /// Sets the client fields from the session client, falling back to slots 1 and 2 when the
        /// session holds "0" or nothing. Error is empty only when the client row was found. A
        /// missing row or code gives a message naming the client code.
        /// </summary>
        private void CargarClientePredeterminado(out string Error)
        {
            try
            {
                if ((App.SessionCodigoClienteDocumento.Equals("0") || App.SessionCodigoClienteDocumento.Equals("")) && _SessionValoresDocumento[1] != null){
                    App.SessionCodigoClienteDocumento = _SessionValoresDocumento[1];
                    App.SessionSucursalClienteDocumento = _SessionValoresDocumento[2];
                }
                CodigoCliente = App.SessionCodigoClienteDocumento;
                SucursalCliente = App.SessionSucursalClienteDocumento;
                if (!App.SessionCodigoClienteDocumento.Equals("0") && !App.SessionCodigoClienteDocumento.Equals(""))
                {
                    // The LEFT JOIN keeps clients with no address row, whose address columns then
                    // come back empty. If several rows match, only the first is read.
                    DataTable ResultadoDatosCliente = Acceso.RegistroConsultado( out Error, "SELECT * " +
                        "FROM [Tabla]clientes C " +
                        "LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente = C.Codigo " +
                        "WHERE Codigo = '" + EscaparSql(CodigoCliente) + "' AND Sucursal = '" + EscaparSql(SucursalCliente) + "' ");
                    try
                    {
                        ClienteSeleccionado.Text = CodigoCliente + " | " + ResultadoDatosCliente.Rows[0]["NombreEmpresa"].ToString() + " ";
                        DomicilioSeleccionado.Text = ResultadoDatosCliente.Rows[0]["Calle"].ToString() + " " + ResultadoDatosCliente.Rows[0]["NoInterior"].ToString() + " " + ResultadoDatosCliente.Rows[0]["NoExterior"].ToString();
                        PrecioAsignado.Text = ResultadoDatosCliente.Rows[0]["PrecioPreferente"].ToString();
                        ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                        SeleccionCliente.cmbRuta.SelectedValue = ResultadoDatosCliente.Rows[0]["CodigoRuta"].ToString();
                        SeleccionCliente.cmbPrecioPreferente.SelectedValue = ResultadoDatosCliente.Rows[0]["PrecioPreferente"].ToString();
                        SeleccionCliente.txtVendedor.Text = ResultadoDatosCliente.Rows[0]["CodigoVendedor"].ToString();
                        App.SessionNombreDialogo = "";
                        Error = "";
                    }
                    catch(Exception ex){
                        Error = "Revisa el codigo del cliente Ventas de Mostrador. 'CargarClientePredeterminado' " + CodigoCliente + " " + ex.Message;
                    }
                }
                else Error = "Revisa el codigo del cliente Ventas de Mostrador. 'CargarClientePredeterminado' " + CodigoCliente + " ";
            }
            catch(Exception ex) {
                logger.Error(ex, "ucDocumento.CargarClientePredeterminado");
                Error = ex.Message;
            }
        }
        /// <summary>
        /// Applies the result of the client dialog once it has closed. When the price list changed
        /// and the sale has lines, the user can reprice every line; the client change is saved to
        /// the document header either way. Callers do not wait for it, since it is async void.
        /// </summary>
        private async void cargarClienteSeleccionado()
        {
            try
            {
                if ( App.SessionBotonDialogo == "Aceptar" )
                {
                    if (App.SessionNombreDialogo == "SeleccionaCliente")
                    {
                        // Slot 3 holds the price list chosen in the dialog, slot 17 the promised
                        // date and slot 18 the validation name. A slot 17 value that is not a date
                        // throws, and the whole change is dropped through the catch.
                        string precioPreferente = App.SessionValoresDocumento[3];
                        string precioAsignado = PrecioAsignado.Text;
                        FechaPrometido = Convert.ToDateTime(App.SessionValoresDocumento[17]).ToString("yyyy-MM-dd HH:mm:ss");
                        varNombreValidacion.Text = App.SessionValoresDocumento[18];
                        // Asks about repricing only when the newly chosen price list differs from
                        // the one shown and the sale already has lines. Otherwise, or when the
                        // repricing is declined, the client change is just saved.
                        bool CambiarPrecios = false;
                        if (precioPreferente != precioAsignado && gridDesglose.Items.Count > 0)
                        {
                            ucPopupPregunta preguntaPrecio = new ucPopupPregunta("Se ha cambiado el precio preferente, ¿Deseas cambiar el precio de los articulos al precio asigado?");
                            await DialogHostEx.ShowDialog(this, preguntaPrecio);
                            CambiarPrecios = App.SessionBotonDialogo == "Aceptar";
                            if (CambiarPrecios)//CAMBIO DE PRECIOS A LOS ARTICULOS EN EL DESGLOSE.
                            {
                                clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
                                // Each line is looked up again, and its quantity, extra text and
                                // discount are resent with the new price. The Id marks it as an
                                // existing line, and the final true matches the edit paths.
                                foreach (DataRowView row in gridDesglose.Items)
                                {
                                    clsArticulo ClsArticulo = new clsArticulo();
                                    result = await ClsArticulo.manualWay(row["Codigo"].ToString(), "");
                                    string precio;
                                    // As in BuscarCodigo, these list names use PrecioVentaPieza
                                    // and any other name is read as a column of the article row.
                                    if (precioPreferente == "General" || precioPreferente == "Historico" || precioPreferente == "Historico+costo")
                                        precio = result.Rows[0]["PrecioVentaPieza"].ToString();
                                    else precio = result.Rows[0][precioPreferente].ToString();

                                    string idDesglose = row["Id"].ToString();
                                    string codigo = row["Codigo"].ToString();
                                    // The price text is split at "." and rebuilt as whole part
                                    // plus fraction. "12" becomes "12.00" and gives 12, while
                                    // "12.5" gives 12 + 0.5 = 12.5. A third part, as in "1.2.3",
                                    // is ignored.
                                    if (!precio.Contains("."))
                                        precio = precio + ".00";
                                    string[] sPrecio = precio.Replace(" ", "").Split('.');
                                    float precioAux = Convert.ToInt32(sPrecio[0]);
                                    precioAux += float.Parse("0." + sPrecio[1]);
                                    ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                                    List<string> documentoResult = new List<string>();
                                    documentoResult = ClsArticulo.obtenerCantidad(
                                        idDesglose, "Venta", varFolioDocumento.Text, "", varNombreValidacion.Text, "", FechaPrometido, "", VarDiasCredito.Text, "", //Datos del Documento
                                        App.SessionTipoMoneda, App.SessionTipoCambio, ConfiguracionDesglosar, CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text, "", "", "",
                                        SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text, //Datos del Documento
                                        "", "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), //Datos del Documento CORREOREFERENCIA
                                        Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), row["Extra"].ToString(), Convert.ToDecimal(row["Cantidad"]),
                                        Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked), PrecioAsignado.Text, CheckImprimir, CodigoBarras, Descripcion, result, codigo, 0, false,
                                        row["Descto"].ToString(), Convert.ToDecimal(precioAux), varFolioDocumento.Text, true).Result;

                                    // Inside the loop the new list is stored, the client reloaded
                                    // and the header saved once per line. CambiarPrecios being
                                    // true keeps the save below from running again.
                                    App.SessionValoresDocumento[3] = precioPreferente;
                                    _SessionValoresDocumento = App.SessionValoresDocumento;
                                    DatosClienteSeleccionado(out Error, _SessionValoresDocumento[1], _SessionValoresDocumento[2], _SessionValoresDocumento[3]);
                                    if (varFolioDocumento.Text != "")
                                    {
                                        clsDocumentoVenta Accceso = new clsDocumentoVenta();
                                        SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                                        string Estado = "Capturando";
                                        Accceso.guardarDesglose(out Error, "", "Venta", varFolioDocumento.Text, VarFolioAleatorio.Text, varNombreValidacion.Text, "", FechaPrometido, "", VarDiasCredito.Text, "", //Datos del Documento
                                        App.SessionTipoMoneda, App.SessionTipoCambio, "", CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text, "", "", "",
                                        SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text, //Datos del Documento
                                        Estado, "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), //Datos del Documento CORREOREFERENCIA
                                        Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), "", 0,
                                        Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                        PrecioAsignado.Text, null, "", 0, false, "0", 0, "", "Guardar", 0);
                                    }
                                    // The grid is reloaded only after a clean or negative-stock
                                    // result, and the folio shown is replaced by the one returned.
                                    if (documentoResult[0] == "" || documentoResult[0] == "El inventario se afectó en negativo")
                                    { //Sin error en agregado de articulos
                                        varFolioDocumento.Text = documentoResult[1];
                                        App.SessionFolioVentaActual = varFolioDocumento.Text;
                                        LlenarDesglose(out Error, documentoResult[1], "Venta");
                                    }
                                }
                            }
                        }      
                        // Without repricing, the new price list and client are still stored. When
                        // a document exists, they are saved to its header with guardarDesglose in
                        // "Guardar" mode.
                        if (!CambiarPrecios)
                        {
                            App.SessionValoresDocumento[3] = precioPreferente;
                            _SessionValoresDocumento = App.SessionValoresDocumento;
                            DatosClienteSeleccionado(out Error, _SessionValoresDocumento[1], _SessionValoresDocumento[2], _SessionValoresDocumento[3]);
                            if (varFolioDocumento.Text != "")
                            {
                                clsDocumentoVenta Accceso = new clsDocumentoVenta();
                                ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                                string Estado = "Capturando";
                                Accceso.guardarDesglose(out Error, "", "Venta", varFolioDocumento.Text, VarFolioAleatorio.Text, varNombreValidacion.Text, "", FechaPrometido, "", VarDiasCredito.Text, "", //Datos del Documento
                                App.SessionTipoMoneda, App.SessionTipoCambio, "", CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text, "", "", "",
                                SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text, //Datos del Documento
                                Estado, "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), //Datos del Documento CORREOREFERENCIA
                                Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), "", 0,
                                Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                                PrecioAsignado.Text, null, "", 0, false, "0", 0, "", "Guardar", 0);
                            }
                        }                      
                    }
                    else if (App.SessionNombreDialogo == "CalculadorachipBotonArticulo")
                    {
                    }
                }
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.cargarClienteSeleccionado");
            }
        }
        /// <summary>
        /// Loads a client into the screen fields and session slots. An empty code selects the
        /// counter client and branch from configuration and starts a fresh slot array with no
        /// promised date. An explicit price list overrides the client's stored one, and Error is
        /// set when no row matches.
        /// </summary>
        private void DatosClienteSeleccionado(out string Error, string cCodigo, string cSucursal, string cPrecioPreferente)
        {
            try
            {
                Error = "";
                if (cCodigo == "")
                {
                    cCodigo = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='ClienteMostrador'", "");
                    cSucursal = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='SucursalMostrador'", "");
                    // A new array drops every slot from the previous sale, so the new sale starts
                    // without seller, route or extra fields.
                    _SessionValoresDocumento = new string[20];
                    FechaPrometido = "";
                }
                DataTable result = Acceso.RegistroConsultado(out Error, "SELECT * " +
                        "FROM [Tabla]clientes C " +
                        "LEFT JOIN [Tabla]clientesdireccion  D ON D.CodigoCliente = C.Codigo " +
                        "WHERE Codigo = '" + EscaparSql(cCodigo) + "' AND Sucursal = '" + EscaparSql(cSucursal) + "' ");
                // Cleared before the check, so a missing client leaves CodigoCliente empty and
                // RevisarCliente reloads the counter client on the next search.
                CodigoCliente = "";
                SucursalCliente = "";
                // The global slot array receives the current validation name even when the client
                // is not found.
                App.SessionValoresDocumento[18] = varNombreValidacion.Text;
                if (result.Rows.Count == 0)
                    Error = "No se encontraron los datos del cliente especificado. " + cCodigo;
                else
                {
                    CodigoCliente = cCodigo;
                    SucursalCliente = cSucursal;
                    ClienteSeleccionado.Text = CodigoCliente + " | " + result.Rows[0]["NombreEmpresa"].ToString() + " ";
                    DomicilioSeleccionado.Text = result.Rows[0]["Calle"].ToString() + " " + result.Rows[0]["NoInterior"].ToString() + " " + result.Rows[0]["NoExterior"].ToString();
                    // An empty cPrecioPreferente shows the client's own PrecioPreferente, while
                    // "PrecioVentaPieza" would be shown as given.
                    if (cPrecioPreferente == "")
                        PrecioAsignado.Text = result.Rows[0]["PrecioPreferente"].ToString();
                    else PrecioAsignado.Text = cPrecioPreferente;
                    _SessionValoresDocumento[1] = CodigoCliente;
                    _SessionValoresDocumento[2] = SucursalCliente;
                    _SessionValoresDocumento[3] = PrecioAsignado.Text;
                    // Slot 8 is defaulted to "true" only when it was never set, so a value chosen
                    // earlier in the same sale is kept.
                    if (_SessionValoresDocumento[8] == null)
                        _SessionValoresDocumento[8] = "true";
                    // Credit days come from the client row and travel with every line and header
                    // save.
                    VarDiasCredito.Text = result.Rows[0]["DiasCredito"].ToString();
                }
            }
            catch(Exception e) {
                logger.Error(e, "ucDocumento.DatosClienteSeleccionado");
                Error = "No se pudo seleccionar al cliente. " + e.Message;
            }
        }
        /// <summary>
        /// Resets the session client to code "0" with no branch or price and shows those values in
        /// the client fields. "0" is the value CargarClientePredeterminado treats as no client.
        /// </summary>
        private void InicializarValoresDeCliente()
        {
            try
            {
                App.SessionCodigoClienteDocumento = "0";
                App.SessionSucursalClienteDocumento = "";
                App.SessionPrecioClienteDocumento = "";
                ClienteSeleccionado.Text = App.SessionCodigoClienteDocumento;
                DomicilioSeleccionado.Text = App.SessionSucursalClienteDocumento;
                PrecioAsignado.Text = App.SessionPrecioClienteDocumento;
            }
            catch (Exception e)
            {
                logger.Error(e, "ucDocumento.InicializarValoresDeCliente");
            }
        }
        /// <summary>
        /// Reloads the lines of a folio into the grid, restores the document header into the
        /// session slots and client fields, then refreshes the totals. Error is set when the folio
        /// is empty or a query fails. An exception caught by the outer handler returns an empty
        /// Error.
        /// </summary>
        private void LlenarDesglose(out string Error, string Folio, string NombreDocumento)
        {
            try
            {
                Error = "";
                if (Folio != "") //Verifica que exista algun folio en la VARIABLE
                {
                    try
                    {
                        //Revisar los decimales para el desglose.
                        string DecimalesCantidad = Acceso.DatoConfiguracion("DecimalesCantidad", "0", "Referencia = 'Venta'");
                        // Lines marked Eliminado are left out, and the newest line comes first
                        // because of ORDER BY Id DESC. The aliases become the grid's column names.
                        string Consulta = "SELECT Id, CodigoArticulo Codigo, Descripcion, DescripcionComplementaria Extra, CONVERT(decimal(10," + DecimalesCantidad + "), Cantidad) AS Cantidad,ValorUnitario Precio, Descuento Descto, Total " +
                            "FROM [Tabla]desgloseventa des INNER JOIN [Tabla]articulos a ON des.CodigoArticulo = a.Codigo WHERE des.Estado !='Eliminado' AND FolioDocumento = '" + EscaparSql(Folio) + "' ORDER BY Id DESC";
                        Tabla = Acceso.RegistroConsultado(out Error, Consulta);
                        if (Error != "")
                            Tabla = null;
                        else {
                            // The header row is read right after the lines. A folio with lines but
                            // no header row throws on Rows[0], and the inner catch clears Tabla.
                            DataTable responseDatosCliente = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]documentoventa WHERE Folio = '" + EscaparSql(Folio) + "'");
                            _SessionValoresDocumento[1] = responseDatosCliente.Rows[0]["ReceptorFacturacion"].ToString();
                            _SessionValoresDocumento[2] = responseDatosCliente.Rows[0]["SucursalFacturacion"].ToString();
                            _SessionValoresDocumento[3] = responseDatosCliente.Rows[0]["PrecioPreferente"].ToString();
                            _SessionValoresDocumento[4] = responseDatosCliente.Rows[0]["Vendedor"].ToString();
                            _SessionValoresDocumento[5] = responseDatosCliente.Rows[0]["Ruta"].ToString();
                            if (_SessionValoresDocumento[8] == null)
                                _SessionValoresDocumento[8] = "true";
                            //Cargar datos de TIPO DESCUENTO
                            _SessionValoresDocumento[10] = ConfiguracionController.obtenerConfiguracionNoBoleana("TipoDescuento", "", "");
                            if (responseDatosCliente.Rows[0]["TipoDescuento"].ToString() != "")
                                cmbTipoDescuento.Text = responseDatosCliente.Rows[0]["TipoDescuento"].ToString();
                            _SessionValoresDocumento[11] = responseDatosCliente.Rows[0]["Observaciones"].ToString();
                            _SessionValoresDocumento[12] = responseDatosCliente.Rows[0]["Adicional1"].ToString();
                            _SessionValoresDocumento[13] = responseDatosCliente.Rows[0]["Adicional2"].ToString();
                            _SessionValoresDocumento[14] = responseDatosCliente.Rows[0]["Adicional3"].ToString();
                            _SessionValoresDocumento[15] = responseDatosCliente.Rows[0]["Adicional4"].ToString();
                            _SessionValoresDocumento[16] = responseDatosCliente.Rows[0]["Adicional5"].ToString();
                            _SessionValoresDocumento[17] = responseDatosCliente.Rows[0]["FechaPrometido"].ToString();
                            // A stored date that Convert.ToDateTime cannot read throws here and
                            // also ends in the inner catch.
                            FechaPrometido = Convert.ToDateTime(_SessionValoresDocumento[17]).ToString("yyyy-MM-dd HH:mm:ss");
                            // The saved client, branch and price list are reapplied, so the client
                            // fields match the loaded folio.
                            DatosClienteSeleccionado(out Error, _SessionValoresDocumento[1], _SessionValoresDocumento[2], _SessionValoresDocumento[3]);
                        }
                    }
                    catch
                    {
                        Tabla = null;
                    }
                    // With an error, the grid keeps its previous lines and the totals are not
                    // refreshed.
                    if (Error != "")
                    {
                        Error = "No existe el Folio de documento para cargar lista de articulos. 'LlenarDesglose'" + Error;
                        return;
                    }
                    try {
                        string Estilo = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='EstiloFuente'", "");
                        string Tamaño = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='TamañoFuente'", "");
                        if (Tamaño == "") Tamaño = "18";
                        double fontSize = double.Parse(Tamaño);
                    }catch { }
                    // Binding the DefaultView triggers the column generation styled in
                    // gridDesglose_AutoGeneratingColumn.
                    gridDesglose.ItemsSource = Tabla.DefaultView;
                    ActualizarTotales();
                }
                else Error = "No existe el Folio de documento para cargar lista de articulos. 'LlenarDesglose'";
            }
            catch (Exception e)
            {
                logger.Error(e, "ucDocumento.LlenarDesglose");
                // Error is cleared here, so a caller sees no error even when an exception was
                // logged.
                Error = "";
            }
        }
        /// <summary>
        /// Reads the document header for the shown folio and writes total, subtotal and combined
        /// discount with two decimals. With no header row the totals show zero. Slot 19 receives
        /// the article count from obtenerCantidadArticuloPorDocumento in both cases.
        /// </summary>
        private void ActualizarTotales()
        {
            try
            {
                DataTable TablaDocumento = WM.obtenerDocumento("venta", varFolioDocumento.Text);
                string numeroArticulos = WM.obtenerCantidadArticuloPorDocumento("venta", varFolioDocumento.Text);
                _SessionValoresDocumento[19] = numeroArticulos;
                if (TablaDocumento.Rows.Count > 0)
                {
                    TotalTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(TablaDocumento.Rows[0]["Total"].ToString()));
                    SubtotalTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(TablaDocumento.Rows[0]["Importe"].ToString()));
                    // The two discount columns are added before formatting; 5.5 individual and 10
                    // general show as 15.50.
                    DescuentoTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(TablaDocumento.Rows[0]["DescuentoIndividual"].ToString()) + Convert.ToDouble(TablaDocumento.Rows[0]["DescuentoGeneral"].ToString()));
                    numeroArticulosTxt.Text = numeroArticulos;
                    // The random folio is copied only the first time a header is found.
                    // resetDesglose does not clear it.
                    if (VarFolioAleatorio.Text == "")
                        VarFolioAleatorio.Text = TablaDocumento.Rows[0]["FolioAleatorio"].ToString();
                }
                else
                {
                    TotalTxt.Text = " 0.00";
                    SubtotalTxt.Text = " 0.00";
                    DescuentoTxt.Text = " 0.00";
                }
            }
            catch(Exception e){
                logger.Error(e, "ucDocumento.ActualizarTotales");
            }
        }
        /// <summary>
        /// Loaded handler for the price-breakdown combo. It offers an empty option, "Desglosar" and
        /// "Aumentar", and selects the one stored under DesglosarPrecio for Venta. The chosen value
        /// is sent to obtenerCantidad on each add and edit.
        /// </summary>
        private void CargarOpcionesDesglosar(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> opciones = new List<string>
                {
                    "",
                    "Desglosar",
                    "Aumentar"
                };
                ComboBox desglosarCombo = sender as ComboBox;
                desglosarCombo.ItemsSource = opciones;
                ConfiguracionDesglosar = ConfiguracionController.obtenerConfiguracionNoBoleana("DesglosarPrecio", "Venta", "");
                desglosarCombo.SelectedItem = ConfiguracionDesglosar;

            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.CargarOpcionesDesglosar");
            }
        }
        /// <summary>
        /// Stores the chosen option under DesglosarPrecio for Venta and keeps the value
        /// actualizarConfiguracionNoBoleana returns. A null selection throws on ToString and is
        /// logged.
        /// </summary>
        private void AlSeleccionarOpcionDesglosar(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox desglosarCombo = sender as ComboBox;
                ConfiguracionDesglosar = ConfiguracionController.actualizarConfiguracionNoBoleana(desglosarCombo.SelectedValue.ToString(), "DesglosarPrecio", "Venta", "");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.AlSeleccionarOpcionesDesglosar");
            }
        }
        /// <summary>
        /// Saves the capture mode chosen in the combo and updates the ModoCaptura field. Items with
        /// any other content are ignored.
        /// </summary>
        private void cmbModoCaptura_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string valor = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string;
                if (valor == "Lector de codigos")
                {
                    ModoCaptura = "Lector de codigos";
                    Acceso.RegistroModificado("UPDATE [Tabla]configuraciones SET Valor = '" + ModoCaptura + "' WHERE Dato = 'ModoCaptura'","","");
                }
                else if (valor == "Captura Manual")
                {
                    ModoCaptura = "Captura Manual";
                    Acceso.RegistroModificado("UPDATE [Tabla]configuraciones SET Valor = '" + ModoCaptura + "' WHERE Dato = 'ModoCaptura'", "", "");
                }
            }
            catch (Exception x) {
                logger.Error(x, "ucDocumento.cmbModoCaptura_SelectionChanged");
            }
        }
        /// <summary>
        /// Stores the label-printing choice for the current user under the "Desglose" reference and
        /// updates the flag used by the next add.
        /// </summary>
        private void CheckBox_ImprimirEtiqueta(object sender, EventArgs e)
        {
            try
            {
                PelviVan.clsSelvenix.clsAccesoDatos Acceso = new PelviVan.clsSelvenix.clsAccesoDatos();
                CheckImprimir = Convert.ToBoolean(ImprimirEtiqueta_Check.IsChecked);
                Acceso.GuardarenUsuarioyReferenciaConfiguraciones("ImprimirEtiqueta", Convert.ToString(ImprimirEtiqueta_Check.IsChecked), "", App.SessionUsuario, "Desglose");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.CheckBox_ImprimirEtiqueta");
            }

        }
        /// <summary>
        /// Stores whether classification tabs are shown. The tabs themselves are only built by
        /// CargarSoloFichas while a sale screen is being constructed.
        /// </summary>
        private void CheckBox_MostrarClasificaciones(object sender, EventArgs e)
        {
            try
            {
                PelviVan.clsSelvenix.clsAccesoDatos Acceso = new PelviVan.clsSelvenix.clsAccesoDatos();
                bool valor = Convert.ToBoolean(this.MostrarClasificaciones_Check.IsChecked);
                Acceso.GuardarenUsuarioyReferenciaConfiguraciones("MostrarClasificaciones", Convert.ToString(this.MostrarClasificaciones_Check.IsChecked), "", App.SessionUsuario, "");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.CheckBox_MostrarClasificaciones");
            }
        }
        #endregion METODOS

        /// <summary>
        /// Caps the classification tabs to the width of the right column and the height of the
        /// first two rows, as measured once the column has loaded.
        /// </summary>
        private void colDerecha_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                tabGruposArticulos.MaxWidth = colDerecha.ActualWidth;
                tabGruposArticulos.MaxHeight = fil1.ActualHeight + fil2.ActualHeight;
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.colDerecha_Loaded");
            }
        }

        /// <summary>
        /// Shared click handler that dispatches on the button's Name; buttons with other names do
        /// nothing.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string NombreControl = (sender as Button).Name;
                if (NombreControl == "btnGuardar")//BOTON PARA GUARDAR Y HACER EL COBRO
                {
                    String ErrorResultante = "";
                    // Charging needs an existing folio; without one an error popup is shown.
                    if (varFolioDocumento.Text != "")
                    {
                        await CobrarDocumento(true);
                    }
                    else ErrorResultante = "No hay un documento activo para imprimir";
                    if (ErrorResultante != "")
                    {
                        ucPopupAviso Popup = new ucPopupAviso(ErrorResultante, "");
                        await DialogHostEx.ShowDialog(this, Popup);
                    }
                }
                else if (NombreControl == "btnCliente")
                {
                    ucSeleccionaCliente Popup = new ucSeleccionaCliente(_SessionValoresDocumento);
                    await DialogHostEx.ShowDialog(this, Popup);
                    // The dialog has closed at this point, so its result in the session values can
                    // be applied.
                    cargarClienteSeleccionado();
                }
                else if (NombreControl == "btnImprimir")
                {
                    // Printing the note ahead needs the ReimprimirDocumentos permission, and the
                    // text print is sent with "0.00" as the change amount.
                    await tienePermiso("Impresión previa de la nota.", "ReimprimirDocumentos");
                    if (App.SessionBotonDialogo != "Aceptar")
                        return;
                    WM.ImpresionModoTexto(out Error, varFolioDocumento.Text, "Venta",_NumeroCopias, true, "0.00");
                }
                else if (NombreControl == "btnArticuloGenerico")
                {
                    agregarArticuloGenerico(sender, e);
                }
                else if (NombreControl == "btnExportar")
                {
                    // Exports the lines from the last successful load held in Tabla, not a
                    // filtered view of the grid.
                    ExportarDesgloseExcel(Tabla);
                }
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.Button_Click");
            }
        }
        /// <summary>
        /// Opens the client dialog and applies its result. BuscarCodigo uses it when no client
        /// could be loaded.
        /// </summary>
        private async Task SeleccionarCliente() {
            try
            {
                ucSeleccionaCliente Popup = new ucSeleccionaCliente(_SessionValoresDocumento);
                await DialogHostEx.ShowDialog(this, Popup);
                cargarClienteSeleccionado();
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.SeleccionarCliente");
            }
        }
        /// <summary>
        /// Copies a table into a new Excel workbook through Office interop, with column names on
        /// row 1 and values from row 2; indices start at 1. For example, 3 lines of 8 columns fill
        /// A1 to H4. An empty table only shows a message, and a null table throws and is logged.
        /// </summary>
        public void ExportarDesgloseExcel(DataTable Desglose)
        {
            try
            {
                if (Desglose.Rows.Count > 0)
                {
                    _Excel.Application Documento_Excel = new _Excel.Application();
                    Documento_Excel.Application.Workbooks.Add(true);
                    //Creando nombre de columnas en el excel..
                    int i = 0;
                    foreach (DataColumn col in Desglose.Columns)
                    {
                        i++;
                        Documento_Excel.Cells[1, i] = col.ColumnName;
                    }
                    //Llenando las filas..
                    int r = 0;
                    foreach (DataRow row in Desglose.Rows)
                    {
                        r++;
                        i = 0;
                        foreach (DataColumn col in Desglose.Columns)
                        {
                            i++;
                            Documento_Excel.Cells[r + 1, i] = row[col.ColumnName];
                        }
                        // AutoFit runs after every row, so the widths end up fitted to all rows
                        // once the last one is written.
                        Documento_Excel.Columns.AutoFit(); //Se ajustan las columnas automaticamente
                    }
                    // Excel is made visible only after filling, and the workbook is left open for
                    // the user.
                    Documento_Excel.Visible = true;
                }
                else MessageBox.Show("No hay elementos en la Venta para Exportar.");
            }
            catch (Exception e)
            {
                logger.Error(e, "ucDocumento.ExportarDesgloseExcel");
            }
        }
        /// <summary>
        /// Returns focus to the search box with its text selected whenever a dialog closes, so the
        /// next scan replaces the old code.
        /// </summary>
        private void DialogHost_DialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
            try
            {
                txtBuscarArticulo.Focus();
                txtBuscarArticulo.SelectAll();
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.DialogHost_DialogClosing");
            }
        }
        /// <summary>
        /// When MostrarClasificaciones is "True" or "true", ticks the checkbox and adds one empty
        /// tab per title from ListarClasificaciones. Any other value adds no tabs.
        /// </summary>
        private void CargarSoloFichas(){
            try{
                string SeMuestra = Acceso.DatoConfiguracion("MostrarClasificaciones", "", "");
                if (SeMuestra == "True" || SeMuestra == "true")
                {
                    MostrarClasificaciones_Check.IsChecked = true;
                    string[] TitulosClasificaciones;
                    WM.ListarClasificaciones(out Error, out TitulosClasificaciones);
                    for(int i = 0; i <TitulosClasificaciones.Length; i++)
                    {
                        AgregaSoloFicha(TitulosClasificaciones[i]);
                    }
                }
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.CargarSoloFichas");
            }
        }
        /// <summary>
        /// Adds one classification tab whose content stays null until first selected. The title is
        /// kept in Tag for building that content. The header tooltip, "Descargar imagenes:" plus
        /// the title, is later split on ':' by SincronizarImagenes.
        /// </summary>
        private void AgregaSoloFicha(string TituloFicha)
        {
            try
            {
                TabItem tabArticulito = new TabItem
                {
                    HeaderTemplate = (DataTemplate)Resources["fichaclasificaciones"]
                };
                EncabezadoClasificacion EncabezadoFicha = new EncabezadoClasificacion
                {
                    Titulo = TituloFicha,
                    TituloToolTip = "Descargar imagenes:" + TituloFicha,
                    TabItemObj = tabArticulito
                };
                tabArticulito.Tag = TituloFicha;
                tabArticulito.Header = EncabezadoFicha;
                tabArticulito.Content = null;
                tabArticulito.SetResourceReference(BackgroundProperty, "PrimaryHueLightBrush");
                tabGruposArticulos.Items.Add(tabArticulito);
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.AgregarSoloFicha");
            }
        }
        /// <summary>
        /// Builds the article buttons for a tab the first time it is selected. Null Content marks a
        /// tab not yet built, so later selections reuse the same buttons. Clicks add one unit, and
        /// right clicks open the quantity calculator.
        /// </summary>
        private void tabGruposArticulos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (((sender as TabControl).SelectedItem as TabItem).Content == null)
                {
                    string ParametroClasificacion = ((sender as TabControl).SelectedItem as TabItem).Tag as string;
                    ucBotonesArticulos ArticulosPredef = new ucBotonesArticulos(ParametroClasificacion);
                    ArticulosPredef.eveBotonArticulo_Click += new RoutedEventHandler(chipBotonArticulo_Click);
                    ArticulosPredef.eveBotonDerechoArticulo_Click += new MouseButtonEventHandler(chipBotonArticulo_MouseRightButtonDown);
                    ((sender as TabControl).SelectedItem as TabItem).Content = ArticulosPredef;
                }
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.tabGruposArticulos_SelectionChanged");
            }
        }
        /// <summary>
        /// Crear pop up calculadora y agregar articulos por medio de chip para ventas con chip de articulos.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void chipBotonArticulo_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                App.SessionNombreDialogo = "CalculadorachipBotonArticulo";
                ucCalculadora Popup = new ucCalculadora(App.SessionCodigoArticulo);
                await DialogHostEx.ShowDialog(this, Popup);
                // The button panel collapses after a pick unless the toggle keeps it shown.
                if (tglMostrarBotonesArticulos.IsChecked == false)
                    expBotonesArticulos.IsExpanded = false;
                if (App.SessionTotalOperacion != "0")
                {
                    txtBuscarArticulo.Text = sender as string;
                    await BuscarCodigo(App.SessionTotalOperacion + "*" + txtBuscarArticulo.Text);
                }
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.chipBotonArticulo_MouseRightButtonDown");
            }
        }
        /// <summary>
        /// Adds one unit of the clicked article by placing its code, passed as the sender, in the
        /// search box and searching it.
        /// </summary>
        private async void chipBotonArticulo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tglMostrarBotonesArticulos.IsChecked == false)
                    expBotonesArticulos.IsExpanded = false;
                txtBuscarArticulo.Text = sender as string;
                await BuscarCodigo(txtBuscarArticulo.Text);
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.chiBotonArticulo_Click");
            }
        }

        /// <summary>
        /// Only expands the panel when pinned, then saves the toggle state. Unpinning leaves the
        /// panel open until the next article pick collapses it.
        /// </summary>
        private void tglMostrarBotonesArticulos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tglMostrarBotonesArticulos.IsChecked == true)
                    expBotonesArticulos.IsExpanded = true;
                Acceso.GuardarenConfiguraciones("MostrarBotonesArticulos", tglMostrarBotonesArticulos.IsChecked.ToString(), "", "", "");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.tglMostrarBotonesArticulos_Click");
            }
        }

        /// <summary>
        /// Looks up the code typed in the manual panel and writes back the article's own code. The
        /// price is filled from obtenerPrecioFinal for the client's preferred price, and focus
        /// moves to quantity. A code that is not found throws on Rows[0], and the fields stay as
        /// typed.
        /// </summary>
        private async void buscarManual()
        {
            try
            {
                clsArticulo ClsArticulo = new clsArticulo();
                ArticulosModel ArticuloModelo = new ArticulosModel();
                result = await ClsArticulo.manualWay(txtBuscarArticuloManual.Text, "");
                clsCliente Cliente = new clsCliente();
                txtBuscarArticuloManual.Text = result.Rows[0]["Codigo"].ToString();
                txtPrecio.Text = ArticuloModelo.obtenerPrecioFinal(result, Cliente.getPrecioPreferente(CodigoCliente), CodigoCliente).ToString();
                txtCantidad.Focus();
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.buscarManual");
            }
        }
        /// <summary>
        /// Adds a line from the manual panel with the typed quantity, price and discount. It relies
        /// on buscarManual having stored this article's row in result. Empty quantity or price
        /// count as 0, and the fields are cleared afterward even when obtenerCantidad reports an
        /// error.
        /// </summary>
        private void AgregarManual(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtCantidad.Text == "") txtCantidad.Text = "0";
                if (txtPrecio.Text == "") txtPrecio.Text = "0";
                // Each number is split at "." and rebuilt as whole part plus fraction: "2" becomes
                // "2.00" and gives 2, "1.5" gives 1 + 0.5. A comma or other non-digit in the whole
                // part makes Convert.ToInt32 throw, so nothing is added and the fields keep their
                // text.
                if (!txtCantidad.Text.Contains("."))
                    txtCantidad.Text = txtCantidad.Text + ".00";
                if (!txtPrecio.Text.Contains("."))
                    txtPrecio.Text = txtPrecio.Text + ".00";
                string[] sCantidad = txtCantidad.Text.Replace(" ", "").Split('.');
                string[] sPrecio = txtPrecio.Text.Replace(" ", "").Split('.');
                decimal Cantidad = Convert.ToInt32(sCantidad[0]);
                Cantidad += Convert.ToDecimal("0." + sCantidad[1]);
                decimal Precio = Convert.ToInt32(sPrecio[0]);
                Precio += Convert.ToDecimal("0." + sPrecio[1]);
                string Codigo = txtBuscarArticuloManual.Text;
                string Descuento = txtDescuento.Text == "" ? "0" : txtDescuento.Text;
                string Precio_ = "PrecioVentaPieza";
                ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                // Only a price list whose name contains "Precio" is used; any other falls back to
                // PrecioVentaPieza. The typed price is what is sent as the unit price.
                if (SeleccionCliente.cmbPrecioPreferente.Text.Contains("Precio"))
                    Precio_ = SeleccionCliente.cmbPrecioPreferente.Text;

                List<string> data = new List<string>();
                clsArticulo ClsArticulo = new clsArticulo();
                if (Precio_ == "General")
                    Precio_ = "PrecioVentaPieza";
                data = ClsArticulo.obtenerCantidad(
                    "", "Venta", varFolioDocumento.Text, "", varNombreValidacion.Text, "", FechaPrometido, "", VarDiasCredito.Text, "", //Datos del Documento
                    App.SessionTipoMoneda, App.SessionTipoCambio, ConfiguracionDesglosar, CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text, "", "", "",
                    SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text, //Datos del Documento
                    "", "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), //Datos del Documento CORREOREFERENCIA
                    Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), UcArticuloGenerico.txtDescripcionAvanzada.Text, Cantidad,
                    Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked), PrecioAsignado.Text, CheckImprimir, CodigoBarras, Descripcion, result, Codigo, 0, false,
                    Descuento, Precio, varFolioDocumento.Text, false
                ).Result;
                // Only a clean result reloads the grid; stock messages are not handled on this
                // path.
                if (data[0] == "") //Sin error en agregado de articulos
                { 
                    varFolioDocumento.Text = data[1];
                    App.SessionFolioVentaActual = varFolioDocumento.Text;
                    LlenarDesglose(out Error, data[1], "Venta");
                }
                resetCamposManual();
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.AgregarManual");
            }
        }
        /// <summary>
        /// Clears the manual panel and puts focus back on its code box for the next article.
        /// </summary>
        private void resetCamposManual() {
            try
            {
                txtBuscarArticuloManual.Text = "";
                txtCantidad.Text = "";
                txtPrecio.Text = "";
                txtDescuento.Text = "";
                txtBuscarArticuloManual.Focus();
            }
            catch(Exception ex) {
                logger.Error(ex, "ucDocumento.resetCamposManual");
            }
}
        /// <summary>
        /// Enter looks the code up, and marking the event handled stops the key from being
        /// processed further.
        /// </summary>
        private void txtBuscarArticuloManual_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(Key.Return)){
                    buscarManual();
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocumento.txtBuscarArticuloManual_KeyDown");
            }

        }
        /// <summary>
        /// Enter in the price box adds the line with the current panel values.
        /// </summary>
        private void txtPrecio_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(Key.Return))
                    AgregarManual(sender, e);
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.txtPrecio_KeyUp");
            }
        }

        /// <summary>
        /// Opens the general discount dialog. After it closes, the amount and type are read through
        /// ucDescuentoGeneral's static getters, and an empty amount changes nothing. The amount is
        /// parsed under es-MX, so "10.5" reads as ten and a half.
        /// </summary>
        private async void btnDescuentoGeneral_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ucDescuentoGeneral PopDescuentoGeneral = new ucDescuentoGeneral();
                await DialogHostEx.ShowDialog(this, PopDescuentoGeneral);
                string descuentoGeneral = ucDescuentoGeneral.getDescuentoGeneral();
                string tipoDescuento = ucDescuentoGeneral.getTipoDescuento();
                if (descuentoGeneral != "") {
                    actualizarDescuentoGeneral(Convert.ToDouble(descuentoGeneral), tipoDescuento);
                }
                
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.btnDescuentoGeneral_Click");
            }
        }

        /// <summary>
        /// Sends the grid's underlying table, the general discount and its type to
        /// actualizarDatosDeDesglose for App.SessionCodigoCliente. The lines and totals for the
        /// shown folio are then reloaded.
        /// </summary>
        private void actualizarDescuentoGeneral(double descuentoGeneral, string tipoDescuento)
        {
            try
            {
                List<string> result = new List<string>();
                clsDocumentoVenta ClsDocumentoVenta = new clsDocumentoVenta();
                DataView tableData = gridDesglose.ItemsSource as DataView;
                DataTable table = tableData.Table;
                result = ClsDocumentoVenta.actualizarDatosDeDesglose(table, varFolioDocumento.Text,
                    App.SessionCodigoCliente, tipoDescuento, descuentoGeneral);
                LlenarDesglose(out Error, varFolioDocumento.Text, "venta");
                ActualizarTotales();
            }
            catch(Exception ex)
            {
                logger.Error(ex, "ucDocumento.actualizarDescuentoGeneral");
            }
        }

        /// <summary>
        /// Adds the generic article after a Caja authorization. The dialog returns description,
        /// quantity, price and discount at positions 0 to 3, and the article row is the one "/"
        /// looks up. An empty list from the dialog adds nothing.
        /// </summary>
        private async void agregarArticuloGenerico(object sender, RoutedEventArgs e)
        {
            try
            {
                await tienePermiso("Permiso para agregar el ''Articulo Generico''", "Caja", false, "", "Supervisado");
                if (App.SessionBotonDialogo != "Aceptar")
                {
                    return;
                }
                List<string> data = new List<string>();
                clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
                ucArticuloGenerico articuloGenerico = new ucArticuloGenerico();
                await DialogHostEx.ShowDialog(this, articuloGenerico);
                data = articuloGenerico.obtenerArticulo();
                if (data.Count != 0)
                {
                    clsArticulo ClsArticulo = new clsArticulo();
                    result = await ClsArticulo.manualWay("/", "");
                    // Uses the same split as the other add paths, so "3" becomes 3.00. A price
                    // such as ".75" has an empty whole part, which is allowed here and gives 0 +
                    // 0.75.
                    if (!data[1].ToString().Contains("."))
                        data[1] = data[1] + ".00";
                    if (!data[2].ToString().Contains("."))
                        data[2] = data[2] + ".00";
                    string[] sCantidad = data[1].ToString().Replace(" ", "").Split('.');
                    string[] sPrecio = data[2].ToString().Replace(" ", "").Split('.');
                    decimal Cantidad = Convert.ToInt32(sCantidad[0]);
                    Cantidad += Convert.ToDecimal("0." + sCantidad[1]);

                    float precio = 0;
                    if(sPrecio[0] != "")
                       precio = Convert.ToInt32(sPrecio[0]);
                    precio += float.Parse("0." + sPrecio[1]);
                    string codigo = result.Rows[0]["Codigo"].ToString();
                    string descripcionComplementaria = data[0];
                    string descuento = data[3] == "" ? "0" : data[3];
                    ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                    List<string> documentoResult = new List<string>();
                    documentoResult = await ClsArticulo.obtenerCantidad(
                        "", "Venta", varFolioDocumento.Text, "", varNombreValidacion.Text, "", FechaPrometido, "", VarDiasCredito.Text, "", //Datos del Documento
                            App.SessionTipoMoneda, App.SessionTipoCambio, ConfiguracionDesglosar, CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text, "", "", "",
                            SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text, //Datos del Documento
                            "", "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), //Datos del Documento CORREOREFERENCIA
                            Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), descripcionComplementaria, Cantidad,
                            Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked), PrecioAsignado.Text, CheckImprimir, CodigoBarras, Descripcion, result, codigo, 0, false,
                            descuento, Convert.ToDecimal(precio), varFolioDocumento.Text, false);
                    // Only a clean result reloads the grid and the folio.
                    if (documentoResult[0] == "") { //Sin error en agregado de articulos
                        varFolioDocumento.Text = documentoResult[1];
                        App.SessionFolioVentaActual = varFolioDocumento.Text;
                        LlenarDesglose(out Error, documentoResult[1], "Venta");
                    }
                }
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.agregarArticuloGenerico");
            }
        }

        /// <summary>
        /// Users who pass the Caja check edit directly. Others need VentasModificar or an
        /// authorization dialog.
        /// </summary>
        private async void editarArticulo(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!WM.tienePermiso("Caja", "", "Supervisado"))
                {
                    await tienePermiso("-- Editar el articulo de la venta --", "VentasModificar");
                    if (App.SessionBotonDialogo != "Aceptar")
                        return;
                }
                await EdicionArticulo();
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.editarArticulo");
            }
        }

        /// <summary>
        /// Opens the edit dialog for a line and resends its new extra text, quantity, price and
        /// discount as an update of that line's Id. With a code, the first grid line showing it,
        /// which is the newest, is selected first. Without a selection only a message is shown.
        /// </summary>
        private async Task EdicionArticulo(string codigoArticulo="")
        {
            try
            {
                if(codigoArticulo != "") //checa si algun articulo se busco 
                {
                    //Este ciclo selecciona el articulo que tiene el codigo en el gridDesglose
                    for (int i = 0; i < gridDesglose.Items.Count; i ++)
                    {
                        // Item 1 of the row is the Codigo column, the second field of
                        // LlenarDesglose's query.
                        object cell = ((gridDesglose.Items[i] as DataRowView).Row as DataRow).ItemArray[1];
                        if(cell.ToString() == codigoArticulo)
                        {
                            object item = gridDesglose.Items[i];
                            gridDesglose.SelectedItem = item;
                            break;
                        }
                    }
                }
                List<string> data = new List<string>();
                if (gridDesglose.SelectedItem != null)
                {
                    DataRowView row = (DataRowView)gridDesglose.SelectedItems[0];
                    clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
                    ucEditarArticulo editarArticulo = new ucEditarArticulo(row);
                    await DialogHostEx.ShowDialog(this, editarArticulo);
                    data = editarArticulo.obtenerArticulo();
                    if (data.Count != 0)
                    {
                        clsArticulo ClsArticulo = new clsArticulo();
                        result = await ClsArticulo.manualWay(row["Codigo"].ToString(), "");
                        string idDesglose = row["Id"].ToString();
                        string codigo = row["Codigo"].ToString();
                        // Quantity and price are rebuilt from whole part and fraction as in the
                        // add paths. Commas in the price's whole part are removed, so "1,250.00"
                        // gives 1250, and an empty whole part counts as 0.
                        if (!data[1].ToString().Contains("."))
                            data[1] = data[1] + ".00";
                        if (!data[2].ToString().Contains("."))
                            data[2] = data[2] + ".00";
                        string[] sCantidad = data[1].ToString().Replace(" ", "").Split('.');
                        string[] sPrecio = data[2].ToString().Replace(" ", "").Split('.');
                        string descripcionComplementaria = data[0];
                        if (sCantidad[0] == "")
                            sCantidad[0] = "0";
                        decimal Cantidad = Convert.ToInt32(sCantidad[0]);
                        Cantidad += Convert.ToDecimal("0." + sCantidad[1]);
                        if (sPrecio[0].Contains(","))
                            sPrecio[0] = sPrecio[0].Replace(",", "");
                        float precio = sPrecio[0] != "" ? Convert.ToInt32(sPrecio[0]) : 0;
                        precio += float.Parse("0." + sPrecio[1]);
                        // Checked before the update, against the quantity still stored for this
                        // line.
                        bool cambioCantidad = verificacionCantidad(Cantidad, codigo, idDesglose);
                        string descuento = data[3] == "" ? "0" : data[3];
                        ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                        List<string> documentoResult = new List<string>();
                        documentoResult = ClsArticulo.obtenerCantidad(
                            idDesglose, "Venta", varFolioDocumento.Text, "", varNombreValidacion.Text, "", FechaPrometido, "", VarDiasCredito.Text, "", //Datos del Documento
                            App.SessionTipoMoneda, App.SessionTipoCambio, ConfiguracionDesglosar, CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text, "", "", "",
                            SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text, //Datos del Documento
                            "", "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), //Datos del Documento CORREOREFERENCIA
                            Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), descripcionComplementaria, Cantidad,
                            Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked), PrecioAsignado.Text, CheckImprimir, CodigoBarras, Descripcion, result, codigo, 0, false,
                            descuento, Convert.ToDecimal(precio), varFolioDocumento.Text, true).Result;
                        // The grid is reloaded after a clean or negative-stock result, and also
                        // whenever the quantity was not lowered. A lowered quantity with any other
                        // message leaves the grid unchanged.
                        if ((documentoResult[0] == "" || documentoResult[0] == "El inventario se afectó en negativo") || !cambioCantidad)
                        { //Sin error en agregado de articulos
                            varFolioDocumento.Text = documentoResult[1];
                            App.SessionFolioVentaActual = varFolioDocumento.Text;
                            LlenarDesglose(out Error, documentoResult[1], "Venta");
                        }
                    }
                }
                else MessageBox.Show("Seleccione un articulo para  .");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.EdicionArticulo");
            }
        }

        /// <summary>
        /// Returns false when the stored quantity for this line is less than or equal to the new
        /// one, and true otherwise, including when no row is found or the lookup fails. A stored 5
        /// with a new 3 gives true; a new 5 or 7 gives false.
        /// </summary>
        private bool verificacionCantidad(decimal Cantidad, string codigo, string idDesglose)
        {
            try
            {
                string cantidad = Acceso.DatoTablas("SELECT Cantidad FROM [Tabla]desgloseventa WHERE id = '" + EscaparSql(idDesglose) + "' AND CodigoArticulo = '" + EscaparSql(codigo) + "'","");
                if (cantidad != "")
                {
                    decimal dbcantidad = Convert.ToDecimal(cantidad);
                    if (dbcantidad <= Cantidad)
                    {
                        return false;
                    }
                }
                
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocumento.verificarCantidad");
                return true;
            }
        }

        /// <summary>
        /// Sets App.SessionBotonDialogo to "Aceptar" without a dialog when WM.tienePermiso accepts
        /// the permission. Otherwise it shows the authorization dialog and leaves
        /// App.SessionBotonDialogo to whatever that dialog stores. Callers read it right after
        /// awaiting this method.
        /// </summary>
        private async Task tienePermiso(string Mensaje, string NombrePermiso, bool AutenticacionObligatoria = false, string ValorPermitido = "1", string ValorNoPermitido = "")
        {
            if (!WM.tienePermiso(NombrePermiso, ValorPermitido, ValorNoPermitido))
            {
                ucUsuarioAutorizacion Popup = new ucUsuarioAutorizacion(Mensaje, NombrePermiso, AutenticacionObligatoria, ValorPermitido, ValorNoPermitido);
                await DialogHostEx.ShowDialog(this, Popup);
            }
            else App.SessionBotonDialogo = "Aceptar";
        }

        /// <summary>
        /// Deletes the selected line after the same permission check as editing. The grid is
        /// reloaded when eliminarDesglose returns empty text.
        /// </summary>
        private async void eliminarArticulo(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridDesglose.SelectedItem != null)
                {
                    if (!WM.tienePermiso("Caja", "", "Supervisado"))
                    {
                        await tienePermiso("-- Eliminar un articulo de la venta --", "VentasModificar");
                        if (App.SessionBotonDialogo != "Aceptar")
                            return;
                    }
                    DataRowView row = (DataRowView)gridDesglose.SelectedItems[0];
                    clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
                    string idDesglose = row["Id"].ToString();
                    string result = "";
                    result = DocumentoVenta.eliminarDesglose(idDesglose, varFolioDocumento.Text);
                    if (result == "")
                        LlenarDesglose(out Error, varFolioDocumento.Text, "Venta");
                    else MessageBox.Show("Error eliminando el articulo");
                }
                else MessageBox.Show("Seleccione un articulo para Eliminar.");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.eliminarArticulo");
            }
        }
        private async void btnCobrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await CobrarDocumento(true);
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.btnCobrar_Click");
            }
        }
        /// <summary>
        /// Creates the PDF on a worker thread. The Error field written there is read once the task
        /// has finished.
        /// </summary>
        private async Task GuardarPDF(string Folio, string Copias)
        {
            try {
                await Task.Run(() => {
                    WM.GuardarPDF(out Error, Folio, "Venta", Copias, false);
                });
                if (Error != "") MostrarSnackBar(Error);
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.GuardarPDF");
            }
        }
        /// <summary>
        /// Public accessor for the client of the sale on screen.
        /// </summary>
        public string ObtenerCodigoCliente() { return CodigoCliente; }
        /// <summary>
        /// Reads the credit-related permission columns of the current user, or of user when given,
        /// and returns null on an exception. The table has no rows when the user is not found.
        /// </summary>
        private DataTable PermisosUsuario(string user="")
        {
            try
            {
                if (user == "")
                    user = App.SessionCurrentUser;
                string Error = "";
                string _consulta = "SELECT NotaPendiente, NotaVencida, LimiteCredito, EstatusSuspendido FROM usuarios WHERE Usuario  = '" + EscaparSql(user) + "' AND CodigoEmpresa = '[Tabla]';";
                DataTable res = Acceso.RegistroConsultado(out Error, _consulta);
                return res;
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.PermisosUsuario");
                return null;
            }
        }

        /// <summary>
        /// Closes the sale. Users who take payments first pass a cash-register check and then the
        /// payment dialog. Other users confirm sending, with a verification step when the client's
        /// credit rules apply. After acceptance the document is saved, charged or sent, and
        /// printed; the screen is reset to the counter client and a background upload starts.
        /// </summary>
        private async Task CobrarDocumento(bool Imprimir=true) //Revisa lo del cobro, si te dio dinero del cobro da la impresión.
        {
            try
            {
                //Metodo que proviene del boton COBRAR, agrega las notas al sistema de cobro
                txtBuscarArticulo.Text = "";
                // When ucCobro.ObtenerStatusCobro reports true, this call returns at once.
                // Otherwise the flag is set and cleared again on each exit path below.
                Cobrando = ucCobro.ObtenerStatusCobro();
                if (Cobrando) return;
                Cobrando = true;
                clsCobro Cobros = new clsCobro();
                
                // "1" in CobrosCrear marks a user who takes payments here; any other value sends
                // the document without charging it.
                string CobrosCrear = Acceso.DatoTablas("SELECT CobrosCrear FROM usuarios WHERE usuario = '" + EscaparSql(App.SessionCurrentUser) + "' AND CodigoEmpresa = '[Tabla]'", "");
                Helper.revisarCaja(out Error);
                // A register problem reported by revisarCaja blocks only users who take payments.
                if(Error != "" && CobrosCrear == "1")
                {
                    MostrarSnackBar(Error);
                    Cobrando = false;
                    return;
                }
                // With no lines, the only offer is to print the last PDF again, one copy, on the
                // document printer.
                if (gridDesglose.Items.Count == 0)
                {
                    ucPopupPregunta popupPregunta = new ucPopupPregunta("No hay articulos en este documento, ¿Deseas reimprimir el ultimo documento generado?");          
                    await DialogHostEx.ShowDialog(this, popupPregunta);
                    if (App.SessionBotonDialogo == "Aceptar")
                        WM.ImprimirPDF(_nombreImpresora, "Venta", "1");
                    Cobrando = false;
                    return;
                }
                if (CobrosCrear == "1")
                {
                    // The client code is handed to ucCobro before its dialog is built, and the
                    // dialog gets the total parsed from the total text.
                    ucCobro.ObtenerCodigoCliente(CodigoCliente);
                    ucCobro cobro = new ucCobro(Helper.stringToDouble(TotalTxt.Text), "Cobros"); //ucCobro es el popup de cobro en la venta
                    await DialogHostEx.ShowDialog(this, cobro);
                }
                else
                {
                    // The counter client only gets a send confirmation; other clients go through
                    // the credit rules.
                    string clientePredefinido = Acceso.DatoConfiguracion("ClienteMostrador", "", "");
                    if(CodigoCliente == clientePredefinido)
                    {
                        ucPopupPregunta enviar = new ucPopupPregunta("¿Quieres enviar el documento?");
                        await DialogHostEx.ShowDialog(this, enviar);
                    }
                    else
                    {
                        DataTable cliente = Acceso.RegistroConsultado(out Error, "SELECT LimiteCredito, CreditoEjercido, CreditoVencido FROM [Tabla]clientes WHERE codigo = '" + EscaparSql(CodigoCliente) + "'");
                        // Verification is required in three cases. NotaPendiente is "0" or "4" and
                        // the client has credit in use; NotaVencida is "0" or "4" and there is
                        // overdue credit; or credit in use exceeds the limit and the user's
                        // LimiteCredito is "0" or "4". For example, 1500 used against a 1000 limit
                        // with LimiteCredito "0" opens clsPermisosHuella. A missing client or user
                        // row throws into the outer catch.
                        DataTable permisosUsuario = PermisosUsuario();
                        //if there is user permissions and credits
                        if (((permisosUsuario.Rows[0]["NotaPendiente"].ToString() == "0" || permisosUsuario.Rows[0]["NotaPendiente"].ToString() == "4") &&
                        Convert.ToDouble(cliente.Rows[0]["CreditoEjercido"].ToString()) > 0) ||
                            ((permisosUsuario.Rows[0]["NotaVencida"].ToString() == "0" || permisosUsuario.Rows[0]["NotaVencida"].ToString() == "4") &&
                            Convert.ToDouble(cliente.Rows[0]["CreditoVencido"].ToString()) > 0) ||
                                Convert.ToDouble(cliente.Rows[0]["CreditoEjercido"].ToString()) > Convert.ToDouble(cliente.Rows[0]["LimiteCredito"].ToString()) &&
                                (permisosUsuario.Rows[0]["LimiteCredito"].ToString() == "0" || permisosUsuario.Rows[0]["LimiteCredito"].ToString() == "4"))
                        {
                            clsPermisosHuella verificacion = new clsPermisosHuella(true, CodigoCliente);
                            await DialogHostEx.ShowDialog(this, verificacion);
                        }
                        else
                        {
                            ucPopupPregunta enviar = new ucPopupPregunta("¿Quieres enviar el documento?");
                            await DialogHostEx.ShowDialog(this, enviar);
                        }

                    }
                }
                // Every line is selected because cobrarNotas receives gridDesglose.SelectedItems.
                gridDesglose.SelectAll();
                // Both "Aceptar" and "OK" count as acceptance. Anything else returns to the search
                // box with nothing saved.
                if (App.SessionBotonDialogo == "Aceptar" || App.SessionBotonDialogo == "OK")
                {
                    // The change text is read before saving. It starts with "Cambio:" when there
                    // is change to give.
                    string Cambio = ucCobro.obtenerCambio();
                    clsDocumentoVenta Accceso = new clsDocumentoVenta();
                    ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);
                    // The header is saved in "Guardar" mode with the points from the payment
                    // dialog.
                    Accceso.guardarDesglose(out Error, "", "Venta", varFolioDocumento.Text, VarFolioAleatorio.Text, varNombreValidacion.Text, "", FechaPrometido, "", VarDiasCredito.Text, "", //Datos del Documento
                    App.SessionTipoMoneda, App.SessionTipoCambio, "", CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text, "", "", "",
                    SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text, //Datos del Documento
                    "", "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), //Datos del Documento CORREOREFERENCIA
                    Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), "", 0,
                    Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked),
                    PrecioAsignado.Text, null, "", 0, false, "0", 0, "", "Guardar", ucCobro.obtenerPuntos()); //Acabar Guardado de documento envía al modelo!!!
                    // A document that was not saved is not charged.
                    if (Error != "")
                    {
                        MostrarSnackBar(Error);
                        Cobrando = false;
                        return;
                    }
                    try
                    {
                        if (CobrosCrear == "1")
                        {
                            // The folio of the charge is left in App.SessionValor02Dialogo.
                            string folio = ucCobro.obtenerFolio("Cobros");
                            double ImporteAbono;
                            // The three payment slots are applied from the third to the first,
                            // each only when its amount is above zero. Only the first slot sends
                            // the remaining balance; the others send "0".
                            ImporteAbono = ucCobro.obtenerTotal3() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal3());
                            App.SessionValor02Dialogo = folio;
                            if (ImporteAbono > 0)
                            {
                                Cobros.cobrarNotas(gridDesglose.SelectedItems, ucCobro.obtenerTipoCobro3(), ucCobro.obtenerTotal3(), "0", ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(), varFolioDocumento.Text);
                            }
                            ImporteAbono = ucCobro.obtenerTotal2() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal2());
                            if (ImporteAbono > 0)
                            {
                                Cobros.cobrarNotas(gridDesglose.SelectedItems, ucCobro.obtenerTipoCobro2(), ucCobro.obtenerTotal2(), "0", ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(), varFolioDocumento.Text);
                            }
                            ImporteAbono = ucCobro.obtenerTotal() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal());
                            if (ImporteAbono > 0)
                            {
                                Cobros.cobrarNotas(gridDesglose.SelectedItems, ucCobro.obtenerTipoCobro(), ucCobro.obtenerTotal(), ucCobro.obtenerSaldo(), ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(), varFolioDocumento.Text);
                            }

                            // The cash drawer is opened with the configured setting and printer
                            // after the payments are recorded.
                            WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon);

                            // Any balance left marks the document PendientePago, as with 300 total
                            // and 200 paid. No balance marks it Finalizado.
                            if (Convert.ToDecimal(ucCobro.obtenerSaldo()) > 0)
                            {
                                Accceso.CambiarEstadoDocumento("venta", varFolioDocumento.Text, "PendientePago");
                            }
                            else
                            {
                                Accceso.CambiarEstadoDocumento("venta", varFolioDocumento.Text, "Finalizado");
                            }
                        }
                        else
                        {
                            string codigoAleatorio = Acceso.DatoTablas("SELECT FolioAleatorio FROM [Tabla]documentoventa WHERE Folio = '" + EscaparSql(varFolioDocumento.Text) + "'", "");
                            clsSincronizar wm = new clsSincronizar();
                            // The state is changed by the folio shown, then the data is uploaded.
                            // After that the folio is read again by FolioAleatorio, because the
                            // upload replaces the temporary folio.
                            Accceso.CambiarEstadoDocumento("venta", varFolioDocumento.Text, "Enviado");
                            wm.SubirDatos(out Error, false);
                            varFolioDocumento.Text = Acceso.DatoTablas("SELECT Folio From [Tabla]documentoventa WHERE FolioAleatorio = '" + EscaparSql(codigoAleatorio) + "'", "");
                            App.SessionFolioVentaActual = varFolioDocumento.Text;
                        }
                        // The guard is released before printing, so a printing problem does not
                        // keep charging blocked.
                        Cobrando = false;
                        if (Imprimir)
                        {
                            try
                            {
                                string enviarCambio = "";
                                // "Cambio: 20.00" is sent as " 20.00", and text without the prefix
                                // is sent unchanged.
                                if (Cambio.Contains("Cambio:"))
                                    enviarCambio = Cambio.Replace("Cambio:", "");
                                else
                                    enviarCambio = Cambio;
                                WM.ImpresionModoTexto(out Error, varFolioDocumento.Text, "Venta", _NumeroCopias, Imprimir, enviarCambio);
                                if (Error == "")
                                    MostrarSnackBar("Se envio la venta a la impresora");
                                else MostrarSnackBar(Error);
                                // The PDF is what "reprint the last document" prints on an empty sale.
                                await GuardarPDF(varFolioDocumento.Text, _NumeroCopias);
                            }
                            catch (Exception c)
                            {
                                // Printing exceptions go to the console only, so the change popup
                                // and the reset still follow.
                                Console.WriteLine(c);
                            }
                        }
                        // The change popup appears only for users who take payments and is shown
                        // on the "RootDialog" host.
                        if (Cambio.Contains("Cambio:") && CobrosCrear == "1")
                        {
                            ucPopupAviso cambio = new ucPopupAviso(Cambio, "35");
                            await DialogHost.Show(cambio, "RootDialog");
                            Cambio = "";
                        }
                        // The screen is cleared after a successful charge or send.
                        resetDesglose();
                    }    
                    catch (Exception c)
                    {
                        logger.Error(c, "ucDocumento.CobrarDocumento.Cobro");
                        MostrarSnackBar("Error al cobrar la venta: " + c.Message);
                    }
                    // Runs whether the charge step succeeded or threw, so the screen returns to
                    // the counter client in both cases.
                    DatosClienteSeleccionado(out Error, "", "", "");
                }
                else
                {
                    // Declining leaves the sale as it is.
                    txtBuscarArticulo.Focus();
                    Cobrando = false;
                    return;
                }
                //Revisamos si esta cargando datos de la sincronizacion, si no esta cargando, sincronizar.
                if (App.SessionCargandoDatos == "")
                {
                    //Se sincronizan las notas cobradas.
                    await Task.Run(() => {
                        // The upload runs on a worker thread and only when there is internet.
                        // Errors are logged and exceptions swallowed, so a failed sync is not
                        // shown to the user.
                        if(WM.hayInternet()){
                            try
                            {
                                 // Users who do not take payments sync only articles and sale
                                 // documents. The others also sync clients, charges, cancellations
                                 // and expenses.
                                 string[] TablasEnviar;
                                if(CobrosCrear != "1")
                                    TablasEnviar = new string[] { "Articulos", "DocumentoVenta"};
                                else TablasEnviar = new string[] { "Articulos", "Clientes", "CobroCancelado", "CobroNuevo", "DocumentoVenta", "VentaCancelada", "GastoCancelado", "GastoNuevo" };
                                clsSincronizar Sincronizar = new clsSincronizar();
                                string error = "";
                                Sincronizar.SubirDatos(out error, false);
                                if (error != "")
                                    logger.Error(error, "ucDocumento.CobrarDocumento.SubirDatos");
                                //Manda e datos que se crearon/editaron en la sucursal a el servidor.
                                Sincronizar.SincronizarDatos(out error, TablasEnviar);
                                if (error != "")
                                    logger.Error(error, "ucDocumento.CobrarDocumento.SincronizarDatos");
                                //Manda la BD
                                string NombreArchivo;
                                // The database copy is sent only when SolicitarEnvioBD reports
                                // that a backup file was made.
                                if (SolicitarEnvioBD(out NombreArchivo))
                                {
                                    WM.EnviarBD(out error, NombreArchivo);
                                    if (error != "")
                                        logger.Error(error, "ucDocumento.CobrarDocumento.EnviarBD");
                                }
                            }
                            catch { }
                        }
                    });
                }
                // This runs after the awaited upload task has finished, and only then does the
                // search box get focus back.
                Cobrando = false;
                txtBuscarArticulo.Focus();
            }
            catch ( Exception me )
            {
                logger.Error(me, "ucDocumento.CobrarDocumento");
                Cobrando = false;
                ucCobro.cobrando = false;
            }
        }
        /// <summary>
        /// Queues a message on the control's snackbar. It also replaces this control's DataContext
        /// with a clsMostrarSnackBar over that queue, so bindings against the DataContext see the
        /// new object. The snackbar is kept in the static Snackbar field as well.
        /// </summary>
        private void MostrarSnackBar(string Mensaje)
        {
            try
            {
                var sb = DocumentoSnackbar;
                sb.MessageQueue.Enqueue(Mensaje);
                this.DataContext = new winDialogos.clsMostrarSnackBar(sb.MessageQueue);
                Snackbar = sb;
            }
            catch (Exception e) {
                logger.Error(e, "ucDocumento.MostrarSnackBar");
            }
        }
        /// <summary>
        /// Empties the screen after a sale: zero totals, no lines, a new validation name, and slot
        /// 8 set to "true" in both slot arrays. With the folio cleared, the next article is sent
        /// with an empty folio, and the folio obtenerCantidad returns becomes the new sale's.
        /// </summary>
        private void resetDesglose()
        {
            try
            {
                txtBuscarArticulo.Text = "";
                TotalTxt.Text = "$ 0.00";
                SubtotalTxt.Text = "$ 0.00";
                DescuentoTxt.Text = "$ 0.00";
                numeroArticulosTxt.Text = "0";
                _SessionValoresDocumento[19] = "0";
                varNombreValidacion.Text = DocumentoVenta.NombreValidacion();
                App.SessionValoresDocumento[18] = varNombreValidacion.Text;
                App.SessionValoresDocumento[8] = "true";
                _SessionValoresDocumento[8] = "true";
                varFolioDocumento.Text = "";
                App.SessionFolioVentaActual = varFolioDocumento.Text;
                gridDesglose.ItemsSource = null;
                txtBuscarArticulo.Focus();
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.resetDesglose");
            }
        }
        /// <summary>
        /// Decides whether to send a database backup. It answers no when the date from
        /// EnvioBDProgramado is before the date from Acceso.Fecha, or when App.SessionUltimoEnvioBD
        /// is after it. Otherwise it makes a backup and returns true with the file name when
        /// RespaldarBD reports no error. It runs on the upload worker thread.
        /// </summary>
        private bool SolicitarEnvioBD(out string NombreArchivo)
        {
            try
            {
                NombreArchivo = "";
                DateTime EnvioProgramado = WM.EnvioBDProgramado();
                DateTime Hoy = Acceso.Fecha();
                if (DateTime.Compare(EnvioProgramado, Hoy) < 0 || DateTime.Compare(App.SessionUltimoEnvioBD, Hoy) > 0)
                    return false;
                //Copiar BD, subir al sistema y actualizar en la BD el boton que indica que ya se envio la BD..
                NombreArchivo = WM.RespaldarBD(out Error);
                if (Error == "") return true;
                return false;
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.SolicitarEnvioBD");
                NombreArchivo = "";
                return false;
            }
        }

        /// <summary>
        /// Enter in the quantity box adds the line; the name check keeps the handler from acting
        /// for any other sender.
        /// </summary>
        private void txtCantidad_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                TextBox txtBox = sender as TextBox;
                if (txtBox.Name == "txtCantidad") {
                    if (e.Key.Equals(Key.Return))
                        AgregarManual(sender, e);
                }
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.txtCantidad_KeyUp");
            }
        }

        /// <summary>
        /// Keyboard shortcuts. Ctrl+G and F6 charge with printing for users who fail the Caja check
        /// and without printing for users who pass it. Ctrl+P and F8 always charge with printing,
        /// Ctrl+B searches "//", and F5 focuses the search box.
        /// </summary>
        private async void Comando_KeyPress(object sender, KeyEventArgs e)
        {
            try {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    switch (e.Key){
                        case Key.G:
                            if (!WM.tienePermiso("Caja", "", "Supervisado"))
                            {
                                await CobrarDocumento();
                            }
                            else
                            {
                                await CobrarDocumento(false);
                            }
                            break;
                        case Key.P:
                            await CobrarDocumento();
                            break;
                        case Key.B:
                            // "//" is not the "/" generic code and contains no star, so it is
                            // looked up as an ordinary article code.
                            await BuscarCodigo("//");
                            break;
                    }
                }
                else if (e.Key.Equals(Key.F6))
                {
                    if (!WM.tienePermiso("Caja", "", "Supervisado"))
                    {
                        await CobrarDocumento();
                    }
                    else
                    {
                        await CobrarDocumento(false);
                    }
                }
                else if (e.Key.Equals(Key.F8))
                {
                    await CobrarDocumento();
                }
                else if (e.Key.Equals(Key.F5))
                    txtBuscarArticulo.Focus();
            }catch(Exception ex) {
                logger.Error(ex, "ucDocumento.Comando_KeyPress");
            }
}

        /// <summary>
        /// Saves the counter client code on every text change, so typing "123" stores "1", "12" and
        /// "123" in turn. App.SessionClientePredefinido is kept in step.
        /// </summary>
        private void txtDefaultUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                PelviVan.clsSelvenix.clsAccesoDatos Acceso = new PelviVan.clsSelvenix.clsAccesoDatos();
                Acceso.GuardarenConfiguraciones("ClienteMostrador", txtDefaultUser.Text, "", App.SessionUsuario, "");
                App.SessionClientePredefinido = txtDefaultUser.Text;
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.txtDefaultUser_TextChanged");
            }
        }

        /// <summary>
        /// Double-clicking a line edits it with the same permission rules as the edit button.
        /// </summary>
        private async void gridDesglose_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!WM.tienePermiso("Caja", "", "Supervisado"))
                {
                    await tienePermiso("-- Editar el articulo de la venta --", "VentasModificar");
                    if (App.SessionBotonDialogo != "Aceptar")
                        return;
                }
                await EdicionArticulo();
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.gridDesglose_MouseDoubleClick");
            }
        }

        /// <summary>
        /// GotFocus bubbles from child controls, so this runs every time focus moves within the
        /// screen. It reloads the printer, copy and drawer settings and shows this screen's printer
        /// in the main window. The second block casts the first application window to winMaster; a
        /// failed cast is logged without affecting the settings.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            #region impresiones
            try
            {
                string Error;
                clsAccesoDatosGeneral AccesoDatosGeneral = new clsAccesoDatosGeneral();
                AccesoDatosGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                AccesoDatosGeneral.Aplicacion = "WPF";

                App.SessionNombreVentana = "Documento";
                _nombreImpresora = AccesoDatosGeneral.DatoConfiguracion(out Error, "ImpresoraDocumentos", "Ticket");
                _NumeroCopias = AccesoDatosGeneral.DatoConfiguracion(out Error, "CopiasDocumentos", "1");
                _NumeroCopiasEtiquetas = AccesoDatosGeneral.DatoConfiguracion(out Error, "CopiasEtiquetasVenta", "1");
                _AbrirCajon = AccesoDatosGeneral.DatoConfiguracion(out Error, "AbrirCajon", "No");
                _ImpresoraCajon = AccesoDatosGeneral.DatoConfiguracion(out Error, "ImpresoraCajon", "");
                cmbNumeroCopias.Text = _NumeroCopias;
                App.SessionFolioVentaActual = varFolioDocumento.Text;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocumento.UserControl_GotFocus");
            }
            try
            {
                winMaster Master = (winMaster)Application.Current.Windows[0];
                Master.cmbImpresoras.Text = _nombreImpresora;
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.UserControl_GotFocus");
            }
            #endregion
        }

        /// <summary>
        /// Stores the document copy count chosen in the combo under CopiasDocumentos. Empty or null
        /// item content is not stored.
        /// </summary>
        private void cmbNumeroCopias_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region CopiasDocumentos
            try
            {
                PelviVan.clsSelvenix.clsAccesoDatosGeneral AccesoDatosGeneral = new PelviVan.clsSelvenix.clsAccesoDatosGeneral();
                AccesoDatosGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                AccesoDatosGeneral.Aplicacion = "WPF";
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.cmbNumeroCopias_SelectionChanged");
            }
            try
            {
                string error;
                PelviVan.clsSelvenix.clsAccesoDatosGeneral AccesoDatosGeneral = new PelviVan.clsSelvenix.clsAccesoDatosGeneral();
                _NumeroCopias = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string;
                if (_NumeroCopias != "" && _NumeroCopias != null)
                    AccesoDatosGeneral.RegistroModificado(out error, "UPDATE configuraciones SET Valor='" + _NumeroCopias + "' WHERE Dato='CopiasDocumentos'", "");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.cmbNumeroCopias_SelectionChanged");
            }
            #endregion CopiasDocumentos
        }
        /// <summary>
        /// Saves the counter branch on every text change, like the counter client box.
        /// </summary>
        private void txtDefaultSucursal_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                PelviVan.clsSelvenix.clsAccesoDatos Acceso = new PelviVan.clsSelvenix.clsAccesoDatos();
                Acceso.GuardarenConfiguraciones("SucursalMostrador", txtDefaultSucursal.Text, "", App.SessionUsuario, "");
            }
            catch (Exception ex) { 
                logger.Error(ex, "ucDocumento.txtDefaultSucursal_TextChanged");
            }
        }
        /// <summary>
        /// Keeps the chosen discount type in slot 10 and in configuration. The add and edit calls
        /// read it from the combo text.
        /// </summary>
        private void cmbTipoDescuento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsConfiguracion ConfiguracionController = new clsConfiguracion();
                _SessionValoresDocumento[10] = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string;
                ConfiguracionController.actualizarConfiguracionNoBoleana(_SessionValoresDocumento[10], "TipoDescuento", "", "");
            }catch(Exception ex) {
                logger.Error(ex, "ucDocumento.cmbTipoDescuento_SelectionChanged");
            }
        }

        /// <summary>
        /// Stores the checkbox state as "true" or "false" under MostrarCambio and mirrors it into
        /// the MostrarCambio field.
        /// </summary>
        private void MostrarCambio_Check_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkbox = sender as CheckBox; 
                clsConfiguracion configuracionController = new clsConfiguracion();
                if (checkbox.IsChecked == true)
                {
                    configuracionController.actualizarConfiguracionCheckbox("true", "MostrarCambio", "", "");
                    MostrarCambio = true;
                }else
                {
                    configuracionController.actualizarConfiguracionCheckbox("false", "MostrarCambio", "", "");
                    MostrarCambio = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocumento.MostrarCambio_Check_Click");
            }
        }

        /// <summary>
        /// Focus on load, so the first scan goes straight to the search box.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtBuscarArticulo.Focus();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocumento.UserControl_Loaded");
            }
        }

        /// <summary>
        /// Opens the label format file like the document format button, and names the label format
        /// if the file is missing.
        /// </summary>
        private void btnEditarFormatoImpresionEtiqueta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string Ruta = string.Format("{0}\\impresiones\\{1}.txt", "C:\\Selvenix\\PelviVan", _FormatoImpresionEtiquetas);
                System.Diagnostics.Process.Start(Ruta);
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.btnEditarFormatoImpresionEtiqueta_Click");
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresionEtiquetas);
            }
        }

        /// <summary>
        /// Stores the label copy count under CopiasEtiquetasVenta. Empty or null content is
        /// skipped.
        /// </summary>
        private void cmbNumeroCopiasEtiquetas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            #region CopiasDocumentos
            try
            {
                string error;
                PelviVan.clsSelvenix.clsAccesoDatosGeneral AccesoDatosGeneral = new PelviVan.clsSelvenix.clsAccesoDatosGeneral();
                AccesoDatosGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                AccesoDatosGeneral.Aplicacion = "WPF";
                _NumeroCopiasEtiquetas = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string;
                if (_NumeroCopiasEtiquetas != "" && _NumeroCopiasEtiquetas != null)
                    AccesoDatosGeneral.RegistroModificado(out error, "UPDATE configuraciones SET Valor='" + _NumeroCopiasEtiquetas + "' WHERE Dato='CopiasEtiquetasVenta'", "");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.cmbNumeroCopiasEtiquetas_SelectionChanged");
            }
            #endregion CopiasDocumentos
        }

        /// <summary>
        /// Writes the label format on every text change, with quotes doubled by EscaparSql.
        /// </summary>
        private void txtFormatoImpresionEtiqueta_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string error;
                PelviVan.clsSelvenix.clsAccesoDatosGeneral AccesoDatosGeneral = new PelviVan.clsSelvenix.clsAccesoDatosGeneral();
                AccesoDatosGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                AccesoDatosGeneral.Aplicacion = "WPF";
                AccesoDatosGeneral.RegistroModificado(out error, "UPDATE configuraciones SET Valor='" + EscaparSql(txtFormatoImpresionEtiqueta.Text) + "' WHERE Dato='FormatoEtiquetasVenta'", "");
            }
            catch (Exception ex) {
                logger.Error(ex, "ucDocumento.txtFormatoImpresionEtiqueta_TextChanged");
            }
        }

        /// <summary>
        /// Marks the search as scanner input when this key came less than 30 ms after the previous
        /// one. A scanner sends the code and Enter in quick succession, while a person pressing
        /// Enter 200 ms after the last digit gives false. The first key ever pressed does not
        /// count.
        /// </summary>
        private async void txtBuscarArticulo_KeyDown(object sender, KeyEventArgs e)
        {
            seUsoLector = false;
            if (TiempoUltimoPresionado > default(DateTime))
            {
                if (DateTime.Now.Subtract(TiempoUltimoPresionado).TotalMilliseconds < 30)
                    seUsoLector = true;
            }   
            if (e.Key == Key.Return)
            {
                await BuscarCodigo(txtBuscarArticulo.Text);
            }
            // This runs after the awaited search, so after an Enter the stored time marks when the
            // search finished, not when the key was pressed.
            TiempoUltimoPresionado = DateTime.Now;
        }

        /// <summary>
        /// Styles each generated grid column. The TamañoFuente size, default "18", is applied when
        /// it parses; int and decimal columns are right-aligned and the Id column is hidden.
        /// Decimal columns other than Cantidad use "#,##0.00", so 1234.5 shows as 1,234.50, while
        /// Cantidad keeps the decimals set in LlenarDesglose. The font settings are read again for
        /// every column.
        /// </summary>
        private void gridDesglose_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            string FuenteTamaño = Acceso.DatoConfiguracion("TamañoFuente", "18", "");
            string FuenteEstilo = Acceso.DatoConfiguracion("EstiloFuente","Arial", "");
            Style cellFontStyleBase = new Style(typeof(DataGridCell));
            try
            {
                cellFontStyleBase.Setters.Add(new Setter(FontSizeProperty, double.Parse(FuenteTamaño)));
            }
            catch { }
            //EDITAR COLUMNA FECHA
            if (e.PropertyType == typeof(DateTime))
            {
                Style cellStyle = new Style(typeof(DataGridCell));
                cellStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Center));
                cellStyle.Setters.Add(new Setter(FontWeightProperty, FontWeights.Bold));
                cellStyle.Setters.Add(new Setter(ForegroundProperty, System.Drawing.Brushes.Red));
                (e.Column as DataGridTextColumn).Binding.StringFormat = "dd/MM/yyyy";
                (e.Column as DataGridTextColumn).CellStyle = cellStyle;
            }
            else if (e.PropertyType == typeof(int))
            {
                cellFontStyleBase.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right));
                if(e.PropertyName == "Id")
                    (e.Column as DataGridTextColumn).Visibility = Visibility.Collapsed;
            }
            else if (e.PropertyType == typeof(decimal))
            {
                cellFontStyleBase.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right));
                if(e.PropertyName != "Cantidad")
                    (e.Column as DataGridTextColumn).Binding.StringFormat = "#,##0.00";
            }
            (e.Column as DataGridTextColumn).CellStyle = cellFontStyleBase;
        }
        private void gridDesglose_AutoGeneratedColumns(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Downloads the images of a tab's classification when its header button is clicked.
        /// </summary>
        private async void SincronizarImagenes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await SincronizarImagenes(sender);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocumento.SincronizarImagenes_Click");
            }
        }
        /// <summary>
        /// The classification comes from the button tooltip, "Descargar imagenes:" plus the title,
        /// split on ':'. A title containing ':' is cut at it, so "A:B" gives "A". The download runs
        /// on a worker thread.
        /// </summary>
        private async Task SincronizarImagenes(object sender)
        {
            try
            {
                Button btn = sender as Button;
                string[] Clasificacion = btn.ToolTip.ToString().Split(':');
                await Task.Run(() =>
                {
                    WM.DescargarImagenesArticulos(Clasificacion[1]);
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocumento.SincronizarImagenes");
            }
        }
    }
}
