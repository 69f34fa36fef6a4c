using PelviVan;
using PelviVan.clsSelvenix;
using PelviVan.controllers;

namespace ModeloOpravy.clsOpravy
{
    /// <summary>
    /// Abonos de cobros y pagos.
    /// </summary>
    public class clsFinanzas
    {
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>
        /// Registra el abono en la Tabla (Cobros o Pagos) y baja el saldo del documento
        /// FolioVentaCompra de TipoDocumento (Venta, Compra). Sin Folio se usa el siguiente folio
        /// temporal (TMP). Mensaje queda vacío si se registró. Los argumentos sin nombre no se guardan.
        /// </summary>
        public void RegistrarAbono(out string Mensaje, string Tabla, string Folio, string Fecha, string FechaAbono, string Referencia,
            string Saldo, string Abono, string FormatoPago, string Moneda, string TipoCambio, string Observaciones, string s12, string s13,
            string FolioCaja, string s15, string TipoAbono, string FolioVentaCompra, string TipoDocumento, string Estado, string FolioGrupo,
            string s21, string s22, string s23, string s24, string UsuarioCreacion, string s26, string UsuarioModificacion, decimal Efectivo = 0)
        {
            Mensaje = "";
            if (string.IsNullOrEmpty(Folio))
                Folio = "TMP" + new ModeloSelvenix.clsSelvenix.clsFolios().Consecutivo(Tabla, "Folio", "FechaCreacion", "", "", "Folio LIKE 'TMP%'");
            string Registro = AD.RegistroModificado("INSERT INTO [Tabla]" + Tabla + " (Folio, FolioGrupo, FechaAbono, Referencia, Saldo, AbonoTotal, " +
                "FormatoPago, CodigoMoneda, TipoCambio, Observaciones, FolioCaja, TipoAbono, FolioVentaCompra, TipoDocumento, Estado, Efectivo, " +
                "FechaCreacion, UsuarioCreacion, FechaModificacion, UsuarioModificacion) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, " +
                "@p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p16, @p18)", "", "",
                Folio, FolioGrupo == "" ? Folio : FolioGrupo, FechaAbono, Referencia, Numero(Saldo), Numero(Abono), FormatoPago, Moneda, Numero(TipoCambio),
                Observaciones, FolioCaja, TipoAbono, FolioVentaCompra, TipoDocumento, Estado, Efectivo, Fecha, UsuarioCreacion, UsuarioModificacion);
            if (Registro == null)
            {
                Mensaje = "No se pudo registrar el abono " + Folio;
                return;
            }
            // FechaAbono del documento es cuándo cambió aquí su saldo: la sincronización vuelve a
            // subir (SyncVentas.VentasAbonadas) y a descargar los documentos abonados desde entonces.
            if (FolioVentaCompra != "" && FolioVentaCompra != "0")
                AD.RegistroModificado("UPDATE [Tabla]documento" + TipoDocumento + " SET Abonos = ISNULL(Abonos, 0) + @p1, Saldo = ISNULL(Saldo, 0) - @p1, " +
                    "FechaAbono = @p2 WHERE Folio = @p0", "", "", FolioVentaCompra, Numero(Abono), AD.FechaIngles());
        }

        static decimal Numero(string Texto)
        {
            return Helper.stringToDecimal(Texto);
        }
    }
}
