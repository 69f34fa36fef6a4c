/*
 * Shows a paged, searchable grid of articles and sends the selected rows to label-printing
 * dialogs. LlenarListado fetches one page for the search text, Pagina and LimitePagina, storing
 * the rows in Tabla and the page count in NoPaginas; every search, paging and reload handler goes
 * through it, and CargarListado binds the result. A selection change copies code, description,
 * stock and price into ElementosSeleccionados, which ImprimirEtiquetas hands to the print popup.
 * Print settings are read from the configuration store whenever the control gains focus, written
 * back when their boxes change, and kept in static fields that the obtener accessors expose.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Data;
using System.Diagnostics;
using MaterialDesignThemes.Wpf;

using NLog;

using PelviVan.models;
using PelviVan.controllers;
using PelviVan.ucPopups;


namespace PelviVan.ucMDI
{
    /// <summary>
    /// Interaction logic for ucListadoArticulos.xaml
    /// </summary>
    public partial class ucListadoArticulos : UserControl
    {
        // declaracion del logger
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the page last loaded; the selection handler searches its columns for the price, so
        /// it must describe the same rows the grid shows.
        /// </summary>
        System.Data.DataTable Tabla = new System.Data.DataTable();
        clsArticulo TA = new clsArticulo();
        /// <summary>
        /// One row per selected grid item, with slots 0 to 3 holding code, description, stock and
        /// price; null until the first selection change.
        /// </summary>
        private string[,] ElementosSeleccionados;
        /// <summary>
        /// Recomputed on every selection change; false when no column name in Tabla contains
        /// Precio.
        /// </summary>
        bool hayPrecio = true;
        // datos del listado
        private int Pagina = 1;
        /// <summary>
        /// Rows per page sent to the listing call; replaced by the page-size combo.
        /// </summary>
        private int LimitePagina = 25;
        /// <summary>
        /// Page count from the last load; the next, typed-page and last-page handlers use it as the
        /// upper bound for Pagina.
        /// </summary>
        private int NoPaginas = 1;
        private string Error = "";
        // ConfiguracionModel
        private ConfiguracionModel Configuracion;
        /// <summary>
        /// While true, the page box and page-size handlers return at once, so change events raised
        /// during InitializeComponent do not trigger a load.
        /// </summary>
        private bool EstaIniciando = true;
        private string NombreListado = "Articulos";
        /// <summary>
        /// Static, so all instances share one set of print settings, and the accessors return
        /// whatever any instance loaded or edited last.
        /// </summary>
        private static string _ModoImpresion = "";
        private static string _CantidadEtiquetas = "";
        private static string _FormatoImpresion = "";
        private static string _nombreImpresora = "";

        public ucListadoArticulos()
        {
            // Sets the UI thread's culture before the controls are built, which governs how
            // numbers and dates are formatted and parsed on that thread.
            System.Threading.Thread.CurrentThread.CurrentCulture =
                    new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                new System.Globalization.CultureInfo("es-MX");

            InitializeComponent();
            Configuracion = new ConfiguracionModel();
            // para que ya haga los cambios de la pagina
            EstaIniciando = false;
            LlenarListado();
        }

        /// <summary>
        /// Ctrl+O opens the print-from-document dialog, Ctrl+P and F8 print the selected rows, and
        /// F5 reloads the current page. Because the handler is async void, the catch keeps dialog
        /// failures from reaching the dispatcher; they are only logged.
        /// </summary>
        private async void Comando_KeyPress(object sender, KeyEventArgs e)
        {
            try
            {
                // si se presiona la tecla de control
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    switch (e.Key)
                    {
                        case Key.O:
                            // Passes the label count shown in the combo right now, not the stored
                            // static value.
                            ucImprimirEtiquetasDocumento EtiquetasDocumento = new ucImprimirEtiquetasDocumento(_nombreImpresora,cmbCantidadEtiquetas.Text);
                            await DialogHost.Show(EtiquetasDocumento, "RootDialog");
                            break;
                        case Key.P:
                            await ImprimirEtiquetas();
                            break;
                    }
                }
                else if (e.Key == Key.F8)
                { // f8 imprimir etiquetas
                    await ImprimirEtiquetas();
                }
                else if (e.Key == Key.F5)
                { // actualizar lista
                    LlenarListado();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucListadoArticulos.Comando_KeyPress");
            }
        }

        /// <summary>
        /// Reads the format, mode, label count and label printer from the configuration store,
        /// shows the first three in their boxes, copies them into the statics and sets the active
        /// session window name. Setting txtFormatoImpresion.Text raises its TextChanged handler,
        /// which writes the same value back to the store.
        /// </summary>
        private void Configuraciones()
        {
            String Error;
            
            clsSelvenix.clsAccesoDatosGeneral ADGeneral = new clsSelvenix.clsAccesoDatosGeneral();
            ADGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
            ADGeneral.Aplicacion = "WPF";

            this.txtFormatoImpresion.Text = ADGeneral.DatoConfiguracion(
                                           out Error,
                                           "FormatoImpresionCodigos",
                                           "codigos0001");

            this.cmbModoImpresion.Text = ADGeneral.DatoConfiguracion(
                                           out Error,
                                           "ModoImpresionCodigos",
                                           "EcLine");

            this.cmbCantidadEtiquetas.Text = ADGeneral.DatoConfiguracion(
                                           out Error,
                                           "CantidadEtiquetasCodigos",
                                           "1");

            _FormatoImpresion = this.txtFormatoImpresion.Text;
            _ModoImpresion = this.cmbModoImpresion.Text;
            _CantidadEtiquetas = this.cmbCantidadEtiquetas.Text;

            App.SessionNombreVentana = "ListadoArticulos";

            _nombreImpresora= ADGeneral.DatoConfiguracion(out Error,
                                           "ImpresoraEtiquetas",
                                           "Etiquetas");

            // Puts the printer name into the printer combo of the application's first window; if
            // that window is not a winMaster, the exception is swallowed and nothing else changes.
            try
            {
                ((winMaster)Application.Current.Windows[0]).cmbImpresoras.Text = _nombreImpresora;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Static accessors let other code read the current print settings without a reference to
        /// this control; they return empty strings until some instance has loaded or edited them.
        /// </summary>
        public static string obtenerFormatoImpresion()
        {
            return _FormatoImpresion;
        }

        public static string obtenerModoImpresion()
        {
            return _ModoImpresion;
        }

        public static string obtenerCantidadEtiquetas()
        {
            return _CantidadEtiquetas;
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a single-quoted SQL literal, for
        /// example it's becomes it''s; null passes through as null.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Replaces Tabla and NoPaginas through out parameters. An empty Error means success and
        /// the rows are bound; otherwise the message appears in the root dialog host, and because
        /// Show is not awaited the method returns while the popup is still open.
        /// </summary>
        private void LlenarListado()
        {

            Tabla = TA.Listado(out Error, out NoPaginas, this.NombreListado, this.txtBuscarElemento.Text, this.Pagina, this.LimitePagina);

            if (Error == "")
                CargarListado(Tabla);
            else
            {
                ucPopupAviso AvisoError = new ucPopupAviso(Error, "");
                DialogHost.Show(AvisoError, "RootDialog");
            }

        }

        /// <summary>
        /// The page box and the page-count label are updated before the grid is rebound to the
        /// table's default view.
        /// </summary>
        private void CargarListado(DataTable DatosListado)
        {
            try
            {
                // actualizo los indicadores de la paginación
                this.txtNumPag.Text = this.Pagina.ToString();
                this.lbDivPag.Content = this.NoPaginas;

                gridListado.ItemsSource = DatosListado.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se puede cargar la lista, revise las configuraciones. " + ex.Message);
                logger.Error(ex, "Error CargarListado " + NombreListado);
            }
        }

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            // A new search starts at page 1, because the old page number may exceed the page count
            // of the new results.
            this.Pagina = 1;
            LlenarListado();
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // desplegar ventana para cambiar las columnas y el tipo de letra

            ucConfiguracionListados conf = new ucConfiguracionListados("Articulos");
            // The reload runs only after the settings dialog closes, so the chosen columns and
            // font take effect right away.
            await DialogHost.Show(conf, "RootDialog");

            // recargar el listado
            LlenarListado();
        }

        /// <summary>
        /// Opens the format file with its default associated program; for example, a format named X
        /// opens impresiones\X.txt under the data folder.
        /// </summary>
        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
            // abrir el fomrato de impresión 
            string ruta_txt = string.Format(
                "{0}\\impresiones\\{1}.txt",
                "C:\\Selvenix\\PelviVan",
                _FormatoImpresion);

            Process.Start(ruta_txt);
        }

        private async void Button_Imprimir(object sender, RoutedEventArgs e)
        {
            await ImprimirEtiquetas();
        }

        private async void Button_ImprimirDeDocumento(object sender, RoutedEventArgs e)
        {
            ucImprimirEtiquetasDocumento EtiquetasDocumento = new ucImprimirEtiquetasDocumento(_nombreImpresora, cmbCantidadEtiquetas.Text);
            await DialogHost.Show(EtiquetasDocumento, "RootDialog");
        }

        /// <summary>
        /// The popup opens only when a selection exists. codigo_elemento keeps the marker code
        /// unless reading row 0, slot 1 succeeds, and that read throws when ElementosSeleccionados
        /// is null or has zero rows, as after deselecting everything.
        /// </summary>
        private async Task ImprimirEtiquetas()
        {
            string codigo_elemento = "code";
            try
            {
                // checar si se seleccionó al menos un elemento en el grid, 
                // si el código está vacio significa que no
                codigo_elemento = ElementosSeleccionados[0, 1];
            }
            catch { };

            if (ElementosSeleccionados != null && codigo_elemento != "code")
            {
                ucPopups.ucImprimirEtiquetas Imprimir =
                    new ucPopups.ucImprimirEtiquetas(ElementosSeleccionados,_nombreImpresora);
                await DialogHost.Show(Imprimir, "RootDialog");
            }
        }

        /// <summary>
        /// Rebuilds ElementosSeleccionados on every selection change, one row per selected item in
        /// selection order. Code, description and stock are taken by position from the first three
        /// table columns; the price comes from the first column whose name contains Precio. For
        /// example, with columns Codigo, Descripcion, Existencia and PrecioVenta, the price is
        /// column 3.
        /// </summary>
        private void gridListado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ElementosSeleccionados = new string[this.gridListado.SelectedItems.Count, 4];

            int col_precio = -1;
 
            // buscar si existe la columna 'Precio'
            for (int i = 0; i < this.Tabla.Columns.Count; i++)
            {
                if (this.Tabla.Columns[i].ColumnName.Contains("Precio"))
                {
                    col_precio = i;
                    break;
                }
            }

            hayPrecio = (col_precio == -1) ? false : true;

            for (int i = 0; i < this.gridListado.SelectedItems.Count; i++)
            {
                // The cast relies on the grid being bound to a DataView, as CargarListado does.
                DataRowView row_selected = (DataRowView)this.gridListado.SelectedItems[i];

                String codigo = Convert.ToString(row_selected.Row.ItemArray[0]);
                String descripcion = Convert.ToString(row_selected.Row.ItemArray[1]);
                String existencia = Convert.ToString(row_selected.Row.ItemArray[2]);
                // Without a price column, the boxed integer 0 becomes the string 0.
                String precio = Convert.ToString((hayPrecio) ? row_selected.Row.ItemArray[col_precio] : 0);

                this.ElementosSeleccionados[i, 0] = codigo;
                this.ElementosSeleccionados[i, 1] = descripcion;
                this.ElementosSeleccionados[i, 2] = existencia;
                this.ElementosSeleccionados[i, 3] = precio;

            }

        }

        /// <summary>
        /// Saves each edit of the format box to the configuration store, including edits made by
        /// Configuraciones; if the store call throws, the static is not updated and the error is
        /// swallowed.
        /// </summary>
        private void txtFormatoImpresion_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string Error;
                string valor = this.txtFormatoImpresion.Text;

                clsSelvenix.clsAccesoDatosGeneral ADGeneral = new clsSelvenix.clsAccesoDatosGeneral();
                ADGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                ADGeneral.Aplicacion = "WPF";

                ADGeneral.RegistroModificado(
                    out Error,
                    "UPDATE configuraciones SET Valor='" + EscaparSql(valor) + "' WHERE Dato='FormatoImpresionCodigos'",
                    "");
                _FormatoImpresion = valor;
            }
            catch
            { }
        }

        private void cmbModoImpresion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string Error;
                // If nothing is selected or the item is not a ComboBoxItem, item is null, the
                // catch swallows the resulting exception, and neither the store nor the static
                // changes.
                var item = (sender as ComboBox).SelectedItem as ComboBoxItem;
                string valor = item.Content as string;
                
                clsSelvenix.clsAccesoDatosGeneral ADGeneral = new clsSelvenix.clsAccesoDatosGeneral();
                ADGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                ADGeneral.Aplicacion = "WPF";

                ADGeneral.RegistroModificado(
                    out Error,
                    "UPDATE configuraciones SET Valor='" + EscaparSql(valor) + "' WHERE Dato='ModoImpresionCodigos'",
                    "");
                _ModoImpresion = valor;
            } catch { }
        }

        /// <summary>
        /// Follows the same pattern as the mode combo: it saves the label count, then updates the
        /// static only on success.
        /// </summary>
        private void cmbCantidadEtiquetas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string Error;
                var item = (sender as ComboBox).SelectedItem as ComboBoxItem;
                string valor = item.Content as string;

                clsSelvenix.clsAccesoDatosGeneral ADGeneral = new clsSelvenix.clsAccesoDatosGeneral();
                ADGeneral.DireccionBD = "C:\\Selvenix\\PelviVan";
                ADGeneral.Aplicacion = "WPF";

                ADGeneral.RegistroModificado(
                    out Error,
                    "UPDATE configuraciones SET Valor='" + EscaparSql(valor) + "' WHERE Dato='CantidadEtiquetasCodigos'",
                    "");
                _CantidadEtiquetas = valor;
            }
            catch { }
        }
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus is a routed event, so focus moving among child controls also rereads the
            // settings and rewrites the format value.
            Configuraciones();
        }
        #region Paginación
        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (EstaIniciando) return;
            try
            {
                // This is reset first, so text that doesn't parse, or that overflows Int16 (above
                // 32767), leaves the page at 1 without reloading, and the box as the user left it.
                Pagina = 1;
                Pagina = Convert.ToInt16(this.txtNumPag.Text);
            }
            catch
            {
                return;
            }
            // A parsed number outside 1..NoPaginas stays in Pagina without a load; for example,
            // typing 9 with 4 pages leaves Pagina at 9 while the grid keeps the old page.
            if (Pagina < 1 || Pagina > NoPaginas) return;
            else
                LlenarListado();
        }
        /// <summary>
        /// Pagina is kept as is, and the reload returns a fresh NoPaginas for the new size; an
        /// empty selection or non-numeric content is swallowed.
        /// </summary>
        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EstaIniciando) return;
            ComboBoxItem comboBoxItem = (ComboBoxItem)cmbLimitePag.SelectedItem;
            try
            {
                string limite = comboBoxItem.Content.ToString();
                LimitePagina = Convert.ToInt16(limite);
                LlenarListado();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Next and previous move one page within 1..NoPaginas and do nothing at either end.
        /// </summary>
        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            if (Pagina < NoPaginas)
            {
                Pagina = Pagina + 1;
                LlenarListado();
            }
        }
        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            if (Pagina > 1)
            {
                Pagina = Pagina - 1;
                LlenarListado();
            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the page count reported by the most recent load.
            Pagina = NoPaginas;
            LlenarListado();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            Pagina = 1;
            LlenarListado();
        }
        #endregion
    }
}
