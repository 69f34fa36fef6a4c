/*
 * Reads the single ConfiguracionesValidacion row for Documento "Venta" and Predeterminado
 * "Cobranza", and returns its Id and Validacion combined into one string.
 */
using System.Data;
using NLog;

namespace PelviVan.models
{
    class ConfiguracionesValidacionModel
    {
        #region CONSTANTES
        const string tabla = "ConfiguracionesValidacion";
        const string documentoDefault = "Venta";
        const string predeterminadoDefault = "Cobranza";
        const string camposSeleccionados = "Id, Validacion";
        #endregion

        #region VARIABLES
        string error;
        clsSelvenix.clsAccesoDatos ad;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructor
        public ConfiguracionesValidacionModel()
        {

            ad = new clsSelvenix.clsAccesoDatos();
        }
        #endregion

        /// <summary>
        /// Both filter values are class constants written into the SQL text, and only the first
        /// matching row is used. For example, Id 3 with Validacion "Total" gives "3 - Total". When
        /// no row matches, an error is logged and "" is returned.
        /// </summary>
        public string obtenerConfiguracionValidacion()
        {
            string consulta = string.Format("SELECT {0} FROM [Tabla]{1} WHERE Documento='{2}' AND Predeterminado='{3}'",
                camposSeleccionados, tabla, documentoDefault, predeterminadoDefault);
            DataTable configuracionValidacion = ad.RegistroConsultado(out error, consulta);
            if (configuracionValidacion.Rows.Count > 0)
            {
                return (configuracionValidacion.Rows[0]["Id"]) + " - " + (configuracionValidacion.Rows[0]["Validacion"].ToString());
            }
            else
            {                
                logger.Error("Error obteniendo la configuracion validacion");                
                return "";
            }
        }
    }
}
