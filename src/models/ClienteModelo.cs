/*
 * Reads a client row by code from the clientes table, and reads or writes that client's
 * PrecioPreferente column, logging failures through NLog. Each method builds its own statement
 * around the table constant and passes the client code as a parameter. The preference string read
 * here has the shape that ArticulosModel.obtenerPrecioFinal takes as precioPreferente.
 */
using System.Data;
using NLog;

namespace PelviVan.models
{
    class ClienteModelo
    {
        #region Constructor
        public ClienteModelo()
        {
            this.ad = new clsSelvenix.clsAccesoDatos();
        }
        #endregion

        #region CONSTANTES
        const string tabla = "clientes";
        const string camposSeleccionados = "*";
        #endregion

        #region Variables
        /// <summary>
        /// Filled through the out argument by the queries; a non-empty value is treated as failure.
        /// </summary>
        string error;
        clsSelvenix.clsAccesoDatos ad;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// The result is returned even when error is set, so callers still receive it and must
        /// check its rows themselves; the failure is only logged.
        /// </summary>
        public DataTable buscarCliente(string codigo)
        {
            string uCodigo = "Codigo = @p0";
            string registrosConsultar = string.Format("SELECT {0} FROM [Tabla]{1} WHERE {2}", camposSeleccionados, tabla, uCodigo);
            DataTable cliente = ad.RegistroConsultado(out error, registrosConsultar, codigo);

            if (error != "")
            {                
                logger.Error(error, "Error obteniendo al cliente Codgio {0}", codigo);
            }

            return cliente;
        }

        /// <summary>
        /// Returns the new preference when the update reports no error, and "" otherwise. Success
        /// is judged only by the returned error string being empty.
        /// </summary>
        public string cambiarPrecioPreferente(string codigoCliente, string pPreferente)
        {
            string consulta = string.Format("UPDATE [Tabla]{0} SET PrecioPreferente = @p0 WHERE Codigo = @p1", tabla);
            // This local error hides the field, so an update failure never reaches the shared
            // error field.
            string error = ad.RegistroModificado(consulta, "", "", pPreferente, codigoCliente);
            if (error == "")
            {
                return  pPreferente;
            }
            else
            {
                logger.Debug("Error actulizando el PrecioPreferente, CodigoCliente {0}, PrecioPreferente {1}", codigoCliente, pPreferente);
                return "";
            }
        }

        /// <summary>
        /// A null or empty result returns "", so "" stands for both an unknown client and a failed
        /// query; otherwise the first row's value is returned as text.
        /// </summary>
        public string obtenerPrecioPreferente(string codigoCliente)
        {
            string consulta = string.Format("SELECT PrecioPreferente FROM [Tabla]{0} WHERE Codigo = @p0", tabla);
            DataTable cliente = ad.RegistroConsultado(out error, consulta, codigoCliente);
            if (cliente == null || cliente.Rows.Count == 0)
            {
                logger.Error("Error obteniendo el PrecioPreferente, CodigoCliente {0} {1}", codigoCliente, error);
                return "";
            }

            return cliente.Rows[0]["PrecioPreferente"].ToString();
        }
    }
}
