/*
 * Reads client fingerprint rows created or modified since the UltimaSincronizacion setting,
 * reading that setting once for each of the two date columns.
 */
using PelviVan.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    class HuellasModelo
    {
        private clsAccesoDatos ad;
        private string error;
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public HuellasModelo()
        {
            ad = new clsAccesoDatos();
        }

        public DataTable ObtenerHuellas()
        {
            string consulta = "SELECT * FROM [Tabla]ClientesHuellas WHERE FechaCreacion >= '" + ad.DatoConfiguracion("UltimaSincronizacion", "", "") + "'" +
                " OR FechaModificacion >= '" + ad.DatoConfiguracion("UltimaSincronizacion", "", "") + "';";
            return ad.RegistroConsultado(out error, consulta);
        }
    }
}
