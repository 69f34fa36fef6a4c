/*
 * Lists sales documents for collection with paging, a balance filter and a text search, and
 * charges the selected notes. The constructor fixes the es-MX culture and loads the first page
 * using the stored filter. It creates the charging and data objects, reads the print format and
 * then sets inicio, which lets the paging handlers react. Each selection change rebuilds the
 * selected folios, the summed balance and the same-customer flag that CobrarDocumento checks
 * before it opens the payment dialog, records up to three payments, prints, reloads and
 * synchronises. The paging buttons only write txtNumPag.Text, and its TextChanged handler does the
 * reload.
 */
using MaterialDesignThemes.Wpf;
using ModeloSelvenix.clsSelvenix;
using NLog;
using PelviVan.clsSelvenix;
using PelviVan.controllers;
using PelviVan.models;
using PelviVan.ucPopups;
using PelviVan.winDialogos;
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Lógica de interacción para ucListadosCobranza.xaml
    /// </summary>
    public partial class ucListadosCobranza : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Out-parameter shared by revisarCaja and receipt printing in CobrarDocumento; the
        /// snackbar text after a charge is chosen from whatever it holds last.
        /// </summary>
        private string Error;
        private const string _nombreListado = "cobranza";
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These printer and cash-drawer settings are static, so every instance shares them.
        /// UserControl_GotFocus refreshes them from configuration, with "Ticket", "1", "No" and ""
        /// as defaults.
        /// </summary>
        private static string _nombreImpresora = "";
        private static string _NumeroCopias = "";
        private static string _AbrirCajon = "";
        private static string _ImpresoraCajon = "";
        /// <summary>
        /// Column 0 of each selected row. It is null until the first selection change and is then
        /// reallocated on every change.
        /// </summary>
        private string[] ElementosSeleccionados;
        private static string _FormatoImpresion = "";
        controllers.clsCobro Cobros;
        /// <summary>
        /// Static and set by MostrarSnackBar, so it holds the snackbar of whichever instance showed
        /// a message last.
        /// </summary>
        public static Snackbar Snackbar;
        PelviVan.clsSelvenix.clsAccesoDatos ad;
        /// <summary>
        /// Running totals for the current selection, reset at the start of each selection change;
        /// saldo decides whether charging may start.
        /// </summary>
        double costo = 0;
        double saldo = 0;
        double subtotal = 0;
        double descuento = 0;
        double cantidad = 0;
        /// <summary>
        /// True only when column 2 of every selected row matches the first selected row.
        /// </summary>
        bool puedoCobrar = false;
        clsDocumentos Documento = new clsDocumentos();
        ConfiguracionModel Configuracion = new ConfiguracionModel();
        /// <summary>
        /// Paging state is kept as strings and converted on each use; Pagina is 1-based and OffSet
        /// is derived from it.
        /// </summary>
        string Pagina = "1";
        string LimitePagina = "25";
        string OffSet = "0";
        /// <summary>
        /// Stays false during construction so that selection and text events raised while the
        /// control is built do not reload the list.
        /// </summary>
        bool inicio = false;
        /// <summary>
        /// Re-entrancy guard; double-click, F8, Enter and the button can each start a charge while
        /// the payment dialog is still awaited.
        /// </summary>
        bool cobrando = false;
        public ucListadosCobranza()
        {
            InitializeComponent();

            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");

            FiltroCombo.Text = Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor","Venta","");
            LlenarListado("", filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta", "")));
            // Focus is queued at Background priority, so it runs after the dispatcher's
            // higher-priority work such as layout.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => txtBuscarElemento.Focus()));
            Cobros = new controllers.clsCobro();
            ad = new clsAccesoDatos();
            Configuraciones();
            inicio = true;
        }

        private void Configuraciones()
        {
            PelviVan.controllers.clsConfiguracion configuracion = new PelviVan.controllers.clsConfiguracion();
            string Datos = configuracion.obtenerConfiguracionNoBoleana("FormatoImpresion", "Cobros", "");
            txtFormatoImpresion.Text = Datos;
            _FormatoImpresion = txtFormatoImpresion.Text;
        }

        private string filtroNotas(string FiltroPor = "Todos")
        {
            string filtro = "";
            if (FiltroPor == "Todos" || FiltroPor == "")
                filtro = "C.Saldo >= 0";
            else if (FiltroPor == "Liquidados")
                filtro = "C.Saldo = 0";
            else if (FiltroPor == "Pendientes")
                filtro = "C.Saldo > 0";

            return filtro;
        }

        /// <summary>
        /// Runs a count query and then a one-page listing with the same balance and state
        /// conditions, and binds the page to gridCobros.
        /// </summary>
        private void LlenarListado(string TextoBusqueda = "", string filtroSaldo = "")
        {
            string ErrorListado = ""; 
            string Configuraciones = Configuracion.obtenerConfiguracionNoBoleana("Filtros", "Cobros", "");
            string Campos = Configuracion.obtenerConfiguracionNoBoleana("Campos", "Cobros", "");
            clsDocumentos mDocumentos = new clsDocumentos();
            PelviVan.clsSelvenix.clsAccesoDatos ad = new clsAccesoDatos();

            // The count does not apply TextoBusqueda, so the page count reflects all matching
            // documents rather than the search result.
            string RegistrosTotal = ad.DatoTablas("SELECT COUNT(*) FROM [Tabla]documentoVenta C " +
                "LEFT JOIN [Tabla]clientes P ON P.Codigo = C.ReceptorFacturacion " +
                "LEFT JOIN [Tabla]clientesdireccion  O  ON O.Codigocliente = P.Codigo  AND C.SucursalFacturacion = O.Sucursal " +
                "LEFT JOIN [Tabla]documentoFacturaCliente E ON E.Folio = C.FolioFactura  AND E.Estado <> 'Cancelado'" +
                "LEFT JOIN [Tabla]Cfdiemitidos S ON S.FolioFactura = E.Folio" +
                " WHERE " + filtroSaldo +
                " AND (C.Estado <> 'Cancelado' AND C.Estado <> 'Capturando' AND C.Estado <> 'EnEspera') "+
                " AND C.NombreValidacion LIKE '%5%' " +
                "AND (C.NombreValidacion  LIKE '%5%' OR  C.NombreValidacion  LIKE '%%')", "");

            // A null or empty count is treated as zero, which gives a page count of 1.
            if (RegistrosTotal == null || RegistrosTotal == "") RegistrosTotal = "0";

            // Page count is floor(total / limit) + 1; for example, 60 rows with a limit of 25 give
            // floor(2.4) + 1 = 3.
            lbDivPag.Content = Convert.ToString(Convert.ToInt16(Math.Floor(Convert.ToDouble(RegistrosTotal) / Convert.ToDouble(LimitePagina)) + 1));
            if(Pagina == "") Pagina = "1";
            // Rows to skip are (page − 1) × limit; page 3 with a limit of 25 skips 50.
            OffSet = Convert.ToString((Convert.ToInt32(Pagina) - 1) * Convert.ToInt32(LimitePagina));
            // OFFSET … FETCH NEXT is SQL Server paging and needs an ORDER BY; it is passed
            // together with the "DESC" direction for C.FechaCreacion.
            string Limite = " OFFSET " + OffSet + " ROWS FETCH NEXT " + LimitePagina + " ROWS ONLY";

            System.Data.DataTable dtbConsultado = mDocumentos.Listar(out ErrorListado, filtroSaldo + " AND (C.Estado <> 'Cancelado' AND C.Estado <> 'Capturando' AND C.Estado <> 'EnEspera') " +
                "AND C.NombreValidacion LIKE '%5%'",
                0, "C.FechaCreacion", "DESC " + Limite , "Venta", ",C.FechaCreacion AS FechaCreacion, C.Total, C.Abonos AS Abonos, C.Saldo AS Saldo " , "E.FolioFactura AS Factura,",
                "LEFT JOIN [Tabla]documentoFacturaCliente E ON E.Folio = C.FolioFactura  AND E.Estado <> 'Cancelado' LEFT JOIN [Tabla]Cfdiemitidos S ON S.FolioFactura = E.Folio", " AND (C.NombreValidacion  LIKE '%5%' OR  C.NombreValidacion  LIKE '%%') ", Configuraciones, TextoBusqueda, "CobrosConsultar", 
                "Cobros", "[Tabla]documentofacturaCliente F " +
                " LEFT JOIN [Tabla]cfdiemitidos E ON E.FolioFactura = F.Folio ", "Todas", "1", App.SessionCodigo, App.SessionCurrentUser);

            // If the listing came back null, reading DefaultView throws, and the user is told to
            // check the listing configuration.
            try
            {
                gridCobros.ItemsSource = dtbConsultado.DefaultView;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("No se puede cargar la lista, revise las configuraciones. " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the format's text file with the shell's default handler; for example, format
        /// Ticket opens C:\Selvenix\PelviVan\impresiones\Ticket.txt. Any failure shows the
        /// missing-file snackbar.
        /// </summary>
        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string _path = string.Format("{0}\\impresiones\\{1}.txt", "C:\\Selvenix\\PelviVan", _FormatoImpresion);

                Process.Start(_path);
            }
            catch
            {
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresion);
            }
        }

        /// <summary>
        /// The search reloads with the stored filter and keeps the current page number.
        /// </summary>
        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            LlenarListado(txtBuscarElemento.Text, filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta", "")));
        }

        private async void btnAccion_Click(object sender, RoutedEventArgs e)
        {
            await CobrarDocumento();
        }

        /// <summary>
        /// Each early exit after cobrando is set resets it before returning, so a later trigger can
        /// charge again.
        /// </summary>
        private async Task CobrarDocumento()
        {
            if (cobrando)
                return;

            cobrando = true;

            // Both a selection and a positive summed balance are needed; otherwise the popup
            // reports a settled note when saldo is 0 and no selection in any other case.
            if (ElementosSeleccionados != null && saldo > 0)
            {
                if (puedoCobrar)
                {
                    // Revisar Caja
                    controllers.Helper.revisarCaja(out Error);
                    // Any text reported by the cash-register check stops the charge before the
                    // payment dialog opens.
                    if (Error != "")
                    {
                        System.Windows.MessageBox.Show(Error);
                        cobrando = false;
                        return;
                    }

                    DataTable datosCliente = new DataTable();
                    string error = "";
                    string sqlBusqueda = "SELECT ReceptorFacturacion " +
                                                   "FROM [Tabla]documentoventa " +
                                                   "WHERE Folio = '" + ElementosSeleccionados[0].Replace("'", "''") + "';";
                    datosCliente = ad.RegistroConsultado(out error, sqlBusqueda);

                    // ucCobro is prepared through static calls before the dialog is awaited, and
                    // its results are read afterwards through static getters.
                    ucCobro.ObtenerCodigoCliente(_nombreListado);
                    ucCobro cobro = new ucCobro(saldo, "Cobros");
                    await DialogHost.Show(cobro, "RootDialog");
                    if (ucCobro.SePresionoAceptar())
                    {
                        clsWpfModelo WM = new clsWpfModelo();
                        double ImporteAbono = ucCobro.obtenerTotal3() == "" ? 0 : controllers.Helper.stringToDouble(ucCobro.obtenerTotal3());
                        // The receipt folio is published in App.SessionValor02Dialogo and used
                        // below to print the receipt.
                        string folio = ucCobro.obtenerFolio("Cobros");
                        App.SessionValor02Dialogo = folio;
                        WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon);

                        // The first two payment slots are charged against all selected rows with a
                        // saldo argument of "0"; a slot with an empty or zero amount is skipped.
                        if (ImporteAbono > 0)
                        {
                            Cobros.cobrarNotas(gridCobros.SelectedItems, ucCobro.obtenerTipoCobro3(), ucCobro.obtenerTotal3(), "0", ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(), "");
                        }

                        ImporteAbono = ucCobro.obtenerTotal2() == "" ? 0 : controllers.Helper.stringToDouble(ucCobro.obtenerTotal2());
                        if (ImporteAbono > 0)
                        {
                            Cobros.cobrarNotas(gridCobros.SelectedItems, ucCobro.obtenerTipoCobro2(), ucCobro.obtenerTotal2(), "0", ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(), "");
                        }

                        //   Aqui se cobra la nota
                        ImporteAbono = ucCobro.obtenerTotal() == "" ? 0 : controllers.Helper.stringToDouble(ucCobro.obtenerTotal());
                        if (ImporteAbono > 0)
                        {
                            // Only the main slot passes ucCobro's remaining balance to
                            // cobrarNotas.
                            Cobros.cobrarNotas(gridCobros.SelectedItems, ucCobro.obtenerTipoCobro(), ucCobro.obtenerTotal(), ucCobro.obtenerSaldo(), ucCobro.obtenerObservaciones(), ucCobro.obtenerDateTime(), "");
                        }

                        // The 1.5-second Thread.Sleep runs on the UI thread, so the window does
                        // not respond until the receipt is sent.
                        if (Configuracion.obtenerConfiguracionCheckbox("ImprimirComprobante", "Cobros", ""))
                        {
                            Thread.Sleep(1500);
                            WM.ImpresionModoTexto(out Error, folio, "Cobros", _NumeroCopias, true, "");
                        }

                        if (Error == "") MostrarSnackBar("Se envio el documento a la impresora");
                        else MostrarSnackBar(Error);

                        // The list is reloaded so that the new balances show before the background
                        // synchronisation starts.
                        LlenarListado(txtBuscarElemento.Text, filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta", "")));
                        await SincronizarDatos();
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Solo puedes cobrar notas del mismo cliente");
                }
            }
            else
            {
                string msj = "";
                if (saldo == 0) msj = "La nota ya esta saldada";
                else msj = "Ningun elemento seleccionado";

                ucPopupAviso aviso = new ucPopupAviso(msj);
                await DialogHost.Show(aviso, "RootDialog");
            }
            cobrando = false;
        }

        /// <summary>
        /// Queues the message on DocumentoSnackbar's queue, rebinds DataContext to a wrapper of
        /// that queue and publishes the snackbar in the static field.
        /// </summary>
        private void MostrarSnackBar(string Mensaje)
        {
            DocumentoSnackbar.MessageQueue.Enqueue(Mensaje);
            DataContext = new clsMostrarSnackBar(DocumentoSnackbar.MessageQueue);
            Snackbar = DocumentoSnackbar;
        }

        private void gridListado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            costo = 0;
            subtotal = 0;
            descuento = 0;
            cantidad = 0;
            saldo = 0;
            string def = "";


            // The array size matches the selection count; each slot is filled in the loop below.
            ElementosSeleccionados = new string[gridCobros.SelectedItems.Count];

            int totalCols = gridCobros.Columns.Count;
            if (gridCobros.SelectedItems.Count > 0)
            {
                for (int i = 0; i < gridCobros.SelectedItems.Count; i++)
                {
                    DataRowView rows = (DataRowView)gridCobros.SelectedItems[i];
                    string rowString = Convert.ToString(rows.Row.ItemArray[0]);
                    // Values are read by position from the end of the row: with 6 grid columns,
                    // cost is index 3 and balance is index 5. This relies on the grid columns
                    // lining up with the row's fields.
                    costo += controllers.Helper.stringToDouble(rows.Row.ItemArray[totalCols - 3].ToString());
                    saldo += controllers.Helper.stringToDouble(rows.Row.ItemArray[totalCols - 1].ToString());
                    if (def == "")
                        def = rows.Row.ItemArray[2].ToString();

                    // Column 2 of each selected row is compared with the first selected row.
                    // Charging is only allowed to proceed when every row matches.
                    puedoCobrar = (i == 0 || puedoCobrar) && def == rows.Row.ItemArray[2].ToString();
                    // The selected folio comes from column 0; CobrarDocumento uses the first one
                    // to look up the customer.
                    ElementosSeleccionados[i] = rowString;
                }
                actualizarCostos(saldo, subtotal, descuento, cantidad);
            }
        }

        private void actualizarCostos(double saldo, double subtotal, double descuento, double articulosCantidad)
        {
            // Amounts use es-MX formatting with no fixed decimals, so 1234.5 is shown as "$
            // 1234.5".
            btnAccion.Text = String.Format("$ {0}", saldo.ToString(CultureInfo.CreateSpecificCulture("es-MX")));
            txtInfo01.Text = String.Format("$ {0}", subtotal.ToString(CultureInfo.CreateSpecificCulture("es-MX")));
            txtInfo02.Text = String.Format("$ {0}", descuento.ToString(CultureInfo.CreateSpecificCulture("es-MX")));
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the column and filter configuration for "Cobros", which LlenarListado reads on
            // every load.
            ucConfiguracionListados conf = new ucConfiguracionListados("Cobros");
            await DialogHost.Show(conf, "RootDialog");
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Each time focus enters, the printer, copies and drawer settings are re-read from
        /// configuration; the error text of each read is overwritten and never checked.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            string Error = "";
            // Tomar valores de configuracion
            clsAccesoDatosGeneral ad = new clsAccesoDatosGeneral();
            ad.DireccionBD = "C:\\Selvenix\\PelviVan";
            ad.Aplicacion = "WPF";
            App.SessionNombreVentana = "Documento";
            _nombreImpresora = ad.DatoConfiguracion(out Error, "ImpresoraDocumentos", "Ticket");
            _NumeroCopias = ad.DatoConfiguracion(out Error, "CopiasDocumentos", "1");
            _AbrirCajon = ad.DatoConfiguracion(out Error, "AbrirCajon", "No");
            _ImpresoraCajon = ad.DatoConfiguracion(out Error, "ImpresoraCajon", "");
            cmbNumeroCopias.Text = _NumeroCopias;

            // Assumes the first application window is winMaster; if that cast or the assignment
            // fails, the printer selector is left unchanged.
            try
            {
                ((winMaster)System.Windows.Application.Current.Windows[0]).cmbImpresoras.Text = _nombreImpresora;
            }
            catch
            {
                // no se logro cambiar la impresora predeterminada
            }
        }

        private async void gridCobros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await CobrarDocumento();
        }

        /// <summary>
        /// Ctrl+P prints the selection and Ctrl+G does nothing; F8 or Enter without Ctrl starts a
        /// charge.
        /// </summary>
        private async void gridCobros_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.P:
                        ImprimirLocal();
                        break;
                    case Key.G:
                        break;
                }
            }else if (e.Key == Key.F8)
            {
                await CobrarDocumento();
            }
            else if (e.Key == Key.Enter)
            {
                await CobrarDocumento();
            }
        }

        private void Imprimir_Click(object sender, RoutedEventArgs e)
        {
            ImprimirLocal();
        }

        /// <summary>
        /// Sends each selected folio to the local printer as a "Venta" document with one copy and
        /// shows one snackbar per document.
        /// </summary>
        private void ImprimirLocal()
        {
            if (ElementosSeleccionados != null)
            {
                clsWpfModelo WM = new clsWpfModelo();
                string Error;
                for (int i = 0; i < ElementosSeleccionados.Length; i++)
                {
                    WM.ImprimirDocumentoLocal(out Error, ElementosSeleccionados[i], "Venta", "1", true);
                    if (Error == "") MostrarSnackBar("Se envio el documento a la impresora");
                    else MostrarSnackBar(Error);
                }
            }
        }

        /// <summary>
        /// Writes the chosen number of copies to the configuraciones table. A null or empty choice
        /// is not saved, and any exception, such as a selection that is not a ComboBoxItem, is
        /// swallowed.
        /// </summary>
        private void cmbNumeroCopias_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string Error = "";

            // Tomar valores de configuracion
            clsAccesoDatosGeneral ad = new clsAccesoDatosGeneral();
            ad.DireccionBD = "C:\\Selvenix\\PelviVan";
            ad.Aplicacion = "WPF";
            try
            {
                _NumeroCopias = ((sender as System.Windows.Controls.ComboBox).SelectedItem as System.Windows.Controls.ComboBoxItem).Content as string;
                if(_NumeroCopias != "" && _NumeroCopias != null) ad.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + _NumeroCopias + "' WHERE Dato='CopiasDocumentos'", "");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Does nothing but warn while App.SessionCargandoDatos is non-empty. Otherwise it uploads
        /// and then synchronises on a pool thread; the upload error is shown at once, and the
        /// snackbar reports only the result of the second step.
        /// </summary>
        private async Task SincronizarDatos()
        {
            if (App.SessionCargandoDatos == "")
            {
                await Task.Run(() =>
                {
                    string Error;
                    clsSincronizar sincronizar = new clsSincronizar();
                    sincronizar.SubirDatos(out Error, false);
                    if (Error != "") System.Windows.MessageBox.Show(Error);
                    sincronizar.SincronizarDatos(out Error);
                    if (Error == "") Error = "Sincronizacion terminada correctamente.";

                    // MostrarSnackBar touches UI elements, so it is marshalled back to the
                    // control's dispatcher.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MostrarSnackBar(Error);
                    }));
                });
            }
            else System.Windows.MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
        }

        private void FiltroCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item's text contains the label, for example "…ComboBoxItem:
            // Pendientes", so matching uses Contains rather than equality.
            string filtrarPor = FiltroCombo.SelectedItem.ToString();
            if (filtrarPor.Contains("Pendientes"))
                filtrarPor = "Pendientes";
            else if(filtrarPor.Contains("Liquidados"))
                filtrarPor = "Liquidados";
            else if(filtrarPor.Contains("Todos"))
                filtrarPor = "Todos";

            LlenarListado(txtBuscarElemento.Text, filtroNotas(filtrarPor));
            // The new filter is stored after the reload, so later loads that read "FiltrarPor"
            // pick it up.
            Configuracion.editarConfiguracionNoBoleana(filtrarPor, "FiltrarPor", "Venta", "");
        }

        /// <summary>
        /// Applies a new page size. If the current page then lies beyond the new page count,
        /// txtNumPag is set to the last page, and its handler reloads again.
        /// </summary>
        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inicio)
            {
                ComboBoxItem selectedObject = (ComboBoxItem)cmbLimitePag.SelectedItem;
                LimitePagina = selectedObject.Content.ToString();
                LlenarListado(txtBuscarElemento.Text, filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta", "")));
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString())) txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
            }
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inicio)
            {
                // An empty box, or one that holds no page number, is allowed while the user is
                // typing: it keeps the last page and does not reload.
                if (!short.TryParse(txtNumPag.Text, out short Numero) || Numero < 1) return;
                // Pagina keeps the typed text once it parses as a positive short, and
                // LlenarListado converts it for the offset.
                Pagina = txtNumPag.Text;
                LlenarListado(txtBuscarElemento.Text, filtroNotas(Configuracion.obtenerConfiguracionNoBoleana("FiltrarPor", "Venta", "")));
                // A page number above the page count is brought back to the last page.
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString())) txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
            }
        }

        /// <summary>
        /// Next and previous only change txtNumPag.Text within 1 to the page count; the reload
        /// happens in txtNumPag_TextChanged.
        /// </summary>
        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt16(Pagina) < Convert.ToInt16(lbDivPag.Content.ToString())) txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) + 1);
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt16(Pagina) > 1) txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) - 1);
        }

        /// <summary>
        /// Jumps to the page count shown in lbDivPag; the reload comes from the text-change
        /// handler.
        /// </summary>
        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            txtNumPag.Text = lbDivPag.Content.ToString();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            txtNumPag.Text = "1";
        }
    }
}
