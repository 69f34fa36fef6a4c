/*
 * Lets the user find a document by folio, load its lines, series and header from the remote data
 * service, tick lines and print labels for them. buscarDocumento fills GridDocumento with the
 * folios that match, for the type chosen in cmbTipoDocumento. Picking a folio runs
 * GridDocumento_Selected, which downloads three tables and keeps them as TablaDesglose (lines),
 * DesgloseSeries (series) and datosDocumento (header). Ticking lines rebuilds TablaSeries through
 * llenarSeries, and edits in GridSeries flow back into DesgloseSeries and the line quantities
 * through CambioCantidad. Button_PrintCrew_Click then prints each ticked line, or each of its
 * series when TablaSeries has rows. valorCombo and filtroDocumento come only from the type combo,
 * so every query depends on a type having been selected.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucImprimirEtiquetasDocumento.xaml
    /// </summary>
    public partial class ucImprimirEtiquetasDocumento : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Label printer controller shared by every print call of this popup.
        /// </summary>
        controllers.clsImprimirEtiqueta Imprimir = new controllers.clsImprimirEtiqueta();
        models.ConfiguracionModel Configuracion;
        /// <summary>
        /// Value read from configuration under "Campos" for the selected type; buscarDocumento
        /// appends it to the Cod alias of ReceptorFacturacion.
        /// </summary>
        String filtroDocumento;
        /// <summary>
        /// Text of the selected document type, concatenated onto the table names documento,
        /// desglose and series.
        /// </summary>
        String valorCombo;
        /// <summary>
        /// When it is "1", every loaded line and series quantity is reset to 1 before display.
        /// </summary>
        String CantidadEtiquetas;
        String Impresora;
        /// <summary>
        /// Series of the ticked lines as shown in GridSeries; when it has rows, printing goes
        /// series by series instead of line by line.
        /// </summary>
        DataTable TablaSeries = new DataTable();
        /// <summary>
        /// All series of the loaded document, or null when it has none; GridSeries edits update its
        /// Cantidad so a later llenarSeries keeps them.
        /// </summary>
        DataTable DesgloseSeries;
        /// <summary>
        /// Lines table bound to GridDesglose; CambioCantidad rewrites its Cantidad column.
        /// </summary>
        DataTable TablaDesglose;
        /// <summary>
        /// Header row of the selected document, passed to every print call and cleared by each new
        /// search.
        /// </summary>
        DataRow datosDocumento;

        /// <summary>
        /// Configuracion is created before InitializeComponent because
        /// cmbTipoDocumento_SelectionChanged reads it and may run while the XAML loads, which is
        /// also why that handler checks txtBuscarElemento for null.
        /// </summary>
        public ucImprimirEtiquetasDocumento(String NombreImpresora,String Cantidad)
        {
            Configuracion = new models.ConfiguracionModel();
            InitializeComponent();
            Impresora = NombreImpresora;
            CantidadEtiquetas = Cantidad;
            txtBuscarElemento.Focus();
        }

        /// <summary>
        /// Walks every row of GridDesglose and, for ticked rows, calls ImprimirEtiquetaArticulos
        /// with values read from the row's cells and, when series are loaded, from TablaSeries. Any
        /// exception stops the walk and is shown in a message box; labels already sent stay sent.
        /// </summary>
        private void Button_PrintCrew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridSeries.Visibility = Visibility.Visible;
                DataTable TablaAImprimir = new DataTable();

                TablaAImprimir.Columns.Add("Codigo");
                TablaAImprimir.Columns.Add("CodigoBarras");
                TablaAImprimir.Columns.Add("Descripcion");
                TablaAImprimir.Columns.Add("Precio");
                TablaAImprimir.Columns.Add("Cantidad");

                String CodigoArticulo = "";
                String CodigoSerie = "";
                String ValorUnitario = "";
                String PrecioXml = "";
                String CantidadXml = "";
                var dt = new DataTable();
                dt = ((DataView)GridDesglose.ItemsSource).ToTable();
                int t = 0;
                // The tick column is the one displayed first, found by DisplayIndex, while the
                // text cells below are read by their position in Columns.
                var column = GridDesglose.Columns.OfType<DataGridColumn>().FirstOrDefault(c => c.DisplayIndex == 0);
                foreach (var item in GridDesglose.Items)
                {
                    // The ?. turns a cell that is missing or not a CheckBox into null, which is
                    // not true, so such rows are skipped.
                    if ((column.GetCellContent(item) as CheckBox)?.IsChecked == true)
                    {
                        DataGridRow row = (DataGridRow)GridDesglose.ItemContainerGenerator.ContainerFromItem(item);
                        // With series loaded, one label call per series of this line; otherwise
                        // one call for the line itself.
                        if (TablaSeries.Rows.Count > 0)
                        {
                            // Columns 1 and 2 are read as the article code and line number, the
                            // pair that keys TablaSeries.
                            CodigoArticulo = (((TextBlock)GridDesglose.Columns[1].GetCellContent(row))).Text;
                            string NumeroArticulo = (((TextBlock)GridDesglose.Columns[2].GetCellContent(row))).Text;
                            for (int x = 0; x < TablaSeries.Rows.Count; x++)
                            {
                                // Each line prints only its own series.
                                if (CodigoArticulo == TablaSeries.Rows[x]["CodigoArticulo"].ToString() && NumeroArticulo == TablaSeries.Rows[x]["NumeroArticulo"].ToString())
                                {
                                    CodigoSerie = TablaSeries.Rows[x]["CodigoSerie"].ToString();
                                    ValorUnitario = (((TextBlock)GridDesglose.Columns[4].GetCellContent(row))).Text;
                                    PrecioXml = TablaSeries.Rows[x]["Cantidad"].ToString();
                                    // The series quantity is floored so the Int16 test gets a
                                    // whole number: "2.5" becomes 2.
                                    decimal number = System.Convert.ToDecimal(PrecioXml);
                                    PrecioXml = System.Convert.ToString(Math.Floor(number));
                                    CantidadXml = (((TextBlock)GridDesglose.Columns[6].GetCellContent(row))).Text;
                                    // The series code goes to the printer with "Serie" appended.
                                    CodigoSerie = CodigoSerie + "Serie";
                                    // A quantity of 0 or less prints nothing; a value beyond the
                                    // Int16 range throws and ends the walk through the catch.
                                    if (System.Convert.ToInt16(PrecioXml) > 0)Imprimir.ImprimirEtiquetaArticulos(CodigoArticulo, CodigoSerie, ValorUnitario, CantidadXml, PrecioXml, Impresora,ucMDI.ucListadoArticulos.obtenerFormatoImpresion(), ucMDI.ucListadoArticulos.obtenerModoImpresion(), datosDocumento);
                                }
                            }
                        }
                        else
                        {
                            // Without series, code, series, unit value, quantity and the sixth
                            // column all come from the row's cells, columns 1, 3, 4, 5 and 6.
                            CodigoArticulo =(((TextBlock)GridDesglose.Columns[1].GetCellContent(row))).Text;
                            CodigoSerie = (((TextBlock)GridDesglose.Columns[3].GetCellContent(row))).Text;
                            ValorUnitario = (((TextBlock)GridDesglose.Columns[4].GetCellContent(row))).Text;
                            PrecioXml = (((TextBlock)GridDesglose.Columns[5].GetCellContent(row))).Text;
                            decimal number = System.Convert.ToDecimal(PrecioXml);
                            PrecioXml = System.Convert.ToString(Math.Floor(number));
                            CantidadXml = (((TextBlock)GridDesglose.Columns[6].GetCellContent(row))).Text;
                            // Same rule as for series: only a floored quantity above 0 is printed.
                            if (System.Convert.ToInt16(PrecioXml) > 0)Imprimir.ImprimirEtiquetaArticulos(CodigoArticulo, CodigoSerie, ValorUnitario, CantidadXml, PrecioXml, Impresora, ucMDI.ucListadoArticulos.obtenerFormatoImpresion(), ucMDI.ucListadoArticulos.obtenerModoImpresion(), datosDocumento);
                        }
                    }
                    t = t + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ucImprimirEtiquetasDocumento.Button_PrintCrew_Click - " + ex.Message.ToString());
            }
        }

        private void btnBuscarDocumento_Click(object sender, RoutedEventArgs e)
        {
            buscarDocumento();
        }

        /// <summary>
        /// Doubles single quotes so the text stays inside the quoted SQL literals it is pasted
        /// into: a'b becomes a''b; null becomes an empty string.
        /// </summary>
        private static String escaparSql(String valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        /// <summary>
        /// Resets the view to the document list with Aceptar disabled and the series button hidden,
        /// and clears datosDocumento so nothing from an earlier document can be printed. Then it
        /// queries folios containing the typed text and binds the first returned table to
        /// GridDocumento. On any failure the message only goes into resultado and GridDocumento
        /// keeps its previous source.
        /// </summary>
        private void buscarDocumento()
        {
            GridDesglose.Visibility = Visibility.Hidden;
            GridSeries.Visibility = Visibility.Hidden;
            GridDocumento.Visibility = Visibility.Visible;
            btnAceptar.IsEnabled = false;
            btnSeries.Visibility = Visibility.Collapsed;
            datosDocumento = null;
            PelviVan.clsSelvenix.clsAccesoDatos ObjetoSelvenix = new PelviVan.clsSelvenix.clsAccesoDatos();
            string resultado = "";
            string contenido = "";
            string tabla = "";
            string where = "";
            string campos = "";

            // documento plus the type name is joined to clients by receiver, to the client address
            // of the billing branch, and to equipment; "[Tabla]" stays as a literal part of the
            // text sent.
            tabla = "documento" + valorCombo + " C LEFT JOIN [Tabla]clientes P ON P.Codigo = C.ReceptorFacturacion LEFT JOIN [Tabla]clientesdireccion  O ON O.Codigocliente = P.Codigo  AND C.SucursalFacturacion = O.Sucursal LEFT JOIN [Tabla]equipos E ON E.Codigo = C.CodigoEquipo";
            where = "C.Folio LIKE '%" + escaparSql(txtBuscarElemento.Text.ToString()) + "%'";
            // Total comes back formatted with two decimals in the es-MX culture.
            campos = "C.Folio, ReceptorFacturacion AS Cod" + filtroDocumento + ", FORMAT(C.Total,'F2','es-MX') AS Total, C.Estado";

            try
            {
                // The service gets the session credentials and returns the table as Base64 text.
                contenido = ObjetoSelvenix.wsDescargaXml(out resultado, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, tabla, where, campos);

                DataSet DatosTabla = new DataSet();

                // The Base64 is decoded to UTF-8 XML and read into a DataSet.
                byte[] bytes = System.Convert.FromBase64String(contenido);
                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                String DecodificarADecimal = encoding.GetString(bytes);
                DatosTabla.ReadXml(new XmlTextReader(new StringReader(DecodificarADecimal)));
                GridDocumento.ItemsSource = DatosTabla.Tables[0].DefaultView;

            }
            catch (Exception ex)
            {
                resultado = "Error al buscar el documento" + ex;
            }
        }

        /// <summary>
        /// Stores the chosen type and its configured field suffix, then searches again only if the
        /// search box already has text.
        /// </summary>
        private void cmbTipoDocumento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem comboBoxItem = (ComboBoxItem)cmbTipoDocumento.SelectedItem;
            string textoCombo = comboBoxItem.Content.ToString();
            valorCombo = textoCombo; 
            filtroDocumento = Configuracion.obtenerConfiguracionNoBoleana("Campos", textoCombo,"");
            if (txtBuscarElemento != null)
            {
                if (txtBuscarElemento.Text != "")
                {
                    buscarDocumento();
                }
            }
        }

        /// <summary>
        /// Loads the picked document: its active lines joined with article data, its series, and
        /// its full header. When CantidadEtiquetas is "1", every quantity becomes 1 and each line
        /// with series then takes the count of its series. Aceptar and the lines grid come up only
        /// after everything loaded.
        /// </summary>
        private void GridDocumento_Selected(object sender, RoutedEventArgs e)
        {
            if (GridDocumento.SelectedItem != null)
            {
                DataRowView dataRowView = (DataRowView)GridDocumento.SelectedItems[0];
                clsSelvenix.clsAccesoDatos ObjetoSelvenix = new clsSelvenix.clsAccesoDatos();
                string contenido = "";
                string tabDocumento = "";
                string wheDocumento = "";
                string camDocumento = "";
                string contenidoDesglose = "";
                string tabDesglose = "";
                string wheDesglose = "";
                string camDesglose = "";
                string contenidoDocumento = "";
                string tabEncabezado = "";
                string wheEncabezado = "";
                string camEncabezado = "";
                string resultado = "";
                DataSet DatosTabla = new DataSet();
                // The series of an earlier document don't carry over.
                TablaSeries = new DataTable();
                // Stays null for a document without series, which llenarSeries checks.
                DesgloseSeries = null;
                tabDocumento = "desglose" + valorCombo + " AS des, [Tabla]articulos as art";
                wheDocumento = "des.FolioDocumento = '" + escaparSql(dataRowView["Folio"].ToString()) + "' AND des.Estado = 'Activo' AND art.Codigo = des.CodigoArticulo";
                // These aliases give the column names Codigo, NumeroArticulo, Cantidad and the
                // rest that the other methods read.
                camDocumento = "des.CodigoArticulo AS Codigo, des.NumeroArticulo AS 'NumeroArticulo',art.CodigoBarras AS 'CodigoBarras', art.Descripcion AS 'Descripcion',des.Cantidad AS Cantidad, des.ValorUnitario AS Precio,des.subImporte AS 'Sub-Importe', des.Importe AS Importe";

                tabDesglose = "series" + valorCombo;
                // In LIKE, "_" matches any one character, so series codes of the form x, any
                // character, x, then anything are left out.
                wheDesglose = "FolioDocumento = '" + escaparSql(dataRowView["Folio"].ToString()) + "' AND NOT CodigoSerie LIKE 'x_x%'";
                camDesglose = "CodigoArticulo, NumeroArticulo, CodigoSerie, Cantidad";

                tabEncabezado = "documento" + valorCombo + " AS doc";
                wheEncabezado = "doc.Folio = '" + escaparSql(dataRowView["Folio"].ToString()) + "'";
                camEncabezado = "*";

                try
                {
                    // Each call overwrites resultado; only the returned contents are used.
                    contenido = ObjetoSelvenix.wsDescargaXml(out resultado, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, tabDocumento, wheDocumento, camDocumento);
                    contenidoDesglose = ObjetoSelvenix.wsDescargaXml(out resultado, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, tabDesglose, wheDesglose, camDesglose);
                    contenidoDocumento = ObjetoSelvenix.wsDescargaXml(out resultado, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, tabEncabezado, wheEncabezado, camEncabezado);

                    byte[] bytes = System.Convert.FromBase64String(contenido);
                    byte[] bytesDesglose = System.Convert.FromBase64String(contenidoDesglose);
                    byte[] bytesDocumento = System.Convert.FromBase64String(contenidoDocumento);
                    System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                    String DecodificarADecimal = encoding.GetString(bytes);
                    String DecodificarADecimalDesglose = encoding.GetString(bytesDesglose);
                    String DecodificarADecimalDocumento = encoding.GetString(bytesDocumento);

                    // The three answers go into one DataSet, and the code takes Tables[0] as the
                    // lines, Tables[1] as the series and Tables[2] as the header.
                    DatosTabla.ReadXml(new XmlTextReader(new StringReader(DecodificarADecimal)));
                    DatosTabla.ReadXml(new XmlTextReader(new StringReader(DecodificarADecimalDesglose)));
                    DatosTabla.ReadXml(new XmlTextReader(new StringReader(DecodificarADecimalDocumento)));
                    // Only Cantidad and NumeroArticulo stay writable in the lines table.
                    DatosTabla.Tables[0].Columns["Codigo"].ReadOnly = true;
                    DatosTabla.Tables[0].Columns["CodigoBarras"].ReadOnly = true;
                    DatosTabla.Tables[0].Columns["Descripcion"].ReadOnly = true;
                    DatosTabla.Tables[0].Columns["Precio"].ReadOnly = true;
                    DatosTabla.Tables[0].Columns["Sub-Importe"].ReadOnly = true;
                    DatosTabla.Tables[0].Columns["Importe"].ReadOnly = true;
                    if (CantidadEtiquetas == "1")
                    {
                        for (int row = 0; row < DatosTabla.Tables[0].Rows.Count; row++)
                        {
                            DatosTabla.Tables[0].Rows[row]["Cantidad"] = "1";
                        }
                    }
                    if (DatosTabla.Tables[1].Rows.Count > 0)
                    {
                        DesgloseSeries = DatosTabla.Tables[1];
                        if (CantidadEtiquetas == "1")
                        {
                            for (int row = 0; row < DesgloseSeries.Rows.Count; row++)
                            {
                                DesgloseSeries.Rows[row]["Cantidad"] = "1";
                            }
                            // Each line's quantity becomes the sum of its series, each now 1: a
                            // line with three series shows 3. A line with no series keeps 1.
                            for (int x = 0; x < DatosTabla.Tables[0].Rows.Count; x++)
                            {
                                decimal cantidadSeries = 0;
                                for (int y = 0; y < DesgloseSeries.Rows.Count; y++)
                                {
                                    if (DatosTabla.Tables[0].Rows[x]["Codigo"].ToString() == DesgloseSeries.Rows[y]["CodigoArticulo"].ToString() && DatosTabla.Tables[0].Rows[x]["NumeroArticulo"].ToString() == DesgloseSeries.Rows[y]["NumeroArticulo"].ToString())
                                    {
                                        cantidadSeries = cantidadSeries + System.Convert.ToInt32(DesgloseSeries.Rows[y]["Cantidad"].ToString());
                                    }
                                }
                                if (cantidadSeries != 0) DatosTabla.Tables[0].Rows[x]["Cantidad"] = System.Convert.ToString(cantidadSeries);
                            }
                        }
                        // The series button appears only when the document has series.
                        btnSeries.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnSeries.Visibility = Visibility.Collapsed;
                    }
                    GridDesglose.ItemsSource = DatosTabla.Tables[0].DefaultView;
                    TablaDesglose = DatosTabla.Tables[0];
                    // A missing header row throws here and ends in the catch below.
                    datosDocumento = DatosTabla.Tables[2].Rows[0];
                }
                catch (Exception ex)
                {
                    // A document that did not load is neither shown nor printed.
                    MessageBox.Show("Error al cargar el documento: " + ex.Message);
                    return;
                }
                btnAceptar.IsEnabled = true;
                GridDesglose.Visibility = Visibility.Visible;
                GridDocumento.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Copies the header box's state to every row's box, then rebuilds the series list. Each
        /// row is laid out and scrolled into view first so its cell exists for GetCellContent; a
        /// row whose box still is not found is skipped.
        /// </summary>
        private void CheckUnCheckAll(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var column = GridDesglose.Columns.OfType<DataGridColumn>().FirstOrDefault(c => c.DisplayIndex == 0);
            if (checkbox == null || column == null || GridDesglose?.Items == null)
            {
                return;
            }

            foreach (var item in GridDesglose.Items)
            {
                GridDesglose.UpdateLayout();
                GridDesglose.ScrollIntoView(item);
                var checkboxInGrid = column.GetCellContent(item) as CheckBox;
                if (checkboxInGrid == null)
                {
                    continue;
                }
                checkboxInGrid.IsChecked = checkbox.IsChecked;
            }
            llenarSeries();
        }

        /// <summary>
        /// Toggles the box in the clicked cell by hand and marks the event handled so the grid does
        /// not process the click as well, then selects the clicked row and focuses the cell. A null
        /// IsChecked counts as unchecked and turns true.
        /// </summary>
        private void cell_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
             var cell = sender as DataGridCell;
				//toggle explicito.
				var ctlCheckbox = FindVisualChild<CheckBox>(cell);
				if (ctlCheckbox != null)
				{
					if (ctlCheckbox.IsChecked.HasValue && ctlCheckbox.IsChecked.Value)
					{
						ctlCheckbox.IsChecked = false;
					}
					else
					{
						ctlCheckbox.IsChecked = true;
					}
					e.Handled = true;
				}
            var RowItem = cell.DataContext;
            var row = GridDesglose.Items.IndexOf(cell.DataContext);
            // When the cell's data is not among the items, the last row is selected instead.
            if (row == -1)
                row = GridDesglose.Items.Count - 1;
            GridDesglose.SelectedIndex = row;
            cell.Focus();
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is tested before its own children are
        /// searched, and the first T found is returned; null when there is none.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Hiding the series grid keeps its current rows in TablaSeries; showing it rebuilds them
        /// from the ticked lines, with quantities kept through DesgloseSeries.
        /// </summary>
        private void Series_Click(object sender, RoutedEventArgs e)
        {
            if ((GridSeries.Visibility == Visibility.Visible))
            {
                TablaSeries = ((DataView)GridSeries.ItemsSource).ToTable();
                GridSeries.Visibility = Visibility.Hidden;
            }
            else
            {
                GridSeries.Visibility = Visibility.Visible;
                llenarSeries();
            }
        }

        /// <summary>
        /// Builds one row per series of each ticked line, matched by article code and line number,
        /// binds it to GridSeries and makes it TablaSeries. With no ticked line or no series,
        /// TablaSeries ends empty and printing falls back to line by line.
        /// </summary>
        private void llenarSeries()
        {
            DataTable TablaCarga = new DataTable();
            TablaCarga.Columns.Add("CodigoArticulo");
            TablaCarga.Columns.Add("NumeroArticulo");
            TablaCarga.Columns.Add("CodigoSerie");
            TablaCarga.Columns.Add("Cantidad");
            var column = GridDesglose.Columns.OfType<DataGridColumn>().FirstOrDefault(c => c.DisplayIndex == 0);
            String Codigo = "";
            String NumeroArticulo = "";
            foreach (var item in GridDesglose.Items)
            {
                CheckBox c = (column.GetCellContent(item) as CheckBox);
                // The line's data, since a row scrolled out of view has no cells.
                Codigo = ((DataRowView)item)["Codigo"].ToString();
                NumeroArticulo = ((DataRowView)item)["NumeroArticulo"].ToString();
                if (Codigo != "" && c?.IsChecked == true && DesgloseSeries != null)
                {
                    for (int x = 0; x < DesgloseSeries.Rows.Count; x++)
                    {
                        if (DesgloseSeries.Rows[x]["CodigoArticulo"].ToString() == Codigo && DesgloseSeries.Rows[x]["NumeroArticulo"].ToString() == NumeroArticulo)
                        {
                            DataRow Fila = TablaCarga.NewRow();
                            Fila["CodigoArticulo"] = DesgloseSeries.Rows[x]["CodigoArticulo"].ToString();
                            Fila["CodigoSerie"] = DesgloseSeries.Rows[x]["CodigoSerie"].ToString();
                            Fila["NumeroArticulo"] = DesgloseSeries.Rows[x]["NumeroArticulo"].ToString();
                            Fila["Cantidad"] = DesgloseSeries.Rows[x]["Cantidad"].ToString();
                            TablaCarga.Rows.Add(Fila);
                        }
                    }
                }
            }
            // Key columns are read-only, leaving only Cantidad editable.
            TablaCarga.Columns["CodigoArticulo"].ReadOnly = true;
            TablaCarga.Columns["CodigoSerie"].ReadOnly = true;
            TablaCarga.Columns["NumeroArticulo"].ReadOnly = true;
            GridSeries.ItemsSource = TablaCarga.DefaultView;
            TablaSeries = TablaCarga;
        }

        /// <summary>
        /// The edited value is not yet in the grid's table, so the snapshot is taken first and the
        /// parsed value is written into it by hand, using the display index as the column index.
        /// The first DesgloseSeries row with the same series code gets it too, and CambioCantidad
        /// refreshes the lines. An edit ending in the first displayed column rebuilds the list
        /// instead.
        /// </summary>
        private void GridSeries_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            int row = e.Row.GetIndex();
            int column = e.Column.DisplayIndex;
            if (GridSeries.Visibility == Visibility.Visible && (column != 0))
            {
                TablaSeries = ((DataView)GridSeries.ItemsSource).ToTable();
                // A quantity that is no whole number stays in edit.
                if (!int.TryParse(((TextBox)e.EditingElement).Text, out int Cantidad))
                {
                    e.Cancel = true;
                    return;
                }
                TablaSeries.Rows[row][column] = Cantidad.ToString();
                for(int x = 0; x < DesgloseSeries.Rows.Count; x++)
                {
                    if (DesgloseSeries.Rows[x]["CodigoSerie"].ToString() == TablaSeries.Rows[row]["CodigoSerie"].ToString())
                    {
                        DesgloseSeries.Rows[x]["Cantidad"] = Cantidad.ToString();
                        break;
                    }
                }
                CambioCantidad();
            }
            else if(column == 0)
            {
                llenarSeries();
            }
        }

        /// <summary>
        /// Each line's Cantidad becomes the sum of its series in TablaSeries, matched by code and
        /// line number: with two series of 1 and one edited to 4, the line shows 5. Lines with no
        /// series there, including unticked ones, keep their quantity. The grid is then rebound to
        /// the table.
        /// </summary>
        private void CambioCantidad()
        {
            string codigo = "";
            decimal cantidad = 0;
            for(int x = 0;x < TablaDesglose.Rows.Count; x++)
            {
                    cantidad = 0;
                    bool tieneSeries = false;
                    codigo = TablaDesglose.Rows[x]["Codigo"].ToString();
                    // Each line adds up its own series; a line without them keeps its quantity.
                    for(int y = 0; y < TablaSeries.Rows.Count; y++)
                    {
                        if(codigo == TablaSeries.Rows[y]["CodigoArticulo"].ToString() && TablaDesglose.Rows[x]["NumeroArticulo"].ToString() == TablaSeries.Rows[y]["NumeroArticulo"].ToString())
                        {
                            cantidad = cantidad + System.Convert.ToDecimal(TablaSeries.Rows[y]["Cantidad"].ToString());
                            tieneSeries = true;
                        }
                    }
                if (tieneSeries) TablaDesglose.Rows[x]["Cantidad"] = cantidad.ToString();
            }
            GridDesglose.ItemsSource = TablaDesglose.DefaultView;
        }
  
    }
}
