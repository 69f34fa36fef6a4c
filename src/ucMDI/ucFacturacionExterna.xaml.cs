/*
 * Pages through a document listing chosen in FiltroCombo and acts on the one selected row. Every
 * navigation control changes Pagina, LimitePagina or NombreListado and then calls LlenarListado,
 * which refills the grid and also replaces NoPaginas, so the later bounds checks use the count
 * from the last load. Rows of the "Ticket", "Factura" and "Devolucion" listings open a data-entry
 * dialog. Rows of any other listing open a PDF or, after a permission check, are cancelled. Each
 * action reads the Serie and IdDocumento columns of the selected row and reloads the listing
 * afterward.
 */
using PelviVan.clsSelvenix;
using PelviVan.ucPopups;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelviVan.models;
using MaterialDesignThemes.Wpf;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Interaction logic for ucFacturacionExterna.xaml
    /// </summary>
    public partial class ucFacturacionExterna : UserControl
    {
        private models.ConfiguracionModel Config = new models.ConfiguracionModel();
        private clsSelvenix.clsAccesoDatos AD = new clsSelvenix.clsAccesoDatos();

        private clsSelvenix.clsAccesoDatosExterno ADE = new clsSelvenix.clsAccesoDatosExterno();
        private clsSelvenix.clsTimbradoArcos TA = new clsSelvenix.clsTimbradoArcos();
        private DataTable Tabla = new DataTable();
        private clsSelvenix.clsWpfModelo WM = new clsSelvenix.clsWpfModelo();

        /// <summary>
        /// Pagina is 1-based. NoPaginas is overwritten by every LlenarListado call through its out
        /// parameter.
        /// </summary>
        private int Pagina = 1;
        private int LimitePagina = 250;
        private int NoPaginas = 1;
        /// <summary>
        /// Holds the message from the last TA call. An empty string means the call succeeded.
        /// </summary>
        private string Error = "";

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// While this is true, txtNumPag_TextChanged and cmbLimitePag_SelectionChanged ignore
        /// events, including those raised by InitializeComponent.
        /// </summary>
        private bool EstaIniciando = true;
        /// <summary>
        /// Combo text of the current listing. It picks which rows are loaded and whether the action
        /// buttons open the entry dialog, a PDF or a cancellation.
        /// </summary>
        private string NombreListado = "Ticket";

        public ucFacturacionExterna()
        {
            InitializeComponent();
            String Carpeta = "C:\\Selvenix\\PelviVan\\Facturas\\comprimidos";
            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(Carpeta)) Directory.CreateDirectory(Carpeta);

            // Convert.ToInt16 and the grid's number and date display on this thread use es-MX
            // formatting.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");

            // The flag must be cleared before SelectedIndex is set, so the selection handler loads
            // the first page and later page-box edits are honoured.
            EstaIniciando = false;
            FiltroCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the page number and page count, then binds the table's DefaultView. Writing
        /// txtNumPag.Text raises txtNumPag_TextChanged only when the text actually changes. That
        /// reloads the same page once, and the second write leaves the text unchanged.
        /// </summary>
        private void CargarListado(DataTable DatosListado)
        {
            try
            {
                txtNumPag.Text = Pagina.ToString();
                lbDivPag.Content = NoPaginas;
                gridListado.ItemsSource = DatosListado.DefaultView;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("No se puede cargar la lista, revise las configuraciones. " + Ex.Message);
                logger.Error(Ex, "Error CargarListado " + NombreListado);
            }
        }

        private void LlenarListado()
        {
            // Passes the listing name, search text, page and page size. The out parameters replace
            // Error and NoPaginas before anything is shown.
            Tabla = TA.Listado(out Error, out NoPaginas, NombreListado, txtBuscarElemento.Text, Pagina, LimitePagina);
            // On an error the grid keeps its previous rows. The popup is not awaited, so this
            // method returns while the popup is still open.
            if (Error == "") CargarListado(Tabla);
            else
            {
                ucPopupAviso Popup = new ucPopupAviso(Error);
                var result = DialogHost.Show(Popup, "RootDialog");
            }
        }

        #region BTN's

        private async void Configuracion_Click(object sender, RoutedEventArgs e)
        {
            var view = new ucConfiguracionExterno();
            //show the dialog
            var result = await DialogHost.Show(view, "RootDialog");
        }

        private async void Querys_Click(object sender, RoutedEventArgs e)
        {
            var view = new ucConfigurarBusquedasFacturacion();
            //show the dialog
            var result = await DialogHost.Show(view, "RootDialog");
        }

        #endregion BTN's

        #region Controles de Navegacion

        private void FiltroCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If nothing is selected, itemSeleccionado is null, the Content access throws inside
            // the try, and NombreListado keeps its previous value.
            ComboBoxItem itemSeleccionado = (ComboBoxItem)FiltroCombo.SelectedItem;
            try
            {
                if (itemSeleccionado.Content != null) NombreListado = itemSeleccionado.Content.ToString();
            }
            catch { }
            // A different listing has its own page count, so it always starts on page 1.
            Pagina = 1;
            LlenarListado();
        }

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            Pagina = 1;
            LlenarListado();
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EstaIniciando == false)
            {
                try
                {
                    // Pagina is set to 1 first, so text that is not a short number loads page 1.
                    // For example, "" or "abc" both give page 1.
                    Pagina = 1;
                    Pagina = Convert.ToInt16(txtNumPag.Text);
                }
                catch { }
                // An out-of-range number is kept in Pagina, but nothing is loaded and the grid
                // still shows the previous page.
                if (Pagina < 1 || Pagina > NoPaginas) return;
                LlenarListado();
            }
        }

        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EstaIniciando == false)
            {
                ComboBoxItem Item = (ComboBoxItem)cmbLimitePag.SelectedItem;
                try
                {
                    String Temp = Item.Content.ToString();
                    // Pagina is not reset here, so the same page number is requested with the new
                    // size.
                    LimitePagina = Convert.ToInt16(Temp);
                    LlenarListado();
                }
                catch { }
            }
        }

        /// <summary>
        /// NoPaginas comes from the last load, so the button does nothing on the last page.
        /// </summary>
        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            if (Pagina < NoPaginas)
            {
                Pagina++;
                LlenarListado();
            }
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            if (Pagina > 1)
            {
                Pagina--;
                LlenarListado();
            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            Pagina = NoPaginas;
            LlenarListado();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            Pagina = 1;
            LlenarListado();
        }

        #endregion Controles de Navegacion

        #region Acciones de los archivos

        /// <summary>
        /// The print button, Button_Click and a grid double-click all use the same routing on
        /// NombreListado.
        /// </summary>
        private void ImprimirFactura_Click(object sender, RoutedEventArgs e)
        {
            if (NombreListado == "Ticket" || NombreListado == "Factura" || NombreListado == "Devolucion") enviarFacturacion();
            else abrirPDF();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (NombreListado == "Ticket" || NombreListado == "Factura" || NombreListado == "Devolucion") enviarFacturacion();
            else abrirPDF();
        }

        /// <summary>
        /// Opens ucDatosFacturacion for the selected row and reloads the listing once the dialog
        /// closes, whatever its result. Missing Serie or IdDocumento columns throw and are
        /// reported.
        /// </summary>
        private async void enviarFacturacion()
        {
            // Exactly one selected row is required. Zero rows and several rows each get their own
            // message.
            if (gridListado.SelectedItems.Count == 1)
            {
                try
                {
                    DataRowView registro = (DataRowView)gridListado.SelectedItem;
                    String SerieRegistro = registro["Serie"].ToString();
                    String IdRegistro = registro["IdDocumento"].ToString();

                    var view = new ucDatosFacturacion(SerieRegistro, IdRegistro, NombreListado);
                    //show the dialog
                    var result = await DialogHost.Show(view, "RootDialog");

                    LlenarListado();
                }
                catch (Exception Ex)
                {
                    MessageBox.Show("Revisa que existan los campos: [Serie],[IdDocumento] - " + Ex.Message);
                }
            }
            else if (gridListado.SelectedItems.Count == 0)
            {
                MessageBox.Show("Se debe seleccionar un registro para poder acceder al formulario");
            }
            else if (gridListado.SelectedItems.Count > 1)
            {
                MessageBox.Show("No se puede seleccionar mas de un registro");
            }
        }

        private void gridListado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (NombreListado == "Ticket" || NombreListado == "Factura" || NombreListado == "Devolucion") enviarFacturacion();
            else abrirPDF();
        }

        /// <summary>
        /// Runs synchronously. The listing is reloaded only when TA.abrirPDF leaves Error empty.
        /// </summary>
        private void abrirPDF()
        {
            if (gridListado.SelectedItems.Count == 1)
            {
                try
                {
                    DataRowView registro = (DataRowView)gridListado.SelectedItem;
                    String SerieRegistro = registro["Serie"].ToString();
                    String IdRegistro = registro["IdDocumento"].ToString();

                    TA.abrirPDF(out Error, SerieRegistro, IdRegistro, NombreListado);
                    if (Error != "") MessageBox.Show(Error);
                    else LlenarListado();
                }
                catch
                {
                    MessageBox.Show("Revisa que existan los campos: [Serie],[IdDocumento]");
                }
            }
            else if (gridListado.SelectedItems.Count == 0)
            {
                MessageBox.Show("Se debe seleccionar un registro para mostrar un CFDI");
            }
            else if (gridListado.SelectedItems.Count > 1)
            {
                MessageBox.Show("No se puede seleccionar mas de un registro");
            }
        }

        private void CancelarCFDI_Click(object sender, RoutedEventArgs e)
        {
            // Listings that open the entry dialog are refused here, so only the other listings
            // reach CancelarCFDI.
            if (NombreListado == "Ticket" || NombreListado == "Factura" || NombreListado == "Devolucion") MessageBox.Show("No se puede cancelar un documento que no esta timbrado.");
            else CancelarCFDI();
        }

        /// <summary>
        /// A row from the "Nota de Credito" listing is checked against the CreditosCancelar
        /// permission. Every other listing uses FacturasCancelar.
        /// </summary>
        private async void CancelarCFDI()
        {
            if (gridListado.SelectedItems.Count == 1)
            {
                try
                {
                    DataRowView registro = (DataRowView)gridListado.SelectedItem;
                    String SerieRegistro = registro["Serie"].ToString();
                    String IdRegistro = registro["IdDocumento"].ToString();

                    String NombrePermiso = "FacturasCancelar";
                    if (NombreListado == "Nota de Credito") NombrePermiso = "CreditosCancelar";

                    // tienePermiso sets App.SessionBotonDialogo either directly or through the
                    // authorization popup. Only after that awaited call does the shared value
                    // decide whether TA.cancelacfdi runs.
                    await tienePermiso(SerieRegistro + IdRegistro + " - Este folio se cancelará.", NombrePermiso);
                    if (App.SessionBotonDialogo == "Aceptar")
                    {
                        TA.cancelacfdi(out Error, SerieRegistro, IdRegistro, NombreListado);
                        if (Error != "") MessageBox.Show(Error);
                        else LlenarListado();
                    }
                }
                catch
                {
                   MessageBox.Show("Revisa que existan los campos: [Serie],[IdDocumento]");
                }
            }
            else if (gridListado.SelectedItems.Count == 0)
            {
                MessageBox.Show("Se debe seleccionar un registro para poder cancelar un CFDI");
            }
            else if (gridListado.SelectedItems.Count > 1)
            {
                MessageBox.Show("No se puede seleccionar mas de un registro");
            }
        }

        /// <summary>
        /// When WM.tienePermiso returns true, the shared result is set to "Aceptar" with no dialog.
        /// Otherwise ucUsuarioAutorizacion is shown in the DialogHost around this control and
        /// awaited, and the caller reads App.SessionBotonDialogo afterward.
        /// </summary>
        private async System.Threading.Tasks.Task tienePermiso(String Mensaje, String NombrePermiso, Boolean AutenticacionObligatoria = false, String ValorPermitido = "1", String ValorNoPermitido = "")
        {
            if (!WM.tienePermiso(NombrePermiso, ValorPermitido, ValorNoPermitido))
            {
                ucUsuarioAutorizacion Popup = new ucUsuarioAutorizacion(Mensaje, NombrePermiso, AutenticacionObligatoria, ValorPermitido, ValorNoPermitido);
                await MaterialDesignThemes.Wpf.DialogHostEx.ShowDialog(this, Popup);
            }
            else App.SessionBotonDialogo = "Aceptar";
        }

        #endregion Acciones de los archivos
    }
}
