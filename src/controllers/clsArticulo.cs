/*
 * Looks up articles, captures the quantity of a sale line and lists articles for the sales
 * screens. seleccionarArticulo searches by barcode and then by code; if both fail and no scanner
 * was used, it opens a picker dialog and searches again with the chosen code. obtenerCantidad
 * settles the quantity (the edited value, a scale reading or a calculator dialog for weighed
 * articles), applies promotions, saves the detail line through clsDocumentoVenta and can print a
 * label. Listado takes its query from InstruccionConsultaListado, fills the [AND] and [FILTRO]
 * markers and pages the rows with OFFSET/FETCH or a ROW_NUMBER fallback. The fields Instruccion,
 * Error, SePesa and CantidadFinal are shared between calls on the same instance.
 */
using PelviVan.models;
using PelviVan.ucPopups;
using static PelviVan.ucPopups.ucCalculadora;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using MaterialDesignThemes.Wpf;

namespace PelviVan.controllers
{
    class clsArticulo
    {
        /// <summary>
        /// Holds the article's VentaPorPesada flag as text; "1" sends obtenerCantidad to the scale
        /// or the calculator. It keeps its last value when the flag cannot be read.
        /// </summary>
        string SePesa = "0";
        string pesoObtenido = "";
        string Error = "";
        /// <summary>
        /// Reset at the start of every obtenerCantidad call, and used as the weight on the printed
        /// label.
        /// </summary>
        decimal CantidadFinal;
        /// <summary>
        /// The last SQL text built by Seleccionar, ConversionMonedas or Listado. Listado rewrites
        /// it in several steps.
        /// </summary>
        String Instruccion = "";
        /// <summary>
        /// When true, a lookup that finds nothing returns its empty result instead of opening the
        /// article picker.
        /// </summary>
        public bool seUsoLector = false;

        /// <summary>
        /// Listado returns this table, so its early exits return whatever a previous call left in
        /// it.
        /// </summary>
        DataTable Tabla = new DataTable();

        /// <summary>
        /// AD is used while the listing query is built; ADE runs the listing queries themselves.
        /// </summary>
        clsSelvenix.clsAccesoDatos AD = new clsSelvenix.clsAccesoDatos();
        clsSelvenix.clsAccesoDatos ADE = new clsSelvenix.clsAccesoDatos();

        // legacy method to select an article
        public async Task<DataTable> manualWay(string codigoArticulo, string folioDocumento = "")
        { 
            DataTable articulo = await seleccionarArticulo(codigoArticulo);
            return articulo;
        }
       
        // give an Article Code (or CodigoArticulo to the method)
        // and return a DataTable with all the properties of the Article
        private async Task<DataTable> seleccionarArticulo(string CodigoArticulo)
        {  
            DataTable dtDatosArticulosSeleccionado = new DataTable();
             
            // Codes starting with x_x are excluded from both the barcode search and the code
            // search.
            dtDatosArticulosSeleccionado = Seleccionar(CodigoArticulo, " AND Codigo NOT LIKE 'x_x%'", "*", "CodigoBarras");

            // if no codigoBarras founded, tries to find it on Codigo
            if (dtDatosArticulosSeleccionado == null || dtDatosArticulosSeleccionado.Rows.Count == 0) 
            {    
                dtDatosArticulosSeleccionado = Seleccionar(CodigoArticulo, " AND Codigo NOT LIKE 'x_x%'", "*", "Codigo");

                //if Article WAS NOT found by both of his unique identifiers (Codigo || CodigoBarras ) and no reader was used
                if ((dtDatosArticulosSeleccionado == null || dtDatosArticulosSeleccionado.Rows.Count == 0) && !seUsoLector)
                {
                    ucSeleccionaArticulo sA = new ucSeleccionaArticulo(CodigoArticulo);
                    await DialogHost.Show(sA, "RootDialog"); //calls "ucSeleccionaArticulo"
                    // The dialog reports its result through App.SessionBotonDialogo and
                    // App.SessionValor01Dialogo. On Aceptar the chosen value is looked up again,
                    // which opens the dialog again if that value also matches nothing.
                    if (App.SessionBotonDialogo == "Aceptar")
                    {
                        DataTable tabla = await seleccionarArticulo( App.SessionValor01Dialogo );
                        return tabla;
                    }
                    // A cancelled dialog gives an empty table, not null.
                    return new DataTable ();
                }
                // This can be null when the code query threw and seUsoLector is true, since a null
                // result only opens the dialog when no scanner was used.
                return dtDatosArticulosSeleccionado;
            }
            // it founded the Article on CodigoBarras properly
            return dtDatosArticulosSeleccionado;
        }

        /// <summary>
        /// Returns the list from guardarDesglose. When no quantity can be obtained, or saving
        /// throws before anything was returned, it returns a single element holding the error
        /// message.
        /// </summary>
        public async Task<List<string>> obtenerCantidad(string Id, string Documento, string Folio,
            string FolioAleatorio, string NombreValidacion, string FechaDocumento, string FechaPrometido, string CondicionPago,
            string DiasCredito, string CodigoPromocion, string CodigoMoneda, string TipoCambio, string DesglosarPrecio,
            string ReceptorFacturacion, string SucursalFacturacion, string Observaciones, string CorreoEnvio, string CodigoEquipo,
            string DescripcionFallo, string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5,
            string Estado, string FolioServicio, string Vendedor, string Ruta, string TipoDescuento, bool Acumular,
            bool Preferido, string DescripcionComplementaria, decimal Cantidad, bool ActualizarInventario,
            string PrecioPreferente, bool CheckEtiqueta, string CodigoBarras, string Descripcion,
            DataTable articulo = null, string CodigoArticulo = "", int cantAMultiplicar = 0, bool SeNecesitaCalculadora = false, 
            string descuento = "0", decimal valorUnitario = 0, string folioDocumento = "", bool EditandoArticulo = false)
        {
            clsDocumentoVenta DocumentoVenta = new clsDocumentoVenta();
            List<string> data = new List<string>();

            // Any failure here (null articulo, no rows, missing column) leaves SePesa as the
            // previous call set it.
            try {SePesa = (articulo.Rows[0]["VentaPorPesada"]).ToString();}catch{}
            CantidadFinal = 0;
            // An edited line keeps the quantity it was given and never touches the scale or the
            // calculator.
            if (EditandoArticulo)
                CantidadFinal = Cantidad;
            else if (SePesa == "1")
            {
                // With no scale port configured, CantidadFinal stays 0 and the calculator opens
                // instead.
                if (App.SessionBasculaPort != null)
                {
                    try{
                            clsBascula bascula = new clsBascula();
                            pesoObtenido = bascula.obtenerPeso();
                            CantidadFinal = Convert.ToDecimal(pesoObtenido);
                    }catch { CantidadFinal = 0; }
                    // Cantidad is overwritten even when the reading failed; the calculator then
                    // has to supply it.
                    Cantidad = CantidadFinal;
                }

                if (CantidadFinal == 0)
                {
                    ucCalculadora calculadora = new ucCalculadora(CodigoArticulo);
                    await DialogHost.Show(calculadora, "RootDialog");
                    // Calculator text that cannot be parsed leaves 0, and the method ends with the
                    // no-quantity message.
                    try { CantidadFinal = Convert.ToDecimal(calculadora.txtResultado.Text); } catch { }
                    if (CantidadFinal == 0)
                    {
                        data.Add("No se especifico la cantidad. No se encontró una báscula disponible");
                        return data;
                    }
                    Cantidad = CantidadFinal;
                }
            }
            try
            {
                decimal Descuento = Convert.ToDecimal(descuento);
                // RevisarPromociones can change valorUnitario and Descuento through ref. The
                // adjusted values are the ones guardarDesglose saves and the label prints.
                DocumentoVenta.RevisarPromociones(Documento, Folio, CodigoArticulo, Id, Cantidad, ref valorUnitario, ref Descuento,
                    TipoDescuento);

                data = DocumentoVenta.guardarDesglose(out Error, Id, Documento, Folio, new clsDesglose().obtenerFolio(), NombreValidacion, FechaDocumento, FechaPrometido, "",
                    DiasCredito, CodigoPromocion, CodigoMoneda, TipoCambio, DesglosarPrecio, ReceptorFacturacion, SucursalFacturacion,
                    Observaciones, CorreoEnvio, "", DescripcionFallo, Adicional1, Adicional2, Adicional3, Adicional4, Adicional5,
                    Estado, FolioServicio, Vendedor, Ruta, TipoDescuento, Acumular, Preferido, DescripcionComplementaria, Cantidad,
                    ActualizarInventario, PrecioPreferente, articulo, CodigoArticulo, cantAMultiplicar, SeNecesitaCalculadora, Descuento.ToString(),
                    valorUnitario, Documento, "");// "" = TipoReferencia | Porcentaje es manejado por otros | puede mandarse 1 o 0 para manejar todo desde el store procedure
                // A label prints only when CheckEtiqueta is set and saving gave no error or only
                // the negative-inventory warning. The single & evaluates both operands.
                if ((Error == "" || Error == "El inventario se afectó en negativo") & CheckEtiqueta)
                {
                    //mandamos a imprimir la etiqueta con el código del desglose, la variable Id ahora contiene el ID nuevo
                    clsImprimirEtiqueta Acceso = new clsImprimirEtiqueta();
                    clsSelvenix.clsAccesoDatos Funcion = new clsSelvenix.clsAccesoDatos();
                    clsSelvenix.clsAccesoDatosGeneral FuncionGeneral = new clsSelvenix.clsAccesoDatosGeneral();
                    // The general data accessor is pointed at the local database folder before the
                    // label settings are read.
                    FuncionGeneral.DireccionBD = @"C:\Selvenix\PelviVan"; FuncionGeneral.Aplicacion = "WPF";
                    string NombreImpresora = Funcion.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='NombreImpresora'", "");
                    string Pesada = string.Format("{0:#0.00}", CantidadFinal); //Pesada formateada con 2 decimales
                    string ResultPesada = FormatoPesada(CantidadFinal);

                    // Each of these calls overwrites Error, so after this block Error holds the
                    // result of the ModoImpresionCodigos read.
                    string NombreFormato = FuncionGeneral.DatoConfiguracion(out Error, "FormatoEtiquetasVenta", "");
                    string NumeroEtiquetas = FuncionGeneral.DatoConfiguracion(out Error, "CopiasEtiquetasVenta", "1");
                    string ModoImpresion = FuncionGeneral.DatoConfiguracion(out Error, "ModoImpresionCodigos", "");
                    // After saving, Id becomes the new detail ID, so the label code has the form
                    // "CodigoArticulo;Id", for example "A100;57".
                    Id = DocumentoVenta.IDDesglose;
                    Acceso.ImprimirEtiquetaArticulos(CodigoArticulo + ";" + Id, CodigoBarras, Descripcion, valorUnitario.ToString(), NumeroEtiquetas, NombreImpresora, NombreFormato, ModoImpresion);
                }
            }
            catch (Exception ex)
            {
                // A line that could not be saved reaches the caller as its error, data[0].
                Error = ex.Message;
                Helper.logger.Error(ex, "clsArticulo.obtenerCantidad");
                // If guardarDesglose already returned items they are kept; the message is added
                // only when the list is empty.
                if (data.Count == 0) data.Add(Error);
            }
            return data;
        }

        /// <summary>
        /// Formats with at least two integer digits and two decimals, then drops the '.' separator.
        /// For example, 1.5 gives "01.50" and then "0150", and 12.345 gives "12.35" and then
        /// "1235".
        /// </summary>
        private string FormatoPesada(decimal Pesada)
        {
            string Resultado = string.Format("{0:00.00}", Pesada);
            return Resultado.Replace(".", "");
        }

        /// <summary>
        /// Builds "SELECT Campos FROM [Tabla]articulos TablaExtra WHERE Llave='Codigo'" and appends
        /// Condicion exactly as given. Only the quotes in Codigo are doubled; for example, 750'1
        /// becomes '750''1'. Returns null if the query throws.
        /// </summary>
        public DataTable Seleccionar(string Codigo, string Condicion = "", string Campos = "*", string Llave = "CodigoBarras", string TablaExtra = "", string CodigoEmpresa = "")
        {
            clsSelvenix.clsAccesoDatos AD = new clsSelvenix.clsAccesoDatos();
            string Error = "";

            Instruccion = "SELECT " + Campos + " FROM [Tabla]articulos " + TablaExtra + " WHERE " + Llave + "='" + Codigo?.Replace("'", "''") + "'";
            if (Condicion != "") Instruccion += Condicion;
            try
            {
                return AD.RegistroConsultado(out Error, Instruccion);
            }
            catch { return null; }
        }

        /// <summary>
        /// Multiplies the price by origin rate / destination rate; for example, 10 with rates 20
        /// and 1 becomes 200. Equal currency codes return the price unchanged. On any failure Error
        /// is set and the original price is returned.
        /// </summary>
        public decimal ConversionMonedas(out string Error, decimal Precio, string MonedaOrigen, string MonedaDestino)
        {
            Error = "";
            if (MonedaOrigen != MonedaDestino)
            {
                try
                {
                    decimal TipoCambioOrigen = 1;
                    decimal TipoCambioDestino = 1;
                    clsSelvenix.clsAccesoDatos AD = new clsSelvenix.clsAccesoDatos();
                    Instruccion = "SELECT TipoCambio FROM [Tabla]moneda WHERE Codigo LIKE '" + MonedaOrigen?.Replace("'", "''") + "'";
                    TipoCambioOrigen = Convert.ToDecimal(AD.DatoTablas(Instruccion, ""));
                    Instruccion = "SELECT TipoCambio FROM [Tabla]moneda WHERE Codigo LIKE '" + MonedaDestino?.Replace("'", "''") + "'";
                    TipoCambioDestino = Convert.ToDecimal(AD.DatoTablas(Instruccion, ""));
                    // A zero rate is turned into an exception, so it is reported by the catch
                    // below and never used as a divisor.
                    if (TipoCambioOrigen == 0 || TipoCambioDestino == 0)
                        throw new InvalidOperationException("Tipo de cambio en cero");
                    Precio *= TipoCambioOrigen / TipoCambioDestino;
                }
                catch (Exception ex)
                {
                    // A missing or zero exchange rate is logged and reported; the price is not converted.
                    Error = "No se encontró el tipo de cambio de " + MonedaOrigen + " a " + MonedaDestino;
                    Helper.logger.Error(ex, "clsArticulo.ConversionMonedas {0} a {1}", MonedaOrigen, MonedaDestino);
                }
            }

            return Precio;
        }

        /// <summary>
        /// Only the "Articulos" listing is built; any other name returns Tabla with no error.
        /// Pagina counts from 1, and LimitePagina is the number of rows per page.
        /// </summary>
        public DataTable Listado(out string Error, out int NoPaginas, string NombreListado, string TextoBusqueda = "", int Pagina = 1, int LimitePagina=25)
        {
            Error = "";
            NoPaginas = 0;
            if (NombreListado == "Articulos")
                Instruccion = InstruccionConsultaListado(NombreListado,TextoBusqueda);
            else
                return Tabla;
            // The query must contain ORDER BY, which paging relies on, and the [AND] marker, where
            // the search condition begins.
            if(!Instruccion.Contains("ORDER BY"))
            {
                Error = "Falta ORDER BY";
                return Tabla;
            }
            if (!Instruccion.Contains("[AND]"))
            {
                Error = "Falta [AND]";
                return Tabla;
            }

            if (TextoBusqueda == "")
            {
                //Remueve la condicion de busqueda si no hay en TextoBusqueda
                int posI = Instruccion.IndexOf("[AND]");
                // With no search text, everything from [AND] up to GROUP (or up to ORDER when
                // there is no GROUP) is removed. For example, "... [AND] (cond) ORDER BY
                // Descripcion ASC" becomes "... ORDER BY Descripcion ASC".
                int posF = Instruccion.LastIndexOf("GROUP");
                if (posF < 0)
                    posF = Instruccion.LastIndexOf("ORDER");
                string remplazo = Instruccion.Substring(posI, posF - posI);
                Instruccion = Instruccion.Replace(remplazo, "");
            }
            Instruccion = Instruccion.Replace("[AND]", "AND");

            // [FILTRO] markers in the configured filter receive the search text with its quotes
            // doubled.
            Instruccion = Instruccion.Replace("[FILTRO]", TextoBusqueda.Replace("'", "''"));
            // The full query runs first only to count rows for NoPaginas.
            Tabla = ADE.RegistroConsultado(out Error, Instruccion);
            if (Error != "")
            {
                Error = Error + "\r\n" + Instruccion;
                return Tabla;
            }
            // Holds the number of rows skipped before the page; for example, page 3 at 25 rows per
            // page skips 50.
            int ElementosPorPagina = (Pagina - 1) * LimitePagina;
            int NoElementos = Tabla.Rows.Count;
            // floor(count / limit) + 1; for example, 60 rows at 25 rows per page give floor(2.4) +
            // 1 = 3.
            NoPaginas = Convert.ToInt16(Math.Floor(NoElementos / Convert.ToDouble(LimitePagina)) + 1);
            string Pag = " OFFSET " + ElementosPorPagina + " ROWS FETCH NEXT " + LimitePagina + " ROWS ONLY";
            Tabla = ADE.RegistroConsultado(out Error, Instruccion + Pag);
            // If the database rejects OFFSET, the query is rewritten with ROW_NUMBER. The ORDER BY
            // clause (from ORDER to the end) moves into OVER(...) and is applied again outside,
            // and rows are chosen by NoFila; for example, page 2 at 25 rows selects NoFila BETWEEN
            // 25 AND 50.
            if (Error.Contains("OFFSET"))
            {
                int IOrder = Instruccion.IndexOf("ORDER");
                int IFinal = Instruccion.Length;
                string OrderBy = Instruccion.Substring(IOrder, IFinal - IOrder);
                Instruccion = Instruccion.Replace(OrderBy, "");
                string Ini = string.Format("WITH data AS (SELECT ROW_NUMBER() OVER ({0}) NoFila,", OrderBy);
                string Fin = string.Format(") SELECT * FROM data WHERE Nofila BETWEEN {0} AND {1} {2}", ElementosPorPagina, ElementosPorPagina + LimitePagina, OrderBy);
                // The '[' prefix marks the leading SELECT, so only that one is replaced by the
                // WITH header and subquery SELECTs are left alone.
                Instruccion = "[" + Instruccion;
                Instruccion = Instruccion.Replace("[SELECT", Ini) + Fin;
                Tabla = ADE.RegistroConsultado(out Error, Instruccion);
            }
            if (Error != "") Error = Error + "\r\n" + Instruccion;
            return Tabla;
        }

        #region INICIO  > MAKING THE A STRING WITH THE  "SELECT [.....] * 
            /// <summary>
            /// Returns the article SELECT for NombreListado, or an empty string with Error set when
            /// the user lacks the "&lt;NombreListado&gt;Consultar" permission. A returned query
            /// always contains " [AND] " before the search condition and ends with ORDER BY
            /// Descripcion ASC, which is what Listado checks and edits.
            /// </summary>
            private string InstruccionConsultaListado(string NombreListado, string TextoBusqueda)
            {
                // Quotes in the search text become '-' before the condition is built.
                TextoBusqueda = TextoBusqueda.Replace('\'', '-');
                models.ConfiguracionModel configModel = new models.ConfiguracionModel();
                string filtrosArticulos = configModel.obtenerConfiguracionNoBoleana("Filtros", NombreListado, "");
                String opciones = Helper.dosDecimalesParser( (configModel.obtenerConfiguracionNoBoleana("Campos", NombreListado, "")));

                string Condicion = " Codigo NOT LIKE 'x_x%' ";
                string OrdenarPor = "Descripcion", TipoOrden = "ASC";
                Error = "";
                string Campos = "";
                string CamposConfigurados = "";
                string[] camposComoArray;
                string campoFirstPart = "", campoSecondPart = "", separador = ",";

                ModeloSelvenix.clsSelvenix.clsAutorizacion ModeloAutorizacion = new ModeloSelvenix.clsSelvenix.clsAutorizacion();
                ModeloSelvenix.clsSelvenix.clsCatalogos modeloCatalogs = new ModeloSelvenix.clsSelvenix.clsCatalogos();

                string resultado = ModeloAutorizacion.ValidaPermiso(App.SessionCurrentUser, App.SessionCodigo, NombreListado + "Consultar", App.SessionCodigo);
                if (resultado == "1")
                {
                    string Condicion2 = Condicion; //copia de la condicion
                    //Se obtiene el criterio de busqueda que se manda en el registro de Filtros en Configuraciones
                    modeloCatalogs.CondicionListado(out Condicion, filtrosArticulos, TextoBusqueda, "");

                    if (Condicion == "")
                        Condicion = Condicion2;
                    else
                        Condicion = "(" + Condicion + ") AND " + Condicion2;

                    //Consulta los campos que se enviaran en el registro de Campos en Configuraciones
                    CamposConfigurados = AD.DatoConfiguracion("Campos", "", " Referencia = '" + NombreListado + "' AND Usuario = '' ");
                    // The Campos setting is a comma-separated list. Entries containing SELECT are
                    // split at "AS" into an expression and an alias.
                    camposComoArray = CamposConfigurados.Split(new char[] { ',' });

                    for (int i = 0; i < camposComoArray.Length; i++)
                    {
                        // The last entry gets no trailing comma. An entry containing printf also
                        // clears the separator, and it stays cleared for every entry after it.
                        if (i == camposComoArray.Length - 1)
                            separador = "";
                        if (camposComoArray[i].Contains("SELECT"))
                        {
                            campoFirstPart = camposComoArray[i].Substring(0, camposComoArray[i].IndexOf("AS"));
                            campoSecondPart = camposComoArray[i].Substring(camposComoArray[i].IndexOf("AS"));
                            // The subquery, stripped of parentheses and of the A. and B. prefixes,
                            // is run once as a test. If it fails the column becomes '' under the
                            // same alias, so one bad subquery does not stop the listing.
                            AD.RegistroConsultado(out Error, campoFirstPart.Replace("(", "").Replace(")", "").Replace("A." ,"").Replace("B.",""));
                            if (Error != "")
                                Campos = Campos + "''" + campoSecondPart + separador;
                            else
                                Campos = Campos + campoFirstPart + campoSecondPart + separador;
                        }
                        else
                        {
                            if (camposComoArray[i].Contains("printf"))
                                separador = "";
                            Campos = Campos + camposComoArray[i] + separador;
                        }
                    }

                    //Consulta el permiso para mostrar costos y precios sugeridos
                    string resultado2 = ModeloAutorizacion.ValidaPermiso(App.SessionCurrentUser, App.SessionCodigo, "MostrarCostos", App.SessionCodigo);
                    // Without MostrarCostos, every field whose text contains "Costo" is dropped.
                    // The list is rebuilt with a leading comma and its trailing comma is cut; for
                    // example, "Precio,Costo,Existencia" becomes ",Precio,Existencia".
                    if (resultado2 != "1")
                    {
                        string[] camposComoLista = Campos.Split(new char[] { ',' });
                        Campos = ",";
                        for (int i = 0; i < camposComoLista.Length; i++)
                        {
                            if (!camposComoLista[i].ToString().Contains("Costo") && camposComoLista[i].ToString() != "" && camposComoLista[i].ToString() !=null)
                                Campos = Campos + camposComoLista[i].ToString() + ",";
                        }
                        Campos = Campos.Substring(0, Campos.Length - 1);
                    }

                    // The placeholder articles stay hidden when Listado removes the search after [AND].
                    Campos = "SELECT Codigo,CodigoBarras,Descripcion" + Campos + ",Estado FROM [Tabla]" + NombreListado + " B WHERE Codigo != 'CONCEPTOFACTURA' AND" + Condicion2;

                    // The combined search condition goes after [AND], so Listado can cut it out
                    // when the search text is empty.
                    if (Condicion != "" && Condicion != null) { Campos = Campos + " [AND] " + Condicion; }
                    else { Campos += " [AND] "; }

                    Campos = Campos + " ORDER BY " + OrdenarPor + " " + TipoOrden + " ";
                    return Campos;
                }
                else
                { Error = "No tiene permisos para Consultar articulos"; return ""; }
            }
        #endregion FIN   > MAKING THE A STRING WITH THE  "SELECT [.....] * */

        #region BEGIN> BEWARE!! THIS __WAS__ THE LEGACY WAY OF CALLING ARTICLES
        /// <summary>
        /// Builds fields the same way as InstruccionConsultaListado, but for the articulos table,
        /// with the user, company, condition and ordering given by the caller, and Limit_OffSet
        /// appended after ORDER BY. Without the ArticulosConsultar permission it returns null with
        /// Error set.
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Limite = 0, string OrdenarPor = "Codigo",
            string TipoOrden = "DESC", string Filtros = "", string Buscar = "", string Paginacion = "1", string DireccionPaginacion = "",
            string CodigoEmpresa = "", string Usuario = "", string Limit_OffSet = "")
        {
          
            Error = "";
            string Campos = "", CamposConfigurados = "";
            string[] camposComoArray;
            string campoFirstPart = "", campoSecondPart = "", separador = ",";

            clsSelvenix.clsAccesoDatos AD = new clsSelvenix.clsAccesoDatos();
            ModeloSelvenix.clsSelvenix.clsAutorizacion ModeloAutorizacion = new ModeloSelvenix.clsSelvenix.clsAutorizacion();
            ModeloSelvenix.clsSelvenix.clsCatalogos modeloCatalogs = new ModeloSelvenix.clsSelvenix.clsCatalogos();

            string resultado = ModeloAutorizacion.ValidaPermiso(Usuario, CodigoEmpresa, "ArticulosConsultar", CodigoEmpresa);
            if (resultado == "1")
            {
                string Condicion2 = Condicion; //copia de la condicion
                //Se obtiene el criterio de busqueda que se manda en el registro de Filtros en Configuraciones
                modeloCatalogs.CondicionListado(out Condicion, Filtros, Buscar, "");
                if (Condicion == "")
                    Condicion = Condicion2;
                else
                    Condicion = "(" + Condicion + ") AND " + Condicion2;

                //Consulta los campos que se enviaran en el registro de Campos en Configuraciones
                CamposConfigurados = AD.DatoConfiguracion("Campos", "", " Referencia = 'Articulos' AND Usuario = '' ");
                camposComoArray = CamposConfigurados.Split(new char[] { ',' });
                for (int j = 0; j < camposComoArray.Length; j++)
                {
                    if (j == camposComoArray.Length - 1)
                        separador = "";
                    if (camposComoArray[j].Contains("SELECT"))
                    {
                        campoFirstPart = camposComoArray[j].Substring(0, camposComoArray[j].IndexOf("AS"));
                        campoSecondPart = camposComoArray[j].Substring(camposComoArray[j].IndexOf("AS"));
                        AD.RegistroConsultado(out Error, campoFirstPart.Replace("(", "").Replace(")", "").Replace("A.", "").Replace("B.", ""));
                        if (Error != "")
                            Campos = Campos + "''" + campoSecondPart + separador;
                        else
                            Campos = Campos + campoFirstPart + campoSecondPart + separador;
                    }
                    else
                    {
                        if (camposComoArray[j].Contains("printf"))
                            separador = "";
                        Campos = Campos + camposComoArray[j] + separador;
                    }
                }


                //Consulta el permiso para mostrar costos y precios sugeridos
                string resultado2 = ModeloAutorizacion.ValidaPermiso(Usuario, CodigoEmpresa, "MostrarCostos", CodigoEmpresa);
                if (resultado2 != "1")
                {
                    string[] camposComoLista = Campos.Split(new char[] { ',' });
                    Campos = ",";
                    for (int i = 0; i < camposComoLista.Length; i++)
                    {
                        if (!camposComoLista[i].ToString().Contains("Costo") && camposComoLista[i].ToString() != "" && camposComoLista[i].ToString() != null)
                            Campos = Campos + camposComoLista[i].ToString() + ",";
                    }
                    Campos = Campos.Substring(0, Campos.Length - 1);
                }

                // This query has no [AND] marker; the condition is joined with a plain AND.
                Campos = "SELECT Codigo,CodigoBarras,Descripcion" + Campos + ",Estado FROM [Tabla]articulos B WHERE Codigo != 'CONCEPTOFACTURA' ";
                if (Condicion != "" && Condicion != null)
                {
                    Campos = Campos + " AND " + Condicion;
                }
                Campos = Campos + " ORDER BY " + OrdenarPor + " " + TipoOrden + " " + Limit_OffSet;

                try
                {
                    return AD.RegistroConsultado(out Error, Campos);
                }
                catch (Exception ex)
                {
                    // The new exception carries only the message of the one caught.
                    throw new Exception(ex.Message);
                }

                finally
                {
                    // Runs on every path out of the try, so the query's error text is never
                    // returned through Error.
                    Error = "";
                }
            }
            else
            {
                Error = "No tiene permisos para Consultar articulos";
                return null;
            }
        }
        #endregion END > BEWARE!! THIS __WAS__ THE LEGACY WAY OF CALLING ARTICLES
    }
}
