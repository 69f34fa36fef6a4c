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
        /// Siguiente consecutivo del Campo: el mayor número de los registros que cumplen la
        /// Condicion (el valor más largo y, entre los de igual largo, el último) más uno; "1" si
        /// no hay registros. Serie y Prefijo se anteponen al número. CampoOrden ya no cuenta: por
        /// fecha, dos registros del mismo segundo daban el mismo folio.
        /// </summary>
        public string Consecutivo(string Tabla, string Campo, string CampoOrden, string Serie, string Prefijo, string Condicion, string Sufijo = "", string CodigoEmpresa = "")
        {
            string Ultimo = AD.DatoTablas("SELECT TOP 1 " + Campo + " FROM [Tabla]" + Tabla + (Condicion != "" ? " WHERE " + Condicion : "") +
                " ORDER BY LEN(" + Campo + ") DESC, " + Campo + " DESC", CodigoEmpresa);
            string Digitos = new string(Ultimo.Where(char.IsDigit).ToArray());
            return Serie + Prefijo + (Digitos == "" ? 1 : long.Parse(Digitos) + 1) + Sufijo;
        }
    }
}
