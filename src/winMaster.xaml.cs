/*
 * Main window of a point-of-sale desktop app: it hosts every open document as a tab in
 * tabDocumentos, a side menu and toolbar that open sales, exits, collections, clients, articles,
 * billing and cash-box dialogs, settings combos for printers, cash drawer, scale port, fonts and
 * sync interval, and a fingerprint enrollment panel. Startup is split in two: the constructor
 * fills device lists and loads the user's fingerprint mask, then DialogHost_Loaded shows the
 * company selector, applies permissions and opens the first tab. Opening a sale or exit tab also
 * reloads saved settings and may start an automatic sync. Results pass through App.Session*
 * values: SessionBotonDialogo carries the answer of the last dialog, and a non-empty
 * SessionCargandoDatos blocks closing, syncing and several navigations. The static printer, drawer
 * and format fields are read by other code through the obtener* accessors.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using PelviVan.controllers;
using PelviVan.ucMDI;
using PelviVan.ucPopups;
using PelviVan.winDialogos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PelviVan
{
    /// <summary>
    /// Interaction logic for winMaster.xaml
    /// </summary>
    public partial class winMaster : Window
    {
        /// <summary>
        /// Bandera para verificar si es permitido iniciar una toma de captura de huellas o desplegar el contenido DpFingerPrint
        /// </summary>
        private bool verificadoInicial = false;

        /// <summary>
        /// Objeto para acceder a la Base de Datos
        /// </summary>
        clsSelvenix.clsAccesoDatos ad;

        /// <summary>
        /// Instancia de la clase Modelo de Wpf
        /// </summary>
        clsSelvenix.clsWpfModelo WM = new clsSelvenix.clsWpfModelo();

        /// <summary>
        /// Datos de las huellas capturadas
        /// </summary>
        clsSelvenix.AppData Data;

        /// <summary>
        /// Shared NLog logger; most methods here catch every exception and log it with a
        /// "winMaster.Method" tag instead of rethrowing, so a failing step ends its method quietly
        /// and shows up only in the log.
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Propiedades de seguridad del boton de sincronizar y barra de progreso
        /// </summary>
        public static readonly DependencyProperty PropiedadverBoton =
            DependencyProperty.Register("verBoton", typeof(bool), typeof(winMaster), new UIPropertyMetadata(true));
        /// <summary>
        /// Registered under the name "verProgreso" with default false; sync code sets it true while
        /// work runs and false again when the button is restored.
        /// </summary>
        public static readonly DependencyProperty PropiedadverProgreso =
            DependencyProperty.Register("verProgreso", typeof(bool), typeof(winMaster), new UIPropertyMetadata(false));
        /// <summary>
        /// Registered as "valorProgreso" with default 0; the code here only ever sets 0 at the
        /// start of a sync or download and 100 at its end, with no values in between.
        /// </summary>
        public static readonly DependencyProperty PropiedadvalorProgreso =
            DependencyProperty.Register("valorProgreso", typeof(int), typeof(winMaster), new UIPropertyMetadata(0));

        /// <summary>
        /// Nombre de la impresora
        /// </summary>
        static string _nombreImpresora = "";
        /// <summary>
        /// Drawer mode, loaded from the "AbrirCajon" setting with default "No" in
        /// ConfiguracionesPredeterminadas and changed by cmbAbrirCajon; it is passed together with
        /// _ImpresoraCajon to WM.AbrirCajon.
        /// </summary>
        static string _AbrirCajon = "";
        /// <summary>
        /// Printer used for the cash drawer, loaded from the "ImpresoraCajon" setting, falling back
        /// to the default document printer, and read by other code through obtenerImpresoraCajon.
        /// </summary>
        static string _ImpresoraCajon = "";
        /// <summary>
        /// Last font family chosen in cmbEstiloFuente, saved as the "EstiloFuente" setting.
        /// </summary>
        static string TipoFuente = "";
        /// <summary>
        /// Last font size chosen in cmbFontSize, saved as the "TamañoFuente" setting.
        /// </summary>
        static string TamFuente;
        /// <summary>
        /// Selected print format returned by obtenerFormato; it stays null until
        /// LlenarCmbFormatoImpresion or the combo's SelectionChanged assigns it.
        /// </summary>
        static string _Formato;
        /// <summary>
        /// Index of the last tab the user was allowed to switch to; tabDocumentos_SelectionChanged
        /// restores it when a switch happens during a charge.
        /// </summary>
        static int _TabItemIndex;
        /// <summary>
        /// Cut-format name read in ConfiguracionesPredeterminadas; btnEditarFormatoImpresion_Click
        /// builds the template file path from it.
        /// </summary>
        string _FormatoImpresion = "";

        /// <summary>
        /// Mensaje en la barra de mensajes
        /// </summary>
        public static Snackbar Snackbar;

        /// <summary>
        /// Objeto para acceder a la lectura y escritura de datos
        /// </summary>
         clsSelvenix.clsAccesoDatosGeneral Ad;

        /// <summary>
        /// Creates the window and prepares everything that does not depend on the chosen company;
        /// the two try blocks are independent, so the printer and port lists are still filled when
        /// the first block fails.
        /// </summary>
        public winMaster()
        {
            try
            {
                #region Inicializar captura de huellas
                // Must run first: every named control used below, such as cmbFontSize, imgLogo and
                // MainSnackbar, exists only after the XAML is loaded.
                InitializeComponent();
                LlenarCmbFontSize();
                // Two data-access objects are kept: ad is replaced again in DialogHost_Loaded once
                // a company is chosen, while Ad points at the fixed local database folder and
                // serves fingerprint rows and the PDF wait setting.
                ad = new clsAccesoDatos();
                Ad = new clsSelvenix.clsAccesoDatosGeneral();
                Ad.Aplicacion = "WPF";
                Ad.DireccionBD = "C:\\Selvenix\\PelviVan";
                Data = new AppData();
                // Whenever the fingerprint data raises OnChange, the current mask and finger limit
                // are pushed back into the enrollment control, so the control's view follows
                // AppData.
                Data.OnChange += () =>
                {
                    ExchangeData(false);
                };
                // Needs both Ad and Data to exist, because it queries the user's stored
                // fingerprints and then pushes the resulting mask into the control.
                CaptarMascara();
                #endregion

                /// Mensaje de bienvenida unos segundos despues de abrir la ventana
                Task.Factory.StartNew(() => { System.Threading.Thread.Sleep(2500); }).ContinueWith(t =>
                 {
                     // The 2.5-second wait runs on a thread-pool task; this continuation is
                     // scheduled on the UI synchronization context captured here, which is
                     // required because the snackbar queue belongs to the window's thread.
                     MainSnackbar.MessageQueue.Enqueue("Bienvenido a PelviVan.0 para Windows");
                 }, TaskScheduler.FromCurrentSynchronizationContext());

                imgLogo.Source = WM.ImagenLogo();
                // The snackbar helper becomes the DataContext so XAML bindings can reach the
                // message queue; the static Snackbar field lets other windows and controls post to
                // the same bar.
                DataContext = new clsMostrarSnackBar(MainSnackbar.MessageQueue);
                Snackbar = MainSnackbar;
                logger.Info("Inicio Sesion: " + App.SessionUsuario);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.winMaster");
            }
            try
            {
                // Both printer combos get the same list of installed printers, so the document
                // printer and the drawer printer can differ.
                PrinterSettings.StringCollection impresoras = PrinterSettings.InstalledPrinters;
                foreach (string impresora in impresoras)
                {
                    cmbImpresoras.Items.Add(impresora);
                    cmbImpresoraCajon.Items.Add(impresora);
                }
                string[] ports = SerialPort.GetPortNames();
                foreach (string port in ports)
                {
                    // Every enumerated port overwrites SessionBasculaPort, so with ports COM1 and
                    // COM3 the session starts on COM3; with no ports the value is left as it was.
                    // ConfiguracionesPredeterminadas later replaces it with the saved port.
                    App.SessionBasculaPort = port;
                    cmbBascula.Items.Add(port);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.winMaster");
            }
        }

        /// <summary>
        /// Verificar si el usuario de Selvenix pro tiene acceso a ciertos modulos, ya que estos son extintos y son de uso Exlusivo de Selvenix Pro
        /// </summary>
        private void VerificarServicioContratado()
        {
            try
            {
                // Reads the "Externo" setting; any value other than an empty string or ";;;" puts
                // the window in external-billing mode.
                clsAccesoDatos acceso = new clsAccesoDatos();
                string Externo = acceso.DatoConfiguracion("Externo", "", "");
                if (Externo != "" && Externo != ";;;")
                {
                    // In external-billing mode the menu and all sales, collection, article,
                    // client, payment and cash-box buttons are hidden; their width is also set to
                    // 0 because Hidden alone still reserves layout space in the toolbar.
                    lisMenu.IsEnabled = false;
                    lisMenu.Visibility = Visibility.Hidden;
                    BtnVentaCliente.Visibility = Visibility.Hidden;
                    BtnVentaCliente.Width = 0;
                    BtnCobranza.Visibility = Visibility.Hidden;
                    BtnCobranza.Width = 0;
                    BtnArticulos.Visibility = Visibility.Hidden;
                    BtnArticulos.Width = 0;
                    BtnClientes.Visibility = Visibility.Hidden;
                    BtnClientes.Width = 0;
                    BtnPagos.Visibility = Visibility.Hidden;
                    BtnPagos.Width = 0;
                    btnAbrirCaja.Visibility = Visibility.Hidden;
                    btnAbrirCaja.Width = 0;
                    btnCerrarCaja.Visibility = Visibility.Hidden;
                    btnCerrarCaja.Width = 0;
                }
                else
                {
                    // In normal mode only the billing button is removed, so each mode shows a
                    // different set of toolbar buttons.
                    BtnFacturacion.Visibility = Visibility.Hidden;
                    BtnFacturacion.Width = 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.VerificarServicioContratado");
            }
        }

        /// <summary>
        /// Llenar el cmbFormatoimpresion
        /// </summary>
        private void LlenarCmbFormatoImpresion()
        {
            try
            {
                clsConfiguracion Conf = new clsConfiguracion();
                // The saved "Venta" format is added as the first entry and selected, followed by
                // the fixed "Ticket" and "Nota" entries.
                string Formato = Conf.obtenerConfiguracionNoBoleana("FormatoImpresion", "Venta", "");
                cmbFormatoImpresion.Items.Add(Formato);
                cmbFormatoImpresion.Items.Add("Ticket");
                cmbFormatoImpresion.Items.Add("Nota");
                cmbFormatoImpresion.SelectedValue = Formato;
                // _Formato is assigned directly as well, so obtenerFormato returns the saved
                // format even before the user touches the combo.
                _Formato = Formato;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.LlenarCmbFormatoImpresion");
            }
        }


        /// <summary>
        /// Closing is allowed at once only when no load is running and no sale is in capture;
        /// otherwise the close is cancelled and, for open sales, retried after the user agrees to
        /// put them on hold.
        /// </summary>
        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                /// Verificar que no se este cargando ningun dato antes de cerrar
                if (App.SessionCargandoDatos == "")
                {
                    ///Verificar si existen ventas abiertas y cancelar el evento de cerrar ventana
                    if (WM.ExistenVentasEnCaptura())
                    {
                        // The event is cancelled before the first await, because once the handler
                        // yields the window would otherwise finish closing without waiting for the
                        // dialog.
                        Window w = (Window)sender;
                        e.Cancel = true;
                        w.IsEnabled = false;
                        // Yielding lets the Closing event return before the permission dialog
                        // opens, and the disabled window blocks other input meanwhile.
                        await Task.Yield();
                        /// Pedir el permiso de dejar la venta en espera por el usuario
                        await tienePermiso("Las ventas pendientes se abrirán la próxima vez que inicies sesión.", "VentasCancelar");
                        // Only an accepted dialog puts the sales on hold and calls Close again;
                        // that second close raises this handler once more and goes through the
                        // same checks. On any other answer the window simply stays open and is
                        // re-enabled.
                        if (App.SessionBotonDialogo == "Aceptar")
                        {
                            WM.PonerVentasEnEspera();
                            w.Close();
                        }
                        w.IsEnabled = true;
                    }
                }
                else
                {
                    e.Cancel = true;
                    // While SessionCargandoDatos names a running load, closing is refused and the
                    // user is told what is still loading.
                    MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Window_closing");
            }
        }

        /// <summary>
        /// Keyboard shortcuts that work only with Ctrl held: Ctrl+Q schedules sending the database,
        /// Ctrl+W opens the SQL listing tab and Ctrl+F8 opens a new sale tab; every other key is
        /// ignored.
        /// </summary>
        private async void Comando_KeyPress(object sender, KeyEventArgs e)
        {
            try
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    switch (e.Key)
                    {
                        /// Ctrl+Q Programar envio de BD
                        case Key.Q:

                            await ProgramarEnvioBD();
                            break;

                        case Key.W:

                            CrearFicha("SQL Query", new ucListadoBD());

                            break;

                        /// Ctrl+F8 Crear una venta en blanco
                        case Key.F8:

                            createNewVentaTab();

                            break;
                        
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Comando_KeyPress");
            }
        }

        private async Task ProgramarEnvioBD()
        {
            try
            {
                // The scheduling work runs on a thread-pool thread; its error text, empty or not,
                // is shown through Dispatcher.Invoke because the snackbar may only be touched on
                // the UI thread.
                await Task.Run(() =>
                {
                    string Error = "";
                    WM.ProgramarEnvioBD(out Error);
                    Dispatcher.Invoke(() =>
                    {
                        MostrarSnackBar(Error);
                    });
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.ProgramarEnvioBD");
            }
        }
        /// <summary>
        /// Mostrar mensaje de cargando empresa
        /// </summary>
        private async Task MostrarCargaEmpresas()
        {
            // Shows a loading popup on the "RootDialog" host; if the first attempt throws, it
            // waits three seconds and tries once more, and only a second failure is reported to
            // the user and logged.
            ucPopupCargando Popup = new ucPopupCargando("Cargando datos, espere unos minutos...");
            try
            {
                await DialogHost.Show(Popup, "RootDialog");
            }
            catch
            {
                try
                {
                    System.Threading.Thread.Sleep(3000);
                    await DialogHost.Show(Popup, "RootDialog");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("No inicio la carga de la empresa. " + ex.Message);
                    logger.Error(ex, "winMaster.MostrarCargaEmpresas");
                }
            }            
        }

        /// <summary>
        /// En la carga de la aplicacion abre una ventana de venta en Blanco 
        /// </summary>
        private async void createNewVentaTab()
        {
            try
            {
                // The window title is rebuilt from the session branch, trade name and user each
                // time a sale tab is requested, so it reflects a company chosen after startup.
                txtTitulo.Text = App.SessionSucursal + " - " + App.SessionNombreComercial + " - [ " + App.SessionUsuario + " ]";
                

                clsAccesoDatos AD = new clsAccesoDatos();
                string datosExternos = AD.DatoConfiguracion("Externo", "", "");
                // In external-billing mode a billing tab is opened instead of a sale.
                if (datosExternos != "" && datosExternos != ";;;")
                {
                    // BeginInvoke at Background priority queues tab creation behind pending
                    // higher-priority dispatcher work such as layout; awaiting the operation waits
                    // until the delegate has run.
                    await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CrearFicha("Facturación", new ucFacturacionExterna())));
                }
                else
                {
                    // CargarVentas reopens pending sales as tabs and leaves SessionBotonDialogo at
                    // "Cancelar" only when none was reopened; for example with two pending sales
                    // two tabs open and no blank sale is added, with none a blank "Venta" tab is
                    // created.
                    await CargarVentas();
                    if (App.SessionBotonDialogo == "Cancelar")
                    {
                        await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CrearFicha("Venta", new ucDocumento("", "venta"))));
                    }
                }

                // Every new sale tab also reloads the saved printer, scale, font and format
                // settings and reselects the sync interval.
                ConfiguracionesPredeterminadas();

                selectSyncTime();

                // The progress bar is shown before the automatic sync check; SincronizarAutomatico
                // is async void, so it is not awaited and this method returns while it may still
                // run.
                verProgreso = true;
                valorProgreso = 0;
                /// Manda llamar el metodo de sincronizacion en automatico que se pondra en los ajustes
                SincronizarAutomatico();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.createNewVentaTab");
            }
        }


        /// <summary>
        /// Abre una ventana de salida en blanco
        /// </summary>
        private async void createNewSalidaTab()
        {
            // Same steps as createNewVentaTab, except that it always opens a blank exit document
            // tab instead of reopening pending sales.
            try
            {
                txtTitulo.Text = App.SessionSucursal + " - " + App.SessionNombreComercial + " - [ " + App.SessionUsuario + " ]";

                await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CrearFicha("Salida", new ucDocSalidas("", "salida"))));

                ConfiguracionesPredeterminadas();

                selectSyncTime();

                verProgreso = true;
                valorProgreso = 0;
                /// Manda llamar el metodo de sincronizacion en automatico que se pondra en los ajustes
                SincronizarAutomatico();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.createNewSalidaTab");
            }
        }
        /// <summary>
        /// Verificar los permisos del usuario para desactivar o activar un modulo en especifico solicitado
        /// </summary>
        private void VerificarPermisos()
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                string Error = "";
                // Loads four permission columns of the session user for the session company; each
                // value is stored as a number, turned into a bool through Int32, so "1" gives true
                // and "0" gives false.
                DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT ClientesConsultar, ArticulosConsultar, CobrosCrear, DatosSubir FROM  Usuarios WHERE Usuario='" + EscaparSql(App.SessionUsuario) + "' AND CodigoEmpresa ='" + EscaparSql(App.SessionCodigo) + "'");
                // When no row matches, the buttons keep the visibility they have in XAML and only
                // the contracted-service check below runs.
                if (Tabla.Rows.Count > 0)
                {
                    // A value that is not an integer throws here, which skips all remaining
                    // permission steps including VerificarServicioContratado.
                    bool ClientesConsultar = Convert.ToBoolean(Convert.ToInt32(Tabla.Rows[0]["ClientesConsultar"].ToString()));
                    bool ArticulosConsultar = Convert.ToBoolean(Convert.ToInt32(Tabla.Rows[0]["ArticulosConsultar"].ToString()));
                    bool CobrosCrear = Convert.ToBoolean(Convert.ToInt32(Tabla.Rows[0]["CobrosCrear"].ToString()));
                    bool DatosSubir = Convert.ToBoolean(Convert.ToInt32(Tabla.Rows[0]["DatosSubir"].ToString()));

                    if (ClientesConsultar)
                    {
                        BtnClientes.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Collapsed removes the button from layout; the matching panel is
                        // collapsed too, so a user without the right cannot reach it from either
                        // place.
                        BtnClientes.Visibility = Visibility.Collapsed;
                        PanelClientes.Visibility = Visibility.Collapsed;
                    }
                    if (ArticulosConsultar)
                    {
                        BtnArticulos.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        BtnArticulos.Visibility = Visibility.Collapsed;
                        PanelArticulos.Visibility = Visibility.Collapsed;
                    }

                    if (CobrosCrear)
                    {
                        BtnCobranza.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        BtnCobranza.Visibility = Visibility.Collapsed;
                        PanelCobranza.Visibility = Visibility.Collapsed;
                    }

                    if (DatosSubir)
                    {
                        // Upload rights affect only the upload button; there is no separate panel
                        // for it.
                        BtnSubirDatos.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        BtnSubirDatos.Visibility = Visibility.Collapsed;
                    }


                }
                // Runs after the per-user checks, so external-billing mode can hide buttons that
                // the permissions just made visible.
                VerificarServicioContratado();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.VerificarPermisos");
            }
        }

        /// <summary>
        /// Controlar los eventos de click en el menu
        /// </summary>
        private async void UIElement_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Walks up the visual tree from the element holding mouse capture; when it lies
                // inside a ScrollBar the release ended a scroll of the menu, not a choice, so
                // nothing is opened.
                DependencyObject o = Mouse.Captured as DependencyObject;
                while (o != null)
                {
                    if (o is ScrollBar) return;
                    o = VisualTreeHelper.GetParent(o);
                }
                // Menu indices map to: 0 sale, 1 collections, 2 clients, 3 articles, 4 open cash
                // box, 5 close cash box, 6 fingerprint panel, 7 exit document, 8 billing; any
                // other index returns without closing the menu.
                if (lisMenu.SelectedIndex == 0)
                {
                    // createNewVentaTab is async void, so awaiting this operation waits only until
                    // the method has run up to its first await, not until the tab and sync are
                    // finished.
                    await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => createNewVentaTab()));
                }
                else if (lisMenu.SelectedIndex == 1)
                {
                    await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CrearFicha("Cobranza", new ucListadosCobranza())));
                }
                else if (lisMenu.SelectedIndex == 2)
                {
                    await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CrearFicha("Clientes", new ucListadoClientes())));
                }
                else if (lisMenu.SelectedIndex == 3)
                {
                    if (App.SessionCargandoDatos == "")
                    {
                        string Error = "";

                        // Before the article listing opens, the Articulos table is synchronized
                        // when a network name lookup succeeds; this runs on the UI thread, so the
                        // listing appears only after the sync call returns. Without a connection
                        // the listing opens with local data.
                        if (hayInternet()) /// Valida la conexión a internet, de ser positiva subira los ultimos documentos locales creados y descargará todas las actualizaciones de articulos y clientes antes de mostrar el listado y poder vender
                        {
                            string[] Tablas = new string[] { "Articulos" };
                            clsSincronizar Sync = new clsSincronizar();
                            Sync.SincronizarDatos(out Error, Tablas);
                        }
                        await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CrearFicha("Articulos", new ucListadoArticulos())));
                    }
                    else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
                }
                else if (lisMenu.SelectedIndex == 4)
                {
                    ucCajaApertura Caja = new ucCajaApertura();
                    await DialogHost.Show(Caja, "RootDialog");
                }
                else if (lisMenu.SelectedIndex == 5)
                {
                    CerrarCaja();
                }
                else if (lisMenu.SelectedIndex == 6)
                {
                    // Users with the client-modify right, or who already passed a fingerprint
                    // check in this window's lifetime, toggle the panel directly; others must
                    // first pass clsPermisosHuella.
                    if (!PermisoModificar() && !verificadoInicial)
                    {
                        clsPermisosHuella Permiso = new clsPermisosHuella(false, "");
                        await DialogHost.Show(Permiso, "RootDialog");
                        if (Permiso.verificado)
                        {
                            // Remembering the success means later toggles of the panel skip the
                            // fingerprint prompt until the window is recreated.
                            verificadoInicial = true;
                            if (FormaEnroll.IsEnabled)
                            {
                                FormaEnroll.IsEnabled = false;
                                FormaEnroll.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                FormaEnroll.IsEnabled = true;
                                // The stored mask is reloaded before the panel becomes visible, so
                                // the control shows the fingers currently saved for the user.
                                CaptarMascara();
                                FormaEnroll.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        if (FormaEnroll.IsEnabled)
                        {
                            FormaEnroll.IsEnabled = false;
                            FormaEnroll.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            FormaEnroll.IsEnabled = true;
                            CaptarMascara();
                            FormaEnroll.Visibility = Visibility.Visible;
                        }
                    }
                    // Returning here skips the line that unchecks MenuToggleButton, so the menu
                    // stays open after toggling the fingerprint panel.
                    return;
                }
                else if (lisMenu.SelectedIndex == 7)
                {
                    await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => createNewSalidaTab()));
                }
                else if (lisMenu.SelectedIndex == 8)
                {
                    await this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => CrearFicha("Facturación", new ucFacturacionExterna())));
                }
                else return;

                // Unchecking the toggle closes the side menu once a menu action has been started.
                MenuToggleButton.IsChecked = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.UIElement_OnPreviewMouse");
            }
        }

        private bool PermisoModificar()
        {
            try
            {
                DataTable dt = new DataTable();
                string Error = "";
                string permiso = "";
                // Reads the ClientesModificar column; the company code is matched as "E" followed
                // by SessionCodigoEmpresa, unlike VerificarPermisos which uses SessionCodigo.
                dt = ad.RegistroConsultado(out Error, "SELECT ClientesModificar FROM usuarios WHERE Usuario = '" + EscaparSql(App.SessionUsuario) + "' AND CodigoEmpresa = 'E" + EscaparSql(App.SessionCodigoEmpresa) + "'");
                if (dt == null || dt.Rows.Count == 0)
                {
                    return false;
                }
                // Any value other than "0" counts as permission, so "1" returns true; no row, a
                // null table or an exception returns false.
                permiso = dt.Rows[0][0].ToString();
                if (permiso == "0")
                {
                    return false;
                }
                else
                {
                    return true;
                }
                
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.PermisoModificar");
                return false;
            }
        }
        /// <summary>
        /// Abrir ventana para cerrar caja y validar que no existan ventas pendientes, cobros pendientes ni documentos de entrada
        /// </summary>
        private async void CerrarCaja()
        {
            try
            {
                string Error;
                // revisarCaja reports through Error why the box cannot be closed; a non-empty
                // message diverts to the reprint offer instead of the close dialog.
                Helper.revisarCaja(out Error);
                if (Error != "")
                {
                    ucPopupPregunta popupPregunta = new ucPopupPregunta(Error+" ¿Deseas reimprimir el ultimo corte realizado?");
                    await DialogHost.Show(popupPregunta, "RootDialog");
                    if (App.SessionBotonDialogo == "Aceptar")
                    {
                        // An accepted answer sends the last cash-cut PDF to the document printer
                        // chosen in cmbImpresoras.
                        WM.ImprimirPDF(_nombreImpresora, "CorteCaja", "1");
                    }
                    ///Mandar sincronizar solo si existe un folio de caja cerrada y permite seguir abriendo caja apesar de que ya se hizo un corte anteriormente
                    clsAccesoDatos Acceso = new clsAccesoDatos();
                    // When a cut with state "Cerrada" exists, its data is uploaded right away, but
                    // only if no load is running and the network lookup succeeds; the method then
                    // returns in every case without opening the close dialog.
                    string FolioCaja = Acceso.DatoTablas("SELECT Folio FROM [Tabla]cortecaja WHERE Estado='Cerrada'", "");
                    if (FolioCaja != "")
                    {
                        if (App.SessionCargandoDatos == "")
                        {
                            if (hayInternet())
                            {
                                ucCajaCierre CerrarCaja = new ucCajaCierre();
                                clsSincronizar Sincronizar = new clsSincronizar();
                                Sincronizar.SubirDatos(out Error, true);
                            }
                            else MessageBox.Show("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intentarlo");
                        }
                        else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos y vuelva a intentarlo");
                    }
                    return;
                }
                // The permission "Caja" is checked with an empty allowed value and "Supervisado"
                // as the not-allowed value instead of the default "1", and the close dialog opens
                // only if the result is "Aceptar".
                await tienePermiso("Cerrar caja necesita el permiso Manejo de Cajas", "Caja",false,"","Supervisado");
                if (App.SessionBotonDialogo != "Aceptar") return;
                ucCajaCierre Caja = new ucCajaCierre();
                await DialogHost.Show(Caja, "RootDialog");
               
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.CerrarCaja");
            }
        }
        /// <summary>
        /// Mostrar el listado de archivos en Google Drive
        /// </summary>
        private async void MenuPopupButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's caption becomes the popup title, and the text that
                // clsGoogleDrive.Main returns through its out parameter fills the message body.
                ucPopupAviso sampleMessageDialog = new ucPopupAviso(((Button)sender).Content.ToString(), "");
                clsGoogleDrive GD = new clsGoogleDrive();
                string ListaArchivos;
                GD.Main(out ListaArchivos);
                sampleMessageDialog.txtMensaje.Text = ListaArchivos;
                await DialogHost.Show(sampleMessageDialog, "RootDialog");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.MenuPopupButton_OnClick");
            }
        }

        /// <summary>
        /// Boton para eliminar la ficha
        /// </summary>
        private void EliminarFicha_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EliminarFicha(sender);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.EliminarFicha_Click");
            }
        }

        /// <summary>
        /// Funcion para crear un nuevo espacio de trabajo en la parte superior
        /// </summary>
        /// <param name="titulo">Titulo de la venta</param>
        /// <param name="contenido">Objeto al que le vamos a abrir la ventana en formato duro</param>
        private void CrearFicha(string titulo, object contenido)
        {
            try
            {
                // The header template comes from the window resource "ficha"; its close button is
                // the sender that EliminarFicha later reads.
                TabItem tb = new TabItem
                {
                    HeaderTemplate = (DataTemplate)this.Resources["ficha"]
                };                
                
                // Titles of the form "Venta;FOLIO" carry the sale folio: for "Venta;TMP12" the tab
                // gets Name "TMP12" and the shown title becomes "Venta". Other titles are shown
                // unchanged and the tab keeps no name.
                if (titulo.Contains("Venta;"))
                {
                    var folioDoc = titulo.Split(';');
                    tb.Name = folioDoc[1];
                    titulo = folioDoc[0];
                }
                // The header object holds both the title and the TabItem itself; EliminarFicha
                // expects the close button's Tag to be that TabItem.
                EncabezadoTab e = new EncabezadoTab()
                {
                    Titulo = titulo,
                    TabItemObj = tb
                };
                tb.Header = e;
                tb.Content = contenido;

                this.tabDocumentos.Items.Add(tb);

                // Focusing the new tab selects it, which also runs tabDocumentos_SelectionChanged
                // and may be refused while a charge is in progress.
                tb.Focus();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.CrearFicha");
            }
        }

        /// <summary>
        /// Mostrar la autenticacion si no existe permiso
        /// </summary>
        /// <param name="NombrePermiso">Nombre del permiso a buscar en la Base de datos</param>
        /// <returns></returns>
        private async Task tienePermiso(string Mensaje, string NombrePermiso, bool AutenticacionObligatoria = false, string ValorPermitido="1",string ValorNoPermitido="")
        {
            // When WM.tienePermiso accepts the current user, no dialog appears and
            // SessionBotonDialogo is set to "Aceptar" directly; otherwise the authorization popup
            // is shown modally on this window, and callers read SessionBotonDialogo afterwards in
            // both cases.
            if (!WM.tienePermiso(NombrePermiso,ValorPermitido,ValorNoPermitido))
            {
                ucUsuarioAutorizacion Popup = new ucUsuarioAutorizacion(Mensaje, NombrePermiso, AutenticacionObligatoria,ValorPermitido,ValorNoPermitido);
                await DialogHostEx.ShowDialog(this, Popup);
            }
            else
                App.SessionBotonDialogo = "Aceptar";
        }

        /// <summary>
        /// Eliminar Venta de la pantalla
        /// </summary>
        /// <param name="sender"></param>
        private async void EliminarFicha(object sender)
        {
            try
            {
                clsAccesoDatos Ad = new clsAccesoDatos();
                Button btn = sender as Button;
                TabItem tab = btn.Tag as TabItem;
                // A close click on a tab that is not selected only selects it; a second click
                // closes it. The sale checks below use SessionFolioVentaActual, so the tab being
                // closed has to be the current one.
                if (!tab.IsSelected)
                {
                    tab.IsSelected = true;
                    return;
                }
                // Content.ToString() gives the control's type name here, so this branch catches
                // sale document tabs; exit tabs (ucDocSalidas) do not contain that text.
                if (tab.Content.ToString().Contains("ucDocumento"))
                {
                    string cliente = "";
                    DataTable tabla = ClienteMostrador(App.SessionFolioVentaActual);
                    // Only a sale whose folio joins to a client row needs both a confirmation and
                    // the "VentasCancelar" permission before its temporary data is removed; when
                    // no row matches, the tab is closed without asking.
                    if (tabla != null && tabla.Rows.Count > 0)
                    {
                        cliente = tabla.Rows[0][3].ToString();
                        decimal saldo = Convert.ToDecimal(tabla.Rows[0][2].ToString());
                        ucPopupPregunta popupPregunta = new ucPopupPregunta(App.SessionFolioVentaActual +
                            " - Esta venta se eliminará, ¿Deseas continuar?");
                        await DialogHost.Show(popupPregunta, "RootDialog");
                        if (App.SessionBotonDialogo != "Aceptar") return;
                        await tienePermiso(App.SessionFolioVentaActual + " - Esta venta se eliminará", "VentasCancelar");
                        if (App.SessionBotonDialogo != "Aceptar") return;
                        // Stock of each line is returned and the sale rows are deleted before the
                        // tab is removed from the window.
                        EliminarVentaTMP(tabla.Rows[0]["Folio"].ToString());
                    }
                }
                // A clients tab cannot be closed while SessionCargandoDatos reports a fingerprint
                // capture in progress.
                if (tab.Content.ToString().Contains("Clientes") && App.SessionCargandoDatos.Contains("Capturando Huella"))
                {
                    MessageBox.Show(App.SessionCargandoDatos + "Aun se estan capturando huellas, verifique");
                    return;
                }
                tabDocumentos.Items.Remove(tab);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.EliminarFicha");
            }
        }

        /// <summary>
        /// Click en ventas
        /// </summary>
        private void Ventas_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SessionValor01Dialogo is reset to "0" before opening a sale; the same session
                // value is passed on when PagarGasto registers payments and is checked for
                // "LlenarBDEmpresa" in DialogHost_Loaded.
                App.SessionValor01Dialogo = "0";
                createNewVentaTab();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Ventas_Click");
            }
        }
        /// <summary>
        /// Click en cobros
        /// </summary>
        private void Cobranza_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                CrearFicha("Cobranza", new ucListadosCobranza());
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Cobranza_Click");
            }
        }
        /// <summary>
        /// Click en clientes
        /// </summary>
        private void Clientes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CrearFicha("Clientes", new ucListadoClientes());
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Clientes_Click");
            }
        }
        /// <summary>
        /// Click en articulos
        /// </summary>
        private void Articulos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the menu entry for articles, this button tells the user when there is no
                // connection but still opens the listing with local data.
                if (App.SessionCargandoDatos == "")
                {
                    if (hayInternet()) /// Valida la conexión a internet, de ser positiva subirá los ultimos documentos locales creados y descargará todas las actualizaciones de articulos y clientes antes de mostrar el listado y poder vender
                    {
                        string Error = "";
                        string[] Tablas = new string[] { "Articulos" };
                        clsSincronizar Sync = new clsSincronizar();
                        Sync.SincronizarDatos(out Error, Tablas);
                    }
                    else MessageBox.Show("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intentarlo");
                    CrearFicha("Articulos", new ucListadoArticulos());
                }
                else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos y vuelva a intentarlo");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Articulos_Click");
            }
        }
        private void BtnFacturacion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CrearFicha("Facturación", new ucFacturacionExterna());
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.BtnFacturacion_Click");
            }
        }
        /// <summary>
        /// Click en ventana  para abrir  caja
        /// </summary>
        private void AbrirCaja_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ucCajaApertura Caja = new ucCajaApertura();
                // The dialog is not awaited, so this handler returns as soon as the opening dialog
                // is shown.
                DialogHost.Show(Caja, "RootDialog");
             }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.AbrirCaja_Click");
            }
        }

        private void CerrarCaja_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CerrarCaja();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.CerrarCaja_Click");
            }
        }

        /// <summary>
        /// Click en sincronizar
        /// </summary>
        private async void Sincronizar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sync button is hidden and the bar shown before awaiting, and
                // SincronizarDatos restores both when it finishes or is refused.
                verBoton = false;
                verProgreso = true;
                valorProgreso = 0;
                await SincronizarDatos();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Sincronizar_Click");
            }
        }
        /// <summary>
        /// Click en Administracion
        /// </summary>
        private void PanelAdministracion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The session server name chooses one of three fixed administration pages, and
                // Process.Start hands the address to the shell so it opens in the default browser.
                if (App.SessionNombreServidor == "opravymx")
                    Process.Start("https://admin-mx.example/principal");
                else if (App.SessionNombreServidor == "opravypro")
                    Process.Start("http://admin-pro.example/principal");
                else
                    Process.Start("https://admin.example/principal");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.PanelAdministracion_Click");
            }
        }

        /// <summary>
        /// Obtener el nombre del cliente en un datatable
        /// </summary>
        /// <param name="Codigo_Cliente"></param>
        /// <returns></returns>
        private DataTable ClienteMostrador(string Codigo_Cliente)
        {
            try
            {
                clsAccesoDatos acceso = new clsAccesoDatos();
                string Error;
                DataTable Tabla = new DataTable();
                // Although the parameter is called Codigo_Cliente, it is compared with the sale
                // folio; the column order Codigo, Folio, Saldo, NombreEmpresa is what
                // EliminarFicha relies on when it reads index 2 as balance and 3 as client name.
                string sqlMostrador = "SELECT [Tabla]clientes.Codigo, [Tabla]documentoventa.Folio, [Tabla]documentoventa.Saldo ,[Tabla]clientes.NombreEmpresa "
                    + "FROM [Tabla]clientes INNER JOIN [Tabla]documentoventa ON [Tabla]clientes.Codigo = [Tabla]documentoventa.ReceptorFacturacion "
                    + "WHERE [Tabla]documentoventa.Folio= '" + EscaparSql(Codigo_Cliente) + "';";

                Tabla = acceso.RegistroConsultado(out Error, sqlMostrador);
                return Tabla;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.ClienteMostrador");
                // On an exception null is returned, which EliminarFicha treats the same as an
                // empty result.
                return null;
            }
        }



        /// <summary>
        /// Leaves the application, putting sales in capture on hold; only an explicit "Cancelar"
        /// from the permission dialog stops the exit, and while a load runs the user is only told
        /// to wait.
        /// </summary>
        private async void Salir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.SessionCargandoDatos == "")
                {
                    ///Verificar si existen ventas abiertas y cancelar el evento de cerrar ventana
                    if (WM.ExistenVentasEnCaptura())
                    {
                        /// Pedir el permiso de dejar la venta en espera por el usuario
                        await tienePermiso("Las ventas pendientes se abrirán la próxima vez que inicies sesión.", "VentasCancelar");
                        if (App.SessionBotonDialogo == "Cancelar")
                            return;
                    }
                    // Runs whether or not sales were found in capture, just before the whole
                    // application shuts down.
                    WM.PonerVentasEnEspera();
                    Application.Current.Shutdown();
                }
                else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Salir_Click");
            }
        }
        private async Task MostrarListadoEmpresas()
        {
            try
            {
                // Shows the company selector on "RootDialog"; the caller reads the user's choice
                // from SessionBotonDialogo.
                ucSeleccionaEmpresa Listado = new ucSeleccionaEmpresa();
                await DialogHost.Show(Listado, "RootDialog");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.MostrarListadoEmpresas");
            }
        }

        private async void DialogHost_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The UI thread pauses for two seconds before the company selector is shown.
                System.Threading.Thread.Sleep(2000);
                
                await MostrarListadoEmpresas();
            
                // Cancelling the company choice returns to the login window and closes this one,
                // which runs Window_Closing.
                if (App.SessionBotonDialogo == "Cancelar")
                {
                    winInicioSesion winInicioSesion = new winInicioSesion();
                    winInicioSesion.Show();
                    this.Close();
                }
                else
                {
                    VerificarPermisos();
                    // Data-access and model objects are recreated after the company is chosen,
                    // replacing those built in the constructor.
                    ad = new clsAccesoDatos();
                    WM = new clsWpfModelo();
                    string datosExternos = ad.DatoConfiguracion("Externo", "", "");
                    clsDocumentoSalida Salida = new clsDocumentoSalida();
                    string Error;
                    DataTable Tabla= Salida.ListadoClientesSeleccionados(out Error);
                    // The first tab is chosen in order: billing in external mode, otherwise an
                    // exit document when clients are already selected for one and the query had no
                    // error, otherwise a sale.
                    if (datosExternos != "" && datosExternos != ";;;")
                        CrearFicha("Facturación", new ucFacturacionExterna());
                    else if (Error == "" && Tabla.Rows.Count > 0)
                        createNewSalidaTab();
                    else
                        createNewVentaTab();
                    // The company selector sets this value when the new company's database still
                    // needs its initial data.
                    if (App.SessionValor01Dialogo == "LlenarBDEmpresa")
                    {
                        await LlenarBDEmpresa();
                    }
                    
                }
                
                // Runs on both branches, including after the window has been closed on cancel.
                LlenarCmbFormatoImpresion();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.DialogHost_Loaded");
            }
        }

        /// <summary>
        /// Regresar a la ventana de InicioSesion
        /// </summary>
        private async void Sesion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.SessionCargandoDatos == "")
                {
                    ///Verificar si existen ventas abiertas y cancelar el evento de cerrar ventana
                    if (WM.ExistenVentasEnCaptura())
                    {
                        /// Pedir el permiso de dejar la venta en espera por el usuario
                        await tienePermiso("Las ventas pendientes se abrirán la próxima vez que inicies sesión.", "VentasCancelar");
                        if (App.SessionBotonDialogo == "Cancelar")
                            return;
                    }
                    WM.PonerVentasEnEspera();
                    winInicioSesion winInicioSesion = new winInicioSesion();
                    winInicioSesion.Show();
                    this.Close();                    
                }
                else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Sesion_Click");
            }
        }

        /// <summary>
        /// Revisar las ventas temporales en captura: deja en espera las que tienen articulos y elimina las vacias
        /// </summary>
        private bool Cambiar_Estados()
        {
            try
            {
                string Error = "";
                clsAccesoDatos Acceso = new clsAccesoDatos();
                clsDocumentoVenta Documento = new clsDocumentoVenta();
                // Takes every sale whose state is "Capturando" and whose folio contains "TMP".
                DataTable TablaVentas = Acceso.RegistroConsultado(out Error, "SELECT Folio FROM [Tabla]documentoventa WHERE Estado = 'Capturando' AND Folio LIKE '%TMP%'");
                string ClienteMostrador = Acceso.DatoTablas("SELECT NombreEmpresa FROM [Tabla]clientes WHERE Codigo = '" + EscaparSql(App.SessionClientePredefinido) + "';", "");

                // When the folio query reports an error, no sale is touched and true is returned.
                if (Error == "")
                {

                    for (int i = 0; i < TablaVentas.Rows.Count; i++)
                    {
                        DataTable Tabla = Acceso.RegistroConsultado(out Error, "SELECT * FROM [Tabla]desgloseventa WHERE FolioDocumento = '" + EscaparSql(TablaVentas.Rows[i][0].ToString()) + "' AND Estado <> 'Eliminado'");
                        // The first sale that still has non-deleted lines stops the scan: a notice
                        // is shown without waiting, its lines become "EnEspera" and false is
                        // returned. With folios TMP1 empty, TMP2 with lines and TMP3, TMP1 is
                        // deleted, TMP2 is put on hold and TMP3 is not visited.
                        if (Tabla.Rows.Count > 0)
                        {
                            ucPopupAviso sampleMessageDialog = new ucPopupAviso("Venta abierta, elimine los articulos o completa la venta", "");
                            DialogHost.Show(sampleMessageDialog, "RootDialog");
                            Acceso.RegistroModificado("UPDATE [Tabla]desgloseventa SET Estado = 'EnEspera' WHERE FolioDocumento = '" + EscaparSql(TablaVentas.Rows[i][0].ToString()) + "'", "", "");
                            return false;
                        }
                        // Sales with no live lines are deleted, their stock restored first.
                        EliminarVentaTMP(TablaVentas.Rows[i][0].ToString());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Cambiar_Estados");
                return false;
            }
        }

        /// <summary>
        /// Llenar la base de datos de la empresa con los datos default
        /// </summary>
        private async Task LlenarBDEmpresa()
        {
            try
            {
                string Error = "";
                // Loading the default company data runs on a thread-pool thread; an empty error is
                // replaced by a success text so the user always gets one snackbar message, shown
                // through the dispatcher.
                await Task.Run(() =>
                {
                    WM.DatosInicialesEmpresa(out Error,App.SessionCodigo,App.SessionCurrentUser,App.SessionContrasenaUsuario);
                    if (Error == "")
                        Error = "Se completo la carga inicial de datos de la empresa";
                    Dispatcher.Invoke(() =>
                    {
                        MostrarSnackBar(Error);
                    });
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.LlenarBDEmpresa");
            }
        }
        /// <summary>
        /// Sincronizar y crear bases de datos automaticas.
        /// </summary>
        public async void SincronizarAutomatico()
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                clsConfiguracion Conf = new clsConfiguracion();
                string UltimaSincronizacion = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='UltimaSincronizacion'", "");
                // The last sync date is parsed with the current culture; a value that does not
                // parse throws and is logged, so no sync starts.
                DateTime Sincronizacion = Convert.ToDateTime(UltimaSincronizacion);
                DateTime Actual = Acceso.Fecha();
                // Elapsed minutes are truncated: last sync 10:00 and now 10:07:50 gives 7. With a
                // saved interval of 5 the sync runs since 7 > 5; an empty interval is treated as
                // 0, so any whole minute elapsed is enough.
                int Minutos = (int)(Actual - Sincronizacion).TotalMinutes;
                string MinConfig = Acceso.DatoConfiguracion("Sync", "","");
                if (MinConfig == "")
                    MinConfig = "0";
                if (Minutos > Convert.ToInt32(MinConfig))
                {
                    ///Mandar sincronizar solo si existe un folio de caja abierta
                    if (App.SessionFolioCaja != "")
                    {
                        // Automatic sync also requires an open cash-box folio.
                        await SincronizarDatos();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.SincronizarAutomatico");
            }
        }
        /// <summary>
        /// Comando del boton entrada/sincronizar
        /// </summary>
        private async Task SincronizarDatos()
        {
            try
            {
                // While another load is running nothing is synced, and the button and the
                // progress bar are shown as before the click.
                if (App.SessionCargandoDatos == "")
                {
                    // Upload and download run on a thread-pool thread; every change to the
                    // snackbar and the three bound properties goes through the dispatcher because
                    // they belong to the UI thread.
                    await Task.Run(() =>
                    {
                        string Error = "";
                        if (hayInternet()) /// Valida la conexión a internet, de ser positiva subira los ultimos documentos locales creados y descargará todas las actualizaciones de articulos y clientes antes de mostrar el listado y poder vender
                        {
                            clsSincronizar Sincronizar = new clsSincronizar();
                            clsAccesoDatos Acceso = new clsAccesoDatos();
                            // The sync date is captured before the upload and download start and
                            // is saved after them, whether or not the download reported an error.
                            string UltimaSincronizacion = Acceso.FechaIngles();
                            Sincronizar.SubirDatos(out Error, false);
                            // An upload error is shown in a message box but the download still
                            // runs, and its own result replaces Error.
                            if (Error != "")
                                MessageBox.Show(Error);
                            Sincronizar.SincronizarDatos(out Error);
                            if (Error == "")
                                Error = "Sincronizacion terminada correctamente.";
                            ///Guardar fecha de Sincronizacion
                            Acceso.GuardarenConfiguraciones("UltimaSincronizacion", UltimaSincronizacion, "", "", "");
                            this.Dispatcher.Invoke(() =>
                            {
                                MostrarSnackBar(Error);
                                verBoton = true;
                                verProgreso = false;
                                // Restoring the button and hiding the bar returns the toolbar to
                                // its state before the click.
                                valorProgreso = 100;
                            });
                        }
                        else ///En caso de falta de internet muestra la barra de error y vuelve a mostrar el botón y el progressBar
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                MostrarSnackBar("Sin internet, comprueba tu conexión y vuelve a intentarlo");
                                verBoton = true;
                                verProgreso = false;
                                valorProgreso = 100;
                            });
                        }
                    });
                }
                else
                {
                    MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
                    verBoton = true;
                    verProgreso = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.SincronizarDatos");
                // On an exception the button and bar are restored too, so the toolbar is never
                // left in the syncing state by a failure caught here.
                verBoton = true;
                verProgreso = false;
            }
        }
        /// <summary>
        /// Funcion de validacion y apertura de conexion a internet
        /// </summary>
        /// <returns> Retorna los casos de true / false / exectipo</returns>
        private bool hayInternet()
        {
            try
            {
                // Connectivity is judged only by resolving a public host name through DNS; the
                // call blocks the calling thread until the lookup ends, and any failure is logged
                // and counted as offline.
                IPHostEntry host = Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.hayInternet");
                return false;
            }
        }

        /// <summary>
        /// Duplica las comillas simples de un valor que se agrega a una sentencia SQL
        /// </summary>
        private static string EscaparSql(string valor)
        {
            // Every single quote is doubled so the value can sit between quotes in the SQL text:
            // "D'Leon" becomes "D''Leon". A null value is returned as null.
            return valor == null ? valor : valor.Replace("'", "''");
        }

        /// <summary>
        /// Funcion para mandar mostrar mensajes en la barra
        /// </summary>
        /// <param name="Mensaje">Mensaje que se cargara en el Snackerbar</param>
        private void MostrarSnackBar(string Mensaje)
        {
            try
            {
                // Enqueues the message and then rebuilds the DataContext and the static Snackbar
                // reference each time, as the constructor does.
                MainSnackbar.MessageQueue.Enqueue(Mensaje);
                DataContext = new clsMostrarSnackBar(MainSnackbar.MessageQueue);
                Snackbar = MainSnackbar;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.MostrarSnackBar");
            }
        }

        /// <summary>
        /// Funcion para seleccionar la impresora predeterminada del cajon
        /// </summary>
        private void cmbImpresoraCajon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string Error = "";
                // The new drawer printer is passed with the current drawer mode to WM.AbrirCajon,
                // the same call PagarGasto makes before recording payments.
                _ImpresoraCajon = (sender as ComboBox).SelectedItem.ToString();
                WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon );
                clsAccesoDatosGeneral Acceso = new clsAccesoDatosGeneral();
                Acceso.DireccionBD = "C:\\Selvenix\\PelviVan";
                Acceso.Aplicacion = "WPF";
                // The setting row is updated only when a printer name is present. When the
                // selection is cleared, SelectedItem is null, the exception is logged and its text
                // shown in the snackbar.
                if(_ImpresoraCajon!="" && _ImpresoraCajon != null)
                    Acceso.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + EscaparSql(_ImpresoraCajon) + "' WHERE Dato='ImpresoraCajon'", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbImpresoraCajon_SelectionChanged");
                MostrarSnackBar(ex.Message);
            }
        }
        /// <summary>
        /// Funcion para la seleccion de puerto para le bascula
        /// </summary>
        private void cmbBasculaPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A separate try follows, so the port is saved even when reading the new selection
                // fails; in that case the previous session port is written again.
                App.SessionBasculaPort = (sender as ComboBox).SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbBasculaPort_SelectionChanged");
                MostrarSnackBar(ex.Message);
            }
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                Acceso.GuardarenConfiguraciones("PuertoBascula", App.SessionBasculaPort, "", "", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbBasculaPort_SelectionChanged");
            }
        }
        /// <summary>
        /// Funcion para definir la impresora predeterminada
        /// </summary>
        private void cmbImpresoras_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                clsImprimirTicket Imprimir = new clsImprimirTicket();
                // The name is saved per user as "NombreImpresora" and also as a global setting:
                // the label printer while the current window is the articles listing, the document
                // printer otherwise.
                _nombreImpresora = (sender as ComboBox).SelectedItem.ToString();
                Acceso.GuardarenUsuarioyReferenciaConfiguraciones("NombreImpresora", _nombreImpresora, "", App.SessionUsuario, "");
                string Error;
                clsAccesoDatosGeneral Ad = new clsAccesoDatosGeneral();
                Ad.DireccionBD = "C:\\Selvenix\\PelviVan";
                Ad.Aplicacion = "WPF";
                if (App.SessionNombreVentana== "ListadoArticulos")
                    Ad.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + EscaparSql(_nombreImpresora) + "' WHERE Dato='ImpresoraEtiquetas'", "");
                else
                    Ad.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + EscaparSql(_nombreImpresora) + "' WHERE Dato='ImpresoraDocumentos'", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbImpresora_SelectionChanged");
                MostrarSnackBar(ex.Message);
            }
        }
        /// <summary>
        /// Funcion para Obtener el nombre de la impresora predeterminada
        /// </summary>
        /// <returns></returns>
        public static string obtenerImpresora()
        {
            // Empty until a printer is selected in cmbImpresoras or restored by
            // ConfiguracionesPredeterminadas.
            return _nombreImpresora;
        }
        /// <summary>
        /// Obtener si el cajon se abre por impresora o por puerto
        /// </summary>
        /// <returns></returns>
        public static string obtenerAbrirCajon()
        {
            // Holds the drawer mode text as chosen in cmbAbrirCajon or restored from settings,
            // "No" by default.
            return _AbrirCajon;
        }
        /// <summary>
        /// Funcion para obtener la impresora del cajon
        /// </summary>
        /// <returns></returns>
        public static string obtenerImpresoraCajon()
        {
            return _ImpresoraCajon;
        }
        /// <summary>
        /// Obtener el formato pedterminado definido por el usuario
        /// </summary>
        public static string obtenerFormato()
        {
            return _Formato;
        }

        /// <summary>
        /// Funcion para mostrar la impresora predeterminada del cajon
        /// </summary>
        private void _asignarImpresora(string NombreImpresora)
        {
            try
            {
                cmbImpresoras.Text = NombreImpresora;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster._asignarImpresora");
            }
        }

        private void cmbFuente_SelectChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                // The combo items are FontFamily values, whose text form is the family name such
                // as "Arial", and that name is what gets saved.
                TipoFuente = (sender as ComboBox).SelectedItem.ToString();
                Acceso.GuardarenConfiguraciones("EstiloFuente", TipoFuente, "", "", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbFuente_SelectChanged");
                MostrarSnackBar(ex.Message);
            }
        }

        private void LlenarCmbFontSize()
        {
            try
            {
                // Items are added as int values; ConfiguracionesPredeterminadas selects by int as
                // well, so a saved size missing from this list, such as 13, leaves nothing
                // selected.
                cmbFontSize.Items.Add(8);
                cmbFontSize.Items.Add(9);
                cmbFontSize.Items.Add(10);
                cmbFontSize.Items.Add(11);
                cmbFontSize.Items.Add(12);
                cmbFontSize.Items.Add(14);
                cmbFontSize.Items.Add(16);
                cmbFontSize.Items.Add(18);
                cmbFontSize.Items.Add(20);
                cmbFontSize.Items.Add(22);
                cmbFontSize.Items.Add(24);
                cmbFontSize.Items.Add(26);
                cmbFontSize.Items.Add(28);
                cmbFontSize.Items.Add(36);
                cmbFontSize.Items.Add(48);
                cmbFontSize.Items.Add(72);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.LlenarCmbFontSize");
            }
        }

        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                // Reads the new size as text and saves it as "TamañoFuente".
                TamFuente = cmbFontSize.SelectedItem.ToString();
                Acceso.GuardarenConfiguraciones("TamañoFuente", TamFuente, "", "", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbFontSize_SelectionChanged");
                MostrarSnackBar(ex.Message);
            }
            try
            {
                cmbFontSize.SelectedItem = Convert.ToDouble(FontSize);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbFontSize_SelectionChanged");
            }
        }

        /// <summary>
        /// CLR wrapper over the "verBoton" dependency property so XAML bindings follow the value;
        /// default true keeps the sync button visible.
        /// </summary>
        public bool verBoton
        {
            get { return (bool)GetValue(PropiedadverBoton); }
            set { SetValue(PropiedadverBoton, value); }
        }

        /// <summary>
        /// Wrapper over "verProgreso"; the progress bar's visibility follows it.
        /// </summary>
        public bool verProgreso
        {
            get { return (bool)GetValue(PropiedadverProgreso); }
            set { SetValue(PropiedadverProgreso, value); }
        }

        /// <summary>
        /// Wrapper over "valorProgreso", the value bound to the progress bar.
        /// </summary>
        public int valorProgreso
        {
            get { return (int)GetValue(PropiedadvalorProgreso); }
            set { SetValue(PropiedadvalorProgreso, value); }
        }
        /// <summary>
        /// Metodo que carga las configuraciones de la ultima sesion que se tuvo al cerrar la aplicacion
        /// </summary>
        private void ConfiguracionesPredeterminadas()
        {
            try
            {
                clsConfiguracion Conf = new clsConfiguracion();
                clsAccesoDatos Acceso = new clsAccesoDatos();
                // Settings come from several stores: per-user printer through clsConfiguracion,
                // table rows through DatoTablas, and defaulted values through DatoConfiguracion,
                // whose second argument is the value used when the setting is missing.
                string ImpresoraCajon = Conf.obtenerConfiguracionNoBoleana("Printer", "SelectedPrinter", App.SessionCurrentUser);
                string ImpresoraPredeterminada = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato = 'NombreImpresora'", "");
                string PuertoBascula = Acceso.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato = 'PuertoBascula'", "");
                string FormatoImpresion = Conf.obtenerConfiguracionNoBoleana("FormatoImpresion", "CorteCaja", "");
                string Size = Acceso.DatoConfiguracion("TamañoFuente", "24", "");
                string Fuente = Acceso.DatoConfiguracion("EstiloFuente", "Arial", "");
                string tiempoEsperaImpresionPDF;
                // The PDF wait time defaults to "5500" milliseconds when the setting is missing.
                tiempoEsperaImpresionPDF=Ad.DatoConfiguracion(out tiempoEsperaImpresionPDF, "TiempoEsperaImpresionPDF", "5500");
                txtFormatoImpresion.Text = FormatoImpresion;
                _FormatoImpresion = FormatoImpresion;
                // The stored size must be an integer; a value such as "24.5" throws, is logged,
                // and leaves the printer, scale and drawer steps below unapplied.
                if ( Fuente != "" && Fuente != null && Size != "" && Size != null)
                {
                    int iSize = Convert.ToInt32(Size);
                    cmbEstiloFuente.SelectedItem = new System.Windows.Media.FontFamily(Fuente);
                    cmbFontSize.SelectedItem = iSize;
                }
                else
                {
                    // Reached only when the font name or size comes back empty or null; the
                    // fallback is Arial at 20.
                    cmbEstiloFuente.SelectedItem = new System.Windows.Media.FontFamily("Arial");
                    cmbFontSize.SelectedItem = 20;
                }
                // Setting these controls raises their SelectionChanged or TextChanged handlers, so
                // restoring the saved printer, font size and PDF wait also writes them back to the
                // settings right away.
                cmbImpresoras.SelectedValue = ImpresoraPredeterminada;
                cmbBascula.SelectedValue = PuertoBascula;
                App.SessionBasculaPort = PuertoBascula;
                txtTiempoEsperaImpresionPDF.Text = tiempoEsperaImpresionPDF;
                string Error;
                clsAccesoDatosGeneral AccesoGeneral = new clsAccesoDatosGeneral();
                AccesoGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                AccesoGeneral.Aplicacion = "WPF";
                // Drawer mode and drawer printer are read through the general data-access object
                // at the fixed database path, with "No" and the default printer as fallbacks.
                _AbrirCajon = AccesoGeneral.DatoConfiguracion(out Error, "AbrirCajon","No");
                _ImpresoraCajon = AccesoGeneral.DatoConfiguracion(out Error, "ImpresoraCajon",ImpresoraPredeterminada);
                cmbImpresoraCajon.Text = _ImpresoraCajon;
                cmbAbrirCajon.Text = _AbrirCajon;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.ConfiguracionesPredeterminadas");
            }
        }

        private void timeToSyncCombo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The items are text labels of the form "N Minutos"; selectSyncTime and the
                // SelectionChanged handler both depend on that exact shape.
                List<string> options = new List<string>();
                options.Add("3 Minutos");
                options.Add("5 Minutos");
                options.Add("10 Minutos");
                options.Add("30 Minutos");
                options.Add("60 Minutos");
                options.Add("120 Minutos");
                options.Add("240 Minutos");
                ComboBox cb = sender as ComboBox;
                cb.ItemsSource = options;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.timeToSyncCombo_Loaded");
            }
        }

        private void selectSyncTime()
        {
            try
            {
                clsAccesoDatos Datos = new clsAccesoDatos();
                string MinConfig = Datos.DatoConfiguracion("Sync", "", "");
                // The saved minutes are turned back into a label: "30" selects "30 Minutos". A
                // value not in the list, or an empty one, leaves the combo without a selection.
                timeToSyncCombo.SelectedItem = MinConfig + " Minutos";
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.selectSyncTime");
            }
        }

        private void timeToSyncCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only the number before the space is saved: "120 Minutos" is stored as "120",
                // which SincronizarAutomatico compares with the minutes since the last sync.
                string[] Minutes = timeToSyncCombo.SelectedItem.ToString().Split(' ');
                clsAccesoDatos Acceso = new clsAccesoDatos();
                Acceso.GuardarenConfiguraciones("Sync", Minutes[0], "", "", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.timeToSyncCombo_SelectionChanged");
            }
        }

        /// <summary>
        /// Metodo que permite la carga de informacion de ventas inconclusas, para luego visualizarlas en la ventana principal como fichas.
        /// </summary>
        public async Task CargarVentas()
        {
            try
            {
                clsDocumentoVenta Documento = new clsDocumentoVenta();
                DataTable Ventas = new DataTable();
                // RevisarVentas runs on a thread-pool thread; the pending sales are then loaded
                // and turned into tabs back on the UI thread.
                await Task.Run(() => { Documento.RevisarVentas(); });
                Ventas = Documento.CargarVentas();
                // Acts as the result flag read by createNewVentaTab: it stays "Cancelar" when no
                // pending sale exists and becomes "Aceptar" once at least one sale tab is opened.
                App.SessionBotonDialogo = "Cancelar";
                for (int i = 0; i < Ventas.Rows.Count; i++)
                {
                    // Each pending sale is put back into "Capturando" and opened with the
                    // "Venta;FOLIO" title so CrearFicha names the tab after its folio.
                    Documento.CambiarEstadoDocumento("venta", Ventas.Rows[i]["Folio"].ToString(), "Capturando");
                    CrearFicha("Venta;" + Ventas.Rows[i]["Folio"].ToString(), new ucDocumento(Ventas.Rows[i]["Folio"].ToString(), "venta"));
                    App.SessionBotonDialogo = "Aceptar";
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.CargarVentas");
            }
        }

        private void EliminarVentaTMP(string folio)
        {
            try
            {
                clsAccesoDatos Acceso = new clsAccesoDatos();
                DataTable Tabla;
                string Error = "";
                // First gives back the stock taken by each line, then deletes the sale header and
                // its lines.
                string Sql = "SELECT CodigoArticulo, Cantidad FROM [Tabla]desgloseventa WHERE FolioDocumento = '" + EscaparSql(folio) + "'";
                Tabla = Acceso.RegistroConsultado(out Error, Sql);
                decimal ExistenciaActual = 0;
                for (int i = 0; i < Tabla.Rows.Count; i++)
                {
                    Sql = "SELECT Existencias FROM [Tabla]articulos WHERE Codigo = '" + EscaparSql(Tabla.Rows[i]["CodigoArticulo"].ToString()) + "'";
                    ExistenciaActual = Convert.ToDecimal(Acceso.DatoTablas(Sql, ""));
                    // The line quantity is added to the current stock: existence 10 and quantity 3
                    // write 13. A value that does not convert throws, ends the loop and skips both
                    // deletes, while lines already processed keep their restored stock.
                    Sql = "UPDATE [Tabla]articulos SET Existencias = " + (Convert.ToDecimal(Tabla.Rows[i]["Cantidad"].ToString()) + ExistenciaActual) + " WHERE Codigo = '" + EscaparSql(Tabla.Rows[i]["CodigoArticulo"].ToString()) + "'";
                    Acceso.RegistroModificado(Sql, "", "");
                }
                Sql = "DELETE FROM [Tabla]documentoventa WHERE Folio = '" + EscaparSql(folio) + "'";
                Acceso.RegistroModificado(Sql, "", "");
                Sql = "DELETE FROM [Tabla]desgloseventa WHERE FolioDocumento = '" + EscaparSql(folio) + "'";
                Acceso.RegistroModificado(Sql, "", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.EliminarVentaTMP");
            }
        }

        private void cmbAbrirCajon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string Error;
                clsAccesoDatosGeneral Acceso = new clsAccesoDatosGeneral();
                Acceso.DireccionBD = "C:\\Selvenix\\PelviVan";
                Acceso.Aplicacion = "WPF";
                // The drawer-mode items are ComboBoxItem objects, so the saved value is the item's
                // text content, such as "No".
                _AbrirCajon = ((sender as ComboBox).SelectedItem as ComboBoxItem).Content as string;
                if(_AbrirCajon!=""&& _AbrirCajon!= null)
                    Acceso.RegistroModificado(out Error, "UPDATE configuraciones SET Valor='" + EscaparSql(_AbrirCajon) + "' WHERE Dato='AbrirCajon'", "");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbAbrirCajon_SelectionChanged");
            }
        }

        private async void BtnPagos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await PagarGasto();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.BtnPagos_Click");
            }
        }
        
        private async Task PagarGasto()
        {
            try
            {
                string Error;
                // Payments can only be registered when revisarCaja reports no problem with the
                // cash box; otherwise its message is shown and nothing else happens.
                Helper.revisarCaja(out Error);
                if (Error != "")
                {
                    MessageBox.Show(Error);
                    return;
                }
                ucCobro gasto = new ucCobro(0, "Pagos");
                await DialogHost.Show(gasto, "RootDialog");
                // After an accepted charge dialog the drawer is opened once, then up to three
                // amounts are handled in order Total3, Total2, Total; each positive one is
                // recorded as a separate "Pagos" entry with its own folio and payment type and is
                // printed in text mode.
                if (ucCobro.SePresionoAceptar())
                {
                    // An empty amount counts as 0 and is skipped: with Total3 "50", Total2 "" and
                    // Total "100", two payments are recorded, the 50 one first.
                    double ImporteAbono = ucCobro.obtenerTotal3() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal3());
                    string folio = ucCobro.obtenerFolio("Cobros");
                    App.SessionValor02Dialogo = folio;
                    WM.AbrirCajon(_AbrirCajon, _ImpresoraCajon);
                    if (ImporteAbono > 0)
                    {
                        folio = ucCobro.obtenerFolio("Pagos");
                        ModeloOpravy.clsOpravy.clsFinanzas Finanzas = new ModeloOpravy.clsOpravy.clsFinanzas();
                        Finanzas.RegistrarAbono(out Error, "Pagos", folio, ucCobro.obtenerDateTime(), ucCobro.obtenerDateTime(), ucCobro.obtenerReferencia(), "0", ucCobro.obtenerTotal3(), ucCobro.obtenerTipoCobro3(), App.SessionTipoMoneda, App.SessionTipoCambio, ucCobro.obtenerObservaciones(), "", "", App.SessionFolioCaja, "", "Gasto", "0", "Compra", "Activo", folio, "", App.SessionValor01Dialogo, "", "", App.SessionCurrentUser, "", App.SessionCurrentUser);
                        WM.ImpresionModoTexto(out Error,folio,"Pagos","1",true,"");
                    }
                    ImporteAbono = ucCobro.obtenerTotal2() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal2());
                    if (ImporteAbono > 0)
                    {
                        folio = ucCobro.obtenerFolio("Pagos");
                        ModeloOpravy.clsOpravy.clsFinanzas Finanzas = new ModeloOpravy.clsOpravy.clsFinanzas();
                        Finanzas.RegistrarAbono(out Error, "Pagos", folio, ucCobro.obtenerDateTime(), ucCobro.obtenerDateTime(), ucCobro.obtenerReferencia(), "0", ucCobro.obtenerTotal2(), ucCobro.obtenerTipoCobro2(), App.SessionTipoMoneda, App.SessionTipoCambio, ucCobro.obtenerObservaciones(), "", "", App.SessionFolioCaja, "", "Gasto", "0", "Compra", "Activo", folio, "", App.SessionValor01Dialogo, "", "", App.SessionCurrentUser, "", App.SessionCurrentUser);
                        WM.ImpresionModoTexto(out Error, folio, "Pagos", "1", true, "");
                    }
                    ImporteAbono = ucCobro.obtenerTotal() == "" ? 0 : Helper.stringToDouble(ucCobro.obtenerTotal());
                    if (ImporteAbono > 0)
                    {
                        folio = ucCobro.obtenerFolio("Pagos");
                        ModeloOpravy.clsOpravy.clsFinanzas Finanzas = new ModeloOpravy.clsOpravy.clsFinanzas();
                        Finanzas.RegistrarAbono(out Error, "Pagos", folio, ucCobro.obtenerDateTime(), ucCobro.obtenerDateTime(), ucCobro.obtenerReferencia(), "0", ucCobro.obtenerTotal(), ucCobro.obtenerTipoCobro(), App.SessionTipoMoneda, App.SessionTipoCambio, ucCobro.obtenerObservaciones(), "", "", App.SessionFolioCaja, "", "Gasto", "0", "Compra", "Activo", folio, "", App.SessionValor01Dialogo, "", "", App.SessionCurrentUser, "", App.SessionCurrentUser);
                        WM.ImpresionModoTexto(out Error, folio, "Pagos", "1", true, "");
                    }
                    // Error holds the value from the last call that wrote it, so the snackbar
                    // reports the outcome of the last print or registration step.
                    if (Error == "")
                        MostrarSnackBar("Se envio el documento a la impresora");
                    else
                        MostrarSnackBar(Error);

                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.PagarGasto");
            }
        }

        #region Codigo Huella

        /// <summary>
        /// Bit mask of the fingers enrolled for the current user, built by adding the Mascara of
        /// each active fingerprint row.
        /// </summary>
        int Mascara = 0;
        /// <summary>
        /// Mask of the single finger changed by the last enroll or delete, stored in the row's
        /// Mascara column.
        /// </summary>
        int MascaraIndividual = 0;
        int MaxCount = AppData.MaxFingers;

        /// <summary>
        /// Toma y guarda la mascara del usuario seleccionado, indica cuantas huellas tiene ya capturadas
        /// </summary>
        private void CaptarMascara()
        {
            try
            {
                // The mask is rebuilt from zero each time; adding the rows' values gives the
                // combined mask as long as each active row holds a different finger bit, for
                // example rows 2 and 8 give 10.
                Mascara = 0;
                string Error = "";
                DataTable dt = Ad.RegistroConsultado(out Error, "SELECT Mascara FROM usuarioshuellas WHERE NombreUsuario = '" + EscaparSql(App.SessionCurrentUser) + "' AND Estado = 'Activo';");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A non-numeric value throws here, so the mask is not pushed to the control by
                    // the call below.
                    Mascara += int.Parse(dt.Rows[i][0].ToString());
                }
                ExchangeData(false);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.CaptarMascara");
            }
        }

        /// <summary>
        /// Manda llamar las funciones y guarda los datos en la clase AppData
        /// </summary>        
        private void ExchangeData(bool read)
        {
            try
            {
                // With read true the window's mask and limit are copied into Data and Data.Update
                // is called; with false they are copied into the enrollment control, which is also
                // what the constructor's OnChange handler does.
                if (read)
                {
                    Data.EnrolledFingersMask = Mascara;
                    Data.MaxEnrollFingerCount = MaxCount;
                    Data.Update();
                }
                else
                {
                    Enroll_User.EnrolledFingerMask = Mascara;
                    Enroll_User.MaxEnrollFingerCount = MaxCount;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.ExchangeData");
            }
        }

        public void EnrollmentControl_OnEnroll(object Control, int Finger, DPFP.Template Template, ref DPFP.Gui.EventHandlerStatus Status)
        {
            try
            {
                // When Data does not accept the event, the control is told the enrollment failed
                // and nothing is saved.
                if (Data.IsEventHandlerSucceeds)
                {
                    string Error = "";
                    // Fingers are numbered from 1, so finger 1 uses template slot 0.
                    Data.Templates[Finger - 1] = Template;

                    // The new finger's bit is the difference between the control's mask and the
                    // stored one: old mask 2, new mask 10 gives 8, which is saved as this row's
                    // Mascara.
                    MascaraIndividual = Enroll_User.EnrolledFingerMask - Mascara;
                    Mascara = Enroll_User.EnrolledFingerMask;

                    byte[] SerializeFinger = new byte[0];
                    // The template is serialized into a byte array and stored in the Huella column
                    // as the text WM.SerializacionB64 returns.
                    Template.Serialize(ref SerializeFinger);
                    string MemoryStream = WM.SerializacionB64(SerializeFinger);
                    string Sql = "INSERT INTO usuarioshuellas (NombreUsuario, Mascara, Huella, Estado, UsuarioCreacion, FechaCreacion, UsuarioModificacion, FechaModificacion) VALUES('" + EscaparSql(App.SessionCurrentUser) + "', " + MascaraIndividual + ", '" + MemoryStream + "', 'Activo', '" + EscaparSql(App.SessionCurrentUser) + "', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + EscaparSql(App.SessionCurrentUser) + "', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "');";
                    Ad.RegistroModificado(out Error, Sql, "");
                    ExchangeData(true);
                    MostrarSnackBar("Huella Guardada Correctamente");
                    // After saving, the fingerprint table is synchronized at once if no load runs
                    // and the network lookup succeeds; otherwise the user is told and the row
                    // stays local until a later sync.
                    if (App.SessionCargandoDatos == "")
                    {
                        if (hayInternet())
                        {
                            string[] tablas = new string[] { "usuarioshuellas" };
                            clsSincronizar Sync = new clsSincronizar();
                            Sync.SincronizarDatos(out Error, tablas);
                        }
                        else
                        {
                            MostrarSnackBar("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intenterlo");
                        }
                    }
                    else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
                    
                }
                else
                    Status = DPFP.Gui.EventHandlerStatus.Failure;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.EnrollmentControl_OnEnroll");
            }
        }

        public void EnrollmentControl_OnDelete(object Control, int Finger, ref DPFP.Gui.EventHandlerStatus Status)
        {
            try
            {
                if (Data.IsEventHandlerSucceeds)
                {
                    string Error = "";
                    // Clearing the slot mirrors the deletion done in the control, again with
                    // fingers numbered from 1.
                    Data.Templates[Finger - 1] = null;

                    // The removed bit is old minus new: old mask 10 and new mask 2 give 8, and
                    // every active row of this user with Mascara 8 is marked "Eliminado" rather
                    // than deleted.
                    MascaraIndividual = Mascara - Enroll_User.EnrolledFingerMask;
                    Mascara = Enroll_User.EnrolledFingerMask;
                    string Sql = "UPDATE UsuariosHuellas SET Estado = 'Eliminado', FechaModificacion = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', UsuarioModificacion = '" + EscaparSql(App.SessionCurrentUser.ToString()) + "' WHERE NombreUsuario = '" + EscaparSql(App.SessionCurrentUser) + "' AND Mascara = " + MascaraIndividual + ";";
                    Ad.RegistroModificado(out Error, Sql, "");
                    ExchangeData(true);
                    if (App.SessionCargandoDatos == "")
                    {
                        if (hayInternet())
                        {
                            string[] tablas = new string[] { "usuarioshuellas" };
                            clsSincronizar Sync = new clsSincronizar();
                            Sync.SincronizarDatos(out Error, tablas);
                        }
                        else
                        {
                            MostrarSnackBar("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intenterlo");
                        }
                    }
                    else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
                }
                else
                    Status = DPFP.Gui.EventHandlerStatus.Failure;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.EnrollmentContro_OnDelete");
            }
        }

        /// <summary>
        /// The remaining enrollment events are accepted without any action.
        /// </summary>
        private void EnrollmentControl_OnCancelEnroll(object Control, string ReaderSerialNumber, int Finger)
        {
            return;
        }

        private void EnrollmentControl_OnReaderConnect(object Control, string ReaderSerialNumber, int Finger)
        {
            return;
        }

        private void EnrollmentControl_OnReaderDisconnect(object Control, string ReaderSerialNumber, int Finger)
        {
            return;
        }

        private void EnrollmentControl_OnStartEnroll(object Control, string ReaderSerialNumber, int Finger)
        {
            return;
        }

        private void EnrollmentControl_OnFingerRemove(object Control, string ReaderSerialNumber, int Finger)
        {
            return;
        }

        private void EnrollmentControl_OnFingerTouch(object Control, string ReaderSerialNumber, int Finger)
        {
            return;
        }

        private void EnrollmentControl_OnSampleQuality(object Control, string ReaderSerialNumber, int Finger, DPFP.Capture.CaptureFeedback CaptureFeedback)
        {
            return;
        }
        private void EnrollmentControl_OnComplete(object Control, string ReaderSerialNumber, int Finger)
        {
            return;
        }
        /// <summary>
        /// Enabling the enrollment form widens the panel to 480 so the fingerprint control fits,
        /// and disabling it narrows the panel back to 230.
        /// </summary>
        private void FormaEnroll_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (FormaEnroll.IsEnabled)
                    Grid_DockPanel.Width = 480;
                else
                    Grid_DockPanel.Width = 230;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.FormEnrroll_IsEnableChanged");
            }
        }
        #endregion
        /// <summary>
        /// Editar Formato seleccionado de impresion
        /// </summary>
        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The template file is built from the cut format. For example, "Ticket" opens
                // C:\Selvenix\PelviVan\impresiones\Ticket.txt with the shell.
                string rutaArchivo = string.Format(@"{0}\impresiones\{1}.txt", "C:\\Selvenix\\PelviVan", _FormatoImpresion);
                Process.Start(rutaArchivo);
            }
            catch (Exception ex)
            {
                // When the shell cannot open the template file, the user is told which format file
                // was not found.
                logger.Error(ex, "winMaster.btnEditarImpresion_Click");
                MostrarSnackBar("No se encontro el archivo: " + _FormatoImpresion);
            }
        }
        private void cmbFormatoImpresion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Keeps the static format in step with the combo so obtenerFormato returns the
                // user's choice.
                _Formato = cmbFormatoImpresion.SelectedItem.ToString();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.cmbFormatoImpresion_SelectionChanged");
            }
        }

        private void BtnSubirDatosArticulos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Downloads articles only when no load runs and the network lookup succeeds; the
                // button and bar are switched only in that branch, so the offline branch leaves
                // them unchanged.
                if (App.SessionCargandoDatos == "")
                {
                    if (hayInternet()) /// Valida la conexión a internet, de ser positiva subira los ultimos documentos locales creados y descargará todas las actualizaciones de articulos y clientes antes de mostrar el listad
                    {
                        verBoton = false;
                        verProgreso = true;
                        valorProgreso = 0;
                        clsSincronizar Sync = new clsSincronizar();
                        // The download runs synchronously on the UI thread, and the bar is hidden
                        // again when it returns.
                        Sync.DescargarArticulos();
                        verBoton = true;
                        verProgreso = false;
                        valorProgreso = 100;
                        MostrarSnackBar("Sincronizacion Terminada Correctamente.");
                    }
                    else
                    {
                        MostrarSnackBar("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intenterlo");
                    }
                }
                else
                    MostrarSnackBar(App.SessionCargandoDatos + "... espere unos segundos.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.BtnSubirDatosArticulos_Click");
            }
        }
        /// <summary>
        /// Bajar Clientes y clientes Direccion
        /// </summary>
        private void BtnSubirDatosClientes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.SessionCargandoDatos == "")
                {
                    if (hayInternet()) /// Valida la conexión a internet, de ser positiva subira los ultimos documentos locales creados y descargará todas las actualizaciones de articulos y clientes antes de mostrar el listad
                    {
                        verBoton = false;
                        verProgreso = true;
                        valorProgreso = 0;
                        string Error = "";
                        // Client-related tables are synchronized together: clients, their
                        // addresses and client fingerprints.
                        string[] Tablas = new string[] { "Clientes", "ClientesDireccion", "clienteshuellas" };
                        clsSincronizar Sync = new clsSincronizar();
                        Sync.SincronizarDatos(out Error, Tablas);
                        MostrarSnackBar("Sincronizacion Terminada Correctamente.");
                        verBoton = true;
                        verProgreso = false;
                        valorProgreso = 100;
                    }
                    else
                    {
                        MostrarSnackBar("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intenterlo");
                    }
                }
                else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.BtnSubirDatosClientes_Click");
            }
        }

        /// <summary>
        /// Actualizacion historica de articulos
        /// </summary>
        private async void SyncHistorico_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The articles, their taxes and series are deleted before the sync, only when the
                // sync can run: no other load running and internet reachable.
                if (App.SessionCargandoDatos == "" && hayInternet())
                {
                    ad.RegistroModificado("DELETE FROM [Tabla]articulos","","");
                    ad.RegistroModificado("DELETE FROM [Tabla]articulosimpuestos", "", "");
                    ad.RegistroModificado("DELETE FROM [Tabla]series", "", "");
                }
                // The sync is requested in every case; SincronizarDatos checks the load flag and
                // the connection again and reports either condition to the user.
                await SincronizarDatos();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.SyncHistorico_Click");
            }
        }

        private void tabDocumentos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged bubbles from combos and lists inside the tab contents, so only
                // events raised by tabDocumentos itself are handled.
                if (e.OriginalSource == tabDocumentos)
                {
                    // While ucCobro reports a charge in progress, a switch to another tab is
                    // undone by restoring the saved index; that assignment raises this handler
                    // again, which now matches _TabItemIndex and is accepted.
                    if (tabDocumentos.SelectedIndex != _TabItemIndex && ucCobro.ObtenerStatusCobro())
                    {
                        e.Handled = true;
                        tabDocumentos.SelectedIndex = _TabItemIndex;
                        MessageBox.Show("No puedes cambiar de documento si estas cobrando.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    else
                        _TabItemIndex = tabDocumentos.SelectedIndex;
                }
                    
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.tabDocumentos_SelectionChanged");
            }
        }
        #region Seleccionar Logo
        private void btnSeleccionaLogo_Click(object sender, RoutedEventArgs e)
        {
            
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension 
            dlg.Filter = "PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg";
            // Only one PNG or JPG file can be chosen, and ShowDialog returns true only when the
            // user confirms a file.
            dlg.Multiselect = false;
            Nullable<bool> result = dlg.ShowDialog(this);
            if (result == true)
            {
                string Error;
                // The chosen image is copied through WM.CopiarLogo under its own file name, and
                // the error text it returns is shown in the snackbar.
                WM.CopiarLogo(out Error, dlg.FileName, System.IO.Path.GetFileName(dlg.FileName));
                MostrarSnackBar(Error);
            }
        }
        #endregion
        /// <summary>
        /// Descargar todas las imagenes de los archivos articulos
        /// </summary>
        private void BtnDescargarImagenes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the other download buttons, this one does not check SessionCargandoDatos
                // before downloading the article images.
                if (hayInternet()) /// Valida la conexión a internet, de ser positiva subira los ultimos documentos locales creados y descargará todas las actualizaciones de articulos y clientes antes de mostrar el listad
                {
                    verBoton = false;
                    verProgreso = true;
                    valorProgreso = 0;
                    WM.DescargarImagenesArticulos();
                    verBoton = true;
                    verProgreso = false;
                    valorProgreso = 100;
                    MostrarSnackBar("Sincronizacion Terminada Correctamente.");
                }
                else
                {
                    MostrarSnackBar("No se encuentra conectado a internet, comprobar que se tenga conexión y vuelva a intenterlo");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.BtnDescargarImagenes_Click");
            }
        }

        /// <summary>
        /// Regresar a la ventana de InicioSesion
        /// </summary>
        private async void Empresa_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.SessionCargandoDatos == "")
                {
                    ///Verificar si existen ventas abiertas y cancelar el evento de cerrar ventana
                    if (WM.ExistenVentasEnCaptura())
                    {
                        /// Pedir el permiso de dejar la venta en espera por el usuario
                        await tienePermiso("Las ventas pendientes se abrirán la próxima vez que inicies sesión.", "VentasCancelar");
                        if (App.SessionBotonDialogo == "Cancelar")
                            return;
                    }
                    // Same flow as Sesion_Click, but the default company is reset before pending
                    // sales are put on hold and the login window is shown.
                    WM.InicializarEmpresaDefault();
                    WM.PonerVentasEnEspera();
                    winInicioSesion winInicioSesion = new winInicioSesion();
                    winInicioSesion.Show();
                    this.Close();
                }
                else MessageBox.Show(App.SessionCargandoDatos + "... espere unos segundos.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.Sesion_Click");
            }
        }

        private void txtTiempoEsperaImpresionPDF_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Saved on every text change, including each keystroke and the value restored by
                // ConfiguracionesPredeterminadas; the third argument is the setting's description.
                Ad.GuardarenConfiguraciones("TiempoEsperaImpresionPDF", txtTiempoEsperaImpresionPDF.Text, "Espera en milisegundos para cerrar la ventana de pdf al mandar imprimir un documento");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "winMaster.txtTiempoEsperaImpresionPDF_TextChanged");
            }
        }
    }
}
