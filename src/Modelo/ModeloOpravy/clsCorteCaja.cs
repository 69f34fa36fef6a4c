using PelviVan.clsSelvenix;

namespace ModeloOpravy.clsOpravy
{
    /// <summary>
    /// Cortes de caja ([Tabla]cortecaja): la caja abierta tiene Estado vacío.
    /// </summary>
    public class clsCorteCaja
    {
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>
        /// Abre una caja con su saldo inicial y devuelve su folio temporal (TMP), que la
        /// sincronización cambia por el del servidor; "" si no se pudo guardar.
        /// </summary>
        public string Agregar(double SaldoInicial, int CajaChica, string Usuario)
        {
            string Folio = "TMP" + new ModeloSelvenix.clsSelvenix.clsFolios().Consecutivo("cortecaja", "Folio", "FechaApertura", "", "", "Folio LIKE 'TMP%'");
            string Resultado = AD.RegistroModificado("INSERT INTO [Tabla]cortecaja (Folio, Estado, SaldoInicial, CajaChica, UsuarioApertura, FechaApertura) " +
                "VALUES (@p0, '', @p1, @p2, @p3, @p4)", "", "", Folio, SaldoInicial, CajaChica, Usuario, AD.FechaIngles());
            return Resultado == null ? "" : Folio;
        }
    }
}
