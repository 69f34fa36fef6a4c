/*
 * Lists documents from configurable SQL one page at a time, and uses AD's web-service calls to
 * stamp, cancel and download CFDI vouchers for invoices, tickets and returns, keeping a
 * cfdiemitidos log through ADE. Listado picks a stored query, drops or fills its filter, counts
 * the rows, then fetches one page, rewriting the query with ROW_NUMBER when OFFSET is rejected.
 * generacfdi reads the header and lines from the database, computes taxes, turns everything into
 * "Key:Value;" strings for wsgeneracfdi and logs the stamp. It then hands the returned zip to
 * DescomprimeArchivo, which extracts it and opens the PDF; cancelacfdi and abrirPDF end the same
 * way. Every method shares the Instruccion and Tabla fields as scratch state.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;

using ModeloSelvenix.clsSelvenix;

namespace PelviVan.clsSelvenix
{

    /// <summary>
    /// Keys are built as Serie + PosSerie + Folio for service calls, file names and UUID lookups,
    /// but as Serie + Folio with no separator for the Folio column of cfdiemitidos.
    /// </summary>
    class clsTimbradoArcos
    {
        /// <summary>
        /// AD supplies configuration values, the current date and the web-service calls for
        /// generating, cancelling and downloading vouchers and for downloading tables.
        /// </summary>
        private clsAccesoDatos AD = new clsAccesoDatos();
        private clsAccesoDatosGeneral ADG = new clsAccesoDatosGeneral();

        /// <summary>
        /// ADE runs the SQL here: RegistroConsultado returns a table with its error text as an out
        /// value, DatoTablas returns one value, and RegistroModificado runs commands.
        /// </summary>
        private clsAccesoDatosExterno ADE = new clsAccesoDatosExterno();

        /// <summary>
        /// catalogo returns state, municipality and locality tables; the lookups below read column
        /// 0 as the code and column 1 as the name.
        /// </summary>
        private clsCatalogos catalogo = new clsCatalogos();

        /// <summary>
        /// Tabla keeps the last result between calls. Listado returns it unchanged for an unknown
        /// listing name or a malformed query, so the caller gets the previous listing's rows (an
        /// empty table on a new instance).
        /// </summary>
        private DataTable Tabla = new DataTable();

        /// <summary>
        /// Each method overwrites Instruccion with the SQL it runs, and Listado appends it to its
        /// error messages.
        /// </summary>
        private string Instruccion;

        /// <summary>
        /// Separator between serie and folio: Serie "A" and Folio "15" give "A-15".
        /// </summary>
        private string PosSerie = "-";

        /// <summary>
        /// Each listing name maps to a configuration key whose default query carries the [AND] and
        /// [FILTRO] markers. A stored query that lacks "ORDER BY" or "[AND]" stops the method with
        /// an error. It returns the requested page and sets NoPaginas from an unpaged run of the
        /// same query.
        /// </summary>
        public DataTable Listado(out string Error, out int NoPaginas, string NombreListado, string TextoBusqueda = "", int Pagina = 1, int LimitePagina = 25)
        {
            Error = "";
            NoPaginas = 0;

            if (NombreListado == "Ticket")
                Instruccion = AD.DatoConfiguracion("QueryExterno1", "SELECT 'A' Serie, '1' IdDocumento, * FROM ticket WHERE 1=1 [AND] id = [FILTRO] ORDER BY Id", "");
            else if (NombreListado == "Factura")
                Instruccion = AD.DatoConfiguracion("QueryExterno2", "SELECT 'A' Serie, '1' IdDocumento, * FROM factura WHERE 1=1 [AND] id = [FILTRO] ORDER BY Id", "");
            else if (NombreListado == "Ticket Facturado")
                Instruccion = AD.DatoConfiguracion("QueryExterno3", "SELECT 'A' Serie, '1' IdDocumento, * FROM ticketf WHERE 1=1 [AND] id = [FILTRO] ORDER BY Id", "");
            else if (NombreListado == "Factura Timbrada")
                Instruccion = AD.DatoConfiguracion("QueryExterno4", "SELECT 'A' Serie, '1' IdDocumento, * FROM facturaf WHERE 1=1 [AND] id = [FILTRO] ORDER BY Id", "");
            else if (NombreListado == "Devolucion")
                Instruccion = AD.DatoConfiguracion("QueryExterno5", "SELECT 'A' Serie, '1' IdDocumento, * FROM devolucion WHERE 1=1 [AND] id = [FILTRO] ORDER BY Id", "");
            else if (NombreListado == "Nota de Credito")
                Instruccion = AD.DatoConfiguracion("QueryExterno6", "SELECT 'A' Serie, '1' IdDocumento, * FROM credito WHERE 1=1 [AND] id = [FILTRO] ORDER BY Id", "");
            else return Tabla;

            if (!Instruccion.Contains("ORDER BY"))
            {
                Error = "Falta ORDER BY";
                return Tabla;
            }
            else if (!Instruccion.Contains("[AND]"))
            {
                Error = "Falta [AND]";
                return Tabla;
            }

            // Without search text, everything from [AND] up to the last GROUP (or, if there is
            // none, the last ORDER) is cut out, which drops the filter: "WHERE 1=1 [AND] id =
            // [FILTRO] ORDER BY Id" becomes "WHERE 1=1 ORDER BY Id".
            if (TextoBusqueda == "")
            {
                int posAnd = Instruccion.IndexOf("[AND]");
                int posGroupBy = Instruccion.LastIndexOf("GROUP");
                if (posGroupBy < 0)
                    posGroupBy = Instruccion.LastIndexOf("ORDER");
                string strAnd = Instruccion.Substring(posAnd, posGroupBy - posAnd);
                Instruccion = Instruccion.Replace(strAnd, "");
            }

            // With search text, the marker becomes a plain AND and SustituyeFiltro puts the text
            // in place of [FILTRO].
            Instruccion = Instruccion.Replace("[AND]", "AND");
            Instruccion = SustituyeFiltro(Instruccion, TextoBusqueda);

            // This first, unpaged run only counts the rows.
            Tabla = ADE.RegistroConsultado(out Error, Instruccion);
            if (Error != "")
            {
                Error = Error + "\r\n" + Instruccion;
                return Tabla;
            }

            int desde = (Pagina - 1) * LimitePagina;
            int count = Tabla.Rows.Count;
            // NoPaginas is floor(count / LimitePagina) + 1: 60 rows at 25 per page give floor(2.4)
            // + 1 = 3, and 10 rows give 1.
            NoPaginas = Convert.ToInt16(Math.Floor(count / Convert.ToDouble(LimitePagina)) + 1);

            // OFFSET/FETCH relies on the ORDER BY the query must end with; page 3 at 25 per page
            // skips 50 rows.
            string paginacion = " OFFSET " + desde + " ROWS FETCH NEXT " + LimitePagina + " ROWS ONLY";
            Tabla = ADE.RegistroConsultado(out Error, Instruccion + paginacion);

            //Compatibilidad
            if (Error.Contains("OFFSET"))
            {
                // When the server rejects OFFSET, the ORDER clause is cut out, from the first
                // "ORDER" to the end. It is then reused both as the OVER ordering and as the final
                // ordering.
                int posOrder = Instruccion.IndexOf("ORDER");
                int tam = Instruccion.Length;
                string finalInstruc = Instruccion.Substring(posOrder, tam - posOrder);
                Instruccion = Instruccion.Replace(finalInstruc, "");

                string strInicial = string.Format("WITH data AS (SELECT ROW_NUMBER() OVER ({0}) NoFila,", finalInstruc);
                // ROW_NUMBER starts at 1 while desde starts at 0, and BETWEEN includes both ends;
                // page 1 of 25 asks for rows 1 to 25.
                string strFinal = string.Format(") SELECT * FROM data WHERE Nofila BETWEEN {0} AND {1} {2}", desde + 1, desde + LimitePagina, finalInstruc);

                // The "[" prefix makes only the leading SELECT match "[SELECT", so the query must
                // begin with SELECT. For example, "SELECT a FROM t ORDER BY Id" on page 1 of 25
                // becomes "WITH data AS (SELECT ROW_NUMBER() OVER (ORDER BY Id) NoFila, a FROM t )
                // SELECT * FROM data WHERE Nofila BETWEEN 1 AND 25 ORDER BY Id".
                Instruccion = "[" + Instruccion;
                Instruccion = Instruccion.Replace("[SELECT", strInicial) + strFinal;
                Tabla = ADE.RegistroConsultado(out Error, Instruccion);

            }

            // The error carries the last SQL tried, which is the rewritten query when the fallback
            // ran.
            if (Error != "")
                Error = Error + "\r\n" + Instruccion;

            return Tabla;
        }

        /// <summary>
        /// Opens the stamped PDF and downloads it only when the extracted file is not already on
        /// disk. Listing names containing "Credito" ask the service for a "credito" voucher; all
        /// others ask for "factura". For Serie "A" and Folio "15" it looks for
        /// A-15\PDF_Factura_A-15.pdf under the Facturas folder.
        /// </summary>
        public void abrirPDF(out string Error, string SerieDocumento, string FolioDocumento, string NombreListado)
        {
            Error = "";
            string Prefijo = "";

            string TipoComprobante = "factura";
            if (NombreListado.Contains("Credito")) TipoComprobante = "credito";

            if (!File.Exists(@"C:\Selvenix\PelviVan\Facturas\" + Prefijo + SerieDocumento + this.PosSerie + FolioDocumento + @"\PDF_Factura_" + Prefijo + SerieDocumento + this.PosSerie + FolioDocumento + ".pdf"))
            {
                // A download error returns at once, and nothing is opened.
                byte[] arcoResultado = AD.wsdescargacfdi(out Error, SerieDocumento + PosSerie + FolioDocumento, TipoComprobante);
                if (Error != "") return;
                this.DescomprimeArchivo(out Error, arcoResultado, SerieDocumento, FolioDocumento);
            }
            else
            {
                // Passing null skips the write and extract steps, so DescomprimeArchivo only opens
                // the existing PDF.
                this.DescomprimeArchivo(out Error, null, SerieDocumento, FolioDocumento);
            }
        }

        /// <summary>
        /// Cancels through the service first and returns on a service error before the log is
        /// touched. After that it marks the cfdiemitidos row Cancelado and extracts the
        /// cancellation acknowledgement.
        /// </summary>
        public void cancelacfdi(out string Error, string SerieDocumento, string FolioDocumento, string NombreListado)
        {
            string TipoComprobante = "factura";
            if (NombreListado.Contains("Credito")) TipoComprobante = "credito";
            byte[] arcoResultado = AD.wscancelacfdi(out Error, SerieDocumento + PosSerie + FolioDocumento, TipoComprobante);
            if (Error != "") return;

            // Maps the listing name back to the TipoDocumento stored at stamping: "Factura
            // Timbrada" becomes Factura, "Nota de Credito" becomes Devolucion, and anything else
            // becomes Ticket. The UPDATE matches on this value and on the folio without separator.
            string TipoDocumento = "Ticket";
            if (NombreListado.Contains("Factura Timbrada")) TipoDocumento = "Factura";
            else if (NombreListado.Contains("Nota de Credito")) TipoDocumento = "Devolucion";

            Instruccion = "UPDATE cfdiemitidos SET FechaCancelacion='" + EscapaSql(AD.FechaActual()) + "', UsuarioCancelacion='" + EscapaSql(App.SessionCurrentUser) + "',Estado = 'Cancelado' " +
                "WHERE Folio = '" + EscapaSql(SerieDocumento + FolioDocumento) + "' AND TipoDocumento = '" + TipoDocumento + "'";
            ADE.RegistroModificado(Instruccion, "", "");

            // The "cancelacion" prefix extracts into a folder such as cancelacionA-15, apart from
            // A-15. The PDF opened is PDF_Factura_cancelacionA-15.pdf, so the archive must hold a
            // file of that name.
            this.DescomprimeArchivo(out Error, arcoResultado, SerieDocumento, FolioDocumento, "cancelacion");
        }

        /// <summary>
        /// Builds and stamps a CFDI for a Factura, Ticket or Devolucion. The flow is: validate the
        /// catalog choices, load the header, client and lines, compute per-line taxes, build the
        /// header and detail strings, call wsgeneracfdi, insert the log row, then extract and open
        /// the result.
        /// </summary>
        public void generacfdi(out string Error, string SerieDocumento, string IdDocumento, string FormaPago, string MetodoPago, 
            string UsoCFDI, string FechaDocumento, string HoraDocumento, string Localidad, string Municipio, 
            string EntidadFederativa, string TipoDocumento, string TipoCambio, string CodigoMoneda, string Correo, 
            string CodigoCliente, string RazonSocial, string RFC, string Domicilio, string CP, string Telefono, 
            string UUIDRelacionado, string TipoRelacion)
        {

            Error = "";

            string[] _formaPago = FormaPago.Split('-');
            string[] _metodoPago = MetodoPago.Split('-');
            string[] _usoCFDI = UsoCFDI.Split('-');
            string[] _tipoRelacion = TipoRelacion.Split('-');


            // Split returns at least one element, so reading [0] is safe. Catalog choices arrive
            // as "code-description" and only the part before the first '-' is sent: "X1-Texto"
            // sends "X1". An empty value stops here.
            if ((_formaPago[0] == "") || (_metodoPago[0] == "") || (_usoCFDI[0] == ""))
            {
                Error = "Debes seleccionar 'Forma de Pago', 'Metodo de Pago' y 'Uso de CFDI'.";
                return;
            }

            // A related UUID without a relation type is refused; a relation type without a UUID
            // passes.
            if (_tipoRelacion[0] == "" && UUIDRelacionado != "")
            {
                Error = "Debes seleccionar 'Tipo de relacion', de la factura " + UUIDRelacionado;
                return;
            }

            string varXML = "";
            System.Collections.Generic.List<string> DetalleXML = new System.Collections.Generic.List<string>();
            string varARCO = "";

            string Encabezado = "";
            string Detalle = "";

            // "I" by default and "E" for Devolucion.
            string TipoComprobante = "I";

            // Receptor starts as Serie + Id. It is replaced by the header's client id for Factura
            // and Devolucion, or by CodigoCliente for a Ticket when one is given.
            string Receptor = SerieDocumento + IdDocumento;
            string strFechaDocumento = Convert.ToDateTime(FechaDocumento).ToString("yyyy-MM-dd");
            string strHoraDocumento = Convert.ToDateTime(HoraDocumento).ToString("HH:mm:ss");
            // Both inputs go through Convert.ToDateTime, so text that can't be parsed throws.
            // FechaHora has the form yyyy-MM-ddTHH:mm:ss.
            string FechaHora = strFechaDocumento + "T" + strHoraDocumento;

            DataTable dtEncabezado = new DataTable();
            DataTable dtCliente = new DataTable();
            DataTable dtDetalle = new DataTable();
            if (TipoDocumento == "Factura")
            {
                // Each query's error text comes back in Detalle and is added to Encabezado. A
                // non-empty total aborts once loading is finished.
                dtEncabezado = ADE.RegistroConsultado(out Detalle, "SELECT * FROM Facturas WHERE FacturaID = '" + EscapaSql(IdDocumento) + "' AND Serie = '" + EscapaSql(SerieDocumento) + "'");
                Encabezado += Detalle;

                // A header that failed or found no document stops here with the error.
                if (dtEncabezado == null || dtEncabezado.Rows.Count == 0)
                {
                    Error = "No se pudo cargar algún dato. " + Encabezado + " No se encontró el documento " + SerieDocumento + IdDocumento;
                    return;
                }
                dtCliente = ADE.RegistroConsultado(out Detalle, "SELECT * FROM Clientes WHERE ClienteID = '" + EscapaSql(dtEncabezado.Rows[0]["ClienteID"]) + "'");
                Encabezado += Detalle;

                dtDetalle = ADE.RegistroConsultado(out Detalle, "SELECT * FROM FacturaDet WHERE FacturaID = '" + EscapaSql(IdDocumento) + "' AND Serie = '" + EscapaSql(SerieDocumento) + "'");
                Encabezado += Detalle;
                Receptor = dtEncabezado.Rows[0]["ClienteID"].ToString();
            }
            else if (TipoDocumento == "Ticket")
            {
                // Tickets load no client row and skip the empty-header check, so dtCliente stays
                // empty.
                dtEncabezado = ADE.RegistroConsultado(out Detalle, "SELECT * FROM Tickets WHERE FacturaID = '" + EscapaSql(IdDocumento) + "' AND Serie = '" + EscapaSql(SerieDocumento) + "'");
                Encabezado += Detalle;

                dtDetalle = ADE.RegistroConsultado(out Detalle, "SELECT * FROM TicketDet WHERE FacturaID = '" + EscapaSql(IdDocumento) + "' AND Serie = '" + EscapaSql(SerieDocumento) + "'");
                Encabezado += Detalle;

                if (CodigoCliente != "") Receptor = CodigoCliente;
            }
            else if (TipoDocumento == "Devolucion")
            {
                TipoComprobante = "E";
                // Returns are keyed by Serie and Id joined in one DevolucionID column, and their
                // header names the client column ClientID.
                dtEncabezado = ADE.RegistroConsultado(out Detalle, "SELECT * FROM Devoluciones WHERE DevolucionID = '" + EscapaSql(SerieDocumento + IdDocumento) +"'");
                Encabezado += Detalle;
                if (dtEncabezado == null || dtEncabezado.Rows.Count == 0)
                {
                    Error = "No se pudo cargar algún dato. " + Encabezado + " No se encontró el documento " + SerieDocumento + IdDocumento;
                    return;
                }

                dtCliente = ADE.RegistroConsultado(out Detalle, "SELECT * FROM Clientes WHERE ClienteID = '" + EscapaSql(dtEncabezado.Rows[0]["ClientID"]) + "'");
                Encabezado += Detalle;

                dtDetalle = ADE.RegistroConsultado(out Detalle, "SELECT * FROM DevolucionDet WHERE DevolucionID = '" + EscapaSql(SerieDocumento + IdDocumento) + "'");
                Encabezado += Detalle;
                Receptor = dtEncabezado.Rows[0]["ClientID"].ToString();
            }

            // A TipoDocumento other than the three leaves every table empty and Encabezado "", so
            // processing continues with no lines and zero totals.
            if (Encabezado != "")
            {
                Error = "No se pudo cargar algún dato. " + Encabezado;
                return;
            }

            string Colonia = "";
            // Only Factura loads a client row, so Colonia is read only there.
            if (TipoDocumento == "Factura") Colonia = dtCliente.Rows[0]["Colonia"].ToString();
            else Colonia = "";

            string strEstado = "Timbrado";
            // Users whose name contains either string get Estado "Prueba" instead of "Timbrado".
            if (App.SessionCurrentUser.Contains("prueba") || App.SessionCurrentUser.Contains("usuariodemo")) strEstado = "Prueba";

            double subtotalCFDI = 0, impuestosTraslacioIVA = 0, impuestosTraslacioIEPS = 0, impuestosTraslacioTotal = 0;
            foreach (DataRow fila in dtDetalle.Rows)
            {

                // Return lines store the unit in "Unidad"; the other types use "UnidadID".
                string strUnidad = "UnidadID";
                if (TipoDocumento == "Devolucion") strUnidad = "Unidad";

                string claveUnidad = UnidadSAT(fila[strUnidad].ToString());

                // The product code sent is the product's Peso formatted with no decimals. An empty
                // result or "0" falls back to the fixed code a few lines below.
                string codigoProducto = ADE.DatoTablas("SELECT LTRIM(STR(Peso, 8, 0)) FROM Productos WHERE ProductoId = '" + EscapaSql(fila["ProductoID"].ToString()) + "'", "").ToString().Trim();

                string descripcion = "";
                if (TipoDocumento == "Factura") descripcion = fila["Descripcion"].ToString();
                else if (TipoDocumento == "Ticket") descripcion = ADE.DatoTablas("SELECT descripcion FROM Productos WHERE ProductoId = '" + EscapaSql(fila["ProductoID"].ToString()) + "'", "");
                else if (TipoDocumento == "Devolucion") descripcion = ADE.DatoTablas("SELECT descripcion FROM Productos WHERE ProductoId = '" + EscapaSql(fila["ProductoID"].ToString()) + "'", "");

                if (descripcion == "") descripcion = "S/D";
                if (codigoProducto == "" || codigoProducto == "0") codigoProducto = "01010101";

                string tipoIVA = "IVA0";
                string tipoIEPS = "";

                double cantidad = Convert.ToDouble(fila["Cantidad"]);
    
                double precioUnitario = Convert.ToDouble(fila["Precio"]);
                double subTotal = Math.Round(cantidad * precioUnitario, 2);

                double impuestoIVA = 0;
                double impuestoIEPS = 0;
                double impuestoTOTAL = 0;

                // Lines with a zero or negative price are left out of the detail and of every
                // total.
                if (precioUnitario > 0)
                {

                    // Iva "8" is reported as IEPS8 with IVA0, "16" as IVA16, and any other value
                    // keeps IVA0 with no tax. Ticket prices include tax, so it is divided back
                    // out: a Ticket line with qty 2, price 116 and Iva 16 gives 100 each, subtotal
                    // 200, IVA 32 and total 232. On a Factura the same price is net, giving
                    // subtotal 232 and IVA 37.12.
                    if (fila["Iva"].ToString() == "8")
                    {
                        tipoIEPS = "IEPS8";
                        if (TipoDocumento == "Ticket") precioUnitario = Math.Round(precioUnitario / 1.08, 2);
                        subTotal = Math.Round(cantidad * precioUnitario, 2);
                        impuestoIEPS = Math.Round(subTotal * .08, 2);
                    }
                    else if (fila["Iva"].ToString() == "16")
                    {
                        tipoIVA = "IVA16";
                        if (TipoDocumento == "Ticket") precioUnitario = Math.Round(precioUnitario / 1.16, 2);
                        subTotal = Math.Round(cantidad * precioUnitario, 2);
                        impuestoIVA = Math.Round(subTotal * .16, 2);
                    }

                    impuestoTOTAL = subTotal + impuestoIVA + impuestoIEPS;

                    subtotalCFDI += subTotal;
                    impuestosTraslacioIEPS += impuestoIEPS;
                    impuestosTraslacioIVA += impuestoIVA;
                    impuestosTraslacioTotal += impuestoTOTAL;


                    // Each line becomes one "Key:Value;" string whose last pair has no trailing
                    // semicolon.
                    DetalleXML.Add(
                        "CodigoArticulo:" + fila["ProductoID"].ToString().Trim() + ";" +
                        "FolioDocumento:" + SerieDocumento + PosSerie + IdDocumento + ";" +
                        "Cantidad:" + fila["cantidad"].ToString() + ";" +
                        "ClaveProdServ:" + codigoProducto + ";" +
                        "ClaveUnidad:" + claveUnidad + ";" +
                        "NoIndentificacion:;Descripcion:" + descripcion + ";" +
                        "ValorUnitario:" + precioUnitario + ";" +
                        "Descuento:0;" +
                        "Ieps:" + tipoIEPS + ";" +
                        "Iva:" + tipoIVA + ";" +
                        "SubImporte:" + subTotal + ";" +
                        "IepsTotal:" + impuestoIEPS + ";" +
                        "IvaTotal:" + impuestoIVA + ";" +
                        "Total:" + impuestoTOTAL + ";" +
                        "Importe:" + subTotal + ";" +
                        "ImpuestosTrasladados:" + (impuestoIVA + impuestoIEPS)
                    );
                }
            }

            // SubImporte and Importe both carry the pre-tax sum, and Total carries the sum of line
            // totals including tax. The municipality and state are sent as catalog codes, or ""
            // when the name isn't found.
            varXML =
                "Serie:" + SerieDocumento + PosSerie + ";" +
                "Folio:" + IdDocumento + ";" +
                "Estado:" + strEstado + ";" +
                "TipoDeComprobante:" + TipoComprobante + ";" +
                "FechaDocumento:" + FechaHora + ";" +
                "FormaDePago:" + _formaPago[0] + ";" +
                "MetodoDePago:" + _metodoPago[0] + ";" +
                "TipoDescuento:Porcentaje;" +
                "TipoCambio:" + TipoCambio + ";" +
                "CodigoMoneda:" + CodigoMoneda + ";" +
                "PrecioPreferente:Precio1;" +
                "CorreoEnvio:" + Correo + ";" +
                "CodigoReceptor:" + Receptor + ";" +
                "NombreEmpresaReceptor:" + RazonSocial + ";" +
                "RfcReceptor:" + RFC.Trim() + ";" +
                "RazonSocialReceptor:" + RazonSocial + ";" +
                "CalleReceptor:" + Domicilio + ";" +
                "NoExteriorReceptor:;" +
                "NoInteriorReceptor:;" +
                "ColoniaReceptor:" + Colonia + ";" +
                "LocalidadReceptor:;" +
                "MunicipioReceptor:" + getCodigoMunicipio(Municipio.ToUpper(), EntidadFederativa) + ";" +
                "EstadoReceptor:" + getCodigoEstado(EntidadFederativa) + ";" +
                "PaisReceptor:MEX;" +
                "CodigoPostalReceptor:" + CP + ";" +
                "TelefonoReceptor:" + Telefono + ";" +
                "UsoCFDI:" + _usoCFDI[0] + ";" +
                "SubImporte:" + subtotalCFDI + ";" +
                "Importe:" + subtotalCFDI + ";" +
                "DescuentoIndividual:0;" +
                "ImpuestosRetenidos:0;" +
                "ImpuestosTrasladados:" + (impuestosTraslacioIVA + impuestosTraslacioIEPS) + ";" +
                "Total:" + impuestosTraslacioTotal + ";" +
                "TipoRelacion:" + _tipoRelacion[0] + ";" +
                "UUID:" + UUIDRelacionado + ";" +
                "Adicional5:" + Localidad + ";" +
                "Sucursal:MATRIZ";

            // Lines are joined with '|': two lines give "line1|line2", one line gives itself and
            // none gives "".
            if (DetalleXML.Count > 1)
            {
                bool first = true;
                foreach (string Renglon in DetalleXML)
                {
                    if (!first) varARCO += "|" + Renglon;
                    else
                    {
                        varARCO = Renglon;
                        first = false;
                    }
                }
            }
            else if (DetalleXML.Count == 1) varARCO = DetalleXML[0];

            // On error, the sent header and detail are appended to Error and no log row is
            // written.
            byte[] arcoResultado = AD.wsgeneracfdi(out Error, varXML, varARCO);
            if (Error != "")
            {
                Error = Error + "\r\n\r\n" + varXML + "\r\n\r\n" + varARCO;
                return;
            }

            // FechaTimbrado stores the document's FechaHora, not the current time, and Folio is
            // stored without a separator.
            Instruccion = "INSERT INTO cfdiemitidos (Folio,TipoDocumento,FechaTimbrado,UsuarioTimbrado,Estado) " +
                "VALUES ('" + EscapaSql(SerieDocumento + IdDocumento) + "','" + EscapaSql(TipoDocumento) + "','" + FechaHora + "','" + EscapaSql(App.SessionCurrentUser) + "','Timbrado')";
            ADE.RegistroModificado(Instruccion, "", "");

            this.DescomprimeArchivo(out Error, arcoResultado, SerieDocumento, IdDocumento);

        }

        /// <summary>
        /// Writes the service's zip to the comprimidos folder as Prefijo + Serie-Folio.zip and
        /// extracts it into a Facturas folder of the same name. It then opens PDF_Factura_ plus
        /// that name with the shell's default program, and with null bytes only the open step runs.
        /// Any exception becomes Error instead of propagating: a failed write, an extract onto an
        /// existing file (ExtractToDirectory throws) or a missing PDF.
        /// </summary>
        private void DescomprimeArchivo(out string Error, byte[] respuesta, string Serie, string Folio, string Prefijo = "")
        {
            try
            {
                Error = "";
                if (respuesta != null)
                {
                    System.IO.File.WriteAllBytes(@"C:\Selvenix\PelviVan\Facturas\comprimidos\" + Prefijo + Serie + PosSerie + Folio + ".zip", respuesta);
                    ZipFile.ExtractToDirectory(@"C:\Selvenix\PelviVan\Facturas\comprimidos\" + Prefijo + Serie + PosSerie + Folio + ".zip", @"C:\Selvenix\PelviVan\Facturas\" + Prefijo + Serie + PosSerie + Folio);
                }

                System.Diagnostics.Process.Start(@"C:\Selvenix\PelviVan\Facturas\" + Prefijo + Serie + PosSerie + Folio + @"\PDF_Factura_" + Prefijo + Serie + PosSerie + Folio + ".pdf");
            }
            catch (Exception ex)
            {
                Error = "No se pudo descomprimir el acuse - " + ex.Message;
            }

        }


        /// <summary>
        /// Maps lower-case unit abbreviations to fixed codes. The comparison is case-sensitive, so
        /// anything unmatched, "PZA" included, gets the default, the same code as "pza".
        /// </summary>
        private string UnidadSAT(string unidad)
        {
            string clave = "H87";

            if (unidad == "cja" || unidad == "ctn" || unidad == "bol") clave = "XBX";
            else if (unidad == "pza" || unidad == "lat" || unidad == "und") clave = "H87";
            else if (unidad == "kgr" || unidad == "kg") clave = "KGM";
            else if (unidad == "paq" || unidad == "sac") clave = "XPK";
            else if (unidad == "doc") clave = "DPC";
            return clave;
        }


        /// <summary>
        /// Loads the localities of the state resolved by getCodigoEstado and returns column 0 of
        /// the first row whose upper-cased name equals localidad. localidad itself is not
        /// upper-cased, so it must arrive that way. Returns "" when nothing matches.
        /// </summary>
        public string getCodigoLocalidad(string localidad, string EntidadFederativa)
        {
            string codigoLocalidad = "";
            DataTable arcoTable = catalogo.SeleccionarLocalidades(this.getCodigoEstado(EntidadFederativa));

            foreach (DataRow row in arcoTable.Rows)
            {
                if (row[1].ToString().ToUpper() == localidad)
                {
                    codigoLocalidad = row[0].ToString();
                    break;
                }
            }

            return codigoLocalidad;
        }

        /// <summary>
        /// Searches the "MEX" states, comparing both names upper-cased; the first match wins and ""
        /// means none. The catalog is reloaded on every call.
        /// </summary>
        public string getCodigoEstado(string estado)
        {
            string codigoEstado = "";
            DataTable arcoTable = catalogo.SeleccionarEstados("MEX");

            foreach (DataRow row in arcoTable.Rows)
            {
                if (row[1].ToString().ToUpper() == estado.ToUpper())
                {
                    codigoEstado = row[0].ToString();
                    break;
                }
            }

            return codigoEstado;
        }

        /// <summary>
        /// Works the same way as getCodigoLocalidad and also compares one-sided, which is why
        /// generacfdi passes Municipio.ToUpper().
        /// </summary>
        public string getCodigoMunicipio(string Municipio, string EntidadFederativa)
        {
            string codigoMunicipio = "";
            DataTable arcoTable = catalogo.SeleccionarMunicipios(this.getCodigoEstado(EntidadFederativa));

            foreach (DataRow row in arcoTable.Rows)
            {
                if (row[1].ToString().ToUpper() == Municipio)
                {
                    codigoMunicipio = row[0].ToString();
                    break;
                }
            }

            return codigoMunicipio;
        }

        /// <summary>
        /// Asks the service for the UUID of cfdiemitidos rows whose FolioFactura is Serie-Folio,
        /// with the separator. Returns the first row's UUID, or "" on an error or when no rows come
        /// back.
        /// </summary>
        public string UUIDRelacionado(string Serie, string Folio)
        {
            DataSet dsArco = new DataSet();
            string Error;
            dsArco = AD.wsDescargarTabla(out Error, "cfdiemitidos", "FolioFactura='" + EscapaSql(Serie + PosSerie + Folio) + "'", "UUID");
            if (Error == "")
                if (dsArco.Tables["cfdiemitidos"].Rows.Count > 0) return dsArco.Tables["cfdiemitidos"].Rows[0]["UUID"].ToString();
                else return "";
            else return "";
        }

        /// <summary>
        /// Creates cfdiemitidos with the nullable columns that the INSERT in generacfdi and the
        /// UPDATE in cancelacfdi write.
        /// </summary>
        public void CrearTablaCfdiEmitidos()
        {
            Instruccion = "CREATE TABLE [cfdiemitidos]" +
                "([Folio] [nvarchar](255) NULL," +
                "[TipoDocumento] [nvarchar](255) NULL," +
                "[FechaTimbrado] [datetime] NULL," +
                "[UsuarioTimbrado] [nvarchar](255) NULL," +
                "[FechaCancelacion] [datetime] NULL," +
                "[UsuarioCancelacion] [nvarchar](255) NULL," +
                "[Estado] [nvarchar](255) NULL) ON[PRIMARY]";
            ADE.RegistroModificado(Instruccion, "", "");
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted SQL literal: a'b becomes a''b.
        /// Convert.ToString turns null and DBNull into "".
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Replaces each [FILTRO] with the search text and quotes it only when the marker sits
        /// outside a string literal. That is judged by counting the single quotes before it, where
        /// an even count means outside. With text 12, "id = [FILTRO]" becomes "id = '12'" and "n
        /// LIKE '%[FILTRO]%'" becomes "n LIKE '%12%'".
        /// </summary>
        private static string SustituyeFiltro(string instruccion, string texto)
        {
            const string marca = "[FILTRO]";
            int pos = instruccion.IndexOf(marca);
            while (pos >= 0)
            {
                int comillas = instruccion.Substring(0, pos).Split('\'').Length - 1;
                string valor = (comillas % 2 == 0) ? "'" + EscapaSql(texto) + "'" : EscapaSql(texto);
                instruccion = instruccion.Substring(0, pos) + valor + instruccion.Substring(pos + marca.Length);
                // The search resumes after the inserted value, so text containing "[FILTRO]" is
                // not replaced again. The quotes EscapaSql doubles keep the count's parity right
                // for later markers.
                pos = instruccion.IndexOf(marca, pos + valor.Length);
            }
            return instruccion;
        }

    }

}
