/*
 * Shows a popup that lists the articles chosen for label printing, each with a label quantity,
 * beside a second grid of the series of those articles, and prints the labels on OK. The
 * constructor reads each article's quantity and its series through clsSelvenix.clsAccesoDatos and
 * keeps all series in SeriesArticulos. Checking series or editing a series quantity runs
 * CambioCantidad, which sets an article's quantity to the sum of its checked series. Aceptar reads
 * the realized cells of both grids, so it prints from the views as currently bound, including any
 * series filter typed in txtBuscarElemento.
 */
using PelviVan.controllers;
using PelviVan.ucMDI;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelviVan.ucPopups
{
    public partial class ucImprimirEtiquetas : UserControl
    {
        /// <summary>
        /// Filled by Aceptar with one row per label line sent (code, barcode, description, price,
        /// quantity).
        /// </summary>
        private string[,] ArticulosImprimir;
        /// <summary>
        /// Printer name passed on to every ImprimirEtiquetaArticulos call.
        /// </summary>
        private string _nombreImpresora;
        /// <summary>
        /// Holds every series found for every listed article; the search box always filters from
        /// this table, not from the view currently shown.
        /// </summary>
        private DataTable SeriesArticulos = new DataTable();

        /// <summary>
        /// Each row of ElementosSeleccionados is read as code, barcode, description and price, and
        /// the price must parse as a double.
        /// </summary>
        public ucImprimirEtiquetas(string[,] ElementosSeleccionados, string NombreImpresora)
        {
            clsSelvenix.clsAccesoDatos DatosConexion = new clsSelvenix.clsAccesoDatos();
            DatosConexion.DireccionBD = "C:\\Selvenix\\PelviVan";
            DatosConexion.Aplicacion = "WPF";
            DatosConexion.Codigo = App.SessionCodigo;
            DatosConexion.NombreBD = App.SessionNombreBD;

            InitializeComponent();
            DataTable ElementosImprimir = new DataTable();
            // Only Cantidad is left writable, so it is the one column the user can edit in the
            // article grid.
            ElementosImprimir.Columns.Add("Codigo").ReadOnly = true;
            ElementosImprimir.Columns.Add("CodigoBarras").ReadOnly = true;
            ElementosImprimir.Columns.Add("Descripcion").ReadOnly = true;
            ElementosImprimir.Columns.Add("Precio").ReadOnly = true;
            ElementosImprimir.Columns.Add("Cantidad");

            SeriesArticulos.Columns.Add("CodigoArticulo").ReadOnly = true;
            SeriesArticulos.Columns.Add("CodigoSerie").ReadOnly = true;
            SeriesArticulos.Columns.Add("Cantidad");

            string Consulta = "";
            string Precio = "";
            string resCantidades = "";
            // The array is taken to have four columns, so Length / 4 gives the row count; for
            // example 3 rows hold 12 elements and 12 / 4 = 3.
            for (int i = 0; i < ElementosSeleccionados.Length / 4; i++)
            {
                // The column name from obtenerCantidadEtiquetas is placed into the SQL as is,
                // while single quotes in the code are doubled so a code such as O'R stays one
                // string literal.
                Consulta = "SELECT " + ucListadoArticulos.obtenerCantidadEtiquetas() + " FROM [Tabla]articulos WHERE Codigo='" + ElementosSeleccionados[i, 0].ToString().Replace("'", "''") + "'";
                // The text returned here becomes the article's starting Cantidad.
                resCantidades = DatosConexion.DatoTablas(Consulta, "");

                Precio = ElementosSeleccionados[i, 3];
                // Both the parse and the {0:C} currency format use the current culture, so the
                // grid shows the price as a currency string and that string is what gets printed.
                Precio = string.Format("{0:C}", Convert.ToDouble(Precio));

                ElementosImprimir.Rows.Add(new object[] { ElementosSeleccionados[i, 0].ToString(), ElementosSeleccionados[i, 1].ToString(), ElementosSeleccionados[i, 2].ToString(),
                                            Precio, resCantidades });
            }

            string Extra = "";
            DataTable SeriesEncontradas = new DataTable();
            for (int i = 0; i < ElementosImprimir.Rows.Count; i++)
            {
                string Columna = ucListadoArticulos.obtenerCantidadEtiquetas();
                // On the series table the stock column is ExistenciasPiezas rather than
                // Existencias.
                if (Columna == "Existencias")
                    Columna += "Piezas";
                // The alias as Cantidad makes the column name match SeriesArticulos, which
                // ImportRow needs to carry the value across; series whose code matches LIKE 'x_x%'
                // (_ being any one character) are left out.
                Consulta = "SELECT CodigoArticulo, CodigoSerie, " + Columna + " as Cantidad FROM [Tabla]series WHERE CodigoArticulo = '" + ElementosImprimir.Rows[i]["Codigo"].ToString().Replace("'", "''") + "' AND NOT CodigoSerie LIKE 'x_x%'";
                SeriesEncontradas = DatosConexion.RegistroConsultado(out Extra, Consulta);
                // A non-empty Extra is treated as a failed query, and that article's series are
                // then skipped.
                if (Extra == "" && SeriesEncontradas.Rows.Count > 0)
                {
                    btnSeries.Visibility = Visibility.Visible; //Para que sepa que tiene una serie lo muestro en un boton Series
                    foreach (DataRow row in SeriesEncontradas.Rows)
                    {
                        SeriesArticulos.ImportRow(row);
                    }
                }
            }

            gridArticulosImprimir.ItemsSource = ElementosImprimir.DefaultView;
            gridArticulosImprimir.MaxColumnWidth = 235;

            gridArticulosSeries.ItemsSource = SeriesArticulos.DefaultView;
            _nombreImpresora = NombreImpresora;
            // Runs the quantity sum once so that articles with series start from their checked
            // series rather than from the database figure.
            CambioCantidad();
        }

        //Para poder cambiar las series
        private void GridSeries_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // DisplayIndex counts the checkbox column too, so after subtracting one the checkbox
            // column is -1 and Cantidad is 2, its index in the series table.
            int ColumnIndex = e.Column.DisplayIndex;
            int RowIndex = e.Row.GetIndex();
            ColumnIndex -= 1; //Colocando el column index con su correcto valor para comparativas basado en 0
            //Validando que sólo se pueda editar la cantidad
            if (ColumnIndex == 2)
            {
                DataTable Series = new DataTable();
                // The copy is taken from the bound view in view order, so RowIndex from the grid
                // points at the same row in it.
                Series = ((DataView)gridArticulosSeries.ItemsSource).ToTable();
                int ValorSuma = 0;
                // A quantity that is no whole number stays in edit.
                if (!int.TryParse(((TextBox)e.EditingElement).Text, out ValorSuma))
                {
                    e.Cancel = true;
                    return;
                }
                // When CellEditEnding fires the typed value is not yet committed, so it is written
                // into the copy and passed on, letting the sum already include it.
                Series.Rows[RowIndex][ColumnIndex] = ValorSuma.ToString();
                CambioCantidad(Series);
            }
            else if (ColumnIndex == -1) //Cuando se presiona el Check se recalcula la cantidad
            {
                CambioCantidad();
            }
        }

        /// <summary>
        /// With no table given, it rebuilds from the series view as currently bound, which may be
        /// filtered.
        /// </summary>
        private void CambioCantidad(DataTable Series = null)
        {
            DataTable Series_Temp = new DataTable();
            if (Series != null)
                Series_Temp = Series;
            else
                Series_Temp = ((DataView)gridArticulosSeries.ItemsSource).ToTable();
            // A copy of the article rows; it is rebound at the end, so the article grid then shows
            // this new table.
            DataTable Articulos = ((DataView)gridArticulosImprimir.ItemsSource).ToTable();
            string CodigoArticulo = "";
            decimal TempCantidad = 0;
            bool tieneSeries = false;

            for (int i = 0; i < Articulos.Rows.Count; i++)
            {
                TempCantidad = 0;
                CodigoArticulo = Articulos.Rows[i]["Codigo"].ToString();
                int ArticuloFila = 0;

                // The local named CheckBox is the column at display index 0; "as CheckBox" below
                // refers to the control type.
                DataGridColumn CheckBox = gridArticulosSeries.Columns.OfType<DataGridColumn>().FirstOrDefault(c => c.DisplayIndex == 0);

                // ArticuloFila walks Series_Temp in step with the grid items, which relies on both
                // being in the same order.
                foreach (var Item in gridArticulosSeries.Items)
                {
                    CheckBox chkBox = CheckBox.GetCellContent(Item) as CheckBox;
                    if (CodigoArticulo == Series_Temp.Rows[ArticuloFila]["CodigoArticulo"].ToString())
                        tieneSeries = true;
                    if (CodigoArticulo == Series_Temp.Rows[ArticuloFila]["CodigoArticulo"].ToString() && chkBox != null && chkBox.IsChecked == true)
                    {
                        // Example: article A with series S1 quantity 3 checked and S2 quantity 2
                        // unchecked gets Cantidad 3.
                        TempCantidad += Convert.ToDecimal(Series_Temp.Rows[ArticuloFila]["Cantidad"].ToString());
                    }
                    ArticuloFila += 1;
                }
                // Articles with no series row in the current view keep their quantity, while an
                // article whose series are all unchecked, or whose checkboxes are not realized,
                // gets 0.
                if (tieneSeries)
                    Articulos.Rows[i]["Cantidad"] = TempCantidad.ToString();
                tieneSeries = false;
            }
            gridArticulosImprimir.ItemsSource = Articulos.DefaultView;
        }

        private void Aceptar(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable Articulos = new DataTable();
                Articulos.Columns.Add("Codigo");
                Articulos.Columns.Add("CodigoBarras");
                Articulos.Columns.Add("Descripcion");
                Articulos.Columns.Add("Precio");
                Articulos.Columns.Add("Cantidad");

                string Codigo = "", CodigoBarras = "", Descripcion = "", Precio = "", CantidadTipo = "", CodigoArticulo = "";
                int ArticuloFila = 0;
                // Sized as the article count plus the series count, enough because each article
                // adds either one row or one row per checked series.
                ArticulosImprimir = new string[(gridArticulosImprimir.Items.Count + gridArticulosSeries.Items.Count), 5];
                clsImprimirEtiqueta Imprimir = new clsImprimirEtiqueta();
                foreach (var Item in gridArticulosImprimir.Items)
                {
                    // Scrolling the item into view, then a layout pass, makes the row container
                    // exist, so GetCellContent does not return null for off-screen rows.
                    gridArticulosImprimir.ScrollIntoView(Item);
                    gridArticulosImprimir.UpdateLayout();
                    DataGridRow dtgRow = (DataGridRow)gridArticulosImprimir.ItemContainerGenerator.ContainerFromItem(Item);

                    // Whether an article counts as having series depends on the current series
                    // view, so an article whose series are all filtered out is printed from its
                    // own row and Cantidad.
                    if (contieneSerie((((TextBlock)gridArticulosImprimir.Columns[0].GetCellContent(dtgRow))).Text))
                    {
                        Codigo = (((TextBlock)gridArticulosImprimir.Columns[0].GetCellContent(dtgRow))).Text;
                        Descripcion = (((TextBlock)gridArticulosImprimir.Columns[2].GetCellContent(dtgRow))).Text;
                        Precio = (((TextBlock)gridArticulosImprimir.Columns[3].GetCellContent(dtgRow))).Text;

                        DataGridColumn CheckBox = gridArticulosSeries.Columns.OfType<DataGridColumn>().FirstOrDefault(c => c.DisplayIndex == 0);

                        foreach (var Items in gridArticulosSeries.Items)
                        {
                            // Each series row is scrolled into view and laid out before its
                            // checkbox and cells are read.
                            gridArticulosSeries.ScrollIntoView(Items);
                            gridArticulosSeries.UpdateLayout();
                            CheckBox chkBox = CheckBox.GetCellContent(Items) as CheckBox;
                            DataGridRow dtgRow2 = (DataGridRow)gridArticulosSeries.ItemContainerGenerator.ContainerFromItem(Items);
                            // Series grid columns are read by position as checkbox, article code,
                            // series code and quantity.
                            CodigoArticulo = (((TextBlock)gridArticulosSeries.Columns[1].GetCellContent(dtgRow2))).Text;
                            if (Codigo == CodigoArticulo && chkBox != null && chkBox.IsChecked == true)
                            {
                                CodigoBarras = (((TextBlock)gridArticulosSeries.Columns[2].GetCellContent(dtgRow2))).Text;
                                // The barcode sent for a series label is the series code with
                                // "Serie" appended.
                                CodigoBarras += "Serie";
                                CantidadTipo = (((TextBlock)gridArticulosSeries.Columns[3].GetCellContent(dtgRow2))).Text;
                                ArticulosImprimir[ArticuloFila, 0] = Codigo;
                                ArticulosImprimir[ArticuloFila, 1] = CodigoBarras;
                                ArticulosImprimir[ArticuloFila, 2] = Descripcion;
                                ArticulosImprimir[ArticuloFila, 3] = Precio;
                                ArticulosImprimir[ArticuloFila, 4] = CantidadTipo;
                                // Convert.ToInt16 throws on a quantity that is not a whole number
                                // or is above 32767; the catch then shows the message and stops,
                                // and labels already sent stay sent.
                                if (Convert.ToInt16(CantidadTipo) > 0)
                                    Imprimir.ImprimirEtiquetaArticulos(Codigo, CodigoBarras, Descripcion, Precio, CantidadTipo, _nombreImpresora, ucListadoArticulos.obtenerFormatoImpresion(), ucListadoArticulos.obtenerModoImpresion());
                                ArticuloFila += 1;
                            }
                        }
                    }
                    else
                    {
                        Codigo = (((TextBlock)gridArticulosImprimir.Columns[0].GetCellContent(dtgRow))).Text;
                        CodigoBarras = (((TextBlock)gridArticulosImprimir.Columns[1].GetCellContent(dtgRow))).Text;
                        Descripcion = (((TextBlock)gridArticulosImprimir.Columns[2].GetCellContent(dtgRow))).Text;
                        Precio = (((TextBlock)gridArticulosImprimir.Columns[3].GetCellContent(dtgRow))).Text;
                        CantidadTipo = (((TextBlock)gridArticulosImprimir.Columns[4].GetCellContent(dtgRow))).Text;

                        ArticulosImprimir[ArticuloFila, 0] = Codigo;
                        ArticulosImprimir[ArticuloFila, 1] = CodigoBarras;
                        ArticulosImprimir[ArticuloFila, 2] = Descripcion;
                        ArticulosImprimir[ArticuloFila, 3] = Precio;
                        ArticulosImprimir[ArticuloFila, 4] = CantidadTipo;
                        ArticuloFila += 1;
                        // Rows with quantity 0 or less are still recorded in ArticulosImprimir but
                        // no label is printed.
                        if (Convert.ToInt16(CantidadTipo) > 0)
                            Imprimir.ImprimirEtiquetaArticulos(Codigo, CodigoBarras, Descripcion, Precio, CantidadTipo, _nombreImpresora, ucListadoArticulos.obtenerFormatoImpresion(), ucListadoArticulos.obtenerModoImpresion());
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show("ucImprimirEtiquetas.Aceptar - " + x.Message);
            }
        }

        /// <summary>
        /// Scans a fresh copy of the series view as currently bound and returns on the first row
        /// whose article code matches.
        /// </summary>
        private bool contieneSerie(string codigo)
        {
            DataTable Series = ((DataView)gridArticulosSeries.ItemsSource).ToTable();
            for (int i = 0; i < Series.Rows.Count; i++)
            {
                if (codigo == Series.Rows[i]["CodigoArticulo"].ToString())
                    return true;
            }
            return false;
        }

        //Mostrar u ocultar las series de los articulos
        private void btnSeries_Click(object sender, RoutedEventArgs e)
        {
            // The article grid is cut from 360 to 180 to make room while the series grid and its
            // search box are shown, and restored when they are hidden.
            if (gridArticulosSeries.Visibility == Visibility.Hidden)
            {
                gridArticulosImprimir.Height = 180;
                gridArticulosSeries.Visibility = Visibility.Visible;
                txtBuscarElemento.Visibility = Visibility.Visible;
            }
            else
            {
                gridArticulosImprimir.Height = 360;
                gridArticulosSeries.Visibility = Visibility.Hidden;
                txtBuscarElemento.Visibility = Visibility.Hidden;
            }
        }

        //Seleccionar todas las series de cada articulo
        private void CheckUnCheckAll(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // Finds the checkbox column by display position, the same lookup CambioCantidad and
            // Aceptar use.
            DataGridColumn CBColumn = gridArticulosSeries.Columns.OfType<DataGridColumn>().FirstOrDefault(c => c.DisplayIndex == 0);
            if (checkBox != null && CBColumn != null && gridArticulosSeries?.Items != null)
            {
                foreach (var item in gridArticulosSeries.Items)
                {
                    gridArticulosSeries.UpdateLayout();
                    gridArticulosSeries.ScrollIntoView(item);
                    // Rows whose checkbox cannot be found are skipped and keep their state.
                    CheckBox chkBox = CBColumn.GetCellContent(item) as CheckBox;
                    if (chkBox == null)
                    {
                        continue;
                    }
                    chkBox.IsChecked = checkBox.IsChecked;
                }
                // Recalculates once after all checkboxes are set rather than once per row.
                CambioCantidad();
            }
        }

        //SIRVE PARA CAMBIAR EL ESTADO DEL CHECKBOX CUANDO SE CLICKEA EN UNA CELDA  ESTO SOLO PASA CON DATAGRIDS CON CHECKBOX Y EXTENDIDOS
        private void cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            CheckBox myCheckBox = FindVisualChild<CheckBox>(cell);
            if (myCheckBox != null)
            {
                // A null IsChecked counts as unchecked, so it becomes checked.
                if (myCheckBox.IsChecked.HasValue && myCheckBox.IsChecked.Value) //If checked, uncheck
                {
                    myCheckBox.IsChecked = false; //When unselecting from currently selected
                }
                else //If unchecked, check cell
                {
                    myCheckBox.IsChecked = true; //When selecting a new unselected cell
                }
                // Marking the click handled keeps the grid from processing the same click again
                // after the toggle done here.
                e.Handled = true;
            }
            var positionItem = cell.DataContext;
            int index = gridArticulosSeries.Items.IndexOf(cell.DataContext);
            if (index == -1)
                index = gridArticulosSeries.Items.Count - 1;
            gridArticulosSeries.SelectedIndex = index;
            cell.Focus();
        }

        //SIRVE PARA CAMBIAR EL ESTADO DEL CHECKBOX CUANDO SE CLICKEA EN UNA CELDA  ESTO SOLO PASA CON DATAGRIDS CON CHECKBOX Y EXTENDIDOS
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is T)
                    return (T)child;

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

        //Buscar Serie en el Grid
        private void txtBuscarElemento_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Matches any series whose code contains the typed text, with quotes doubled for the
            // DataTable expression syntax.
            string Filtro = "CodigoSerie LIKE '%" + txtBuscarElemento.Text.Replace("'", "''") + "%'";
            string Ordenamiento = "CodigoSerie ASC";
            try
            {

                // CopyToDataTable throws when no row matches, and the empty catch then leaves the
                // previous view in the grid.
                DataTable DataTable_Orden = SeriesArticulos.Select(Filtro, Ordenamiento).CopyToDataTable();
                // The grid now shows a new copy, so checks and edits made while filtered apply to
                // that copy and not to SeriesArticulos.
                gridArticulosSeries.ItemsSource = DataTable_Orden.DefaultView;

            }
            catch (Exception)
            {
            }
        }
    }
}
