/*
 * Reads and writes rows of the Configuraciones table, each identified by Dato, Referencia and
 * Usuario, with Valor holding the setting as text. Checkbox settings pass through
 * parseConfiguracionValor to become booleans, while other settings stay plain strings. Two
 * date-filtered queries return the rows with empty Usuario and the rows with non-empty Usuario
 * changed after a given date. Referencia and Usuario default to the class constants, so callers
 * may omit them.
 */
using System.Data;
using NLog;

namespace PelviVan.models
{
    class ConfiguracionModel
    {
        #region CONSTANTES
        const string tabla = "Configuraciones";
        const string referenciaDefault = "";
        const string usuarioDefault = "";
        const string camposSeleccionados = "*";
        #endregion

        #region VARIABLES
        string error;
        clsSelvenix.clsAccesoDatos ad;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructor
        public ConfiguracionModel()
        {
            ad = new clsSelvenix.clsAccesoDatos();
        }

        /// <summary>
        /// returnCampos is inserted into the SELECT list as written, so it can be any column list;
        /// every row of the table is returned.
        /// </summary>
        public DataTable findByAttributes(string returnCampos="*")
        {
            string consulta = string.Format("SELECT {0} FROM [Tabla]{1}",returnCampos, tabla);
            return ad.RegistroConsultado(out error, consulta);
        }
        #endregion

        /// <summary>
        /// A null result or no row returns false, so a missing setting reads as unchecked.
        /// Otherwise the first row's Valor goes through parseConfiguracionValor, which throws on
        /// text it cannot parse.
        /// </summary>
        public bool obtenerConfiguracionCheckbox(string dato, string referencia = referenciaDefault, string usuario = usuarioDefault)
        {
            string consulta = string.Format("SELECT Valor FROM [Tabla]{0} WHERE Dato = @p0 AND Referencia = @p1 AND Usuario = @p2", tabla);
            DataTable configuracionUsuario = ad.RegistroConsultado(out error, consulta, dato, referencia, usuario);
            if (configuracionUsuario != null)
            {
                if (configuracionUsuario.Rows.Count > 0)
                    return parseConfiguracionValor(configuracionUsuario.Rows[0]["Valor"].ToString());
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Example: writing "1" gives true when the update reports no error and false when it does.
        /// Valor is parsed on both paths, so an unparsable value throws either way.
        /// </summary>
        public bool editarConfiguracionCheckbox(string valor, string dato, string referencia = referenciaDefault, string usuario = usuarioDefault)
        {
            string query = string.Format("UPDATE [Tabla]{0} SET Valor=@p0 WHERE Dato=@p1 AND Referencia=@p2 AND Usuario=@p3", tabla);
            string error = ad.RegistroModificado(query, "", "", valor, dato, referencia, usuario);
            
            //if there is no error, the configuration return the new value
            if (error == "")
            {
                return parseConfiguracionValor(valor);
            }
            else
            {
                // if are cant edit the configuration, return to old value
                return !parseConfiguracionValor(valor);
            }
        }

        /// <summary>
        /// Text longer than one character goes to bool.Parse, so "True" and "false" work in any
        /// letter case. A single character is read as a number and any non-zero digit means true,
        /// e.g. "0" is false while "1" or "5" is true. A letter such as "x" throws FormatException.
        /// </summary>
        private bool parseConfiguracionValor(string valor)
        {
            if (valor.Length > 1)
            {
                return bool.Parse(valor);
            }
            else
            {
                return System.Convert.ToBoolean(System.Convert.ToInt16(valor));
            }
        }

        /// <summary>
        /// With no row, Rows[0] throws and the catch turns that into "", so "" stands both for a
        /// missing setting and for a null result.
        /// </summary>
        public string obtenerConfiguracionNoBoleana(string dato, string referencia = referenciaDefault, string usuario = usuarioDefault)
        {            
            string consulta = string.Format("SELECT Valor FROM [Tabla]{0} WHERE Dato = @p0 AND Referencia = @p1 AND Usuario = @p2", tabla);
            DataTable configuracionUsuario = ad.RegistroConsultado(out error, consulta, dato, referencia, usuario);
            if (configuracionUsuario != null)
            {
                try
                {                    
                    return configuracionUsuario.Rows[0]["Valor"].ToString();                   
                }
                catch { return ""; }
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Returns the written value when the update reports no error, and "" otherwise.
        /// </summary>
        public string editarConfiguracionNoBoleana(string valor, string dato, string referencia = referenciaDefault, string usuario = usuarioDefault)
        {
            string query = string.Format("UPDATE [Tabla]{0} SET Valor=@p0 WHERE Dato=@p1 AND Referencia=@p2 AND Usuario=@p3", tabla);
            string error = ad.RegistroModificado(query, "", "", valor, dato, referencia, usuario);

            //if there is no error, the configuration return the new value
            if (error == "")
            {
                return valor;
            }
            else
            {              
                return "";
            }
        }

        /// <summary>
        /// date is placed between quotes in the SQL text, so it must already be formatted the way
        /// the database compares FechaModificacion. The comparison is strict, so rows changed
        /// exactly at date are left out; only rows with empty Usuario are returned.
        /// </summary>
        public DataTable obtenerConfiguracionGeneral(string date)
        {
            string consulta = string.Format("SELECT * FROM [Tabla]{0} WHERE FechaModificacion > '{1}' AND Usuario = ''", tabla, date);
            string error = "";
            DataTable resultado = ad.RegistroConsultado(out error, consulta);
            if (error != "") logger.Error(error, "Error obteniendo los datos de {0} Generales", tabla);
            return resultado;
        }

        /// <summary>
        /// Same strict date filter, but returns only rows whose Usuario is non-empty.
        /// </summary>
        public DataTable obtenerConfiguracionUsuarios(string date)
        {
            string consulta = string.Format("SELECT * FROM [Tabla]{0} WHERE FechaModificacion > '{1}' AND Usuario != ''", tabla, date);
            string error = "";
            DataTable resultado = ad.RegistroConsultado(out error, consulta);
            if (error != "") logger.Error(error, "Error obteniendo los datos de {0} Usuario", tabla);
            return resultado;
        }
    }
}
