/*
 * Reads user fingerprint rows created or modified since the UltimaSincronizacion setting, using a
 * data accessor pointed at the local database folder.
 */
using PelviVan.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    class HuellasUsuariosModelo
    {
        private clsAccesoDatos ad;
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public HuellasUsuariosModelo()
        {
            ad = new clsAccesoDatos();
        }

        public DataTable ObtenerHuellas()
        {
            string error = "";

            // Application and database path are set on every call, before the setting is read. The
            // table usuarioshuellas is named directly, without the [Tabla] prefix.
            ad.Aplicacion = "WPF";
            ad.DireccionBD = @"C:\Selvenix\PelviVan";
            string consulta = "SELECT * FROM usuarioshuellas WHERE FechaCreacion >= '" + ad.DatoConfiguracion("UltimaSincronizacion", "", "") + "'" +
                " OR FechaModificacion >= '" + ad.DatoConfiguracion("UltimaSincronizacion", "", "") + "';";
            return ad.RegistroConsultado(out error, consulta);
        }
    }
}
