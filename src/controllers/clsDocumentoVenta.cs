/*
 * Creates and maintains the lines of sale documents and other documents, and their header totals,
 * by building SQL statements and running them through clsAccesoDatos. guardarDesglose creates or
 * reuses a document folio and passes each new line to InsertarDesglose. InsertarDesglose takes
 * unit and stock data from the article row, checks stock, and inserts, accumulates onto or edits
 * the line. It then moves article Existencias by the quantity not yet applied, recomputes line
 * amounts with CalcularImportesVenta or CalcularImportesDescuento, and rolls them onto the header
 * through GuardarTotales and CalcularTotales. actualizarDatosDeDesglose and RevisarPromociones
 * rewrite discounts on existing lines, and the other methods delete lines, read validation
 * settings and prune temporary TMP sales. All amounts live in database rows, each computation step
 * reads the column the previous statement stored, and decimals in the statements follow the es-MX
 * culture that the constructor sets on the thread.
 */
using ModeloSelvenix.clsSelvenix;
using NLog;
using PelviVan.clsSelvenix;
using PelviVan.models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace PelviVan.controllers
{
    /// <summary>
    /// Apart from IDDesglose and the shared Error and Instruccion fields, an instance holds no
    /// document state: every method reads and rewrites database rows by folio, line number or Id.
    /// </summary>
    class clsDocumentoVenta{
        #region Attributes
        /// <summary>
        /// Static and shared by all instances; in this class only actualizarDatosDeDesglose writes
        /// to it.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private clsDocumentos Documentos;
        /// <summary>
        /// Supplies the next NumeroArticulo for a new line through Consecutivo, counted within the
        /// document folio.
        /// </summary>
        private clsFolios Folios = new clsFolios();
        private ConfiguracionesValidacionModel CfModel;
        private clsCliente Cliente;
        private ConfiguracionModel ConfiguracionModel;
        private ClientesDireccionModel CdModel;
        private ClienteModelo ClienteModelo;
        private ArticulosModel ArticuloModelo;
        /// <summary>
        /// Looks up the article row by Codigo at the start of InsertarDesglose; that row's first
        /// entry supplies unit, product key, stock, box size and category.
        /// </summary>
        private clsArticulo ClsArticulos = new clsArticulo();
        private List<string> data;
        /// <summary>
        /// Receives the out error of queries in methods that declare no Error of their own;
        /// InsertarDesglose, guardarDesglose and actualizarDatosDeDesglose hide it behind a
        /// parameter or local of the same name.
        /// </summary>
        private string Error = "";
        /// <summary>
        /// Scratch text for the statement being built; every method overwrites it, so after a call
        /// it holds only the last statement that call built.
        /// </summary>
        private string Instruccion = "";
        /// <summary>
        /// Runs every query and change; DatoTablas yields a single value as text and
        /// RegistroConsultado a DataTable.
        /// </summary>
        private clsAccesoDatos Funcion = new clsAccesoDatos();
        /// <summary>
        /// Set by guardarDesglose to the id of the line it just added, so callers can read it after
        /// the call; an exception in that call leaves it unchanged.
        /// </summary>
        public string IDDesglose = "";
        #endregion
        #region Functions
        /// <summary>
        /// Sets es-MX on the calling thread, not only on this object, so it also governs how
        /// decimals concatenated into SQL text are written by every later method on that thread.
        /// </summary>
        public clsDocumentoVenta(){
            // Configurando formato culture
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");

            Documentos = new clsDocumentos();
            CfModel = new ConfiguracionesValidacionModel();
            Cliente = new clsCliente();
            ConfiguracionModel = new ConfiguracionModel();
            CdModel = new ClientesDireccionModel();
            ClienteModelo = new ClienteModelo();
            ArticuloModelo = new ArticulosModel();
            data = new List<string>();
            data.Add("");
        }
        /// <summary>
        /// Saves a header and, for the empty action, one line, then returns [error text, folio,
        /// line id]. The error text is empty on success. Folio and amounts are settled by
        /// InsertarDocumento and InsertarDesglose; this method only chooses the cost and forwards
        /// the article row's keys.
        /// </summary>
        public List<string> guardarDesglose(out string Error, string Id, string Documento, string Folio, string FolioAleatorio, string NombreValidacion, string FechaDocumento, string FechaPrometido, string CondicionPago, string DiasCredito, string CodigoPromocion, string CodigoMoneda, string TipoCambio, string DesglosarPrecio, string ReceptorFacturacion, string SucursalFacturacion, string Observaciones, string CorreoEnvio, string CodigoEquipo, string DescripcionFallo, string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, string Estado, string FolioServicio, string Vendedor, string Ruta, string TipoDescuento, bool Acumular, bool Preferido, string DescripcionComplementaria, decimal Cantidad, bool ActualizarInventario, string PrecioPreferente, System.Data.DataTable articulo = null, string codigoArticulo = "", int cantAMultiplicar = 0, bool calc = false, string descuento = "0", decimal ValorUnitario = 0, string folioDocumento = "", string Accion = "", decimal puntos = 0)
        {
            Error = ""; string Folio3 = ""; string IdDesglose = "";
            try
            {
                // A missing folio or the Guardar action creates a new header; InsertarDocumento
                // hands back the folio it generated through Folio3.
                if (Folio == "" || Folio == null || Accion == "Guardar")
                {
                    Documentos.InsertarDocumento(out Error, out Folio3, Documento, Folio, FolioAleatorio, "", "", "", "", "", "", "", "", "", "", NombreValidacion, FechaDocumento, FechaPrometido, "", "", "", CondicionPago, DiasCredito, CodigoPromocion, CodigoMoneda, TipoCambio, DesglosarPrecio, ReceptorFacturacion, SucursalFacturacion, "", "", "", "", Observaciones, CorreoEnvio, CodigoEquipo, DescripcionFallo, "", "", TipoDescuento, "", "", "", "", "", "", "", "", "", "", Adicional1, Adicional2, Adicional3, Adicional4, Adicional5, Estado, "", "", "", "", "", "", "", "", "", "", FolioServicio, Vendedor, Ruta, "", "", "", App.SessionCodigo, App.SessionCurrentUser, puntos);
                }
                else
                {
                    // Otherwise the line goes onto the document the caller already holds.
                    Folio3 = Folio;
                }

                // Only the empty action adds a line; Guardar and every other action stop after the
                // header and return an empty line id. When a line is added, articulo must hold at
                // least one row, or the indexing throws and the message ends up in Error.
                if (Accion == "")
                {
                    // Cost defaults to the average piece cost; the PrecioReferencia setting
                    // UltimoCostoPieza switches it to the last piece cost.
                    decimal Costo = Convert.ToDecimal(articulo.Rows[0]["CostoPromedioPieza"].ToString());
                    if (Funcion.DatoConfiguracion("PrecioReferencia", "", "") == "UltimoCostoPieza")
                        Costo = Convert.ToDecimal(articulo.Rows[0]["UltimoCostoPieza"].ToString());
                    // Amount fields go in as zero because InsertarDesglose recomputes them
                    // afterwards through CalcularImportesVenta. The empty Verificar makes it read
                    // the stock-check setting, and Estado Activo makes it pick the default
                    // validation for this document type.
                    InsertarDesglose(out Error, out IdDesglose, Documento, Id, Folio3, 0, codigoArticulo, Cantidad, articulo.Rows[0]["UnidadMedidaPiezaDescripcion"].ToString(), 0, DescripcionComplementaria, Convert.ToDecimal(ValorUnitario), Convert.ToDecimal(descuento), TipoDescuento, 0, 0, 0, 0, 0, 0, "", 0, 0, Costo, "", "Activo", ActualizarInventario.ToString(), DesglosarPrecio, CodigoMoneda, TipoCambio, articulo.Rows[0]["ClaveProdServ"].ToString(), articulo.Rows[0]["UnidadMedidaPieza"].ToString(), Acumular.ToString(), articulo.Rows[0]["CodigoBarras"].ToString(), "", "", "", "", "", "", "", "", "", "", Preferido, App.SessionCodigo, App.SessionCurrentUser);
                }
                IDDesglose = IdDesglose;
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
            }
            // Runs after the try block whatever its outcome, storing PrecioPreferente and
            // TipoDescuento on the header identified by Folio3.
            Instruccion = "UPDATE [Tabla]documento" + Documento + " SET PrecioPreferente='" + Texto(PrecioPreferente) + "', TipoDescuento = '" + Texto(TipoDescuento) + "' WHERE Folio='" + Texto(Folio3) + "'";
            Funcion.RegistroModificado(Instruccion);
            List<string> listaInsertado = new List<string>();
            // The result is positional: index 0 is the error text, index 1 the folio and index 2
            // the new line id.
            listaInsertado.Add(Error);
            listaInsertado.Add(Folio3);
            listaInsertado.Add(IdDesglose);
            return listaInsertado;
        }
        /// <summary>
        /// Spreads a general discount over the given lines in the Descuento2 and Descuentos2
        /// columns, then rewrites the header totals. With Dinero the amount is split evenly: 90
        /// over 3 lines gives 30 each, so Total = subimporte - 30. With Porcentaje each line loses
        /// its own share: subimporte 200 at 10 gives Descuentos2 20 and Total 180. Any other
        /// tipoDescuento leaves the lines alone and writes DescuentoGeneral 0.
        /// </summary>
        public List<string> actualizarDatosDeDesglose(System.Data.DataTable desglose, string folioDocumento, string codigoCliente, string tipoDescuento, double descuentoGeneral = 0)
        {
            clsAccesoDatos db = new clsAccesoDatos();
            string Error = "";
            List<string> errores = new List<string>();
            // The count is a double so the Dinero split is a fractional division; with no rows the
            // loop body doesn't run, so that division is never reached.
            double totalDesgloses = desglose.Rows.Count;
            double totalDescuentos = 0;
            foreach (System.Data.DataRow row in desglose.Rows)
            {
                string id = row["id"].ToString();
                string Instruccion = "";
                if (tipoDescuento == "Dinero")
                {
                    double descuentoDesglose = descuentoGeneral / totalDesgloses;
                    Instruccion = "UPDATE [Tabla]desgloseventa SET Descuento2 = " + descuentoDesglose + ", TipoDescuento2 = '" + tipoDescuento + "',  Descuentos2 = " + descuentoDesglose + ", Total = (subimporte - " + descuentoDesglose + "), importe = (subimporte - " + descuentoDesglose + ") WHERE foliodocumento = '" + folioDocumento + "' AND id = " + id;
                    db.RegistroModificado(Instruccion);
                    // Assigned rather than summed, because the n equal shares add back up to
                    // descuentoGeneral.
                    totalDescuentos = descuentoGeneral;
                }
                else if (tipoDescuento == "Porcentaje")
                {
                    Instruccion = "UPDATE [Tabla]desgloseventa SET Descuento2 = " + descuentoGeneral + ", TipoDescuento2 = '" + tipoDescuento + "', Descuentos2 = ((subimporte/100)*"+descuentoGeneral+"), Total = (subimporte - ((subimporte/100)*"+descuentoGeneral+")), importe = (subimporte - ((subimporte/100)*"+descuentoGeneral+")) WHERE foliodocumento = '" + folioDocumento + "' AND id = " + id;
                    db.RegistroModificado(Instruccion);
                    // Reads back the amount the database computed, so the header figure matches
                    // the stored line values.
                    totalDescuentos += Convert.ToDouble(db.DatoTablas("SELECT Descuentos2 FROM [Tabla]desgloseventa WHERE id = " + id, ""));
                }                
                if (Error != "")
                {
                    logger.Error(Error, "Error editarndo el articulo Codigo ^{0}", row["CodigoArticulo"].ToString());
                    errores.Add( id );
                }
            }
            // DescuentoGeneral must be stored before the next statement, which derives Total and
            // importe from it plus DescuentoIndividual.
            db.RegistroModificado("UPDATE [Tabla]documentoventa SET DescuentoGeneral = " + totalDescuentos + " WHERE folio = '" + folioDocumento + "'");
            db.RegistroModificado("UPDATE [Tabla]documentoventa SET Total = (subImporte - (DescuentoGeneral + DescuentoIndividual)), importe = (subImporte - (DescuentoGeneral + DescuentoIndividual)) WHERE folio = '" + folioDocumento + "'");
            return errores;
        }
        /// <summary>
        /// Deletes one sale line by passing the sale tables and current settings to
        /// Documentos.EliminarArticulo. The settings are the Venta inventory switch, the discount
        /// type, the preferred-capture switch read from the Compra section and the configured
        /// validation. Returns the error text EliminarArticulo reports.
        /// </summary>
        public string eliminarDesglose(string idDesglose, string folioDocumento)
        {
            Boolean InventarioArticulos = ConfiguracionModel.obtenerConfiguracionCheckbox("InventarioArticulos", "Venta", "");
            string TipoDescuento = ConfiguracionModel.obtenerConfiguracionNoBoleana("TipoDescuento", "", "");
            Boolean Preferido = ConfiguracionModel.obtenerConfiguracionCheckbox("CapturarPreferido", "Compra", "");
            string SessionCodigo = App.SessionCodigo;
            string SessionCurrentUser = App.SessionCurrentUser;
            string Validacion = CfModel.obtenerConfiguracionValidacion();
            string Error = "";
            Documentos.EliminarArticulo(out Error, "DesgloseVenta", "Venta", idDesglose, folioDocumento, false, InventarioArticulos, TipoDescuento, Validacion, App.SessionTipoMoneda, false, Preferido, SessionCodigo, SessionCurrentUser);
            return Error;
        }
        /// <summary>
        /// Returns the default Venta validation marked Cobranza as "Id - Validacion", the shape
        /// that AfectaInventario and InsertarDesglose split on the hyphen. Any failure, including
        /// no matching row, is swallowed and yields an empty string.
        /// </summary>
        public string NombreValidacion()
        {
            DataTable Consultado = null;
            string NombreValidacion = "";
            try
            {
                Consultado = Funcion.RegistroConsultado(out Error, "SELECT Id,Validacion FROM [Tabla]ConfiguracionesValidacion WHERE Documento = 'Venta' AND Predeterminado = 'Cobranza' ");
                // If several validations are marked Cobranza, only the first returned row counts.
                NombreValidacion = Consultado.Rows[0]["Id"] + " - " + Consultado.Rows[0]["Validacion"];
            }
            catch
            {
            }
            return NombreValidacion;
        }
        /// <summary>
        /// Tells whether the validation named by an "Id - Validacion" text moves stock, and answers
        /// true when the lookup or the conversion fails.
        /// </summary>
        public Boolean AfectaInventario(string NombreValidacion)
        {
            DataTable Consultado = null;
            // Takes the text before the first hyphen and trims it, so "3 - Cobranza" gives "3". A
            // null argument throws here, outside the try block.
            string IdValidacion = NombreValidacion.Split('-')[0].Trim();
            Boolean ValidacionInventario = true;
            try
            {
                Consultado = Funcion.RegistroConsultado(out Error, "SELECT AfectaInventario FROM [Tabla]ConfiguracionesValidacion WHERE Documento = 'Venta' AND Id = '" + IdValidacion + "'");
                ValidacionInventario = Convert.ToBoolean(Consultado.Rows[0]["AfectaInventario"]);
            }
            catch
            {
            }
            return ValidacionInventario;
        }
        /// <summary>
        /// Lists every active Venta validation as "Id - Validacion", joined by CONCAT inside the
        /// query; a query with no rows gives an empty list.
        /// </summary>
        public List<string> obtenerValidaciones()
        {
            List<string> validacion = new List<string>();
            string campos = "CONCAT(Id,' - ',Validacion) AS Codigo";
            string tabla = "ConfiguracionesValidacion";
            string Instruccion = string.Format("SELECT {0} FROM [Tabla]{1} WHERE Documento = 'Venta' AND Estado = 'Activo'", campos, tabla);
            DataTable Consultado = Funcion.RegistroConsultado(out Error, Instruccion);
            if (Consultado.Rows.Count >= 0)
            {
                for (int MAX = 0; MAX < Consultado.Rows.Count; MAX++)
                {
                    string dato = Consultado.Rows[MAX]["Codigo"].ToString();
                    validacion.Add(dato);
                }
            }
            else
            {
                validacion.Add("");
            }
            return validacion;
        }
        /// <summary>
        /// Inserts, accumulates onto or edits one document line, moves stock for it, and recomputes
        /// the line amounts and the header totals. Returns the line id, but when stock mode 2
        /// blocks the line it returns the error message instead and leaves FolioRegistrado empty.
        /// On exit Error holds any warning text followed by the last error.
        /// </summary>
        public string InsertarDesglose(out string Error, out string FolioRegistrado, string Documento, string Id, string FolioDocumento, int NumeroArticulo, string CodigoArticulo, decimal Cantidad, string UnidadMedida, int VentaPorCaja, string DescripcionComplementaria, decimal ValorUnitario, decimal Descuento, string TipoDescuento, decimal SubImporte, decimal Descuentos, decimal Importe, decimal ImpuestosTrasladados, decimal ImpuestosRetenidos, decimal Total, string FechaReferencia, decimal Actualizados, decimal Validados, decimal Costo, string Tecnico, string Estado, string ActualizarInventario, string DesglosarPrecio, string MonedaDocumento, string TipoCambioDocumento, string ClaveProdServ, string ClaveUnidad, string Acumular, string NoIdentificacion, string Fecha = "", string FormatoFecha = "", string Verificar = "", string Complemento = "", string FraccionArencelaria = "", string CantidadAduana = "", string UnidadAduana = "", string ValorUnitarioAduana = "", string ValorDolares = "", string DesglosarDescuentos = "", bool Preferido = false, string CodigoEmpresa = "", string UsuarioCreacion = "", decimal puntos = 0)
        {
            // Where stays empty and is appended unchanged to the column lists and SET clauses.
            string Where = "", Advertencia = "", NoArt;            
            // The article is read once and its first row supplies the defaults below; where that
            // row is indexed outside a try block, a code with no article throws.
            DataTable articulo = ClsArticulos.Seleccionar(CodigoArticulo, "", "*", "Codigo", "", "");
            FolioRegistrado = "";

            Error = "";
            string IdValidacion = "";
            DataTable validacion = null;
            // The caller's Fecha and FormatoFecha are always replaced, so every timestamp written
            // comes from FechaActual in this fixed format.
            FormatoFecha = "yyyy-MM-dd HH:mm:ss";
            Fecha = Funcion.FechaActual();
            string returnID = "", IdExistente = "";
            // A missing unit key pulls both the unit key and its description from the article.
            if (ClaveUnidad == "" || ClaveUnidad == null)
            {
                ClaveUnidad = articulo.Rows[0]["UnidadMedidaPieza"].ToString();
                UnidadMedida = articulo.Rows[0]["UnidadMedidaPiezaDescripcion"].ToString();
            }
            if (ClaveProdServ == "" || ClaveProdServ == null)
                ClaveProdServ = articulo.Rows[0]["ClaveProdServ"].ToString();
            
            // Acumular is text and must convert to a boolean. When true, it looks for an active
            // line on this folio with the same article, description and exact unit price, so the
            // quantity is added to that line instead of starting a new one.
            if (Convert.ToBoolean(Acumular))
            {
                IdExistente = ComprobarExistente(out Error, Documento, CodigoArticulo, DescripcionComplementaria, ValorUnitario, FolioDocumento, CodigoEmpresa);
            }
            decimal Existencias = 0;
            // AfectaInventarioValidacion starts at "1", so stock moves unless a validation row
            // says otherwise. CategoriaAfectada stays empty if the article read fails, which
            // switches off both the stock check and the stock update.
            string CategoriaAfectada = "", AfectaInventarioValidacion = "1";
            try
            {
                // Selling by box converts to pieces: 2 boxes with PiezasPorCaja 12 become 24.
                if (VentaPorCaja == 1)
                    Cantidad *= Convert.ToDecimal(articulo.Rows[0]["PiezasPorCaja"].ToString());
                // An empty Verificar reads the Verificar_Existencias setting; "1" only warns on a
                // shortage and "2" blocks the line.
                if (Verificar == "")
                    Verificar = Funcion.DatoConfiguracion("Verificar_Existencias", "", "");
                try
                {
                    // Unreadable Existencias counts as zero stock.
                    Existencias = Convert.ToDecimal(articulo.Rows[0]["Existencias"].ToString());
                }
                catch
                {
                    Existencias = 0;
                }
                CategoriaAfectada = articulo.Rows[0]["Categoria"].ToString();
            }
            catch
            {
            }
            // True for a new line or a lowered quantity, false when the stored quantity is at or
            // below the new one; mode 2 blocks only in the true case.
            Boolean verificar = verificacionCantidad(Convert.ToDecimal(Cantidad), CodigoArticulo, Id);
            // Stock checks cover only outgoing Venta, Salida and FacturaCliente lines of Producto
            // articles. With 3 in stock and 5 requested, mode 1 records a warning and mode 2
            // returns the error.
            if ((Documento == "Venta" || Documento == "Salida" || Documento == "FacturaCliente") && CategoriaAfectada == "Producto")
            {
                // Salida, Venta y Factura de Cliente
                if (Verificar == "1")
                {
                    if (Existencias < Convert.ToDecimal(Cantidad))
                        Advertencia = "El inventario se afectó en negativo";
                }
                else if (Verificar == "2" & verificar == true)
                {
                    if (Existencias < Convert.ToDecimal(Cantidad))
                    {
                        Error = "No hay suficientes Existencias";
                        // Leaves before anything is written; the caller gets the message both as
                        // the return value and in Error.
                        return Error;
                    }
                }
            }
            // The validation lookup runs only for document types outside this list; listed types
            // keep AfectaInventarioValidacion at "1".
            if (Documento != "CreditoCliente" && Documento != "FacturaCliente" && Documento != "FacturaProveedor" && !Documento.Contains("cfdi") && Documento != "Entrada" && Documento != "Salida" && Documento != "Rechazo" && Documento != "Devolucion")
            {
                // A blank or Activo Estado takes the validation whose Predeterminado is Cobranza
                // or Final for this document type.
                if ((Estado == "") || (Estado == null) || (Estado == "Activo"))
                    IdValidacion = Funcion.DatoTablas("SELECT Id FROM [Tabla]configuracionesvalidacion WHERE Documento = '" + Documento + "' AND (Predeterminado = 'Cobranza' OR Predeterminado = 'Final')", CodigoEmpresa);
                else if (Estado.Contains("-"))
                {
                    // "5 - Nombre" yields "5" once spaces are removed; an Estado without a hyphen
                    // is used whole as the Id.
                    string[] dt = Estado.Split('-');
                    IdValidacion = dt[0].ToString();
                    IdValidacion = IdValidacion.Replace(" ", "");
                }
                else if (!Estado.Contains("-"))
                    IdValidacion = Estado;
                if (Error == "El inventario se afectó en negativo")
                    Advertencia = Error;
                // A missing validation row leaves AfectaInventarioValidacion at "1", because the
                // indexing failure below is swallowed.
                validacion = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]configuracionesValidacion WHERE Id = '" + IdValidacion + "'");
                try
                {
                    AfectaInventarioValidacion = validacion.Rows[0]["AfectaInventario"].ToString();
                }
                catch
                {                    
                }
            }
            // The CONCEPTOFACTURA code keeps whatever unit it was given; other codes fall back to
            // the article's piece unit.
            if ((UnidadMedida == "" || UnidadMedida == null) && CodigoArticulo != "CONCEPTOFACTURA")
            {
                UnidadMedida = articulo.Rows[0]["UnidadMedidaPiezaDescripcion"].ToString();
                ClaveUnidad = articulo.Rows[0]["UnidadMedidaPieza"].ToString();
            }
            try
            {
                // A combined "key-description" unit is split, so "PZ-Pieza" gives ClaveUnidad "PZ"
                // and UnidadMedida "Pieza". A null UnidadMedida throws here and is ignored.
                if (UnidadMedida.Contains('-'))
                {
                    string[] dataT = UnidadMedida.Split('-');
                    UnidadMedida = dataT[1];
                    ClaveUnidad = dataT[0];
                }
            }
            catch
            {
                
            }
            // An empty Id means a new line, unless accumulation found a line to add to.
            if (Id == null || Id == "")
            {
                if (IdExistente == "")
                {
                    // NumeroArticulo is the next consecutive number within this folio, and the
                    // stock and amount updates below find the line by it.
                    NoArt = Folios.Consecutivo("Desglose" + Documento, "NumeroArticulo", "NumeroArticulo", "", "", "FolioDocumento='" + FolioDocumento + "'");
                    // Stores the line with Estado Activo, whatever the Estado argument says, and
                    // with the amounts as passed; the recomputation below overwrites them. One
                    // timestamp fills FechaReferencia, FechaCreacion and FechaModificacion.
                    Instruccion = "INSERT INTO [Tabla]desglose" + Documento + " (FolioDocumento, NumeroArticulo, CodigoArticulo, Cantidad, UnidadMedida, VentaPorCaja, DescripcionComplementaria, ValorUnitario, Descuento,TipoDescuento, SubImporte, Descuentos, Importe, ImpuestosTrasladados, ImpuestosRetenidos, Total, FechaReferencia, Actualizados, Validados, Costo, Tecnico, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion, ClaveProdServ, ClaveUnidad, NoIdentificacion " + Where + ") VALUES('" + Texto(FolioDocumento) + "', " + NoArt + ", '" + Texto(CodigoArticulo) + "', " + Cantidad + ", '" + Texto(UnidadMedida) + "', " + VentaPorCaja + ", '" + Texto(DescripcionComplementaria) + "', " + ValorUnitario + ", " + Descuento + ", '" + Texto(TipoDescuento) + "', " + SubImporte + ", " + Descuentos + ", " + Importe + ", " + ImpuestosTrasladados + ", " + ImpuestosRetenidos + ", " + Total + ", '" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', " + Actualizados + ", " + Validados + ", " + Costo + ", '" + Texto(Tecnico) + "', 'Activo', '" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', '" + Texto(UsuarioCreacion) + "', '" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', '" + Texto(UsuarioCreacion) + "', '" + Texto(ClaveProdServ) + "','" + Texto(ClaveUnidad) + "','" + Texto(NoIdentificacion) + "')";
                }
                else
                {
                    // Accumulating reuses the existing line's NumeroArticulo, so the stock and
                    // amount updates below hit that row.
                    NoArt = Funcion.DatoTablas("SELECT NumeroArticulo FROM [Tabla]desglose" + Documento + " WHERE Id = " + IdExistente, CodigoEmpresa);
                    // The quantity is added to the stored one (5 + 3 = 8), while unit price and
                    // cost are replaced by the new values.
                    Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET Cantidad= Cantidad +" + Cantidad + ", ValorUnitario=" + ValorUnitario + ", Costo=" + Costo + ",FechaModificacion='" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', UsuarioModificacion='" + Texto(UsuarioCreacion) + Where + "' WHERE Id = '" + IdExistente + "'";
                }
            }
            else
            {
                // Editing an existing line replaces its quantity outright; its NumeroArticulo is
                // read back from the row, which must exist.
                returnID = Id;
                Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET  Cantidad=" + Cantidad + ",  DescripcionComplementaria='" + Texto(DescripcionComplementaria) + "', ValorUnitario=" + ValorUnitario + ", Descuento='" + Descuento + "', TipoDescuento='" + Texto(TipoDescuento) + "', NoIdentificacion='" + Texto(NoIdentificacion) + "', ClaveProdServ = '" + Texto(ClaveProdServ) + "', FechaModificacion='" + Convert.ToDateTime(Fecha).ToString(FormatoFecha) + "', UsuarioModificacion='" + Texto(UsuarioCreacion) + Where + "' WHERE Id = '" + Id + "'";
                DataTable Consultado = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]desglose" + Documento + "  WHERE Id = " + Id);
                NoArt = Consultado.Rows[0]["NumeroArticulo"].ToString();
            }
            try
            {
                string ExistenciasArticulo = "", ExistenciasArticuloPreferido = "", vPreferido = "";
                // For new and accumulated lines, the value RegistroModificado returns when given
                // the table name becomes the line id; an edited line keeps the caller's Id.
                if (returnID == "")
                    returnID = Funcion.RegistroModificado(Instruccion, "desglose" + Documento);
                else
                    Funcion.RegistroModificado(Instruccion, "desglose" + Documento);
                try
                {
                    ExistenciasArticulo = articulo.Rows[0]["Existencias"].ToString();
                    // Preferred-stock values are gathered only for Venta and Compra with Preferido
                    // set.
                    if (Preferido && (Documento == "Venta"|| Documento == "Compra"))
                    {
                        ExistenciasArticuloPreferido = articulo.Rows[0]["ExistenciasPreferido"].ToString();
                        vPreferido = Convert.ToString(Cantidad);
                    }
                    if (Complemento == "ComercioExterior")
                    {
                        // Foreign-trade goods rows are added only for new lines; editing a line
                        // leaves exteriormercancias alone.
                        if (Id == null || Id == "")
                        {
                            Instruccion = "INSERT INTO [Tabla]exteriormercancias (FolioDocumento, NoIdentificacion, FraccionArancelaria,CantidadAduana,UnidadAduana,ValorUnitarioAduana,ValorDolares, UsuarioCreacion,FechaCreacion) VALUES ('" + Texto(FolioDocumento) + "','" + Texto(NoIdentificacion) + "','" + Texto(FraccionArencelaria) + "','" + Texto(CantidadAduana) + "','" + Texto(UnidadAduana) + "','" + Texto(ValorUnitarioAduana) + "','" + Texto(ValorDolares) + "','" + Texto(UsuarioCreacion) + "','" + Funcion.FechaActual() + "')";
                            Funcion.RegistroModificado(Instruccion);
                            if (ValorDolares != "")
                            {
                                // TotalUSD on the complement is the sum of ValorDolares over all
                                // goods rows of this folio, recomputed after each insert.
                                string ValorTotalUSD = Funcion.DatoTablas("SELECT SUM(ValorDolares) FROM [Tabla]exteriormercancias WHERE FolioDocumento='" + FolioDocumento + "'", CodigoEmpresa);
                                Instruccion = "UPDATE [Tabla]exteriorcomplemento SET TotalUSD = " + ValorTotalUSD + " WHERE FolioDocumento='" + FolioDocumento + "'";
                                Funcion.RegistroModificado(Instruccion);
                            }
                        }
                    }
                }
                catch
                {                    
                    ExistenciasArticulo = "0";
                    ExistenciasArticuloPreferido = "0";
                }
                // Stock moves only when all three hold: the ActualizarInventario text is true or
                // True, the validation affects inventory, and the article is a Producto.
                if ((ActualizarInventario == "true" || ActualizarInventario == "True") && AfectaInventarioValidacion == "1" && CategoriaAfectada == "Producto")
                {
                    string inventario = "-=",  vInvPreferido = "";
                    // Incoming document types add to stock; every other type subtracts.
                    if (Documento == "Devolucion" || Documento == "Entrada" || Documento == "FacturaProveedor" || Documento == "Requisicion" || Documento == "Compra" || Documento == "CreditoCliente")
                        inventario = "+=";
                    if (Preferido && (Documento == "Venta" || Documento == "Compra"))
                    {
                        vInvPreferido = ", a.ExistenciasPreferido " + inventario + " CantidadPreferido - ActualizadosPreferido ";
                    }
                    // Reduced to "+" or "-" because the operator goes into an arithmetic
                    // expression, not an assignment.
                    inventario = inventario.Replace("=", "");
                    // Moves only the part not yet applied, Cantidad - Actualizados: a line that
                    // moved 5 earlier and is now set to 8 subtracts 3 more.
                    Instruccion = "UPDATE [Tabla]articulos SET Existencias = (SELECT Existencias FROM [Tabla]articulos WHERE Codigo = '" + CodigoArticulo + "') " + inventario + "(SELECT(Cantidad - Actualizados) FROM [Tabla]desglose" + Documento + " WHERE CodigoArticulo = '" + CodigoArticulo + "' AND NumeroArticulo = '" + NoArt + "' AND FolioDocumento = '" + FolioDocumento + "')WHERE Codigo = '" + CodigoArticulo + "'";
                    Funcion.RegistroModificado(Instruccion);

                    // Must follow the stock update; setting Actualizados = Cantidad first would
                    // make the difference zero and leave the stock unmoved.
                    Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET Actualizados = Cantidad WHERE CodigoArticulo = '" + CodigoArticulo + "' AND NumeroArticulo = '" + NoArt + "' AND FolioDocumento = '" + FolioDocumento + "'";
                    Funcion.RegistroModificado(Instruccion);
                }
                
                // cobrocfdi lines get no amount recomputation and no header totals.
                if (Documento != "cobrocfdi")
                {
                    // DesglosarDescuentos "true", exact lower case, picks the path that takes the
                    // discount off the price before taxes are split out; otherwise only quantity,
                    // discount and total are recomputed.
                    if (DesglosarDescuentos == "true")
                        CalcularImportesDescuento(out Error, "desglose" + Documento, "FolioDocumento", FolioDocumento, DesglosarPrecio, Documento, Convert.ToString(NoArt), CodigoArticulo, TipoDescuento);
                    else
                        CalcularImportesVenta(out Error, "desglose" + Documento, "FolioDocumento", FolioDocumento, DesglosarPrecio, Documento, Convert.ToString(NoArt), CodigoArticulo, TipoDescuento);
                    // Traslado lines get their amounts recomputed, but the header totals aren't
                    // rewritten.
                    if (Documento != "Traslado")
                        GuardarTotales(out Error, Documento, "Folio", FolioDocumento, MonedaDocumento);
                }
                FolioRegistrado = returnID;
            }
            catch (Exception Ex)
            {
                Error = Ex.Message;
            }
            // A negative-stock warning is kept in front of any error, so Error is non-empty even
            // when the line was saved.
            Error = Advertencia + Error;
            return returnID;
        }
        /// <summary>
        /// Compares against desgloseventa whatever the document type. A stored 5 against a new 8
        /// gives false, a stored 5 against a new 3 gives true, and no stored line gives true.
        /// </summary>
        private bool verificacionCantidad(decimal Cantidad, string codigo, string idDesglose)
        {
            string verificacion = Funcion.DatoTablas("SELECT Cantidad FROM [Tabla]desgloseventa WHERE id = '" + idDesglose + "' AND CodigoArticulo = '" + codigo + "'", "");
            if (verificacion != "")
            {
                decimal verificacionDecimal = Convert.ToDecimal(verificacion);
                if (verificacionDecimal <= Cantidad)
                {                    
                    return false;
                }
            }            
            return true;
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal: d'Arte becomes
        /// d''Arte. Null stays null, which string concatenation writes as nothing.
        /// </summary>
        private static string Texto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
        /// <summary>
        /// Returns the Id of an active line on this folio with the same article, description and
        /// exact unit price; InsertarDesglose treats an empty result as no match.
        /// </summary>
        public string ComprobarExistente(out string Error, string Documento, string CodigoArticulo, string DComplementaria, decimal ValorUnitario, string Folio, string CodigoEmpresa)
        {
            string returnID = "";
            Error = "";
            returnID = (Funcion.DatoTablas("SELECT Id  FROM [Tabla]desglose" + Documento + " WHERE CodigoArticulo = '" + Texto(CodigoArticulo) + "' AND FolioDocumento = '" + Texto(Folio) + "' AND DescripcionComplementaria = '" + Texto(DComplementaria) + "' AND ValorUnitario = " + ValorUnitario + " AND Estado != 'Eliminado'", CodigoEmpresa));
            return returnID;
        }
        /// <summary>
        /// Recomputes one line without taxes: SubImporte = ROUND(Cantidad*ValorUnitario,2), then
        /// Descuentos, Importe = SubImporte - Descuentos, and Total = Importe. Each statement reads
        /// the column the previous one stored, so the order matters. For example, 3 × 12.50 at 10
        /// percent gives 37.50, 3.75, 33.75 and 33.75.
        /// </summary>
        public void CalcularImportesVenta(out string Error, string NombreTabla, string CampoReferencia, string Folio, string DesglosePrecio, string Documento, string NumeroArticulo = "", string CodigoArticulo = "", string TipoDescuento = "Porcentaje", string CodigoEmpresa = "")
        {
            Error = "";
            string Redon = "ROUND(";
            string RedonD = ",2)";
            try
            {
                // The line is fetched to find it among active rows; with no match, indexing
                // Rows[0] throws and the empty catch leaves every column as it was.
                DataTable Consultado = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " = '" + Folio + "' AND NumeroArticulo = '" + NumeroArticulo + "' " +
                "AND CodigoArticulo =  '" + CodigoArticulo + "' AND Estado != 'Eliminado'");
               
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=" + Redon + "Cantidad*ValorUnitario" + RedonD + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[0]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[0]["NumeroArticulo"] + "' ";
                Funcion.RegistroModificado(Instruccion);

                // Porcentaje rounds both SubImporte and Descuento before applying the rate; any
                // other type takes Descuento as a plain amount.
                if (TipoDescuento == "Porcentaje")
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=" + Redon + "((" + Redon + "SubImporte" + RedonD + "*" + Redon + "Descuento" + RedonD + ")/100)" + RedonD + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[0]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[0]["NumeroArticulo"] + "' ";
                else
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=Descuento WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[0]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[0]["NumeroArticulo"] + "' ";
                Funcion.RegistroModificado(Instruccion);

                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Importe=SubImporte-Descuentos WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[0]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[0]["NumeroArticulo"] + "' ";
                Funcion.RegistroModificado(Instruccion);
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[0]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[0]["NumeroArticulo"] + "' ";
                Funcion.RegistroModificado(Instruccion);
            }
            catch { }
        }
        /// <summary>
        /// Recomputes lines with taxes: one line when both NumeroArticulo and CodigoArticulo are
        /// given, otherwise every active line of the folio. For each line it resets the tax totals
        /// and, if asked, takes taxes out of a tax-inclusive price. It then recomputes subtotal,
        /// discount and Importe, rebuilds the per-line tax rows and sets Total.
        /// </summary>
        public void CalcularImportes(out string Error, string NombreTabla, string CampoReferencia, string Folio, string DesglosePrecio, string Documento, string NumeroArticulo = "", string CodigoArticulo = "", string TipoDescuento = "Porcentaje", string CodigoEmpresa = "")
        {
            Error = "";            
            DataTable Consultado = null;
            if (NumeroArticulo != "" && CodigoArticulo != "")
                Consultado = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " = '" + Folio + "' AND NumeroArticulo = '" + NumeroArticulo + "' " +
                "AND CodigoArticulo =  '" + CodigoArticulo + "' AND Estado != 'Eliminado'");
            else
                Consultado = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " = '" + Folio + "'  AND Estado <> 'Eliminado'");
            // Both values are fixed, so Redon and RedonD always wrap expressions in ROUND(...,2).
            string Redondear = "True", Decimales = "2", Redon = "", RedonD = "";
            if (Convert.ToBoolean(Redondear))
            {
                Redon = "ROUND(";
                if (Decimales == "" || Decimales == null) Decimales = "0";
                RedonD = "," + Decimales + ")";
            }
            for (int i = 0; i < Consultado.Rows.Count; i++)
            {
                CodigoArticulo = Consultado.Rows[i]["CodigoArticulo"].ToString();
                NumeroArticulo = Consultado.Rows[i]["NumeroArticulo"].ToString();
                // Tax totals start at zero because the loop below adds each tax with +=; without
                // the reset, a second recomputation would double them.
                Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosRetenidos = '0.00',ImpuestosTrasladados = '0.00'  WHERE FolioDocumento = '" + Consultado.Rows[i]["FolioDocumento"] + "' AND NumeroArticulo =  '" + Consultado.Rows[i]["NumeroArticulo"] + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "'");
                // Article taxes come in ascending OrdenCalculo, so a tax that builds on another
                // follows it.
                DataTable Impuestos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]articulosimpuestos A INNER JOIN [Tabla]impuestos I ON A.CodigoImpuesto = I.Codigo WHERE CodigoArticulo ='" + Consultado.Rows[i]["CodigoArticulo"] + "' ORDER BY OrdenCalculo ASC");
                // Desglosar means ValorUnitario includes taxes and is first reduced to the pre-tax
                // price.
                if (DesglosePrecio == "Desglosar")
                {
                    decimal Monto = 0;
                    string TipoIEPS_IVA = "";
                    for (int MAX = 0; MAX < Impuestos.Rows.Count; MAX++)
                    {
                        if (Impuestos.Rows[MAX]["TipoImpuesto"].ToString() == "Trasladado" && Impuestos.Rows[MAX]["CodigoSAT"].ToString() == "002")
                            TipoIEPS_IVA += "IVA";
                        if (Impuestos.Rows[MAX]["TipoImpuesto"].ToString() == "Trasladado" && Impuestos.Rows[MAX]["CodigoSAT"].ToString() == "003")
                            TipoIEPS_IVA += "IEPS";
                    }
                    // Unless the transferred taxes are exactly one 002 and one 003, rates are
                    // netted and divided out once: transferred rates add and the others subtract.
                    // A lone 16 transferred turns 116 into 100; 16 transferred with 4 withheld
                    // divides by 1.12.
                    if (TipoIEPS_IVA != "IVAIEPS" && TipoIEPS_IVA != "IEPSIVA")
                    {
                        for (int MAX = Impuestos.Rows.Count - 1; MAX >= 0; MAX--)
                        {
                            if (Impuestos.Rows[MAX]["TipoImpuesto"].ToString() == "Trasladado")
                            {                                
                                Monto += Convert.ToDecimal(Impuestos.Rows[MAX]["Monto"].ToString());
                            }
                            else
                            {                                
                                Monto -= Convert.ToDecimal(Impuestos.Rows[MAX]["Monto"].ToString());
                            }
                        }
                        Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((" + Monto + "/100)+1) WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ";
                        Funcion.RegistroModificado(Instruccion);
                    }
                    else
                    {
                        // With both present, the price is divided by each rate in turn, last row
                        // first: 125.28 over 1.16 and then over 1.08 gives back 100.
                        for (int MAX = Impuestos.Rows.Count - 1; MAX >= 0; MAX--)
                        {
                            Monto = Convert.ToDecimal(Impuestos.Rows[MAX]["Monto"].ToString());
                            Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((" + Monto + "/100)+1) WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ";
                            Funcion.RegistroModificado(Instruccion);
                        }
                    }

                }
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=" + Redon + "Cantidad*ValorUnitario" + RedonD + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ";
                Funcion.RegistroModificado(Instruccion);
                if (TipoDescuento == "Porcentaje")
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=" + Redon + "((SubImporte*Descuento)/100)" + RedonD + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ";
                    Funcion.RegistroModificado(Instruccion);
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=Descuento WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ";
                    Funcion.RegistroModificado(Instruccion);
                }
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Importe=SubImporte-Descuentos WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ";
                Funcion.RegistroModificado(Instruccion);
                // Tax rows are rebuilt unless DesglosePrecio is empty, a space, No or null; the
                // old rows for this line are deleted first so reruns don't duplicate them.
                if (DesglosePrecio != "" && DesglosePrecio != " " && DesglosePrecio != "No" && DesglosePrecio != null)
                {
                    // Importe is read once, after the updates above, and is the base for every tax
                    // of the line.
                    string Importe = Funcion.DatoTablas("SELECT Importe FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ", "");
                    Funcion.RegistroModificado("DELETE FROM [Tabla]impuestos" + Documento + " WHERE CodigoArticulo = '" + CodigoArticulo + "' AND NumeroArticulo = '" + NumeroArticulo + "' AND FolioDocumento = '" + Folio + "' ");
                    for (int MAX = 0; MAX < Impuestos.Rows.Count; MAX++)
                    {
                        string AcumulableSuma = "";
                        // A tax with non-zero OrdenCalculo looks for stored tax rows of this folio
                        // and article whose tax has Acumulable equal to that order, and adds their
                        // Importe to its base. The inner loop keeps the last such row's value.
                        // Base 100 with 8 accumulated and a rate of 16 gives a base of 108 and a
                        // tax of 17.28.
                        if (Impuestos.Rows[MAX]["OrdenCalculo"].ToString() != "0")
                        {
                            DataTable ConsultaImpuestos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]impuestos" + Documento + " C INNER JOIN [Tabla]impuestos I ON I.Codigo = C.CodigoImpuesto WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND Acumulable = '" + Impuestos.Rows[MAX]["OrdenCalculo"].ToString() + "'");
                            if (ConsultaImpuestos.Rows.Count > 0)
                            {
                                decimal ImporteAcumulable = 0;
                                for (int MAXI = 0; MAXI < ConsultaImpuestos.Rows.Count; MAXI++)
                                {
                                    ImporteAcumulable = Convert.ToDecimal(ConsultaImpuestos.Rows[MAXI]["Importe"]);
                                }
                                AcumulableSuma = " + " + ImporteAcumulable + " ";
                            }
                        }
                        // Non-transferred taxes add to ImpuestosRetenidos and transferred ones to
                        // ImpuestosTrasladados.
                        if (Impuestos.Rows[MAX]["TipoImpuesto"].ToString() != "Trasladado")
                            Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosRetenidos  += " + Redon + "((Importe" + AcumulableSuma + ")*" + Impuestos.Rows[MAX]["Monto"] + ")/100" + RedonD + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ");
                        else
                            Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosTrasladados += " + Redon + "((Importe" + AcumulableSuma + ")*" + Impuestos.Rows[MAX]["Monto"] + ")/100" + RedonD + " WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ");
                        // Stores base and amount for each tax so later taxes of the same line can
                        // build on them.
                        Funcion.RegistroModificado("INSERT INTO [Tabla]impuestos" + Documento + "(FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe )  VALUES  ('" + Folio + "','" + Consultado.Rows[i]["NumeroArticulo"] + "','" + Consultado.Rows[i]["CodigoArticulo"] + "','" + Impuestos.Rows[MAX]["Codigo"] + "'," + Redon + "" + Importe + "" + AcumulableSuma + "" + RedonD + ", " + Redon + "((" + Importe + "" + AcumulableSuma + ") * " + Impuestos.Rows[MAX]["Monto"] + ") / 100" + RedonD + ")", "", "");
                    }
                }
                // Importe 100 with 16 transferred and 10 withheld gives Total 106; a line without
                // taxes has Total = Importe.
                if (Impuestos.Rows.Count > 0)
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe + ImpuestosTrasladados - ImpuestosRetenidos WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ";
                    Funcion.RegistroModificado(Instruccion);
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe WHERE " + CampoReferencia + " = '" + Folio + "' AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND NumeroArticulo = '" + Consultado.Rows[i]["NumeroArticulo"] + "' ";
                    Funcion.RegistroModificado(Instruccion);
                }
            }
        }
        /// <summary>
        /// Counterpart of CalcularImportes where the discount comes off the price before taxes are
        /// split out; rows are addressed by Id, with the single folio placed inside IN (...).
        /// Cantidad must be non-zero for the divisions by Cantidad. With Desglosar at 16 percent, 2
        /// × 116 at 10 percent gives SubImporte 232 and Descuentos 23.20. The price then goes
        /// 104.40, 90, 101.60, giving SubImporte 203.20, Importe 180, tax 28.80 and Total 208.80.
        /// </summary>
        public void CalcularImportesDescuento(out string Error, string NombreTabla, string CampoReferencia, string Folio, string DesglosePrecio, string Documento, string NumeroArticulo = "", string CodigoArticulo = "", string TipoDescuento = "Porcentaje", string CodigoEmpresa = "")
        {
            Error = "";
            DataTable Consultado = null;
            if (NumeroArticulo != "" && CodigoArticulo != "")
                Consultado = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND NumeroArticulo = '" + NumeroArticulo + "' " +
                "AND CodigoArticulo =  '" + CodigoArticulo + "' AND Estado != 'Eliminado'");
            else
                Consultado = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " IN ('" + Folio + "')  AND Estado <> 'Eliminado'");
            // The stored Redondear setting is overridden with True. Decimals come from
            // DecimalesDinero for this document type, and an empty value means 0 decimals. The tax
            // amounts below use a fixed 2.
            string Redondear = Funcion.DatoConfiguracion("Redondear", "", ""), Decimales = Funcion.DatoConfiguracion("DecimalesDinero", "", " Referencia='" + Documento + "' AND Usuario = ''"), Redon = "", RedonD = "";
            Redondear = "True";
            if (Convert.ToBoolean(Redondear))
            {
                Redon = "ROUND(";
                if (Decimales == "" || Decimales == null) Decimales = "0";
                RedonD = "," + Decimales + ")";
            }
            for (int i = 0; i < Consultado.Rows.Count; i++)
            {
                CodigoArticulo = Consultado.Rows[i]["CodigoArticulo"].ToString();
                NumeroArticulo = Consultado.Rows[i]["NumeroArticulo"].ToString();
                // Reset before the += tax updates, as in CalcularImportes.
                Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosRetenidos = '0.00',ImpuestosTrasladados = '0.00'  WHERE Id = " + Consultado.Rows[i]["Id"] + "");
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=" + Redon + "Cantidad*ValorUnitario" + RedonD + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                Funcion.RegistroModificado(Instruccion);
                if (TipoDescuento == "Porcentaje")
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=" + Redon + "((SubImporte*Descuento)/100)" + RedonD + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                    Funcion.RegistroModificado(Instruccion);
                }
                else
                {
                    Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Descuentos=Descuento WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                    Funcion.RegistroModificado(Instruccion);
                }
                // Takes the per-unit discount off the price, so tax extraction works on the
                // discounted price.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario-(Descuentos/Cantidad) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                Funcion.RegistroModificado(Instruccion);
                DataTable Impuestos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]articulosimpuestos A INNER JOIN [Tabla]impuestos I ON A.CodigoImpuesto = I.Codigo WHERE CodigoArticulo ='" + Consultado.Rows[i]["CodigoArticulo"] + "' ORDER BY OrdenCalculo ASC");
                if (DesglosePrecio == "Desglosar")
                {
                    decimal Monto = 0;
                    string TipoIEPS_IVA = "";
                    for (int MAX = 0; MAX < Impuestos.Rows.Count; MAX++)
                    {
                        if (Impuestos.Rows[MAX]["TipoImpuesto"].ToString() == "Trasladado" && Impuestos.Rows[MAX]["CodigoSAT"].ToString() == "002")
                            TipoIEPS_IVA += "IVA";
                        if (Impuestos.Rows[MAX]["TipoImpuesto"].ToString() == "Trasladado" && Impuestos.Rows[MAX]["CodigoSAT"].ToString() == "003")
                            TipoIEPS_IVA += "IEPS";
                    }
                    if (TipoIEPS_IVA != "IVAIEPS" && TipoIEPS_IVA != "IEPSIVA")
                    {
                        for (int MAX = Impuestos.Rows.Count - 1; MAX >= 0; MAX--)
                        {
                            if (Impuestos.Rows[MAX]["TipoImpuesto"].ToString() == "Trasladado")
                            {
                                Monto += Convert.ToDecimal(Impuestos.Rows[MAX]["Monto"].ToString());
                            }
                            else
                            {
                                Monto -= Convert.ToDecimal(Impuestos.Rows[MAX]["Monto"].ToString());
                            }
                        }
                        Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((" + Monto + "/100)+1) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                        Funcion.RegistroModificado(Instruccion);
                    }
                    else
                    {
                        for (int MAX = Impuestos.Rows.Count - 1; MAX >= 0; MAX--)
                        {
                            Monto = Convert.ToDecimal(Impuestos.Rows[MAX]["Monto"].ToString());
                            Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario/((" + Monto + "/100)+1) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                            Funcion.RegistroModificado(Instruccion);
                        }
                    }
                }
                // Puts the per-unit discount back, so Descuentos still stands as a separate
                // deduction when Importe is computed.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET ValorUnitario=ValorUnitario+(Descuentos/Cantidad) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                Funcion.RegistroModificado(Instruccion);
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET SubImporte=" + Redon + "Cantidad*ValorUnitario" + RedonD + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                Funcion.RegistroModificado(Instruccion);
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Importe=SubImporte-Descuentos WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                Funcion.RegistroModificado(Instruccion);
                // Read once Importe is final; it is the base for every tax of this line.
                string Importe = Funcion.DatoTablas("SELECT Importe FROM [Tabla]" + NombreTabla + " WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'", "");
                if (DesglosePrecio != "" && DesglosePrecio != " " && DesglosePrecio != "No")
                {
                    Funcion.RegistroModificado("DELETE FROM [Tabla]impuestos" + Documento + " WHERE CodigoArticulo = '" + CodigoArticulo + "' AND NumeroArticulo = '" + NumeroArticulo + "' AND FolioDocumento IN ('" + Folio + "') ");
                    for (int MAX = 0; MAX < Impuestos.Rows.Count; MAX++)
                    {
                        string AcumulableSuma = "";
                        if (Impuestos.Rows[MAX]["OrdenCalculo"].ToString() != "0")
                        {
                            DataTable ConsultaImpuestos = Funcion.RegistroConsultado(out Error, "SELECT * FROM [Tabla]impuestos" + Documento + " C INNER JOIN [Tabla]impuestos I ON I.Codigo = C.CodigoImpuesto WHERE " + CampoReferencia + " IN ('" + Folio + "') AND CodigoArticulo = '" + Consultado.Rows[i]["CodigoArticulo"] + "' AND Acumulable = '" + Impuestos.Rows[MAX]["OrdenCalculo"].ToString() + "'");
                            if (ConsultaImpuestos.Rows.Count > 0)
                            {
                                decimal ImporteAcumulable = 0;
                                for (int MAXI = 0; MAXI < ConsultaImpuestos.Rows.Count; MAXI++)
                                {
                                    ImporteAcumulable = Convert.ToDecimal(ConsultaImpuestos.Rows[MAXI]["Importe"]);
                                }
                                AcumulableSuma = " + " + ImporteAcumulable + " ";
                            }
                        }
                        if (Impuestos.Rows[MAX]["TipoImpuesto"].ToString() != "Trasladado")
                            Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosRetenidos  += ROUND(((Importe" + AcumulableSuma + ")*" + Impuestos.Rows[MAX]["Monto"] + ")/100,2) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'");
                        else
                            Funcion.RegistroModificado("UPDATE [Tabla]" + NombreTabla + " SET ImpuestosTrasladados += ROUND(((Importe" + AcumulableSuma + ")*" + Impuestos.Rows[MAX]["Monto"] + ")/100,2) WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'");
                        Funcion.RegistroModificado("INSERT INTO [Tabla]impuestos" + Documento + "(FolioDocumento,NumeroArticulo,CodigoArticulo,CodigoImpuesto,Base,Importe )  VALUES  ('" + Folio + "','" + Consultado.Rows[i]["NumeroArticulo"] + "','" + Consultado.Rows[i]["CodigoArticulo"] + "','" + Impuestos.Rows[MAX]["Codigo"] + "',ROUND(" + Importe + "" + AcumulableSuma + ",2), ROUND(((" + Importe + "" + AcumulableSuma + ") * " + Impuestos.Rows[MAX]["Monto"] + ") / 100,2))", "", "");
                    }
                }
                // Tax totals were reset at the top of the loop, so a line without tax rows gets
                // Total = Importe.
                Instruccion = "UPDATE [Tabla]" + NombreTabla + " SET Total=Importe + ImpuestosTrasladados - ImpuestosRetenidos WHERE " + CampoReferencia + " IN ('" + Folio + "') AND Id = '" + Consultado.Rows[i]["Id"] + "'";
                Funcion.RegistroModificado(Instruccion);
            }
        }
        /// <summary>
        /// Copies the folio's line sums onto the header. CampoReferencia gets "Documento" appended,
        /// so "Folio" filters lines by FolioDocumento while the header is matched on Folio.
        /// </summary>
        public void GuardarTotales(out string Error, string Documento, string CampoReferencia, string Id, string Moneda)
        {
            DataTable Consultado = CalcularTotales(out Error, "desglose" + Documento, CampoReferencia + "Documento", Id);
            // SUM over no active lines gives NULL, which reads as an empty string, so an empty
            // document gets every amount and Saldo set to 0 and the amount in words of 0.
            if (Consultado.Rows[0]["Total"].ToString() == "" || Consultado.Rows[0]["Total"].ToString() == null)
            {
                string CantidadLetra = Funcion.CantidadEnLetra(0, Moneda);
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET SubImporte=0, DescuentoIndividual=0, Importe=0,Total=0, ImpuestosRetenidos= 0, ImpuestosTrasladados= 0, TotalLetra='" + CantidadLetra + "', Saldo= 0 WHERE Folio='" + Id + "' ";
                Funcion.RegistroModificado(Instruccion);
            }
            else
            {
                string CantidadLetra = Funcion.CantidadEnLetra(Convert.ToDouble(Consultado.Rows[0]["Total"]), Moneda);
                // Saldo is Total minus Abonos and Devoluciones plus Intereses, with nulls counted
                // as 0: Total 500, Abonos 200, no Devoluciones and Intereses 10 give 310.
                // DescuentoIndividual takes the summed line Descuentos.
                Instruccion = "UPDATE [Tabla]documento" + Documento + " SET SubImporte=" + Consultado.Rows[0]["SubImporte"] + ", DescuentoIndividual=" + Consultado.Rows[0]["Descuentos"] + ", Importe=" + Consultado.Rows[0]["Importe"] + ", Total=" + Consultado.Rows[0]["Total"] + ", ImpuestosRetenidos=" + Consultado.Rows[0]["ImpuestosRetenidos"] + ", ImpuestosTrasladados=" + Consultado.Rows[0]["ImpuestosTrasladados"] + ", Saldo=" + Consultado.Rows[0]["Total"] + " - CASE WHEN(Abonos IS NULL) THEN 0 ELSE Abonos END - CASE WHEN(Devoluciones IS NULL) THEN 0 ELSE Devoluciones END  + CASE WHEN(Intereses IS NULL) THEN 0 ELSE Intereses END ,TotalLetra='" + CantidadLetra + "' WHERE Folio='" + Id + "' ";
                Funcion.RegistroModificado(Instruccion);
            }
        }
        /// <summary>
        /// Returns one row of sums over the table's non-deleted lines for the folio. Condicion is
        /// appended after the folio test, so callers add clauses that start with AND. On an
        /// exception it returns null and puts the message in Error.
        /// </summary>
        public DataTable CalcularTotales(out string Error, string NombreTabla, string CampoReferencia, string Folio , string Condicion = "" , string CodigoEmpresa = "")
        {
            Error = "";
            Instruccion = "SELECT SUM(SubImporte) AS SubImporte,  SUM(Descuentos) AS Descuentos,SUM(Importe) AS Importe,SUM(Total) AS Total, SUM(Descuento) AS Descuento , SUM(Cantidad) AS Articulos"
            + ", SUM(Descuentos2) AS Descuentos2, SUM(Descuento2) AS Descuento2"
            + ", SUM(ImpuestosTrasladados) AS ImpuestosTrasladados, SUM(ImpuestosRetenidos) AS ImpuestosRetenidos FROM [Tabla]" + NombreTabla + " WHERE Estado <> 'Eliminado' AND " + CampoReferencia + " = '"
            + Folio + "' " + Condicion;
            DataTable Consultado;
            try
            {
                Consultado = Funcion.RegistroConsultado(out Error, Instruccion);
                return Consultado;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return null;
            }
        }
        /// <summary>
        /// Sets the header Estado; the state and the folio pass through Texto, the document type
        /// does not.
        /// </summary>
        public void CambiarEstadoDocumento(string Documento, string Folio, string Estado)
        {
            Instruccion = "UPDATE [Tabla]documento" + Documento + " SET Estado='" + Texto(Estado) + "' WHERE Folio='" + Texto(Folio) + "'";
            Funcion.RegistroModificado(Instruccion);
        }
        /// <summary>
        /// Prunes temporary sales whose folio contains TMP. The header delete runs last, so headers
        /// emptied by the line deletes above go too; it takes only Finalizado headers with no line
        /// left at all.
        /// </summary>
        public void RevisarVentas()
        {
            // Removes lines marked Eliminado on temporary folios.
            Instruccion = "DELETE FROM [Tabla]desgloseventa WHERE FolioDocumento LIKE '%TMP%' AND Estado LIKE '%Eliminado%'";
            Funcion.RegistroModificado(Instruccion);
            Instruccion = "DELETE ds FROM [Tabla]desgloseventa ds LEFT JOIN [Tabla]articulos a ON ds.CodigoArticulo = a.Codigo AND ds.FolioDocumento LIKE '%TMP%' WHERE a.Codigo IS NULL";
            Funcion.RegistroModificado(Instruccion);
            Instruccion = "DELETE d FROM [Tabla]documentoventa d LEFT JOIN [Tabla]desgloseventa ds ON d.Folio=ds.FolioDocumento WHERE ds.CodigoArticulo IS NULL AND d.Estado LIKE '%Finalizado%' AND d.Folio LIKE '%TMP%'";
            Funcion.RegistroModificado(Instruccion);
        }
        /// <summary>
        /// Applies the best active promotion to an article's lines and hands the new ValorUnitario
        /// and Descuento back to the caller through ref. The query adds this line's quantity and
        /// amount to the other active lines of the same article on the folio, leaving out the
        /// edited Id. It keeps promotions valid today by period, weekday and day of month whose
        /// threshold is met: 4 pieces already on the folio plus 2 new against VentaRequerida 5
        /// qualifies.
        /// </summary>
        public void RevisarPromociones(string Documento, string FolioDocumento, string CodigoArticulo, string Id, decimal Cantidad, ref decimal ValorUnitario, ref decimal Descuento, string TipoDescuento)
        {
            DataTable Consultado = new DataTable();
            DataTable Promocion = new DataTable();
            decimal Importe = Cantidad * ValorUnitario;
            Instruccion = "SELECT *,ISNULL(dsCantidad, 0) + " + Cantidad + " AS Cantidad,ISNULL(dsTotal, 0) + " + Importe + " AS Total FROM [Tabla]promociones p " +
                "LEFT JOIN [Tabla]articulospromociones ap ON p.Codigo = ap.CodigoPromocion AND ap.CodigoArticulo LIKE '" + CodigoArticulo + "' " +
                "LEFT JOIN (SELECT CodigoArticulo," +
                "SUM(Cantidad) dsCantidad,SUM(Total) dsTotal " +
                "FROM [Tabla]desglose" + Documento + " WHERE FolioDocumento LIKE '" + FolioDocumento + "' AND CodigoArticulo LIKE '" + CodigoArticulo + "' " +
                "AND Id != '" + Id + "' AND Estado = 'Activo' GROUP BY CodigoArticulo) ds ON 1=1 WHERE p.Estado = 'Activo' " +
                "AND ((AplicaPara = 'Articulos' AND ap.CodigoArticulo IS NOT NULL) OR AplicaPara = 'Productos') AND (Vigencia = 'Permanente' OR GETDATE() BETWEEN InicioVigencia AND FinVigencia) " +
                "AND (DiaSemana = '' OR DiaSemana LIKE '%'+CAST(DATEPART(dw,GETDATE()) AS varchar)+'%') AND (DiaMes = 0 OR DiaMes = DATEPART(d,GETDATE())) " +
                "AND ((TipoVenta='Pieza' AND ISNULL(dsCantidad, 0) + " + Cantidad + " >= VentaRequerida) OR (TipoVenta='Dinero' AND ISNULL(dsTotal, 0) + " + Importe + " >= VentaRequerida)) " +
                "ORDER BY ap.CodigoArticulo DESC,Prioridad DESC ";
            // Promotions for this specific article sort before general ones and then by priority;
            // only the first row is used.
            Consultado = Funcion.RegistroConsultado(out Error, Instruccion);
            // No qualifying promotion, or a query error, leaves the lines untouched.
            if (Error != "" || Consultado.Rows.Count == 0)
                return;
            string TipoAplicacion = Consultado.Rows[0]["TipoAplicacion"].ToString();
            decimal MontoOtorgado = Convert.ToDecimal(Consultado.Rows[0]["MontoOtorgado"]);
            decimal dsCantidad = 0;
            bool DescuentoPorCantidad = false;
            switch (Consultado.Rows[0]["TipoPromocion"].ToString())
            {
                // Keeps an existing positive discount and otherwise takes the computed one.
                case "Descuento":
                    Descuento = DescuentoCalculado(TipoDescuento, Consultado.Rows[0]["TipoAplicacion"].ToString(), MontoOtorgado, Cantidad, Descuento, ValorUnitario, dsCantidad);
                    break;
                case "Desc.General":
                    // A general discount applies only when the line has no discount yet; the
                    // computed total is written per unit of quantity on every active line of the
                    // article.
                    if (Descuento <= 0)
                    {
                        Descuento = DescuentoCalculado(TipoDescuento, Consultado.Rows[0]["TipoAplicacion"].ToString(), MontoOtorgado, Cantidad, Descuento, ValorUnitario, dsCantidad);
                        Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET Descuento = " + Descuento + " / Cantidad WHERE FolioDocumento LIKE '" + FolioDocumento + "' " +
                            "AND CodigoArticulo LIKE '" + CodigoArticulo + "' AND Estado = 'Activo'";
                        Funcion.RegistroModificado(Instruccion, "", "");
                        // The line being saved takes the same per-quantity discount.
                        if (Cantidad != 0) Descuento /= Cantidad;
                        DescuentoPorCantidad = true;
                    }
                    break;
                // TipoAplicacion names the article column holding the promotional price. That
                // price is written to all active lines of the article, and the method returns
                // without recomputing amounts.
                case "PrecioLista":
                    string campo = Consultado.Rows[0]["TipoAplicacion"].ToString();
                    Instruccion = "SELECT " + campo + " FROM [Tabla]articulos WHERE Codigo LIKE '" + CodigoArticulo + "'";
                    Promocion = Funcion.RegistroConsultado(out Error, Instruccion);
                    if (Error != "" || Promocion.Rows.Count == 0) return;
                    ValorUnitario = Convert.ToDecimal(Promocion.Rows[0][campo]);
                    Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET ValorUnitario = " + ValorUnitario + " WHERE FolioDocumento LIKE '" + FolioDocumento + "' " +
                        "AND CodigoArticulo LIKE '" + CodigoArticulo + "' AND Estado = 'Activo'";
                    Funcion.RegistroModificado(Instruccion, "", "");
                    return;
                // Point promotions change nothing here.
                case "Puntos":
                    return;
            }
            string DescuentoActual = Descuento.ToString();
            // A Pieza discount is a total for the current quantity, so the expression rescales it
            // per line: 30 for 3 pieces writes 50 on a line of 5.
            if (TipoDescuento == "Pieza")
                DescuentoActual = "(" + Descuento + "/" + Cantidad + ") * Cantidad";
            // The general discount already stands per quantity on the lines.
            Instruccion = "UPDATE [Tabla]desglose" + Documento + " SET Descuento = " + DescuentoActual + " WHERE FolioDocumento LIKE '" + FolioDocumento + "' " +
                "AND CodigoArticulo LIKE '" + CodigoArticulo + "' AND Estado = 'Activo'";
            if (!DescuentoPorCantidad) Funcion.RegistroModificado(Instruccion, "", "");
            Instruccion = "SELECT NumeroArticulo FROM [Tabla]desglose" + Documento + " WHERE FolioDocumento LIKE '" + FolioDocumento + "' " +
                "AND CodigoArticulo LIKE '" + CodigoArticulo + "' AND Estado = 'Activo'";
            Promocion = Funcion.RegistroConsultado(out Error, Instruccion);
            if (Error != "" || Promocion.Rows.Count == 0)
                return;
            // Each matching line is recomputed without taxes, and the header totals are rewritten
            // after each one, with MXN as the currency for the amount in words.
            foreach (DataRow Desgloses in Promocion.Rows)
            {
                CalcularImportesVenta(out Error, "desglose" + Documento, "FolioDocumento", FolioDocumento , "", Documento, Desgloses["NumeroArticulo"].ToString(), CodigoArticulo, TipoDescuento);
                GuardarTotales(out Error, Documento, "Folio", FolioDocumento, "MXN");
            }
        }
        /// <summary>
        /// Returns the existing discount when it is positive. Otherwise the promotion amount is
        /// shaped by the discount type: Porcentaje turns it into a rate (15 off a price of 150
        /// gives 10), and Pieza turns it into a total for the quantity (5 percent of 200 for 3
        /// pieces gives 30). Any other type gives a per-unit amount. The result is rounded to 2
        /// decimals with Math.Round's default midpoint-to-even rule.
        /// </summary>
        private decimal DescuentoCalculado(string TipoDescuento, string TipoAplicacion, decimal MontoOtorgado, decimal Cantidad, decimal DescuentoActual, decimal ValorUnitario, decimal dsCantidad)
        {
            if (DescuentoActual > 0)
                return DescuentoActual;
            if (TipoDescuento == "Porcentaje")
            {
                if (TipoAplicacion == "Porcentaje")
                    DescuentoActual = MontoOtorgado;
                else
                    DescuentoActual = (MontoOtorgado * 100) / ValorUnitario;
            }
            else if (TipoDescuento == "Pieza")
            {
                if (TipoAplicacion == "Porcentaje")
                    DescuentoActual = (((ValorUnitario * MontoOtorgado) / 100) * Cantidad);
                else
                    DescuentoActual = MontoOtorgado * Cantidad;
            }
            else
            {
                if (TipoAplicacion == "Porcentaje")
                    DescuentoActual = ((ValorUnitario * MontoOtorgado) / 100);
                else
                    DescuentoActual = MontoOtorgado;
            }
            return Math.Round(DescuentoActual, 2);
        }
        /// <summary>
        /// Returns temporary sale folios left in EnEspera, sorted by folio text in descending
        /// order; a query error goes to the Error field.
        /// </summary>
        public DataTable CargarVentas()
        {
            DataTable Consultado = Funcion.RegistroConsultado(out Error, "SELECT Folio FROM [Tabla]documentoventa WHERE Estado='EnEspera' AND Folio LIKE '%TMP%' ORDER BY Folio DESC");
            return Consultado;
        }
        #endregion
    }
}
