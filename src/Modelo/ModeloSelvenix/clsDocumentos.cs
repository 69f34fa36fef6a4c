/*
 * Saves company documents and their line items in per-document tables whose name is "documento"
 * plus the Documento argument, lists them a page at a time, and removes single lines.
 * InsertarDocumento either updates the row with the given Folio or inserts a new one, creating a
 * temporary TMP folio when none is given. Listar assembles one SELECT from caller-supplied
 * fragments, but only after a permission check. EliminarArticulo runs its statements in a fixed
 * order: return stock, drop the line's taxes, delete the line, then rebuild the document header
 * totals from the lines that remain.
 */
using PelviVan;
using PelviVan.clsSelvenix;
using System;
using System.Data;

namespace ModeloSelvenix.clsSelvenix
{
    /// <summary>
    /// Documentos de la empresa (tablas [Tabla]documento + Documento y su desglose).
    /// </summary>
    public class clsDocumentos
    {
        /// <summary>
        /// Every query and statement in this class goes through this one data-access instance.
        /// </summary>
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>
        /// Agrega el documento, o guarda sus datos si ya existe uno con ese Folio, y devuelve su
        /// folio en FolioDocumento. Sin Folio se usa el siguiente folio temporal (TMP), que la
        /// sincronización cambia por el del servidor.
        /// Los argumentos sin nombre no se guardan.
        /// </summary>
        public void InsertarDocumento(out string Error, out string FolioDocumento, string Documento, string Folio, string FolioAleatorio,
            string p5, string p6, string p7, string p8, string p9, string p10, string p11, string p12, string p13, string p14,
            string NombreValidacion, string FechaDocumento, string FechaPrometido, string p18, string p19, string p20,
            string CondicionPago, string DiasCredito, string CodigoPromocion, string CodigoMoneda, string TipoCambio, string DesglosarPrecio,
            string ReceptorFacturacion, string SucursalFacturacion, string p29, string p30, string p31, string p32,
            string Observaciones, string CorreoEnvio, string CodigoEquipo, string DescripcionFallo, string p37, string p38, string TipoDescuento,
            string p40, string p41, string p42, string p43, string p44, string p45, string p46, string p47, string p48, string p49,
            string Adicional1, string Adicional2, string Adicional3, string Adicional4, string Adicional5, string Estado,
            string p56, string p57, string p58, string p59, string p60, string p61, string p62, string p63, string p64, string p65,
            string FolioServicio, string Vendedor, string Ruta, string p69, string p70, string p71, string CodigoEmpresa, string Usuario, decimal Puntos)
        {
            // Error starts empty, so an empty string on return means the save succeeded.
            Error = "";
            // An empty Folio creates a new temporary folio. It is "TMP" followed by what
            // Consecutivo returns for the TMP folios of this document's table. For example, if
            // Documento is "venta" and Consecutivo returns "5", the folio is "TMP5".
            FolioDocumento = !string.IsNullOrEmpty(Folio) ? Folio
                : "TMP" + new clsFolios().Consecutivo("documento" + Documento, "Folio", "FechaCreacion", "", "", "Folio LIKE 'TMP%'", "", CodigoEmpresa);
            // This one timestamp serves as the default document date and promised date, and it
            // also stamps creation and modification.
            string Fecha = AD.FechaIngles();
            // The array index is the SQL parameter number, and the UPDATE and INSERT below share
            // the same array. Inserting a value in the middle shifts every @pN after it in both
            // statements. On insert, @p3 and @p4 fall back to Fecha when the date is empty. On
            // update, @p31 and @p32 keep the raw dates so that an empty one leaves the stored date
            // unchanged.
            object[] Valores = { FolioDocumento, FolioAleatorio, NombreValidacion, FechaDocumento == "" ? Fecha : FechaDocumento, FechaPrometido == "" ? Fecha : FechaPrometido,
                CondicionPago, DiasCredito, CodigoPromocion, CodigoMoneda, TipoCambio, DesglosarPrecio, ReceptorFacturacion, SucursalFacturacion,
                Observaciones, CorreoEnvio, CodigoEquipo, DescripcionFallo, TipoDescuento, Adicional1, Adicional2, Adicional3, Adicional4, Adicional5,
                Estado, FolioServicio, Vendedor, Ruta, Puntos, App.SessionFolioCaja, Fecha, Usuario, FechaDocumento, FechaPrometido };
            // Con el folio de un documento que ya existe se guardan sus datos en él; sus importes,
            // folio aleatorio y caja quedan, y las fechas vacías no cambian.
            string Resultado = !string.IsNullOrEmpty(Folio) && AD.DatoTablas("SELECT COUNT(*) FROM [Tabla]documento" + Documento + " WHERE Folio = @p0", CodigoEmpresa, Folio) != "0"
                ? AD.RegistroModificado("UPDATE [Tabla]documento" + Documento + " SET NombreValidacion = @p2, FechaDocumento = COALESCE(NULLIF(@p31, ''), FechaDocumento), " +
                "FechaPrometido = COALESCE(NULLIF(@p32, ''), FechaPrometido), CondicionPago = @p5, DiasCredito = @p6, CodigoPromocion = @p7, CodigoMoneda = @p8, " +
                "TipoCambio = @p9, DesglosarPrecio = @p10, ReceptorFacturacion = @p11, SucursalFacturacion = @p12, Observaciones = @p13, CorreoEnvio = @p14, " +
                "CodigoEquipo = @p15, DescripcionFallo = @p16, TipoDescuento = @p17, Adicional1 = @p18, Adicional2 = @p19, Adicional3 = @p20, Adicional4 = @p21, " +
                "Adicional5 = @p22, Estado = @p23, FolioServicio = @p24, Vendedor = @p25, Ruta = @p26, Puntos = @p27, FechaModificacion = @p29, " +
                "UsuarioModificacion = @p30 WHERE Folio = @p0", "", CodigoEmpresa, Valores)
                : AD.RegistroModificado("INSERT INTO [Tabla]documento" + Documento + " (Folio, FolioAleatorio, NombreValidacion, FechaDocumento, " +
                "FechaPrometido, CondicionPago, DiasCredito, CodigoPromocion, CodigoMoneda, TipoCambio, DesglosarPrecio, ReceptorFacturacion, " +
                "SucursalFacturacion, Observaciones, CorreoEnvio, CodigoEquipo, DescripcionFallo, TipoDescuento, Adicional1, Adicional2, Adicional3, " +
                "Adicional4, Adicional5, Estado, FolioServicio, Vendedor, Ruta, Puntos, FolioCaja, SubImporte, Importe, Total, Abonos, Saldo, " +
                "FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, " +
                "@p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20, @p21, @p22, @p23, @p24, @p25, @p26, @p27, @p28, 0, 0, 0, 0, 0, " +
                "@p29, @p30, @p29, @p30)", "", CodigoEmpresa, Valores);
            // A null result from RegistroModificado is the only failure signal checked here.
            // FolioDocumento still carries the folio that was attempted.
            if (Resultado == null)
                Error = "No se pudo guardar el documento " + FolioDocumento;
        }

        /// <summary>
        /// Página del listado de documentos con el permiso del usuario. La tabla C es el
        /// documento, P el cliente y O su dirección; CamposExtra2 va antes de los campos del
        /// cliente y CamposExtra al final, y el texto se busca en los campos de Filtros.
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Nivel, string Orden, string OrdenDireccionYLimite, string Documento,
            string CamposExtra, string CamposExtra2, string Joins, string CondicionExtra, string Filtros, string TextoBusqueda, string Permiso,
            string NombreListado, string TablaFacturas, string Filtro, string Opcion, string CodigoEmpresa, string Usuario)
        {
            // Any result other than "1" refuses the listing. The caller then gets null and a
            // message naming the listing.
            if (new clsAutorizacion().ValidaPermiso(Usuario, CodigoEmpresa, Permiso, CodigoEmpresa) != "1")
            {
                Error = "No tiene permiso para consultar " + NombreListado;
                return null;
            }
            // Busqueda is built from the Filtros fields and TextoBusqueda. When it is empty, no
            // search clause is added.
            new clsCatalogos().CondicionListado(out string Busqueda, Filtros, TextoBusqueda, "");
            // The fragments are pasted in place. A non-empty CamposExtra2 must end with a comma,
            // and CamposExtra must start with one. Condicion cannot be empty because WHERE comes
            // right before it, and CondicionExtra must bring its own AND. For example, Orden
            // "C.Folio" with OrdenDireccionYLimite "DESC" ends the query with "ORDER BY C.Folio
            // DESC".
            return AD.RegistroConsultado(out Error, "SELECT C.Folio, " + CamposExtra2 + " C.ReceptorFacturacion, P.NombreEmpresa, C.SucursalFacturacion" + CamposExtra +
                " FROM [Tabla]documento" + Documento + " C LEFT JOIN [Tabla]clientes P ON P.Codigo = C.ReceptorFacturacion " +
                "LEFT JOIN [Tabla]clientesdireccion O ON O.CodigoCliente = P.Codigo AND C.SucursalFacturacion = O.Sucursal " + Joins +
                " WHERE " + Condicion + CondicionExtra + (Busqueda != "" ? " AND (" + Busqueda + ")" : "") +
                " ORDER BY " + Orden + " " + OrdenDireccionYLimite);
        }

        /// <summary>
        /// Quita el renglón IdDesglose del documento y sus impuestos, regresa al inventario lo que
        /// el renglón había descontado cuando InventarioArticulos lo pide, y recalcula los totales.
        /// </summary>
        public void EliminarArticulo(out string Error, string TablaDesglose, string Documento, string IdDesglose, string FolioDocumento,
            bool Cancelado, bool InventarioArticulos, string TipoDescuento, string Validacion, string Moneda, bool Devolucion,
            bool Preferido, string CodigoEmpresa, string Usuario)
        {
            // Error stays empty unless a step below reports a failure.
            Error = "";
            // Stock must be restored before the line is deleted, because the join reads
            // Actualizados (and ActualizadosPreferido when Preferido is set) from that same line.
            // Only the quantity the line had recorded is added back to the article.
            if (InventarioArticulos)
                AD.RegistroModificado("UPDATE a SET a.Existencias = a.Existencias + d.Actualizados" +
                    (Preferido ? ", a.ExistenciasPreferido = a.ExistenciasPreferido + d.ActualizadosPreferido" : "") +
                    " FROM [Tabla]articulos a INNER JOIN [Tabla]" + TablaDesglose + " d ON d.CodigoArticulo = a.Codigo WHERE d.Id = @p0", "", CodigoEmpresa, IdDesglose);
            // The taxes are matched through the line's FolioDocumento and NumeroArticulo, so they
            // have to be deleted while the line still exists.
            AD.RegistroModificado("DELETE i FROM [Tabla]impuestos" + Documento + " i INNER JOIN [Tabla]" + TablaDesglose +
                " d ON d.FolioDocumento = i.FolioDocumento AND d.NumeroArticulo = i.NumeroArticulo WHERE d.Id = @p0", "", CodigoEmpresa, IdDesglose);
            // If the line cannot be deleted, the method stops before the totals are recalculated.
            if (AD.RegistroModificado("DELETE FROM [Tabla]" + TablaDesglose + " WHERE Id = @p0", "", CodigoEmpresa, IdDesglose) == null)
            {
                Error = "No se pudo eliminar el artículo.";
                return;
            }
            // The sums cover only the lines left after the delete. ISNULL turns them into zeros
            // when the document has no lines left, so the header totals drop to 0.
            DataTable Totales = AD.RegistroConsultado(out Error, "SELECT ISNULL(SUM(SubImporte), 0) AS SubImporte, ISNULL(SUM(Descuentos), 0) AS Descuentos, " +
                "ISNULL(SUM(Importe), 0) AS Importe, ISNULL(SUM(Total), 0) AS Total, ISNULL(SUM(ImpuestosRetenidos), 0) AS ImpuestosRetenidos, " +
                "ISNULL(SUM(ImpuestosTrasladados), 0) AS ImpuestosTrasladados FROM [Tabla]" + TablaDesglose + " WHERE FolioDocumento = @p0", FolioDocumento);
            // A failed query leaves the header unchanged, and Error carries the message from
            // RegistroConsultado.
            if (Totales == null) return;
            // An aggregate query without GROUP BY always returns exactly one row, so Rows[0]
            // exists.
            DataRow T = Totales.Rows[0];
            // The summed Descuentos are stored in DescuentoIndividual. Saldo is computed in SQL
            // from the new Total, with null Abonos, Devoluciones and Intereses counted as 0. For
            // example, Total 500, Abonos 200, no Devoluciones and Intereses 10 give a Saldo of
            // 310. TotalLetra is the Total written out in words in the given Moneda.
            AD.RegistroModificado("UPDATE [Tabla]documento" + Documento + " SET SubImporte = @p1, DescuentoIndividual = @p2, Importe = @p3, Total = @p4, " +
                "ImpuestosRetenidos = @p5, ImpuestosTrasladados = @p6, TotalLetra = @p7, " +
                "Saldo = @p4 - ISNULL(Abonos, 0) - ISNULL(Devoluciones, 0) + ISNULL(Intereses, 0), FechaModificacion = @p8, UsuarioModificacion = @p9 " +
                "WHERE Folio = @p0", "", CodigoEmpresa, FolioDocumento, T["SubImporte"], T["Descuentos"], T["Importe"], T["Total"],
                T["ImpuestosRetenidos"], T["ImpuestosTrasladados"], AD.CantidadEnLetra(Convert.ToDouble(T["Total"]), Moneda), AD.FechaIngles(), Usuario);
        }
    }
}
