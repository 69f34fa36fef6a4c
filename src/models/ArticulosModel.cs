/*
 * Looks up active articles by code or barcode, and works out a unit price from an article row
 * according to a preferred price setting. The price step reads the first row of the table that the
 * lookup returns.
 */
using System.Data;
using NLog;
namespace PelviVan.models
{
    internal class ArticulosModel
    {
        const string tabla = "articulos";
        clsSelvenix.clsAccesoDatos ad;
        private string error = "";
        private string camposSeleccionados = "*";
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ArticulosModel() { ad = new clsSelvenix.clsAccesoDatos(); }

        public DataTable findByAttributes(string codigo)
        {
            // The same @p0 value is compared with both Codigo and CodigoBarras, so one input
            // matches either column; only rows with Estado 'Activo' qualify.
            string uCodBarras = "AND (Codigo = @p0 OR CodigoBarras = @p0)";

            string registrosConsultar = string.Format("SELECT {0} FROM [Tabla]{1} WHERE Estado='Activo' {2}", camposSeleccionados, tabla, uCodBarras);
            return ad.RegistroConsultado(out error, registrosConsultar, codigo);
        }

        /// <summary>
        /// Reads only the first row. A preference containing "Historico" yields 0, "VENTA" maps to
        /// PrecioVentaPieza, and any other value is used as the column name itself. codigoCliente
        /// is not read, and an empty table or a non-numeric cell makes this throw.
        /// </summary>
        public decimal obtenerPrecioFinal(DataTable Articulo, string precioPreferente, string codigoCliente)
        {
            if (precioPreferente.IndexOf("Historico") >= 0)
            {
                return 0;
            }
            else if (precioPreferente == "VENTA")
            {
                return decimal.Parse(Articulo.Rows[0]["PrecioVentaPieza"].ToString());
            }
            else
            {
                return decimal.Parse(Articulo.Rows[0][precioPreferente].ToString());
            }
        }
    }
}
