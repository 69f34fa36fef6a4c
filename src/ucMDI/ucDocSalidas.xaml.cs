/*
 * Runs a WPF screen for building an outgoing document: the user picks clients, adds articles by
 * typing or scanning a code, by classification button tabs or by manual entry with quantity and
 * price, then edits or deletes lines, applies a general discount and finally sends or charges the
 * document. Most edits go through the shared clsDocumentoSalida instance and are followed by
 * LlenarDesglose, which rebinds the grid to what that instance returns and refreshes the totals.
 * Settings such as capture mode, copies, print formats and the counter client are loaded in
 * Configuraciones during construction, partly reloaded on focus, and written back as their
 * controls change. Permission gates share App.SessionBotonDialogo: tienePermiso or a dialog sets
 * it, and the caller checks it for "Aceptar" right afterwards. CobrarDocumento ties the flow
 * together by saving, recording payments or marking the document sent, printing, resetting the
 * screen and syncing in the background.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PelviVan.clsSelvenix;
using PelviVan.controllers;
using PelviVan.ucPopups;
using PelviVan.winDialogos;
using MaterialDesignThemes.Wpf;
using NLog;
using System.Threading.Tasks;
using PelviVan.models;
using ModeloSelvenix.clsSelvenix;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Lógica de interacción para ucDocSalidas.xaml
    /// </summary>
    ///

    public partial class ucDocSalidas : UserControl
    {
        public ucDocSalidas(string Folio, string NombreDocumento)
        {
            // Every step runs in one try, so a failure in one stage is logged and every later
            // stage is skipped, leaving the screen partly initialised.
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");

                InitializeComponent();

                // Classification tabs are created before the settings are read; they depend only
                // on the MostrarClasificaciones setting that CargarSoloFichas queries itself.
                CargarSoloFichas();

                // Make sure this happens after the UI is initialized.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => txtBuscarArticulo.Focus()));



                Configuraciones();

                // Runs last, after Configuraciones has set the capture mode and print options, and
                // fills the grid and totals from the stored detail.
                LlenarDesglose(out Error, NombreDocumento);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.ucDocSalidas");
            }
        }
        #region Inicializacion

        /// <summary>
        /// These five are static, so every instance of this control shares them;
        /// UserControl_GotFocus reloads them from configuration each time it runs, and the charge
        /// and print code reads them.
        /// </summary>
        private static string _nombreImpresora = "";
        private static string _NumeroCopias = "1";
        private static string _NumeroCopiasEtiquetas = "1";
        private static string _AbrirCajon = "";
        private static string _ImpresoraCajon = "";

        /// <summary>
        /// Shared out-parameter target: many helpers write their error text here and the next call
        /// overwrites it, so a value is only meaningful right after the call that set it.
        /// </summary>
        private string Error;
        private string CodigoCliente;
        private string SucursalCliente;
        private string CodigoBarras;
        private string Descripcion;
        /// <summary>
        /// Mirrors the label-printing check box and is passed to the generic article flow.
        /// </summary>
        private bool CheckImprimir;

        public string FolioDoc = "";
        public string ModoCaptura = "";

        /// <summary>
        /// Guards CobrarDocumento against running twice; each early return in that method sets it
        /// back to false.
        /// </summary>
        public bool Cobrando = false;

        private bool MostrarCambio = false;
        /// <summary>
        /// True when the last key in the search box came within 30 ms of the previous one, which
        /// txtBuscarArticulo_KeyDown treats as scanner input.
        /// </summary>
        private bool seUsoLector = false;


        private string FechaPrometido = "";
        public static Snackbar Snackbar;

        /// <summary>
        /// Holds the last article lookup result; BuscarCodigo, buscarManual and
        /// agregarArticuloGenerico each overwrite it.
        /// </summary>
        private DataTable result = new DataTable();
        /// <summary>
        /// Reused for three different tables: the document detail, the list of selected clients and
        /// the totals row, so its contents depend on which of those methods ran last.
        /// </summary>
        private DataTable Tabla = new DataTable();
        clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
        clsDocumentoSalida Salida = new clsDocumentoSalida();
        ucArticuloGenerico UcArticuloGenerico = new ucArticuloGenerico();
        ModeloSelvenix.clsSelvenix.clsDocumentos Documentos = new ModeloSelvenix.clsSelvenix.clsDocumentos();
        clsConfiguracion ConfiguracionController = new clsConfiguracion();
        private string ConfiguracionDesglosar = "";
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private clsAccesoDatos Acceso = new clsAccesoDatos();


        /// <summary>
        /// Timestamp of the previous key press in the search box; DateTime.MinValue until the first
        /// key arrives.
        /// </summary>
        private DateTime TiempoUltimoPresionado;
        private clsCobro Cobros = new clsCobro();
        private clsWpfModelo WM = new clsWpfModelo();


        /// <summary>
        /// Positional document values passed to ucSeleccionaCliente; slot 10 keeps the discount
        /// type, and slots 1 and 2 are read as a fallback client code and branch in
        /// CargarClientePredeterminado.
        /// </summary>
        private string[] _SessionValoresDocumento = new string[20];
        private string _FormatoImpresion = "";
        private string _FormatoImpresionEtiquetas = "";
        #endregion


        #region Metodos Booleanos
        private async void BtnBuscarArticulo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await BuscarCodigo(txtBuscarArticulo.Text);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.BtnBuscarArticulo_Click");
            }
        }

        /// <summary>
        /// Resolves a typed or scanned code to an article and opens the edit dialog for it. The
        /// code is trimmed and its apostrophes become hyphens, so "A'1" is looked up as "A-1". A
        /// leading "N*" prefix is split off, so "3*ABC" becomes cantidad 3 and code "ABC", while
        /// "*ABC" keeps the default 1. A prefix that is not an integer, such as "x*ABC", clears the
        /// box and stops. A single "/" goes to the generic article flow instead of a lookup.
        /// </summary>
        private async Task BuscarCodigo(string codigoArticulo)
        {
            try
            {
                // Nothing is looked up until a client has been chosen, since the label stays empty
                // until then.
                if (ClienteSeleccionado.Text == "")
                {
                    MessageBox.Show("Debes seleccionar un cliente para el documento.");
                    return;
                }

                codigoArticulo = codigoArticulo.Trim();

                if (codigoArticulo == "")
                    return;

                if (codigoArticulo == "/")
                {
                    // This permission request runs before agregarArticuloGenerico, which makes its
                    // own request again, so the user may be asked twice on the popup path.
                    await tienePermiso("Permiso para agregar el ''Articulo Generico''", "Caja", false, "", "Supervisado");
                    if (App.SessionBotonDialogo == "Aceptar")
                        agregarArticuloGenerico(null, null);
                    return;
                }
                else
                {
                    codigoArticulo = codigoArticulo.Replace('\'', '-');
                }



                int cantidad = 1;

                clsArticulo ClsArticulo = new clsArticulo();

                ClsArticulo.seUsoLector = seUsoLector;

                if (codigoArticulo.Contains("*"))
                {
                    string[] codigoData = codigoArticulo.Split('*');
                    if (codigoData != null && codigoData.Length > 0)
                        if (!String.IsNullOrEmpty(codigoData[0]))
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
                        }
                        else
                            codigoArticulo = codigoData[1];
                }

                // The article table must have at least one column and one row to count as found;
                // its first row alone decides status and canonical code.
                result = await ClsArticulo.manualWay(codigoArticulo, "");


                if ((result.Columns.Count > 0) && (result.Rows.Count > 0))
                {
                    string Estatus = result.Rows[0]["Estado"].ToString();
                    // Only an exact "Activo" status continues; any other value, including an empty
                    // one, shows the status in a popup and adds nothing.
                    if (Estatus != "Activo")
                    {
                        ucPopupAviso Popup = new ucPopupAviso("Este articulo se encuentra: " + Estatus, "");
                        await DialogHostEx.ShowDialog(this, Popup);
                        return;
                    }
                    // The code stored in the article row replaces the text the user entered, so a
                    // match found by another field still edits the real code.
                    codigoArticulo = result.Rows[0]["Codigo"].ToString();

                    await EdicionArticulo(false, codigoArticulo);
                }

                else
                {
                    // A miss only beeps and asks for authorisation when the input came from the
                    // scanner; a typed miss just clears the box.
                    if (seUsoLector == true)
                    {
                        System.Media.SystemSounds.Exclamation.Play();
                        // When WM.tienePermiso for "Caja" returns false, the not-found message is
                        // shown through the authorisation dialog with authentication required.
                        if (!WM.tienePermiso("Caja", "", "Supervisado"))
                        {
                            await tienePermiso("No se encontro el articulo: " + codigoArticulo, "VentasModificar", true, "1", "");
                        }
                    }
                    txtBuscarArticulo.Text = "";
                    txtBuscarArticulo.Focus();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.BuscarCodigo");
            }
        }

        #endregion

        #region Metodos de Void para Clase

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null passes through as null.
        /// </summary>
        private static string EscaparComillas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Inserts a configuration row for Dato only when DatoConfiguracion returns an empty string
        /// for it; the value is valor, or the current capture-mode combo text when valor is empty.
        /// A key that exists with an empty value also reads as empty, so it gets another insert.
        /// </summary>
        private void existeConfig(string Dato, string valor = "")
        {
            try
            {
                string value = "";
                if (valor == "")
                    value = cmbModoCaptura.Text;
                else
                    value = valor;

                if (Acceso.DatoConfiguracion(Dato, "", "") == "")
                {
                    Acceso.RegistroModificado("INSERT INTO [Tabla]Configuraciones(Dato,Valor) VALUES('" + EscaparComillas(Dato) + "','" + EscaparComillas(value) + "')", "", "");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.existeConfig");
            }
        }
        /// <summary>
        /// Loads the screen's settings into fields and controls. The order matters where a later
        /// read depends on an earlier write: existeConfig makes sure the ModoCaptura and
        /// MostrarCambio rows exist before they are read. Convert.ToBoolean throws on text other
        /// than True or False, and the single catch then skips every setting after the failing one.
        /// </summary>
        private void Configuraciones()
        {
            try
            {
                string Imprimir = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='ImprimirEtiqueta'", "");
                // A missing or empty ImprimirEtiqueta value means no label printing, and the check
                // box is left as the XAML defines it.
                if (Imprimir == null || Imprimir == "")
                {
                    this.CheckImprimir = false;
                }
                else
                {
                    ImprimirEtiqueta_Check.IsChecked = Convert.ToBoolean(Imprimir);
                    this.CheckImprimir = Convert.ToBoolean(Imprimir);
                }

                App.SessionClientePredefinido = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='ClienteMostrador'", "");
                txtDefaultUser.Text = App.SessionClientePredefinido;


                App.SessionSucursalPredefinida = Acceso.DatoTablas("SELECT Valor FROM  [Tabla]Configuraciones WHERE Dato='SucursalMostrador'", "");
                txtDefaultSucursal.Text = App.SessionSucursalPredefinida;



                existeConfig("ModoCaptura");

                ModoCaptura = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='ModoCaptura'", "");

                // Only the exact text "Captura Manual" selects the manual mode; any other stored
                // value, including one just inserted by existeConfig, selects index 0.
                if (ModoCaptura == "Captura Manual")
                    cmbModoCaptura.SelectedIndex = 1;
                else
                    cmbModoCaptura.SelectedIndex = 0;


                clsConfiguracion Config = new clsConfiguracion();
                clsAccesoDatosGeneral AccesoGeneral = new clsAccesoDatosGeneral();

                AccesoGeneral.Aplicacion = "WPF";
                string Error = "";
                AccesoGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";

                // The document format and the label format come from two different configuration
                // readers; the label one falls back to "codigos0001" when nothing is stored.
                string nombreImpresora = Config.obtenerConfiguracionNoBoleana("FormatoImpresion", "Salida", "");
                string FormaEtiquetasVenta = AccesoGeneral.DatoConfiguracion(out Error, "FormatoEtiquetasVenta", "codigos0001");
                txtFormatoImpresionEtiqueta.Text = FormaEtiquetasVenta;
                txtFormatoImpresion.Text = nombreImpresora;

                // These copies feed the two edit buttons, which build a text file path from them.
                _FormatoImpresion = txtFormatoImpresion.Text;
                _FormatoImpresionEtiquetas = txtFormatoImpresionEtiqueta.Text;


                _SessionValoresDocumento[10] = Config.obtenerConfiguracionNoBoleana("TipoDescuento", "", "");

                // A stored discount type wins over the combo; when none is stored, the combo's
                // current text becomes the session value instead.
                if (_SessionValoresDocumento[10] != "")
                    cmbTipoDescuento.Text = _SessionValoresDocumento[10];
                else
                    _SessionValoresDocumento[10] = cmbTipoDescuento.Text;


                _NumeroCopias = AccesoGeneral.DatoConfiguracion(out Error, "CopiasDocumentos", "1");
                _NumeroCopiasEtiquetas = AccesoGeneral.DatoConfiguracion(out Error, "CopiasEtiquetasVenta", "1");
                cmbNumeroCopias.Text = _NumeroCopias;
                cmbNumeroCopiasEtiquetas.Text = _NumeroCopiasEtiquetas;

                existeConfig("MostrarCambio", "false");
                MostrarCambio = Config.obtenerConfiguracionCheckbox("MostrarCambio", "", "");
                MostrarCambio_Check.IsChecked = MostrarCambio;

                // The current toggle state is passed as the lookup default, so a missing setting
                // leaves the toggle unchanged.
                tglMostrarBotonesArticulos.IsChecked = Convert.ToBoolean(Acceso.DatoConfiguracion("MostrarBotonesArticulos", tglMostrarBotonesArticulos.IsChecked.ToString(), ""));

                if (tglMostrarBotonesArticulos.IsChecked == true)
                    expBotonesArticulos.IsExpanded = true;

                // Draws the logo behind the grid at 0.25 opacity.
                gridDesglose.Background = WM.MostrarLogo(0.25);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.Configuraciones");
            }
        }

        /// <summary>
        /// Returns the client's preferred price from the label. The selected-client list is only
        /// refreshed when CodigoCliente equals an empty string; a null code skips that step. On an
        /// exception both outputs are still assigned, Error with the exception message.
        /// </summary>
        private void RevisarCliente(out string Error, out string PrecioPreferente)
        {
            try
            {
                Error = "";

                if (CodigoCliente == "")
                    DatosClientesSeleccionados(out Error);

                PrecioPreferente = PrecioAsignado.Text;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.RevisarCliente");
                PrecioPreferente = PrecioAsignado.Text;
                Error = ex.Message;
            }
        }

        /// <summary>
        /// Opens the document print template as a .txt file under the impresiones folder of the
        /// fixed data path, using the shell's default program; a missing file ends in the catch and
        /// shows a snackbar.
        /// </summary>
        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ImprimirDoc = string.Format("{0}\\impresiones\\{1}.txt", "C:\\Selvenix\\PelviVan", _FormatoImpresion);
                System.Diagnostics.Process.Start(ImprimirDoc);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.btnEditarFormatoImpresion_Click");
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresion);
            }
        }

        /// <summary>
        /// Fills the client labels from the session client, falling back to slots 1 and 2 of the
        /// document values when the session code is "0" or empty and slot 1 is set. A code that is
        /// still "0" or empty, or a query that returns no row, ends with an error message that
        /// names the client code.
        /// </summary>
        private void CargarClientePredeterminado(out string Error)
        {
            try
            {
                if (((App.SessionCodigoClienteDocumento == "0") || (App.SessionCodigoClienteDocumento == "")) && _SessionValoresDocumento[1] != null)
                {
                    App.SessionCodigoClienteDocumento = _SessionValoresDocumento[1];
                    App.SessionSucursalClienteDocumento = _SessionValoresDocumento[2];
                }

                CodigoCliente = App.SessionCodigoClienteDocumento;
                SucursalCliente = App.SessionSucursalClienteDocumento;

                if (((App.SessionCodigoClienteDocumento != "0") && (App.SessionCodigoClienteDocumento != "")))
                {
                    // The client is matched on both code and branch, joined to its address rows;
                    // only the first returned row is used.
                    DataTable dtclientes = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]clientes C LEFT JOIN [Tabla]clientesdireccion D ON D.CodigoCliente = C.Codigo WHERE Codigo = '" + EscaparComillas(CodigoCliente) + "' AND Sucursal = '" + EscaparComillas(SucursalCliente) + "' ");
                    try
                    {
                        // The label reads "code | company name ", e.g. "C01 | Acme ".
                        ClienteSeleccionado.Text = (CodigoCliente + " | " + dtclientes.Rows[0]["NombreEmpresa"].ToString() + " ");
                        DomicilioSeleccionado.Text = (dtclientes.Rows[0]["Calle"].ToString() + " " + dtclientes.Rows[0]["NoInterior"].ToString() + " " + dtclientes.Rows[0]["NoExterior"].ToString());
                        PrecioAsignado.Text = dtclientes.Rows[0]["PrecioPreferente"].ToString();


                        ucSeleccionaCliente Clientes = new ucSeleccionaCliente(_SessionValoresDocumento);
                        Clientes.cmbRuta.SelectedValue = dtclientes.Rows[0]["CodigoRuta"].ToString();
                        Clientes.cmbPrecioPreferente.SelectedValue = (dtclientes.Rows[0]["PrecioPreferente"].ToString());
                        Clientes.txtVendedor.Text = (dtclientes.Rows[0]["CodigoVendedor"].ToString());
                        App.SessionNombreDialogo = "";
                        Error = "";
                    }
                    catch (Exception ex)
                    {
                        Error = "Revisa el codigo del cliente Ventas de Mostrador. 'CargarClientePredeterminado' " + CodigoCliente + " " + ex.Message;
                    }

                }
                else
                    Error = "Revisa el codigo del cliente Ventas de Mostrador. 'CargarClientePredeterminado' " + CodigoCliente + " ";


            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.CargarClientePredeterminado");
                Error = ex.Message;
            }
        }
        /// <summary>
        /// Reloads the selected clients into Tabla and writes their names into the label.
        /// </summary>
        private void DatosClientesSeleccionados(out string Error, bool AbrirSelector = true)
        {
            Tabla = Salida.ListadoClientesSeleccionados(out Error);
            // The client picker opens only when the selection list failed or is empty and the last
            // dialog was not accepted, which avoids reopening it right after a confirmed choice.
            // The picker itself refreshes the list without opening itself again.
            if ((Error != "" || Tabla.Rows.Count == 0) && App.SessionBotonDialogo != "Aceptar" && AbrirSelector)
            {
                SeleccionarCliente();
            }
            else
            {
                this.ClienteSeleccionado.Text = "";
                // Each name is followed by " | ", so two clients A and B show as "A | B | ". This
                // branch also runs when loading failed but AbrirSelector is false or the last
                // dialog was accepted.
                foreach (DataRow rows in Tabla.Rows)
                {
                    this.ClienteSeleccionado.Text += rows["NombreEmpresa"].ToString() + " | ";
                }
            }
        }

        /// <summary>
        /// Resets the session client to code "0" with empty branch and price, and shows the same
        /// values in the labels.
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
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.InicializarValoresDeCliente");
            }
        }


        /// <summary>
        /// Rebinds the grid to the stored document detail and refreshes the totals; every edit path
        /// calls it so the grid matches what Salida returns.
        /// </summary>
        private void LlenarDesglose(out string Error, string NombreDocumento)
        {
            try
            {
                Tabla = Salida.ListadoDesgloseDocumento(out Error);

                try
                {
                    // The font settings are read and parsed here, and a bad value is ignored; the
                    // grid's column handler reads them again per column.
                    string familia = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='EstiloFuente'", "");
                    string size = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato='TamañoFuente'", "");
                    if (size == "")
                        size = "18";

                    double tam = Double.Parse(size);
                }
                catch
                {

                }

                // The grid keeps this view; ActualizarTotales then replaces the Tabla field with
                // the totals table, so Tabla no longer refers to the bound detail once this method
                // returns.
                gridDesglose.ItemsSource = Tabla.DefaultView;


                ActualizarTotales();
                txtBuscarArticulo.Text = "";
                txtBuscarArticulo.Focus();



            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.LlenarDesglose");
                Error = "";
            }
        }

        /// <summary>
        /// Shows the totals from the first row of Salida.TotalesDocumento. The labels are zeroed
        /// first, so a missing row leaves zeros on screen; each value is formatted with two
        /// decimals, e.g. 1234.5 becomes "1234.50". Any failure is swallowed without logging.
        /// </summary>
        private void ActualizarTotales()
        {
            try
            {
                Tabla = Salida.TotalesDocumento(out Error);
                TotalTxt.Text = " 0.00";
                SubtotalTxt.Text = " 0.00";
                DescuentoTxt.Text = " 0.00";
                numeroArticulosTxt.Text = "0";

                TotalTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(Tabla.Rows[0]["Total"].ToString()));
                SubtotalTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(Tabla.Rows[0]["Importe"].ToString()));
                DescuentoTxt.Text = string.Format("{0:0.00}", Convert.ToDouble(Tabla.Rows[0]["Descuento"].ToString()));
                numeroArticulosTxt.Text = Tabla.Rows[0]["Cantidad"].ToString();
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Fills the split-price combo with three choices, the first one empty, and selects the
        /// stored DesglosarPrecio value; a stored value outside the list leaves nothing selected.
        /// </summary>
        private void CargarOpcionesDesglosar(object sender, RoutedEventArgs e)
        {
            try
            {
                List<String> Opciones = new List<string>();
                Opciones.Add("");
                Opciones.Add("Desglosar");
                Opciones.Add("Aumentar");

                var comboBox = sender as ComboBox;
                comboBox.ItemsSource = Opciones;

                ConfiguracionDesglosar = ConfiguracionController.obtenerConfiguracionNoBoleana("DesglosarPrecio", "Venta", "");
                comboBox.SelectedItem = ConfiguracionDesglosar;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.CargarOpcionesDesglosar");
            }
        }
        /// <summary>
        /// Saves the chosen split mode and keeps whatever the configuration call returns as the
        /// current value; a null selection throws and is only logged.
        /// </summary>
        private void AlSeleccionarOpcionDesglosar(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                ConfiguracionDesglosar = ConfiguracionController.actualizarConfiguracionNoBoleana(comboBox.SelectedValue.ToString(), "DesglosarPrecio", "Venta", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.AlSeleccionarOpcionesDesglosar");
            }
        }

        /// <summary>
        /// Persists only the two known capture modes; any other item leaves the stored mode and
        /// ModoCaptura unchanged.
        /// </summary>
        private void cmbModoCaptura_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox combo = sender as ComboBox;
                ComboBoxItem comboitem = combo.SelectedItem as ComboBoxItem;

                var valor = comboitem.Content as string;

                if (valor == "Lector de codigos")
                {
                    ModoCaptura = "Lector de codigos";

                    Acceso.RegistroModificado("UPDATE [Tabla]configuraciones SET Valor = '" + ModoCaptura + "' WHERE Dato = 'ModoCaptura'", "", "");
                }
                else if (valor == "Captura Manual")
                {
                    ModoCaptura = "Captura Manual";

                    Acceso.RegistroModificado("UPDATE [Tabla]configuraciones SET Valor = '" + ModoCaptura + "' WHERE Dato = 'ModoCaptura'", "", "");
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.cmbModoCaptura_SelectionChanged");
            }
        }

        /// <summary>
        /// Updates the label-printing flag and saves it for the current user under the "Desglose"
        /// reference.
        /// </summary>
        private void CheckBox_ImprimirEtiqueta(object sender, EventArgs e)
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();

                this.CheckImprimir = Convert.ToBoolean(ImprimirEtiqueta_Check.IsChecked);
                Acceso.GuardarenUsuarioyReferenciaConfiguraciones("ImprimirEtiqueta", Convert.ToString(ImprimirEtiqueta_Check.IsChecked), "", App.SessionUsuario, "Desglose");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.CheckBox_ImprimirEtiqueta");
            }
        }

        /// <summary>
        /// Only saves the choice; the classification tabs are built once, in the constructor, from
        /// this setting.
        /// </summary>
        private void CheckBox_MostrarClasificaciones(object sender, EventArgs e)
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();

                bool MostrarClasificaciones = Convert.ToBoolean(MostrarClasificaciones_Check.IsChecked);
                Acceso.GuardarenUsuarioyReferenciaConfiguraciones("MostrarClasificaciones", Convert.ToString(MostrarClasificaciones_Check.IsChecked), "", App.SessionUsuario, "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.CheckBox_MostrarClasificaciones");
            }
        }

        /// <summary>
        /// Limits the article tab control to the right column's width and to the combined height of
        /// the two grid rows fil1 and fil2.
        /// </summary>
        private void colDerecha_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                tabGruposArticulos.MaxWidth = colDerecha.ActualWidth;
                tabGruposArticulos.MaxHeight = fil1.ActualHeight + fil2.ActualHeight;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.colDerecha_Loaded");
            }
        }
        #endregion
        #region Metodos Async Eventos
        /// <summary>
        /// One handler serves several buttons and dispatches on the button's Name, so renaming a
        /// button in XAML silently disables its action.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string NombreControl = (((Button)sender).Name);
                if (NombreControl == "btnGuardar")
                {
                    await EnviarSalida();
                }
                else if (NombreControl == "btnCliente")
                {
                    await SeleccionarCliente();
                }
                else if (NombreControl == "btnImprimir")
                {
                    // Printing requires ReimprimirDocumentos with value "1", or an accepted
                    // authorisation dialog.
                    await tienePermiso("Impresión previa de la nota.", "ReimprimirDocumentos", false, "1", "");
                    if (App.SessionBotonDialogo == "Aceptar")
                    {
                        Salida.ImprimirSalidas(out Error, _NumeroCopias);
                    }
                }
                else if (NombreControl == "btnExportar")
                    Salida.ExportarSalidas(out Error);


            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.Button_Click");
            }
        }

        /// <summary>
        /// Shows the destination-company dialog, then reloads the grid and the client list; that
        /// reload may open the client picker when no client remains and the last dialog was not
        /// accepted.
        /// </summary>
        private async Task EnviarSalida()
        {
            try
            {
                ucEmpresasDestino empresasDestino = new ucEmpresasDestino();
                await DialogHostEx.ShowDialog(this, empresasDestino);

                LlenarDesglose(out Error, "Salida");
                DatosClientesSeleccionados(out Error);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.EnviarSalida");
            }
        }

        /// <summary>
        /// Opens the client picker and, once it closes, reloads the detail and client labels.
        /// </summary>
        private async Task SeleccionarCliente()
        {
            try
            {
                ucSeleccionaClientes Popup = new ucSeleccionaClientes();

                await DialogHostEx.ShowDialog(this, Popup);


                LlenarDesglose(out Error, "Salida");
                DatosClientesSeleccionados(out Error, false);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.SeleccionarCliente");
            }
        }

        /// <summary>
        /// Returns focus to the search box with its text selected whenever a dialog closes, so the
        /// next scan replaces the old text.
        /// </summary>
        private void DialogHost_DialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
            try
            {
                txtBuscarArticulo.Focus();
                txtBuscarArticulo.SelectAll();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.DialogHost_DialogClosing");
            }
        }
        /// <summary>
        /// Adds one tab per classification only when the MostrarClasificaciones setting reads
        /// "True" or "true"; otherwise no tabs are added.
        /// </summary>
        private void CargarSoloFichas()
        {
            try
            {
                //Esto va a la base de datos
                var MostrarClasificaciones = Acceso.DatoConfiguracion("MostrarClasificaciones", "", "");
                if (MostrarClasificaciones == "True" || MostrarClasificaciones == "true")
                {
                    MostrarClasificaciones_Check.IsChecked = true;
                    WM.ListarClasificaciones(out Error, out string[] Clasificaciones);
                    for (var i = 0; i < Clasificaciones.Length; i++)
                    {
                        AgregaSoloFicha(Clasificaciones[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.CargarSoloFichas");
            }
        }
        /// <summary>
        /// Creates a tab whose Tag holds the classification name and whose Content stays null,
        /// which tabGruposArticulos_SelectionChanged reads as "buttons not loaded yet".
        /// </summary>
        private void AgregaSoloFicha(string TituloFicha)
        {
            try
            {
                //creando el encabezado del tab item
                TabItem New_Tab = new TabItem();
                New_Tab.HeaderTemplate = (DataTemplate)this.Resources["fichaclasificaciones"];

                //agregando un templete de texto al tab item
                var New_TabTemplate = new EncabezadoClasificacion();
                New_TabTemplate.Titulo = TituloFicha;
                // SincronizarImagenes takes the text after the first colon of this tooltip as the
                // classification, so a title containing a colon is cut there: "A:B" yields "A".
                New_TabTemplate.TituloToolTip = "Descargar imagenes:" + TituloFicha;

                New_TabTemplate.TabItemObj = New_Tab;

                //agregando el nombre de la tabla como tab
                New_Tab.Tag = TituloFicha;
                New_Tab.Header = New_TabTemplate;
                New_Tab.Content = null;

                New_Tab.SetResourceReference(Control.BackgroundProperty, "PrimaryHueLightBrush");

                //porporcionando acceso a agregar o remover del tab control
                tabGruposArticulos.Items.Add(New_Tab);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.AgregarSoloFicha");
            }
        }

        /// <summary>
        /// Builds the article buttons for a tab on its first selection only and caches them as the
        /// tab's Content, so each classification is queried once per control instance.
        /// </summary>
        private void tabGruposArticulos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (((sender as TabControl).SelectedItem as TabItem).Content == null)
                {
                    string NombreTabla = ((sender as TabControl).SelectedItem as TabItem).Tag as string;

                    ucBotonesArticulos ucArticulos = new ucBotonesArticulos(NombreTabla);

                    // Left click adds the article; right click opens the quantity calculator
                    // first.
                    ucArticulos.eveBotonArticulo_Click += chipBotonArticulo_Click;

                    ucArticulos.eveBotonDerechoArticulo_Click += chipBotonArticulo_MouseRightButtonDown;
                    ((sender as TabControl).SelectedItem as TabItem).Content = ucArticulos;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.tabGruposArticulos_SelectionChanged");
            }
        }
        /// <summary>
        /// Asks for a quantity in the calculator, then searches with a "quantity*code" string, e.g.
        /// "4*ABC" for a total of 4. A result of "0" adds nothing. The article code arrives as the
        /// sender, not as a control.
        /// </summary>
        private async void chipBotonArticulo_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                App.SessionNombreDialogo = "CalculadorachipBotonArticulo";
                ucCalculadora Popup = new ucCalculadora(App.SessionCodigoArticulo);
                await DialogHostEx.ShowDialog(this, Popup);
                // The button panel collapses after use unless the pin toggle is on.
                if (tglMostrarBotonesArticulos.IsChecked == false)
                    expBotonesArticulos.IsExpanded = false;
                if (App.SessionTotalOperacion != "0")
                {
                    txtBuscarArticulo.Text = sender as string;
                    await BuscarCodigo(App.SessionTotalOperacion + "*" + txtBuscarArticulo.Text);
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocumento.chipBotonArticulo_MouseRightButtonDown");
            }
        }
        /// <summary>
        /// The button control raises this with the article code as sender; the code goes into the
        /// search box and through the normal lookup.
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
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.chiBotonArticulo_Click");
            }
        }
        /// <summary>
        /// Turning the toggle on expands the panel and the state is saved; turning it off leaves
        /// the panel open until the next article button is used.
        /// </summary>
        private void tglMostrarBotonesArticulos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tglMostrarBotonesArticulos.IsChecked == true)
                    expBotonesArticulos.IsExpanded = true;

                Acceso.GuardarenConfiguraciones("MostrarBotonesArticulos", tglMostrarBotonesArticulos.IsChecked.ToString(), "", "", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.tglMostrarBotonesArticulos_Click");
            }
        }

        /// <summary>
        /// Looks up the manual code, replaces it with the stored code and fills the price from
        /// obtenerPrecioFinal using the client's preferred price list, then moves to quantity. No
        /// matching row throws on Rows[0] and is only logged.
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
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.buscarManual");
            }
        }

        /// <summary>
        /// Agrega el artículo de la captura manual, con su cantidad y su precio, a cada salida en
        /// captura.
        /// </summary>
        private void AgregarManual(object sender, RoutedEventArgs e)
        {
            // An empty or non-positive quantity stops here, so pressing Enter in a blank quantity
            // box adds nothing.
            try
            {
                string Codigo = txtBuscarArticuloManual.Text.Trim();
                decimal Cantidad = txtCantidad.Text == "" ? 0 : Helper.stringToDecimal(txtCantidad.Text);
                if (Codigo == "" || Cantidad <= 0)
                    return;
                DataTable Salidas = Salida.ListadoEditarArticulos(out Error, Codigo, false);
                // One row per document that ListadoEditarArticulos returns for the code, each with
                // the same quantity: folios F1 and F2 with quantity 3 give {F1,3} and {F2,3}; a
                // null table gives an empty array.
                string[,] Elementos = new string[Salidas?.Rows.Count ?? 0, 2];
                for (int i = 0; i < Elementos.GetLength(0); i++)
                {
                    Elementos[i, 0] = Salidas.Rows[i]["Folio"].ToString();
                    Elementos[i, 1] = Cantidad.ToString();
                }
                // A blank price is passed as null rather than zero.
                Salida.AgregarDesgloseSalidas(out Error, Elementos, Codigo, false, txtPrecio.Text == "" ? (decimal?)null : Helper.stringToDecimal(txtPrecio.Text));
                if (Error != "") MostrarSnackBar(Error);
                // The grid is reloaded and the fields are cleared even when the add reported an
                // error.
                LlenarDesglose(out Error, "Salida");
                resetCamposManual();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.AgregarManual");
            }
        }

        private void resetCamposManual()
        {
            try
            {
                txtBuscarArticuloManual.Text = "";
                txtCantidad.Text = "";
                txtPrecio.Text = "";
                txtDescuento.Text = "";
                txtBuscarArticuloManual.Focus();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.resetCamposManual");
            }
        }
        /// <summary>
        /// Enter starts the lookup and is marked handled so it goes no further; buscarManual is
        /// async void, so this returns before the lookup completes.
        /// </summary>
        private void txtBuscarArticuloManual_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    buscarManual();
                    e.Handled = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.txtBuscarArticuloManual_KeyDown");
            }
        }

        /// <summary>
        /// Enter in the price box adds the manual line with the current code, quantity and price.
        /// </summary>
        private void txtPrecio_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                    AgregarManual(sender, e);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.txtPrecio_KeyUp");
            }
        }
        /// <summary>
        /// Reads the discount and its type from the dialog's static getters after it closes; an
        /// empty discount changes nothing.
        /// </summary>
        private async void btnDescuentoGeneral_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ucDescuentoGeneral PopDescuentoGeneral = new ucDescuentoGeneral();
                await DialogHostEx.ShowDialog(this, PopDescuentoGeneral);

                string descuentoGeneral = ucDescuentoGeneral.getDescuentoGeneral();
                string tipoDescuento = ucDescuentoGeneral.getTipoDescuento();

                if (descuentoGeneral != "")
                    actualizarDescuentoGeneral(Convert.ToDouble(descuentoGeneral), tipoDescuento);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.btnDescuentoGeneral_Click");
            }
        }

        private void actualizarDescuentoGeneral(double descuentoGeneral, string tipoDescuento)
        {
            try
            {
                Salida.DescuentoGeneral(out Error, descuentoGeneral, tipoDescuento);
                if (Error != "") MostrarSnackBar(Error);
                // The grid is reloaded, so the lines and totals show the discount.
                LlenarDesglose(out Error, "Salida");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.actualizarDescuentoGeneral");
            }
        }

        /// <summary>
        /// Adds the generic article after permission is granted. The dialog returns description,
        /// quantity, price and discount in that order; the line is stored through obtenerCantidad
        /// using the article found under code "/", and the grid reloads only when that call reports
        /// success.
        /// </summary>
        private async void agregarArticuloGenerico(object sender, RoutedEventArgs e)
        {
            try
            {
                await tienePermiso("Permiso para agregar el ''Articulo Generico''", "Caja", false, "", "Supervisado");

                if (App.SessionBotonDialogo == "Aceptar")
                {

                    List<string> data = new List<string>();
                    clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
                    ucArticuloGenerico articuloGenerico = new ucArticuloGenerico();
                    await DialogHostEx.ShowDialog(this, articuloGenerico);
                    data = articuloGenerico.obtenerArticulo();



                    if (data.Count > 0)
                    {
                        clsArticulo ClsArticulo = new clsArticulo();
                        result = await ClsArticulo.manualWay("/", "");



                        // Values without a point get ".00" so the split below always has a
                        // fraction part.
                        if (!data[1].ToString().Contains(".")) data[1] = data[1] + ".00";
                        if (!data[2].ToString().Contains(".")) data[2] = data[2] + ".00";


                        // Spaces are removed before splitting on the point, and only the first two
                        // parts are used.
                        string[] sCantidad = data[1].ToString().Replace(" ", "").Split('.');
                        string[] sPrecio = data[2].ToString().Replace(" ", "").Split('.');

                        // Quantity is rebuilt as integer part plus "0." + fraction, so "1.5" gives
                        // 1 + 0.5 = 1.5 and "2" becomes "2.00", giving 2.
                        decimal Cantidad = Convert.ToInt32(sCantidad[0]);
                        Cantidad = Cantidad + Convert.ToDecimal("0." + sCantidad[1]);
                        // An empty integer part counts as zero, so a price of ".75" gives 0 +
                        // 0.75.
                        float precio = sPrecio[0] != "" ? Convert.ToInt32(sPrecio[0]) : 0;
                        precio = precio + float.Parse("0." + sPrecio[1]);

                        string codigo = result.Rows[0]["Codigo"].ToString();
                        string descripcionComplementaria = data[0];
                        // A blank discount is sent as "0".
                        string descuento = data[3] == "" ? "0" : data[3];



                        ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);

                        List<string> documentoResult = new List<string>();

                        documentoResult = await ClsArticulo.obtenerCantidad("", "Venta", varFolioDocumento.Text, "", varNombreValidacion.Text, "",
                                   FechaPrometido, "", VarDiasCredito.Text, "", App.SessionTipoMoneda, App.SessionTipoCambio, ConfiguracionDesglosar,
                                   CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text,
                                   "", "", "", SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text,
                                   "", "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text, cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked),
                                   descripcionComplementaria, Cantidad, Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked), PrecioAsignado.Text, CheckImprimir, CodigoBarras,
                                   Descripcion, result, codigo, 0, false, descuento, Convert.ToDecimal(precio), varFolioDocumento.Text, false);

                        // An empty first entry is treated as success, and the second entry becomes
                        // the current folio shared through the session.
                        if (documentoResult[0]=="")
                        {
                            varFolioDocumento.Text = documentoResult[1];
                            App.SessionFolioVentaActual = varFolioDocumento.Text;
                            LlenarDesglose(out Error, "Salida");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.agregarArticuloGenerico");
            }
        }

        /// <summary>
        /// Edits the first selected line after the permission gate; with nothing selected,
        /// SelectedItems[0] throws and is only logged. A table without a Codigo column opens the
        /// editor with an empty code.
        /// </summary>
        private async void editarArticulo(object sender, RoutedEventArgs e)
        {
            try
            {
                // Users for whom the "Caja" check returns true skip the dialog; everyone else
                // needs SalidasModificar or an accepted authorisation.
                if (!WM.tienePermiso("Caja", "", "Supervisado"))
                {
                    await tienePermiso("-- Editar el articulo de la venta --", "SalidasModificar", false, "1", "");
                    if (App.SessionBotonDialogo != "Aceptar")
                        return;
                }

                DataRowView row = (DataRowView)gridDesglose.SelectedItems[0];
                string CodigoArticulo = row.Row.Table.Columns.Contains("Codigo") ? row["Codigo"].ToString() : "";
                await EdicionArticulo(true, CodigoArticulo);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.editarArticulo");
            }
        }

        /// <summary>
        /// Opens the article editor, in quantity-editing mode when requested, and reloads the grid
        /// after it closes whatever the user chose.
        /// </summary>
        private async Task EdicionArticulo(bool EditandoCantidades, string codigoArticulo = "")
        {
            try
            {
                ucEditarArticulos editarArticulos = new ucEditarArticulos(codigoArticulo, EditandoCantidades);
                await DialogHostEx.ShowDialog(this, editarArticulos);

                LlenarDesglose(out Error, "Salida");

            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.EdicionArticulos");
            }
        }

        /// <summary>
        /// Returns false when the stored quantity for this detail line and code is less than or
        /// equal to the new one, and true otherwise: stored 5 with new 3 gives true, with new 5
        /// gives false. No stored row or any exception also gives true.
        /// </summary>
        private bool verificacionCantidad(decimal Cantidad, string codigo, string idDesglose)
        {
            try
            {
                string CantidadAnterior = Acceso.DatoTablas("SELECT Cantidad FROM [Tabla]desgloseventa WHERE id = '" + EscaparComillas(idDesglose) + "' AND CodigoArticulo = '" + EscaparComillas(codigo) + "'", "");

                if (CantidadAnterior != "")
                {
                    decimal CantidadAnteriorDecimal = Convert.ToDecimal(CantidadAnterior);
                    if (CantidadAnteriorDecimal <= Cantidad)
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.verificarCantidad");
                return true;
            }
        }

        /// <summary>
        /// Sets App.SessionBotonDialogo to "Aceptar" when the user already holds the permission;
        /// otherwise it shows the authorisation dialog, and the value callers read next is whatever
        /// that dialog leaves in the session. Callers must check the session value right after
        /// awaiting this.
        /// </summary>
        private async Task tienePermiso(string Mensaje, string NombrePermiso, bool AutenticacionObligatoria = false, string ValorPermitido = "1", string ValorNoPermitido = "")
        {

            if (WM.tienePermiso(NombrePermiso, ValorPermitido, ValorNoPermitido))
                App.SessionBotonDialogo = "Aceptar";
            else
            {
                ucUsuarioAutorizacion Popup = new ucUsuarioAutorizacion(Mensaje, NombrePermiso, AutenticacionObligatoria, ValorPermitido, ValorNoPermitido);
                await DialogHostEx.ShowDialog(this, Popup);
            }
        }

        /// <summary>
        /// Deletes the selected line by article code after the permission gate and reloads only on
        /// success; a failure shows a generic message and leaves the grid as it was.
        /// </summary>
        private async void eliminarArticulo(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridDesglose.SelectedItem != null)
                {
                    if (!WM.tienePermiso("Caja", "", "Supervisado"))
                    {
                        await tienePermiso("-- Eliminar un articulo de la venta --", "VentasModificar", false, "1", "");
                        if (App.SessionBotonDialogo != "Aceptar")
                            return;
                    }

                    DataRowView row = (DataRowView)gridDesglose.SelectedItems[0];
                    clsDocumentoSalida DocumentoSalida = new clsDocumentoSalida();
                    string CodigoArticulo = row["Codigo"].ToString();
                    Salida.EliminarDesgloseSalidas(out Error, CodigoArticulo);
                    if (Error == "")
                        LlenarDesglose(out Error, "Salida");
                    else
                        MessageBox.Show("Error eliminando el articulo");
                }
                else
                    MessageBox.Show("Seleccione un articulo para Eliminar.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.eliminarArticulo");
            }
        }

        /// <summary>
        /// Routes to the same send flow as the save button rather than to CobrarDocumento.
        /// </summary>
        private async void btnCobrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await EnviarSalida();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.btnCobrar_Click");
            }
        }

        /// <summary>
        /// Builds the PDF on a worker thread; Error is written there and read after the await.
        /// </summary>
        private async Task GuardarPDF(string Folio, string Copias)
        {
            try
            {
                await Task.Run(() =>
                {
                    WM.GuardarPDF(out Error, Folio, "Venta", Copias, false);
                });

                if (Error != "") MostrarSnackBar(Error);

            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.GuardarPDF");
            }
        }

        /// <summary>
        /// Returns the current client code, which is null until a client has been loaded.
        /// </summary>
        public string ObtenerCodigoCliente()
        {
            return CodigoCliente;
        }


        /// <summary>
        /// Reads the credit-related permission flags of the given user, or of the current session
        /// user when none is given; returns null when the query throws.
        /// </summary>
        private DataTable PermisosUsuario(string user = "")
        {
            try
            {
                if (user == "")
                    user = App.SessionCurrentUser;

                string msj = "";
                string sqlConsulta = "SELECT NotaPendiente, NotaVencida, LimiteCredito, EstatusSuspendido FROM usuarios WHERE Usuario  = '" + EscaparComillas(user) + "' AND CodigoEmpresa = '[Tabla]';";
                DataTable resultConsulta = Acceso.RegistroConsultado(out msj, sqlConsulta); //tabla detalles, usualmente los datos de usuarios
                return resultConsulta;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.PermisosUsuario");
                return null;
            }
        }


        /// <summary>
        /// Saves and closes the current document. Imprimir controls only the receipt print.
        /// </summary>
        private async Task CobrarDocumento(bool Imprimir = true)
        {
            try
            {

                txtBuscarArticulo.Text = "";

                // The charge dialog's static status is checked first, so a second request while
                // one is open returns at once.
                Cobrando = ucCobro.ObtenerStatusCobro();

                if (Cobrando == true)
                {
                    return;
                }
                else
                {
                    Cobrando = true;
                    clsCobro Cobros = new clsCobro();
                    string CobrosCrear = Acceso.DatoTablas("SELECT CobrosCrear FROM usuarios WHERE usuario = '" + EscaparComillas(App.SessionCurrentUser) + "' AND CodigoEmpresa = '[Tabla]'", "");

                    // A cash-register error only blocks the charge for users with CobrosCrear "1".
                    Helper.revisarCaja(out Error);

                    if (Error != "" && CobrosCrear == "1")
                    {
                        MostrarSnackBar(Error);
                        Cobrando = false;
                        return;
                    }

                    // An empty grid offers to reprint the last document instead of charging.
                    if (gridDesglose.Items.Count == 0)
                    {
                        ucPopupPregunta popupPregunta = new ucPopupPregunta("No hay articulos en este documento, ¿Deseas reimprimir el ultimo documento generado?");

                        await DialogHostEx.ShowDialog(this, popupPregunta);
                        if (App.SessionBotonDialogo == "Aceptar")
                        {
                            WM.ImprimirPDF(_nombreImpresora, "Venta", "1");
                        }


                        Cobrando = false;
                        return;
                    }

                    // Users with CobrosCrear "1" get the payment dialog; others get a confirmation
                    // or, for a client over its limits, the verification dialog.
                    if (CobrosCrear == "1")
                    {
                        ucCobro.ObtenerCodigoCliente(CodigoCliente);
                        ucCobro cobro = new ucCobro(Helper.stringToDouble(TotalTxt.Text), "Cobros");
                        await DialogHostEx.ShowDialog(this, cobro);
                    }
                    else
                    {
                        string clientePredefinido = Acceso.DatoConfiguracion("ClienteMostrador", "", "");
                        clsPermisosHuella verificacion;
                        // The counter client never goes through the credit check.
                        if (CodigoCliente == clientePredefinido)
                        {
                            ucPopupPregunta enviar = new ucPopupPregunta("¿Quieres enviar el documento?");
                            await DialogHostEx.ShowDialog(this, enviar);
                        }
                        else
                        {
                            DataTable cliente = Acceso.RegistroConsultado(out Error, "SELECT LimiteCredito, CreditoEjercido, CreditoVencido FROM [Tabla]clientes WHERE codigo = '" + EscaparComillas(CodigoCliente) + "'");
                            DataTable permisosUsuario = PermisosUsuario();

                            // && binds tighter than ||, so verification is needed when any of
                            // three pairs holds: pending-note flag "0" or "4" with used credit
                            // above 0; overdue flag "0" or "4" with overdue credit above 0; used
                            // credit above the limit with the user's limit flag "0" or "4". For
                            // example a limit of 1000, 1200 used and limit flag "0" triggers it.
                            if ((permisosUsuario.Rows[0]["NotaPendiente"].ToString() == "0" || permisosUsuario.Rows[0]["NotaPendiente"].ToString() == "4") && Convert.ToDouble(cliente.Rows[0]["CreditoEjercido"].ToString()) > 0
                                || (permisosUsuario.Rows[0]["NotaVencida"].ToString() == "0" || permisosUsuario.Rows[0]["NotaVencida"].ToString() == "4") && Convert.ToDouble(cliente.Rows[0]["CreditoVencido"].ToString()) > 0
                                || Convert.ToDouble(cliente.Rows[0]["CreditoEjercido"].ToString()) > Convert.ToDouble(cliente.Rows[0]["LimiteCredito"].ToString()) && (permisosUsuario.Rows[0]["LimiteCredito"].ToString() == "0" || permisosUsuario.Rows[0]["LimiteCredito"].ToString() == "4"))
                            {
                                verificacion = new clsPermisosHuella(true, CodigoCliente);
                                await DialogHostEx.ShowDialog(this, verificacion);
                            }
                            else
                            {
                                ucPopupPregunta enviar = new ucPopupPregunta("¿Quieres enviar el documento?");
                                await DialogHostEx.ShowDialog(this, enviar);
                            }
                        }

                    }

                    // All rows are selected so that cobrarNotas below receives every line of the
                    // document.
                    gridDesglose.SelectAll();
                    // Both "Aceptar" and "OK" count as acceptance, since the dialogs above may
                    // leave either value.
                    if (App.SessionBotonDialogo == "Aceptar" || App.SessionBotonDialogo == "OK")
                    {
                        string Cambio = ucCobro.obtenerCambio();
                        clsDocumentoVenta Accceso = new clsDocumentoVenta();
                        ucSeleccionaCliente SeleccionCliente = new ucSeleccionaCliente(_SessionValoresDocumento);

                        Accceso.guardarDesglose(out Error, "", "Venta", varFolioDocumento.Text, VarFolioAleatorio.Text, varNombreValidacion.Text, "",
                            FechaPrometido, "", VarDiasCredito.Text, "", App.SessionTipoMoneda, App.SessionTipoCambio, "",
                            CodigoCliente, SucursalCliente, SeleccionCliente.TxtObservaciones.Text,
                            "", "", "", SeleccionCliente.txtAdicional1.Text, SeleccionCliente.txtAdicional2.Text, SeleccionCliente.txtAdicional3.Text, SeleccionCliente.txtAdicional4.Text, SeleccionCliente.txtAdicional5.Text,
                            "", "", SeleccionCliente.txtVendedor.Text, SeleccionCliente.cmbRuta.Text,
                            cmbTipoDescuento.Text, Convert.ToBoolean(SeleccionCliente.Acumular__Venta__Checkbox.IsChecked), Convert.ToBoolean(SeleccionCliente.CapturarPreferido___Compra__Checkbox.IsChecked), "", 0,
                            Convert.ToBoolean(SeleccionCliente.InventarioArticulos__Invetario__Checkbox.IsChecked), PrecioAsignado.Text,
                            null, "", 0, false, "0", 0, "", "Guardar", ucCobro.obtenerPuntos());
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
                                // Up to three payment slots are applied, in the order third,
                                // second, first; a slot is skipped when its total is empty or not
                                // above zero, and only the first slot passes the remaining
                                // balance.
                                string folio = ucCobro.obtenerFolio("Cobros");

                                double ImporteAbono = 0;

                                ImporteAbono = ucCobro.obtenerTotal3() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal3());

                                App.SessionValor02Dialogo = folio;

                                if (ImporteAbono > 0)
                                {
                                    Cobros.cobrarNotas(gridDesglose.SelectedItems, ucCobro.obtenerTipoCobro3(), ucCobro.obtenerTotal3(), "0", ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(),varFolioDocumento.Text);
                                }

                                ImporteAbono = ucCobro.obtenerTotal2() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal2());

                                if (ImporteAbono > 0)
                                {
                                    Cobros.cobrarNotas(gridDesglose.SelectedItems, ucCobro.obtenerTipoCobro2(), ucCobro.obtenerTotal2(), "0", ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(),varFolioDocumento.Text);
                                }

                                ImporteAbono = ucCobro.obtenerTotal() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal());

                                if (ImporteAbono > 0)
                                {
                                    Cobros.cobrarNotas(gridDesglose.SelectedItems, ucCobro.obtenerTipoCobro(), ucCobro.obtenerTotal(), ucCobro.obtenerSaldo(), ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(), varFolioDocumento.Text);
                                }

                                WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon);

                                // A remaining balance above zero leaves the document pending
                                // payment; zero or less finalises it. An empty balance throws and
                                // lands in the catch below.
                                if (Convert.ToDecimal( ucCobro.obtenerSaldo()) > 0)
                                    Accceso.CambiarEstadoDocumento("venta", varFolioDocumento.Text, "PendientePago");
                                else
                                    Accceso.CambiarEstadoDocumento("venta", varFolioDocumento.Text, "Finalizado");


                            }
                            else
                            {
                                clsSincronizar wm = new clsSincronizar();

                                // Without charge rights the document is marked sent by its random
                                // folio, uploaded, and its folio read again by that random folio,
                                // so the label shows the folio stored after the upload.
                                string codigoAleatorio = Acceso.DatoTablas("SELECT FolioAleatorio FROM [Tabla]documentoventa WHERE Folio = '" + EscaparComillas(varFolioDocumento.Text) + "'", "");

                                //Cambiar estatus a enviado.
                                Accceso.CambiarEstadoDocumento("venta", codigoAleatorio, "Enviado");


                                wm.SubirDatos(out Error, false);

                                varFolioDocumento.Text = Acceso.DatoTablas("SELECT Folio From [Tabla]documentoventa WHERE FolioAleatorio = '" + EscaparComillas(codigoAleatorio) + "'", "");
                                App.SessionFolioVentaActual = varFolioDocumento.Text;

                            }

                            // The guard is released before printing and the change popup.
                            Cobrando = false;

                            if (Imprimir)
                            {
                                try
                                {
                                    string enviarCambio = "";

                                    // The change text loses its "Cambio:" prefix before printing,
                                    // e.g. "Cambio: 50.00" becomes " 50.00".
                                    if (Cambio.Contains("Cambio:")) enviarCambio = Cambio.Replace("Cambio:", "");
                                    else enviarCambio = Cambio;

                                    //Imprimir
                                    WM.ImpresionModoTexto(out Error, varFolioDocumento.Text, "Venta", _NumeroCopias, Imprimir, enviarCambio);

                                    if (Error == "")
                                        MostrarSnackBar("Se envio la venta a la impresora");
                                    else
                                        MostrarSnackBar(Error);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex);
                                }
                            }



                            // The change popup appears only for charged documents whose change
                            // text carries the prefix.
                            if (Cambio.Contains("Cambio:") && CobrosCrear == "1")
                            {
                                ucPopupAviso cambio = new ucPopupAviso(Cambio, "35");
                                await DialogHost.Show(cambio, "RootDialog");
                                Cambio = "";
                            }


                            resetDesglose();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "ucDocSalidas.CobrarDocumento.Cobro");
                            MostrarSnackBar("Error al cobrar el documento: " + ex.Message);
                        }

                        // Runs whether the payment step succeeded or not, so the client labels are
                        // always refreshed after an accepted dialog.
                        DatosClientesSeleccionados(out Error);
                    }
                    else
                    {
                        txtBuscarArticulo.Focus();
                        Cobrando = false;
                        return;
                    }


                    // Background sync runs only while no data load is in progress and the machine
                    // has internet; every exception inside it is swallowed.
                    if (App.SessionCargandoDatos == "")
                    {
                        await Task.Run(() =>
                        {
                            if (WM.hayInternet())
                            {
                                try
                                {
                                    //Enviar datos
                                    string[] TablasAEnviar;

                                    // Users without charge rights sync only articles and sales
                                    // documents; charging users also sync clients, payments,
                                    // cancellations and expenses.
                                    if (CobrosCrear != "1")
                                    {
                                        TablasAEnviar = new string[] { "Articulos", "DocumentoVenta" };
                                    }
                                    else
                                        TablasAEnviar = new string[] { "Articulos", "Clientes", "CobroCancelado", "CobroNuevo", "DocumentoVenta", "VentaCancelada", "GastoCancelado", "GastoNuevo" };

                                    clsSincronizar Sincronizar = new clsSincronizar();

                                    string Msj = "";
                                    Sincronizar.SubirDatos(out Msj, false);
                                    if (Msj != "")
                                        logger.Error(Msj, "ucDocSalidas.CobrarDocumento.SubirDatos");
                                    Sincronizar.SincronizarDatos(out Msj, TablasAEnviar);
                                    if (Msj != "")
                                        logger.Error(Msj, "ucDocSalidas.CobrarDocumento.SincronizarDatos");

                                    // A database backup is sent only when SolicitarEnvioBD says
                                    // one is due and produced a file.
                                    if (SolicitarEnvioBD(out string NombreArchivo))
                                    {
                                        WM.EnviarBD(out Msj, NombreArchivo);
                                        if (Msj != "")
                                            logger.Error(Msj, "ucDocSalidas.CobrarDocumento.EnviarBD");
                                    }
                                }
                                catch
                                {
                                }
                            }
                        });
                    }

                    Cobrando = false;
                    txtBuscarArticulo.Focus();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.CobrarDocumento");
                Cobrando = false;
                ucCobro.cobrando = false;
            }
        }

        /// <summary>
        /// Queues the message on the control's snackbar, replaces the control's DataContext with a
        /// wrapper around that queue, and publishes the snackbar through the static field; every
        /// binding in this control that relies on the inherited DataContext then sees the wrapper.
        /// </summary>
        private void MostrarSnackBar(string Mensaje)
        {
            try
            {
                SalidasSnackbar.MessageQueue.Enqueue(Mensaje);
                DataContext = new clsMostrarSnackBar(SalidasSnackbar.MessageQueue);
                Snackbar = SalidasSnackbar;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.MostrarSnackBar");
            }
        }
        /// <summary>
        /// Clears the screen after a charge: totals, folio, the shared current-folio session value
        /// and the grid, which is emptied by removing its source rather than reloading.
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
                varFolioDocumento.Text = "";
                App.SessionFolioVentaActual = varFolioDocumento.Text;
                gridDesglose.ItemsSource = null;
                txtBuscarArticulo.Focus();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.resetDesglose");
            }
        }

        /// <summary>
        /// Returns false when the scheduled send time is earlier than now, or when the last send is
        /// later than now; otherwise it backs up the database and returns true only if the backup
        /// reported no error. Scheduled at 18:00 with the clock at 17:00 proceeds; scheduled at
        /// 16:00 does not.
        /// </summary>
        private bool SolicitarEnvioBD(out string NombreArchivo)
        {
            try
            {
                NombreArchivo = "";
                DateTime date = WM.EnvioBDProgramado();
                DateTime dateNow = Acceso.Fecha();
                if (DateTime.Compare(date, dateNow) < 0 || DateTime.Compare(App.SessionUltimoEnvioBD, dateNow) > 0)
                    return false;


                NombreArchivo = WM.RespaldarBD(out Error);
                if (Error == "")
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.SolicitarEnvioBD");
                NombreArchivo = "";
                return false;

            }
        }

        #endregion


        #region Metodos de Asignar Valor UI y Campos de Texto


        private void txtCantidad_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                System.Windows.Controls.TextBox item = sender as System.Windows.Controls.TextBox;
                // The name check lets this handler be shared; only the quantity box adds a line on
                // Enter.
                if (item.Name == "txtCantidad")
                {
                    if (e.Key == Key.Return)
                        AgregarManual(sender, e);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.txtCantidad_KeyUp");
            }

        }

        /// <summary>
        /// Keyboard shortcuts for the whole control. Ctrl+G and F6 charge and print only for users
        /// for whom the "Caja" check returns false; those users charge without printing. Ctrl+P and
        /// F8 always print, and F5 returns to the search box.
        /// </summary>
        private async void Comando_KeyPress(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    switch (e.Key)
                    {
                        case Key.G:
                            if (!WM.tienePermiso("Caja", "", "Supervisado"))
                                await CobrarDocumento(true);
                            else
                                await CobrarDocumento(false);
                            break;
                        case Key.P:
                            await CobrarDocumento(true);
                            break;
                        case Key.B:
                            // "//" does not equal the single "/" that BuscarCodigo reserves, so it
                            // goes through the normal article lookup.
                            await BuscarCodigo("//");
                            break;
                    }
                }
                else if (e.Key == Key.F6)
                {
                    if (!WM.tienePermiso("Caja", "", "Supervisado"))
                        await CobrarDocumento(true);
                    else
                        await CobrarDocumento(false);
                }
                else if (e.Key == Key.F8)
                {
                    await CobrarDocumento();
                }
                else if (e.Key == Key.F5)
                    txtBuscarArticulo.Focus();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.Comando_KeyPress");
            }
        }

        /// <summary>
        /// Saves the counter client on every keystroke and updates the session copy right away.
        /// </summary>
        private void txtDefaultUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                Acceso.GuardarenConfiguraciones("ClienteMostrador", txtDefaultUser.Text, "", App.SessionUsuario, "");

                App.SessionClientePredefinido = txtDefaultUser.Text;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.txtDefaultUser_TextChanged");
            }
        }


        /// <summary>
        /// Same as editarArticulo, except that the permission requested here is VentasModificar.
        /// </summary>
        private async void gridDesglose_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!WM.tienePermiso("Caja", "", "Supervisado"))
                {
                    await tienePermiso("-- Editar el articulo de la venta --", "VentasModificar", false, "1", "");
                    if (App.SessionBotonDialogo != "Aceptar")
                        return;
                }

                DataRowView row = (DataRowView)gridDesglose.SelectedItems[0];
                string CodigoArticulo = row.Row.Table.Columns.Contains("Codigo") ? row["Codigo"].ToString() : "";
                await EdicionArticulo(true, CodigoArticulo);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.gridDesglose_MouseDoubleClick");
            }
        }

        /// <summary>
        /// GotFocus is a bubbling routed event, so this runs whenever any element inside the
        /// control gains focus, reloading printer, copies and cash-drawer settings and republishing
        /// the current folio each time.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string msj;
                clsAccesoDatosGeneral Acceso = new clsAccesoDatosGeneral();
                Acceso.DireccionBD = "C:\\Selvenix\\PelviVan";
                Acceso.Aplicacion = "WPF";
                App.SessionNombreVentana = "Documento";

                _nombreImpresora = Acceso.DatoConfiguracion(out msj, "ImpresoraDocumentos", "Ticket");
                _NumeroCopias = Acceso.DatoConfiguracion(out msj, "CopiasDocumentos", "1");
                _NumeroCopiasEtiquetas = Acceso.DatoConfiguracion(out msj, "CopiasEtiquetasVenta", "1");
                _AbrirCajon = Acceso.DatoConfiguracion(out msj, "AbrirCajon", "No");
                _ImpresoraCajon = Acceso.DatoConfiguracion(out msj, "ImpresoraCajon", "");

                cmbNumeroCopias.Text = _NumeroCopias;

                App.SessionFolioVentaActual = varFolioDocumento.Text;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.UserControl_GotFocus");
            }

            try
            {
                // The main window is taken to be the first open window; a different window type
                // makes the cast throw, which only skips the printer combo update.
                winMaster w = (winMaster)System.Windows.Application.Current.Windows[0];
                w.cmbImpresoras.Text = _nombreImpresora;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.UserControl_GotFocus");
            }


        }
        private void cmbNumeroCopias_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsAccesoDatosGeneral Acceso = new clsAccesoDatosGeneral();
                Acceso.DireccionBD = "C:\\Selvenix\\PelviVan";
                Acceso.Aplicacion = "WPF";
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.cmbNumeroCopias_SelectionChanged");
            }
            #region CMB COPIAS
            // Persists the chosen document copies; an empty or null choice is not written.
            try
            {
                string msj;
                clsAccesoDatosGeneral Acceso = new clsAccesoDatosGeneral();
                ComboBox item = sender as ComboBox;
                ComboBoxItem selection = item.SelectedItem as ComboBoxItem;
                _NumeroCopias = selection.Content as string;

                if (_NumeroCopias != "" && _NumeroCopias != null)
                    Acceso.RegistroModificado(out msj, "UPDATE configuraciones SET Valor='" + EscaparComillas(_NumeroCopias) + "' WHERE Dato='CopiasDocumentos'", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.cmbNumeroCopias_SelectionChanged");
            }
            #endregion
        }

        /// <summary>
        /// Saves the counter branch on every keystroke.
        /// </summary>
        private void txtDefaultSucursal_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                Acceso.GuardarenConfiguraciones("SucursalMostrador", txtDefaultSucursal.Text, "", App.SessionUsuario, "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.txtDefaultSucursal_TextChanged");
            }
        }

        /// <summary>
        /// Keeps the discount type in slot 10 of the document values and saves it as configuration.
        /// </summary>
        private void cmbTipoDescuento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsConfiguracion Config = new clsConfiguracion();
                ComboBox item = sender as ComboBox;
                ComboBoxItem selection = item.SelectedItem as ComboBoxItem;

                _SessionValoresDocumento[10] = selection.Content as string;

                Config.actualizarConfiguracionNoBoleana(_SessionValoresDocumento[10], "TipoDescuento", "", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.cmbTipoDescuento_SelectionChanged");
            }
        }
        /// <summary>
        /// Saves the show-change option as "true" or "false" and updates the field from the check
        /// box state.
        /// </summary>
        private void MostrarCambio_Check_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var checkbox = sender as CheckBox;
                clsConfiguracion Config = new clsConfiguracion();
                if (checkbox.IsChecked == true)
                {
                    Config.actualizarConfiguracionCheckbox("true", "MostrarCambio", "", "");
                    MostrarCambio = true;
                }
                else
                {
                    Config.actualizarConfiguracionCheckbox("false", "MostrarCambio", "", "");
                    MostrarCambio = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.MostrarCambio_Check_Click");
            }
        }


        /// <summary>
        /// The dialog session value is cleared first, so the client picker may open when no client
        /// is selected yet.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                App.SessionBotonDialogo = "";
                DatosClientesSeleccionados(out Error);
                txtBuscarArticulo.Focus();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.UserControl_Loaded");
            }
        }




        /// <summary>
        /// Opens the label template file by path with the shell's default program; a missing file
        /// shows a snackbar.
        /// </summary>
        private void btnEditarFormatoImpresionEtiqueta_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ImprimirDoc = string.Format("{0}\\impresiones\\{1}.txt", "C:\\Selvenix\\PelviVan", _FormatoImpresionEtiquetas);
                System.Diagnostics.Process.Start(ImprimirDoc);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.btnEditarFormatoImpresionEtiqueta_Click");
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresionEtiquetas);
            }
        }

        #region CMBs Copias
        /// <summary>
        /// Persists the chosen label copies; an empty or null choice is not written.
        /// </summary>
        private void cmbNumeroCopiasEtiquetas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            #region CMB COPIAS
            try
            {
                string msj;
                clsAccesoDatosGeneral Acceso = new clsAccesoDatosGeneral();
                Acceso.DireccionBD = "C:\\Selvenix\\PelviVan";
                Acceso.Aplicacion = "WPF";
                ComboBox item = sender as ComboBox;
                ComboBoxItem selection = item.SelectedItem as ComboBoxItem;
                _NumeroCopiasEtiquetas = selection.Content as string;

                if (_NumeroCopiasEtiquetas != "" && _NumeroCopiasEtiquetas != null)
                    Acceso.RegistroModificado(out msj, "UPDATE configuraciones SET Valor='" + EscaparComillas(_NumeroCopiasEtiquetas) + "' WHERE Dato='CopiasEtiquetasVenta'", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.cmbNumeroCopiasEtiquetas_SelectionChanged");
            }
            #endregion
        }
        #endregion
        /// <summary>
        /// Writes the label format on every text change, including when Configuraciones fills the
        /// box.
        /// </summary>
        private void txtFormatoImpresionEtiqueta_TextChanged(object sender, TextChangedEventArgs e)
        {
            #region GUARDAR FORMATO ETIQUETA
            try
            {
                string msj;
                clsAccesoDatosGeneral Acceso = new clsAccesoDatosGeneral();
                Acceso.DireccionBD = "C:\\Selvenix\\PelviVan";
                Acceso.Aplicacion = "WPF";
                Acceso.RegistroModificado(out msj, "UPDATE configuraciones SET Valor='" + EscaparComillas(txtFormatoImpresionEtiqueta.Text) + "' WHERE Dato='FormatoEtiquetasVenta'", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.txtFormatoImpresionEtiqueta_TextChanged");
            }
            #endregion
        }

        /// <summary>
        /// Tells scanner input from typing by key timing: a key within 30 ms of the previous one
        /// sets seUsoLector. With keys at 0 ms and 12 ms the second counts as scanned; the first
        /// key ever is never treated as scanned, since no earlier timestamp exists.
        /// </summary>
        private async void txtBuscarArticulo_KeyDown(object sender, KeyEventArgs e)
        {
            seUsoLector = false;

            if (TiempoUltimoPresionado > DateTime.MinValue)
            {
                if ((DateTime.Now.Subtract(TiempoUltimoPresionado).TotalMilliseconds) < 30)
                    seUsoLector = true;
            }

            if (e.Key == Key.Return)
            {
                await BuscarCodigo(txtBuscarArticulo.Text);
            }

            // The timestamp is updated after the lookup, so Enter is timed against the key before
            // it.
            TiempoUltimoPresionado = DateTime.Now;
        }



        #endregion
        #region DataGrid Eventos
        private void gridDesglose_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {

            string Tamaño = Acceso.DatoConfiguracion("TamañoFuente", "18", "");
            string Familia = Acceso.DatoConfiguracion("EstiloFuente", "Arial", "");
            Style baseStyle = new Style(typeof(DataGridCell));
            try
            {

                baseStyle.Setters.Add(new Setter(Control.FontSizeProperty, Double.Parse(Tamaño)));
            }
            catch
            {

            }


            if (e.PropertyType == typeof(DateTime))
            {
                Style style = new Style(typeof(DataGridCell));
                style.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Center));
                style.Setters.Add(new Setter(FontWeightProperty, FontWeights.Bold));
                style.Setters.Add(new Setter(Control.ForegroundProperty, System.Drawing.Brushes.Red));
                (e.Column as DataGridTextColumn).Binding.StringFormat = "dd/MM/yyyy";
                (e.Column as DataGridTextColumn).CellStyle = style;
            }
            else if (e.PropertyType == typeof(int))
            {
                baseStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right));
                if (e.PropertyName == "Id")
                    (e.Column as DataGridTextColumn).Visibility = Visibility.Hidden;
            }

            else if (e.PropertyType == typeof(decimal))
            {
                baseStyle.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Right));
                if (e.PropertyName != "Cantidad")
                    (e.Column as DataGridTextColumn).Binding.StringFormat = "#,##0.00";
            }
            (e.Column as DataGridTextColumn).CellStyle = baseStyle;

        }
        private void gridDesglose_AutoGeneratedColumns(object sender, EventArgs e)
        {

        }

        private async void SincronizarImagenes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await SincronizarImagenes(sender);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucDocSalidas.SincronizarImagenes_Click");
            }
        }

        /// <summary>
        /// Downloads images for the classification named after the first colon of the button's
        /// tooltip, on a worker thread so the screen stays responsive.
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
                logger.Error(ex, "ucDocSalidas.SincronizarImagenes");
            }
        }

        #endregion
        /// <summary>
        /// Opens the client picker from the selected-client label.
        /// </summary>
        private async void btnClienteSeleccionado_Click(object sender, RoutedEventArgs e)
        {
            await SeleccionarCliente();
        }
    }
}
