/*
 * Lists the database's tables from INFORMATION_SCHEMA, or the result of SQL typed in the search
 * box, one page at a time with OFFSET and FETCH. LlenarListado runs each query twice: once in full
 * to count the rows for lbDivPag, then with the paging clause for the current page. Text
 * containing UPDATE, INSERT INTO or DELETE is run as a change instead. The paging buttons only
 * write txtNumPag.Text, and its TextChanged handler does the loading. When the control gets focus
 * it reads label-print settings into static fields that other code reads through the public static
 * getters.
 */
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using PelviVan.models;
using PelviVan.ucPopups;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Interaction logic for ucListadoBD.xaml
    /// </summary>
    public partial class ucListadoBD : UserControl
    {
        private DataTable bdAuxiliar = new DataTable();
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These static fields are shared by every instance. They are set by Configuraciones and
        /// stay empty until the control first gets focus.
        /// </summary>
        private static String _ModoImpresion = "";
        private static String _CantidadEtiquetas = "";
        private static String _FormatoImpresion = "";
        private static String _nombreImpresora = "";
        /// <summary>
        /// Holds one row per selected grid item: the first three column values, then the value of
        /// the column found by gridListadoBD_SelectionChanged, or of column 0 when none is found.
        /// </summary>
        private String[,] ElementosSeleccionados;
        private Boolean hayPrecio = true;
        private String InstruccionTablaSeleccionada;

        /// <summary>
        /// Paging values are kept as strings. OffSet is recomputed from Pagina and LimitePagina on
        /// every query.
        /// </summary>
        private String Pagina = "1", LimitePagina = "250", OffSet = "0";

        /// <summary>
        /// Stays false during construction, so the handlers for the page box and the page-size
        /// combo do not load anything then.
        /// </summary>
        private Boolean inicio = false;

        public ucListadoBD()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");
            InitializeComponent();
            // Empty search text loads the list of tables.
            LlenarListado();
            inicio = true;
        }

        /// <summary>
        /// Reads three print settings, each with a default, and mirrors them into the static
        /// fields. Any message in MensajeInterno is ignored.
        /// </summary>
        private void Configuraciones()
        {
            string MensajeInterno;
            clsAccesoDatosGeneral AD = new clsAccesoDatosGeneral();
            AD.DireccionBD = "C:\\Selvenix\\PelviVan";
            AD.Aplicacion = "WPF";

            txtFormatoImpresion.Text = AD.DatoConfiguracion(out MensajeInterno, "FormatoImpresionCodigos", "codigos0001");
            cmbModoImpresion.Text = AD.DatoConfiguracion(out MensajeInterno, "ModoImpresionCodigos", "EcLine");
            cmbCantidadEtiquetas.Text = AD.DatoConfiguracion(out MensajeInterno, "CantidadEtiquetasCodigos", "1");

            _FormatoImpresion = txtFormatoImpresion.Text;
            _ModoImpresion = cmbModoImpresion.Text;
            _CantidadEtiquetas = cmbCantidadEtiquetas.Text;
            App.SessionNombreVentana = "ListadoBD";
            _nombreImpresora = AD.DatoConfiguracion(out MensajeInterno, "ImpresoraEtiquetas", "Etiquetas");
            // The first open window is cast to winMaster. If that window is another type, or no
            // window is open, the exception is swallowed and the printer name stays only in
            // _nombreImpresora.
            try
            {
                ((winMaster)System.Windows.Application.Current.Windows[0]).cmbImpresoras.Text = _nombreImpresora;
            }
            catch { }
        }

        public static String obtenerFormatoImpresion()
        {
            return _FormatoImpresion;
        }

        public static String obtenerModoImpresion()
        {
            return _ModoImpresion;
        }

        public static String obtenerCantidadEtiquetas()
        {
            return _CantidadEtiquetas;
        }

        private void LlenarListado(string TextoBusqueda = "")
        {
            clsAccesoDatos AD = new clsAccesoDatos();
            // Contains is case-sensitive, so "update " in lower case goes down the query path
            // instead. A null result from RegistroModificado is reported as a failure.
            if (TextoBusqueda.Contains("UPDATE ") || TextoBusqueda.Contains("INSERT INTO ") || TextoBusqueda.Contains("DELETE"))
            {
                if (AD.RegistroModificado(TextoBusqueda) == null) MessageBox.Show("Hubo algun problema"); else MessageBox.Show("Terminado.");
            }
            else
            {
                String MensajeError;
                DataTable DatosListado = new DataTable();
                if (Pagina == "") Pagina = "1";
                // For example, Pagina "3" and LimitePagina "250" give OffSet 500.
                OffSet = Convert.ToString((Convert.ToInt32(Pagina) - 1) * Convert.ToInt32(LimitePagina));
                String Limite = " OFFSET " + OffSet + " ROWS FETCH NEXT " + LimitePagina + " ROWS ONLY";

                if (TextoBusqueda == "") TextoBusqueda = "SELECT * FROM INFORMATION_SCHEMA.TABLES ORDER BY table_name";
                // The paging clause needs ORDER BY, so queries without it are refused before
                // anything runs.
                if (TextoBusqueda.Contains("ORDER BY") == false)
                {
                    MessageBox.Show("Falta ORDER BY");
                }
                else
                {
                    DatosListado = AD.RegistroConsultado(out MensajeError, TextoBusqueda);
                    if (MensajeError != "")
                    {
                        MessageBox.Show(MensajeError);
                    }
                    else
                    {
                        double RegistrosTotales = DatosListado.Rows.Count;
                        // Pages = floor(rows / page size) + 1. For example, 260 rows at 250 give
                        // 2, 500 rows give 3, and 0 rows give 1.
                        lbDivPag.Content = Convert.ToString(Convert.ToInt16(Math.Floor(RegistrosTotales / Convert.ToDouble(LimitePagina)) + 1));

                        DatosListado = AD.RegistroConsultado(out MensajeError, TextoBusqueda + Limite);
                        if (MensajeError == "" && DatosListado != null)
                        {
                            // bdAuxiliar keeps the page on display so that the selection handler
                            // can look up its columns.
                            bdAuxiliar = DatosListado;
                            gridBD.ItemsSource = DatosListado.DefaultView;
                        }
                        else
                        {
                            logger.Error("Problemas filtrando {0}, filtros {1}, campos {2}", TextoBusqueda, "", "");
                            MessageBox.Show("No se puede cargar la lista, revise las configuraciones. ");
                        }
                    }
                }
            }
        }

        #region BTN's

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            LlenarListado(txtBuscarElemento.Text);
            // Clamps the page box to the new page count. Writing the box reloads through
            // txtNumPag_TextChanged.
            if (Pagina != "" && Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
            }
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var view = new ucConfiguracionListados("Articulos");
            //show the dialog
            var result = await DialogHost.Show(view, "RootDialog");
            // Reloads with no search text, which shows the table list again.
            LlenarListado();
        }

        private void btnEditarFormatoImpresion_Click(object sender, RoutedEventArgs e)
        {
        }
        private void Button_Imprimir(object sender, RoutedEventArgs e)
        {
        }

        #endregion BTN's

        #region selecciones

        private void gridListadoBD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilt on every selection change and sized to the current number of selected items.
            ElementosSeleccionados = new string[gridBD.SelectedItems.Count, 4];
            int IndiceColumnaPrecio = -1;
            for (int j = 0; j < bdAuxiliar.Columns.Count; j++)
            {
                // Matches the first column whose name contains "table_name", compared
                // case-sensitively.
                if (bdAuxiliar.Columns[j].ColumnName.Contains("table_name"))
                {
                    IndiceColumnaPrecio = j;
                    break;
                }
            }
            hayPrecio = IndiceColumnaPrecio == -1 ? false : true;
            for (int i = 0; i < gridBD.SelectedItems.Count; i++)
            {
                DataRowView registroColumnas = (DataRowView)gridBD.SelectedItems[i];
                String precioArray;
                String NombreTabla = Convert.ToString(registroColumnas.Row.ItemArray[0]);
                // A query of fewer than three columns leaves the missing ones empty.
                String CatalogoTabla = registroColumnas.Row.ItemArray.Length > 1 ? Convert.ToString(registroColumnas.Row.ItemArray[1]) : "";
                String TablaOriginal = registroColumnas.Row.ItemArray.Length > 2 ? Convert.ToString(registroColumnas.Row.ItemArray[2]) : "";
                // When no matching column exists, column 0 is used instead.
                precioArray = Convert.ToString(registroColumnas.Row.ItemArray[hayPrecio ? IndiceColumnaPrecio : 0]);
                ElementosSeleccionados[i, 0] = NombreTabla;
                ElementosSeleccionados[i, 1] = CatalogoTabla;
                ElementosSeleccionados[i, 2] = TablaOriginal;
                ElementosSeleccionados[i, 3] = precioArray;
                // Rebuilt for each selected item, so the last one wins. With no selection it keeps
                // its previous value. Every "E0001" in the third column's value becomes "[Tabla]".
                // The constant Fila column gives the query the ORDER BY that LlenarListado
                // requires.
                InstruccionTablaSeleccionada = "SELECT 0 Fila,* FROM "+ TablaOriginal.Replace("E0001", "[Tabla]") + " ORDER BY Fila DESC";
            }
        }

        private void txtFormatoImpresion_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void cmbModoImpresion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cmbCantidadEtiquetas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        #endregion selecciones

        /// <summary>
        /// GotFocus bubbles up from child controls, so the settings are read again whenever any
        /// child gets focus.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            Configuraciones();
        }

        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inicio)
            {
                ComboBoxItem tipoPago = (ComboBoxItem)cmbLimitePag.SelectedItem;
                // The new size is applied to the current search text. The page is then clamped to
                // the new page count.
                LimitePagina = tipoPago.Content.ToString();
                LlenarListado(txtBuscarElemento.Text);
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inicio)
            {
                // An empty box, or one that holds no page number, keeps the last page.
                if (!short.TryParse(txtNumPag.Text, out short Numero) || Numero < 1) return;
                // Only a page number of at least 1 gets here, and it is kept as text.
                Pagina = txtNumPag.Text;
                LlenarListado(txtBuscarElemento.Text);
                // A page past the count is replaced by the last page, and that write triggers
                // another load.
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            // Only the box is written. Its TextChanged handler performs the load.
            if (Convert.ToInt16(Pagina) < Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) + 1);
            }
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt16(Pagina) > 1)
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) - 1);
            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the count shown in lbDivPag by writing the page box.
            txtNumPag.Text = lbDivPag.Content.ToString();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            txtNumPag.Text = "1";
        }

        private void gridBD_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The query is also placed in the search box, so later paging and page-size changes
            // rerun it.
            txtBuscarElemento.Text = InstruccionTablaSeleccionada;
            LlenarListado(InstruccionTablaSeleccionada);
        }
    }
}
