using PelviVan.clsSelvenix;
using System.Linq;

namespace ModeloSelvenix.clsSelvenix
{
    /// <summary>
    /// Folios consecutivos de las tablas de la empresa.
    /// </summary>
    public class clsFolios
    {
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>
        /// Siguiente consecutivo del Campo: el número del último registro (por CampoOrden, entre
        /// los que cumplen la Condicion) más uno; "1" si la tabla está vacía. Serie y Prefijo se
        /// anteponen al número.
        /// </summary>
        public string Consecutivo(string Tabla, string Campo, string CampoOrden, string Serie, string Prefijo, string Condicion, string Sufijo = "", string CodigoEmpresa = "")
        {
            string Ultimo = AD.DatoTablas("SELECT TOP 1 " + Campo + " FROM [Tabla]" + Tabla + (Condicion != "" ? " WHERE " + Condicion : "") +
                " ORDER BY " + CampoOrden + " DESC", CodigoEmpresa);
            string Digitos = new string(Ultimo.Where(char.IsDigit).ToArray());
            return Serie + Prefijo + (Digitos == "" ? 1 : long.Parse(Digitos) + 1) + Sufijo;
        }
    }
}
