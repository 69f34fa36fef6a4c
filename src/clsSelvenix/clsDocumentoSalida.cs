/*
 * Builds and sends a batch of stock transfers to several branches. Each selected client and branch
 * pair gets a salida with Estado 'Capturando'. The same article is added to all of them in
 * different quantities, and every change to the lines calls ActualizarTotales to keep each
 * header's sums current. EnviarSalidas closes each salida, creates a matching entrada with the
 * same lines, and syncs the salidas before the entradas. Between the two syncs, each entrada is
 * linked to its salida's server folio through the shared FolioAleatorio. The FoliosEnviados field
 * passes what was sent on to ImprimirSalidas, so printing reflects the last send made by the same
 * instance.
 */
using PelviVan.controllers;
using System;
using System.Collections;
using System.Data;
using _Excel = Microsoft.Office.Interop.Excel;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Salidas a múltiples sucursales: un documento de salida en captura por cada cliente y
    /// sucursal seleccionados, con los mismos artículos en distintas cantidades. Al enviarse,
    /// cada salida se sube con su entrada para la empresa destino.
    /// </summary>
    public class clsDocumentoSalida
    {
        /// <summary>
        /// The logger is only written from ExportarSalidas, where Excel automation can throw.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Every database call in this class uses this instance. Unlike clsDocumentos, it passes ""
        /// where that class passes the company code.
        /// </summary>
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>Folios aleatorios de las salidas enviadas por última vez, para imprimirlas.</summary>
        string FoliosEnviados = "";

        /// <summary>
        /// This shared FROM/WHERE fragment picks the salidas still being captured. It ends with a
        /// space so callers can append "ORDER BY" directly. The LEFT JOIN keeps a salida even when
        /// its client row is missing, in which case NombreEmpresa comes back null.
        /// </summary>
        const string EnCaptura = " FROM [Tabla]documentosalida S LEFT JOIN [Tabla]clientes C ON C.Codigo = S.ReceptorFacturacion WHERE S.Estado = 'Capturando' ";

        /// <summary>Empresas destino: CodigoEmpresa y NombreSucursal.</summary>
        public IEnumerable ListadoEmpresas(out string Error)
        {
            // Only active companies are listed. This table is named without the [Tabla] prefix the
            // other queries use.
            DataTable Tabla = AD.RegistroConsultado(out Error, "SELECT Codigo AS CodigoEmpresa, NombreComercial AS NombreSucursal FROM empresas WHERE Estado = 'Activo' ORDER BY NombreComercial");
            // The result is null when the query failed. Otherwise the caller gets a view it can
            // bind to.
            return Tabla?.DefaultView;
        }

        /// <summary>
        /// Página de clientes con sus sucursales (Codigo, Sucursal, NombreEmpresa) y en
        /// DivisionPaginas el número de páginas.
        /// </summary>
        public DataTable ListadoClientesBuscados(out string Error, out string DivisionPaginas, string TextoBuscar, string Pagina, string LimitePagina)
        {
            // The count and the page query share this fragment, so the number of pages and the
            // rows shown are computed over the same set. In SQL LIKE, the "_" in 'x_x%' matches
            // any single character, so the filter excludes any code or branch whose first and
            // third characters are "x".
            string Desde = " FROM [Tabla]clientes C INNER JOIN [Tabla]clientesdireccion D ON D.CodigoCliente = C.Codigo " +
                "WHERE C.Codigo NOT LIKE 'x_x%' AND D.Sucursal NOT LIKE 'x_x%' AND (C.Codigo LIKE @p0 OR C.NombreEmpresa LIKE @p0 OR D.Sucursal LIKE @p0)";
            // The search text is wrapped in % so it matches anywhere. An empty search matches
            // every client and branch.
            string Texto = "%" + TextoBuscar + "%";
            int Limite = Convert.ToInt32(LimitePagina);
            // The page count is floor(count / limit) + 1. For example, 45 rows with a limit of 20
            // give floor(2.25) + 1 = 3 pages, and 0 rows give 1 page.
            DivisionPaginas = Convert.ToString(Math.Floor(Convert.ToDouble(AD.DatoTablas("SELECT COUNT(*)" + Desde, "", Texto)) / Limite) + 1);
            // Pages are numbered from 1. Page 3 with a limit of 20 skips (3 - 1) × 20 = 40 rows
            // and returns the next 20.
            return AD.RegistroConsultado(out Error, "SELECT C.Codigo, D.Sucursal, C.NombreEmpresa" + Desde +
                " ORDER BY C.NombreEmpresa, D.Sucursal OFFSET @p1 ROWS FETCH NEXT @p2 ROWS ONLY", Texto, (Convert.ToInt32(Pagina) - 1) * Limite, Limite);
        }

        /// <summary>Clientes con salida en captura: Codigo, Sucursal, NombreEmpresa y Folio.</summary>
        public DataTable ListadoClientesSeleccionados(out string Error)
        {
            // The columns are aliased to Codigo and Sucursal to match ListadoClientesBuscados, and
            // Folio is added so the caller can act on each open salida.
            return AD.RegistroConsultado(out Error, "SELECT S.ReceptorFacturacion AS Codigo, S.SucursalFacturacion AS Sucursal, C.NombreEmpresa, S.Folio" +
                EnCaptura + "ORDER BY C.NombreEmpresa");
        }

        /// <summary>
        /// Abre una salida en captura por cada cliente (columna 0) y sucursal (columna 1) que aún
        /// no la tiene.
        /// </summary>
        public void AgregarSalidas(out string Error, string[,] Elementos)
        {
            Error = "";
            // A null array simply skips the loop, leaving Error empty.
            for (int i = 0; Elementos != null && i < Elementos.GetLength(0); i++)
            {
                // A pair that already has a salida being captured is skipped, so repeated
                // selections never open a second one.
                if (AD.DatoTablas("SELECT COUNT(*) FROM [Tabla]documentosalida WHERE Estado = 'Capturando' AND ReceptorFacturacion = @p0 AND SucursalFacturacion = @p1",
                    "", Elementos[i, 0], Elementos[i, 1]) != "0")
                    continue;
                // The temporary folio follows the TMP series of documentosalida. It is replaced
                // later when the salidas are synced.
                string Folio = "TMP" + new ModeloSelvenix.clsSelvenix.clsFolios().Consecutivo("documentosalida", "Folio", "FechaCreacion", "", "", "Folio LIKE 'TMP%'");
                string Fecha = AD.FechaIngles();
                // The new salida starts with zero totals and uses the session's cash register,
                // currency and exchange rate. Its FolioAleatorio is a new GUID in "N" format, 32
                // hex digits without hyphens, and EnviarSalidas and ImprimirSalidas later use it
                // to find the salida again. On failure the loop goes on, and Error keeps only the
                // last failure.
                if (AD.RegistroModificado("INSERT INTO [Tabla]documentosalida (Folio, FolioAleatorio, ReceptorFacturacion, SucursalFacturacion, FolioCaja, " +
                    "CodigoMoneda, TipoCambio, SubImporte, Descuentos, Importe, Total, Estado, FechaDocumento, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 0, 0, 0, 0, 'Capturando', @p7, @p7, @p8, @p7, @p8)", "", "",
                    Folio, Guid.NewGuid().ToString("N"), Elementos[i, 0], Elementos[i, 1], App.SessionFolioCaja, App.SessionTipoMoneda, App.SessionTipoCambio, Fecha, App.SessionCurrentUser) == null)
                    Error = "No se pudo agregar la salida del cliente " + Elementos[i, 0];
            }
        }

        /// <summary>Quita las salidas en captura de cada cliente (columna 0) y sucursal (columna 1).</summary>
        public void EliminarSalidas(out string Error, string[,] Elementos)
        {
            Error = "";
            for (int i = 0; Elementos != null && i < Elementos.GetLength(0); i++)
            {
                // An empty result means the pair has no salida being captured, and that pair is
                // skipped.
                string Folio = AD.DatoTablas("SELECT Folio FROM [Tabla]documentosalida WHERE Estado = 'Capturando' AND ReceptorFacturacion = @p0 AND SucursalFacturacion = @p1",
                    "", Elementos[i, 0], Elementos[i, 1]);
                // Skipping here means a pair without a salida is not reported as an error.
                if (Folio == "") continue;
                // The lines are deleted before their document, in one command that uses the same
                // @p0 for both.
                if (AD.RegistroModificado("DELETE FROM [Tabla]desglosesalida WHERE FolioDocumento = @p0; DELETE FROM [Tabla]documentosalida WHERE Folio = @p0", "", "", Folio) == null)
                    Error = "No se pudo eliminar la salida " + Folio;
            }
        }

        /// <summary>
        /// Cantidad del artículo en cada salida en captura (Folio, NombreEmpresa, Sucursal,
        /// Cantidad): la que tiene al editar cantidades, 1 al agregarlo.
        /// </summary>
        public DataTable ListadoEditarArticulos(out string Error, string CodigoArticulo, bool EditandoCantidades)
        {
            // While quantities are being edited, each salida shows the sum it already holds for
            // the article, or 0 if it has none. When the article is being added, every salida
            // proposes 1. Every salida being captured is listed, whether or not it holds the
            // article.
            return AD.RegistroConsultado(out Error, "SELECT S.Folio, C.NombreEmpresa, S.SucursalFacturacion AS Sucursal, " +
                (EditandoCantidades ? "ISNULL((SELECT SUM(Cantidad) FROM [Tabla]desglosesalida WHERE FolioDocumento = S.Folio AND CodigoArticulo = @p0), 0)" : "1") +
                " AS Cantidad" + EnCaptura + "ORDER BY C.NombreEmpresa", CodigoArticulo);
        }

        /// <summary>
        /// Agrega el artículo a cada salida (columna 0 el folio, 1 la cantidad), a su Precio1 o al
        /// Precio que se indica. Editando cantidades la cantidad reemplaza a la que tenía, y con 0
        /// se quita el renglón.
        /// </summary>
        public void AgregarDesgloseSalidas(out string Error, string[,] Elementos, string CodigoArticulo, bool EditandoCantidades, decimal? Precio = null)
        {
            // This empty start is overwritten at once by the article query's own error.
            Error = "";
            DataTable Articulo = AD.RegistroConsultado(out Error, "SELECT Precio1, UnidadMedidaPiezaDescripcion, ClaveProdServ, UnidadMedidaPieza FROM [Tabla]articulos WHERE Codigo = @p0", CodigoArticulo);
            // An unknown article stops the method before any salida is touched.
            if (Articulo == null || Articulo.Rows.Count == 0)
            {
                Error = "No existe el artículo " + CodigoArticulo;
                return;
            }
            DataRow A = Articulo.Rows[0];
            string Fecha = AD.FechaIngles();
            for (int i = 0; Elementos != null && i < Elementos.GetLength(0); i++)
            {
                string Folio = Elementos[i, 0];
                decimal Cantidad = Helper.stringToDecimal(Elementos[i, 1]);
                // The existing line for this article in this salida is looked up. This method
                // keeps at most one line per article per salida.
                string Id = AD.DatoTablas("SELECT Id FROM [Tabla]desglosesalida WHERE FolioDocumento = @p0 AND CodigoArticulo = @p1", "", Folio, CodigoArticulo);
                string Resultado;
                // Without an existing line, a quantity of 0 or less writes nothing. It gives ""
                // rather than null, so it is not reported as an error. A new line gets the next
                // NumeroArticulo in its salida (1 for the first line), no discount, and amounts
                // equal to quantity × price. For example, 3 × 12.50 gives 37.50 for SubImporte,
                // Importe and Total.
                if (Id == "")
                    Resultado = Cantidad <= 0 ? "" : AD.RegistroModificado("INSERT INTO [Tabla]desglosesalida (FolioDocumento, NumeroArticulo, CodigoArticulo, Cantidad, " +
                        "UnidadMedida, ValorUnitario, Descuentos, SubImporte, Importe, Total, ClaveProdServ, ClaveUnidad, Estado, FechaCreacion, UsuarioCreacion, " +
                        "FechaModificacion, UsuarioModificacion) SELECT @p0, ISNULL(MAX(NumeroArticulo), 0) + 1, @p2, @p3, @p4, @p5, 0, @p3 * @p5, @p3 * @p5, @p3 * @p5, " +
                        "@p6, @p7, 'Activo', @p8, @p9, @p8, @p9 FROM [Tabla]desglosesalida WHERE FolioDocumento = @p0", "", "", Folio, "",
                        CodigoArticulo, Cantidad, A["UnidadMedidaPiezaDescripcion"], Precio ?? A["Precio1"], A["ClaveProdServ"], A["UnidadMedidaPieza"], Fecha, App.SessionCurrentUser);
                else if (EditandoCantidades && Cantidad <= 0)
                    Resultado = AD.RegistroModificado("DELETE FROM [Tabla]desglosesalida WHERE Id = @p0", "", "", Id);
                else
                    Resultado = AD.RegistroModificado("UPDATE [Tabla]desglosesalida SET Cantidad = " + (EditandoCantidades ? "@p1" : "Cantidad + @p1") +
                        ", FechaModificacion = @p2, UsuarioModificacion = @p3 WHERE Id = @p0; " +
                        "UPDATE [Tabla]desglosesalida SET SubImporte = Cantidad * ValorUnitario, Importe = Cantidad * ValorUnitario - Descuentos, " +
                        "Total = Cantidad * ValorUnitario - Descuentos WHERE Id = @p0", "", "", Id, Cantidad, Fecha, App.SessionCurrentUser);
                if (Resultado == null) Error = "No se pudo guardar el artículo en la salida " + Folio;
                // The header is recalculated for each salida even when its line failed to save, so
                // the header matches whatever lines exist.
                ActualizarTotales(Folio);
            }
        }

        /// <summary>Quita el artículo de todas las salidas en captura.</summary>
        public void EliminarDesgloseSalidas(out string Error, string CodigoArticulo)
        {
            Error = "";
            // The salidas being captured supply the folios to clean. If that listing fails,
            // nothing is deleted.
            DataTable Salidas = ListadoClientesSeleccionados(out Error);
            if (Salidas == null) return;
            foreach (DataRow Salida in Salidas.Rows)
            {
                // Every line of the article in that salida is deleted. A salida without it simply
                // deletes nothing.
                if (AD.RegistroModificado("DELETE FROM [Tabla]desglosesalida WHERE FolioDocumento = @p0 AND CodigoArticulo = @p1", "", "", Salida["Folio"], CodigoArticulo) == null)
                    Error = "No se pudo eliminar el artículo de la salida " + Salida["Folio"];
                // The header is refreshed even when the delete fails.
                ActualizarTotales(Salida["Folio"].ToString());
            }
        }

        /// <summary>
        /// Descuento general de las salidas en captura: el Porcentaje de cada renglón, o el Dinero
        /// repartido en partes iguales entre todos sus renglones.
        /// </summary>
        public void DescuentoGeneral(out string Error, double Descuento, string TipoDescuento)
        {
            Error = "";
            // This fragment limits both updates to the lines of salidas still being captured.
            const string Renglones = " FROM [Tabla]desglosesalida D INNER JOIN [Tabla]documentosalida S ON S.Folio = D.FolioDocumento WHERE S.Estado = 'Capturando'";
            // The new discount replaces any discount the line already had. With Porcentaje, a
            // SubImporte of 80 at 15 gives ROUND(80 × 15 / 100, 2) = 12.00. With Dinero, the
            // amount is split evenly over every line of every salida being captured, so 100 over 3
            // lines gives 33.33 each and 99.99 in all.
            string Descuentos = TipoDescuento == "Porcentaje" ? "ROUND(D.SubImporte * @p0 / 100, 2)"
                : TipoDescuento == "Dinero" ? "ROUND(@p0 / (SELECT COUNT(*) FROM [Tabla]desglosesalida D2 INNER JOIN [Tabla]documentosalida S2 " +
                "ON S2.Folio = D2.FolioDocumento WHERE S2.Estado = 'Capturando'), 2)" : "";
            // Any other TipoDescuento is rejected before anything is written.
            if (Descuentos == "")
            {
                Error = "Elija el tipo de descuento";
                return;
            }
            // Descuentos has to be set by the first statement because the second one reads it to
            // compute Importe and Total.
            if (AD.RegistroModificado("UPDATE D SET Descuentos = " + Descuentos + Renglones + "; UPDATE D SET Importe = D.SubImporte - D.Descuentos, " +
                "Total = D.SubImporte - D.Descuentos" + Renglones, "", "", Descuento) == null)
                Error = "No se pudo aplicar el descuento general";
            // The listing's error goes to a separate variable, so Error still reflects the
            // discount update. Each header is then summed again from its lines.
            DataTable Salidas = ListadoClientesSeleccionados(out string ErrorListado);
            for (int i = 0; Salidas != null && i < Salidas.Rows.Count; i++)
                ActualizarTotales(Salidas.Rows[i]["Folio"].ToString());
        }

        /// <summary>
        /// The header's SubImporte, Descuentos, Importe and Total become the sums of its lines, and
        /// ISNULL turns a salida with no lines into zeros. Every method that changes lines calls
        /// this afterwards.
        /// </summary>
        void ActualizarTotales(string Folio)
        {
            AD.RegistroModificado("UPDATE S SET SubImporte = T.SubImporte, Descuentos = T.Descuentos, Importe = T.Importe, Total = T.Total FROM [Tabla]documentosalida S " +
                "CROSS APPLY (SELECT ISNULL(SUM(SubImporte), 0) AS SubImporte, ISNULL(SUM(Descuentos), 0) AS Descuentos, ISNULL(SUM(Importe), 0) AS Importe, " +
                "ISNULL(SUM(Total), 0) AS Total FROM [Tabla]desglosesalida WHERE FolioDocumento = S.Folio) T WHERE S.Folio = @p0", "", "", Folio);
        }

        /// <summary>Artículos de todas las salidas en captura, con su cantidad total.</summary>
        public DataTable ListadoDesgloseDocumento(out string Error)
        {
            // Lines are grouped by article and price, so an article entered at two different
            // prices shows up as two rows.
            return AD.RegistroConsultado(out Error, "SELECT D.CodigoArticulo AS Codigo, A.Descripcion, SUM(D.Cantidad) AS Cantidad, D.ValorUnitario AS Precio, " +
                "SUM(D.Total) AS Total FROM [Tabla]desglosesalida D INNER JOIN [Tabla]documentosalida S ON S.Folio = D.FolioDocumento " +
                "LEFT JOIN [Tabla]articulos A ON A.Codigo = D.CodigoArticulo WHERE S.Estado = 'Capturando' " +
                "GROUP BY D.CodigoArticulo, A.Descripcion, D.ValorUnitario ORDER BY A.Descripcion");
        }

        /// <summary>Totales de las salidas en captura: Total, Importe, Descuento y Cantidad.</summary>
        public DataTable TotalesDocumento(out string Error)
        {
            // One row with the sums over every line of every salida being captured. Each value is
            // 0 when there are no lines.
            return AD.RegistroConsultado(out Error, "SELECT ISNULL(SUM(D.Total), 0) AS Total, ISNULL(SUM(D.Importe), 0) AS Importe, " +
                "ISNULL(SUM(D.Descuentos), 0) AS Descuento, ISNULL(SUM(D.Cantidad), 0) AS Cantidad FROM [Tabla]desglosesalida D " +
                "INNER JOIN [Tabla]documentosalida S ON S.Folio = D.FolioDocumento WHERE S.Estado = 'Capturando'");
        }

        /// <summary>
        /// Salidas en captura por enviar (Folio, NombreEmpresa, Sucursal, Total) y en Referencia la
        /// empresa destino, que se elige en el listado.
        /// </summary>
        public DataTable ListadoEnviarSalidas(out string Error)
        {
            // Referencia is filled in with any destination already stored, or "" if none.
            // EnviarSalidas refuses to send a salida that has no destination.
            return AD.RegistroConsultado(out Error, "SELECT S.Folio, C.NombreEmpresa, S.SucursalFacturacion AS Sucursal, S.Total, " +
                "ISNULL(S.CodigoDestinatario, '') AS Referencia" + EnCaptura + "ORDER BY C.NombreEmpresa");
        }

        /// <summary>
        /// Envía cada salida con artículos (columna 0 el folio, 1 la empresa destino): la cierra con
        /// su entrada para la empresa destino, y sube las salidas y después las entradas.
        /// </summary>
        public void EnviarSalidas(out string Error, string[,] Elementos)
        {
            Error = "";
            // Clearing the list means ImprimirSalidas prints only the salidas sent by this call.
            FoliosEnviados = "";
            string Fecha = AD.FechaIngles();
            // Una salida sin artículos no se envía, el servicio la rechazaría; se quita, como en
            // EliminarSalidas, antes de que la sincronización cierre las que están en captura.
            AD.RegistroModificado("DELETE S FROM [Tabla]documentosalida S WHERE S.Estado = 'Capturando' AND NOT EXISTS " +
                "(SELECT * FROM [Tabla]desglosesalida D WHERE D.FolioDocumento = S.Folio)");
            for (int i = 0; Elementos != null && i < Elementos.GetLength(0); i++)
            {
                // Column 0 holds the salida's folio and column 1 holds the destination company.
                string Folio = Elementos[i, 0], Destino = Elementos[i, 1];
                // Folios with no lines are skipped. The delete above has already removed them.
                if (AD.DatoTablas("SELECT COUNT(*) FROM [Tabla]desglosesalida WHERE FolioDocumento = @p0", "", Folio) == "0")
                    continue;
                // A missing destination stops everything at once. Salidas already closed earlier
                // in this loop stay closed, and no sync is run.
                if (Destino == "")
                {
                    Error = "Paso 1 de 3 Cerrar Salidas: falta la empresa destino de la salida " + Folio;
                    return;
                }
                // The entrada gets its own temporary folio from the TMP series of
                // documentoentrada.
                string FolioEntrada = "TMP" + new ModeloSelvenix.clsSelvenix.clsFolios().Consecutivo("documentoentrada", "Folio", "FechaCreacion", "", "", "Folio LIKE 'TMP%'");
                // The UPDATE has to come first so the INSERT…SELECT copies the new
                // CodigoDestinatario. Setting Estado to '' takes the salida out of every
                // 'Capturando' list. The entrada copies the header, including FolioAleatorio, and
                // records the salida's TMP folio in FolioSalidaEntrada. All lines are copied under
                // the entrada's folio.
                string Resultado = AD.RegistroModificado(
                    "UPDATE [Tabla]documentosalida SET CodigoDestinatario = @p1, Estado = '', FechaModificacion = @p3, UsuarioModificacion = @p4 WHERE Folio = @p0; " +
                    "INSERT INTO [Tabla]documentoentrada (Folio, FolioAleatorio, FolioSalidaEntrada, CodigoDestinatario, ReceptorFacturacion, SucursalFacturacion, FolioCaja, " +
                    "CodigoMoneda, TipoCambio, SubImporte, Descuentos, Importe, Total, Estado, FechaDocumento, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) " +
                    "SELECT @p2, FolioAleatorio, Folio, CodigoDestinatario, ReceptorFacturacion, SucursalFacturacion, FolioCaja, CodigoMoneda, TipoCambio, SubImporte, " +
                    "Descuentos, Importe, Total, '', @p3, @p3, @p4, @p3, @p4 FROM [Tabla]documentosalida WHERE Folio = @p0; " +
                    "INSERT INTO [Tabla]desgloseentrada (FolioDocumento, NumeroArticulo, CodigoArticulo, Cantidad, UnidadMedida, ValorUnitario, Descuentos, SubImporte, " +
                    "Importe, Total, ClaveProdServ, ClaveUnidad, Estado, FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) " +
                    "SELECT @p2, NumeroArticulo, CodigoArticulo, Cantidad, UnidadMedida, ValorUnitario, Descuentos, SubImporte, Importe, Total, ClaveProdServ, " +
                    "ClaveUnidad, 'Activo', @p3, @p4, @p3, @p4 FROM [Tabla]desglosesalida WHERE FolioDocumento = @p0",
                    "", "", Folio, Destino, FolioEntrada, Fecha, App.SessionCurrentUser);
                if (Resultado == null)
                {
                    Error = "Paso 1 de 3 Cerrar Salidas: no se pudo cerrar la salida " + Folio;
                    return;
                }
                // The FolioAleatorio values are collected comma-separated, for example "a1,b2",
                // for ImprimirSalidas.
                FoliosEnviados += (FoliosEnviados == "" ? "" : ",") + AD.DatoTablas("SELECT FolioAleatorio FROM [Tabla]documentosalida WHERE Folio = @p0", "", Folio);
            }
            // The salidas are synced only after all of them have been closed. Any message other
            // than "" stops the process before the entradas are linked or sent.
            string Mensaje = new SyncSalidas().init();
            if (Mensaje != "")
            {
                Error = "Paso 2 de 3 Sincronizar Salidas: " + Mensaje;
                return;
            }
            // Cada entrada toma el folio que el servidor dio a su salida, la del mismo FolioAleatorio.
            AD.RegistroModificado("UPDATE E SET FolioSalidaEntrada = S.Folio FROM [Tabla]documentoentrada E INNER JOIN [Tabla]documentosalida S " +
                "ON S.FolioAleatorio = E.FolioAleatorio WHERE E.FolioSalidaEntrada LIKE 'TMP%' AND S.Folio NOT LIKE 'TMP%'");
            // The entradas are sent only after they have been linked to their salida's server
            // folio.
            Mensaje = new SyncEntradas().init();
            if (Mensaje != "")
                Error = "Paso 3 de 3 Sincronizar Entradas: " + Mensaje;
        }

        /// <summary>
        /// Imprime las salidas enviadas por última vez con esta instancia o, si no hay, las que
        /// están en captura.
        /// </summary>
        public void ImprimirSalidas(out string Error, string Copias)
        {
            Error = "";
            // Wrapping both the list and each value in commas makes the LIKE match whole entries
            // only. For example, ",a1,b2," matches "b2" but not "b".
            DataTable Salidas = FoliosEnviados != ""
                ? AD.RegistroConsultado(out Error, "SELECT Folio FROM [Tabla]documentosalida WHERE ',' + @p0 + ',' LIKE '%,' + FolioAleatorio + ',%'", FoliosEnviados)
                : ListadoClientesSeleccionados(out Error);
            if (Salidas == null) return;
            clsWpfModelo WM = new clsWpfModelo();
            foreach (DataRow Salida in Salidas.Rows)
            {
                // Each salida is printed in text mode as a "Salida" with the requested copies. A
                // failure does not stop the rest, and Error keeps the last failure.
                WM.ImpresionModoTexto(out string ErrorImpresion, Salida["Folio"].ToString(), "Salida", Copias, true, "");
                if (ErrorImpresion != "") Error = ErrorImpresion;
            }
        }

        /// <summary>
        /// Abre en Excel las salidas en captura: cliente, sucursal, artículo y cantidad.
        /// </summary>
        public void ExportarSalidas(out string Error)
        {
            // There is one row per line of each salida being captured, ordered by client and then
            // by article.
            DataTable Tabla = AD.RegistroConsultado(out Error, "SELECT C.NombreEmpresa AS Cliente, S.SucursalFacturacion AS Sucursal, D.CodigoArticulo AS Codigo, " +
                "A.Descripcion, D.Cantidad FROM [Tabla]desglosesalida D INNER JOIN [Tabla]documentosalida S ON S.Folio = D.FolioDocumento " +
                "LEFT JOIN [Tabla]clientes C ON C.Codigo = S.ReceptorFacturacion LEFT JOIN [Tabla]articulos A ON A.Codigo = D.CodigoArticulo " +
                "WHERE S.Estado = 'Capturando' ORDER BY C.NombreEmpresa, A.Descripcion");
            if (Tabla == null) return;
            // Everything that drives Excel through COM is inside the try, so a missing Excel or a
            // COM error ends up in Error instead of escaping the method.
            try
            {
                _Excel.Application Libro = new _Excel.Application();
                Libro.Application.Workbooks.Add(true);
                // The column names go in row 1. Excel numbers rows and columns from 1, hence c +
                // 1.
                for (int c = 0; c < Tabla.Columns.Count; c++)
                    Libro.Cells[1, c + 1] = Tabla.Columns[c].ColumnName;
                // The data starts in row 2, below the header row.
                for (int r = 0; r < Tabla.Rows.Count; r++)
                    for (int c = 0; c < Tabla.Columns.Count; c++)
                        Libro.Cells[r + 2, c + 1] = Tabla.Rows[r][c];
                Libro.Columns.AutoFit();
                // The workbook is left open and visible for the user; it is not saved here.
                Libro.Visible = true;
            }
            catch (Exception ex)
            {
                Error = "Exportar Salidas: " + ex.Message;
                logger.Error(ex, "clsDocumentoSalida.ExportarSalidas");
            }
        }
    }
}
