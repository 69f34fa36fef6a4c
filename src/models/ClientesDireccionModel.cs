/*
 * Reads and writes one caller-named column of a client's row in clientesDireccion, keyed by
 * CodigoCliente. The column name is wrapped in brackets with any ] doubled so it stays a single
 * bracketed identifier, while the code and value travel as parameters. Update failures are logged
 * and also shown to the user in a MessageBox.
 */
using System.Windows;
using System.Data;
using NLog;
namespace PelviVan.models
{

    class ClientesDireccionModel
    {

        #region CONSTANTES
        const string tabla = "clientesDireccion";
        const string camposSeleccionados = "*";
        #endregion

        #region VARIABLES
        string error;
        clsSelvenix.clsAccesoDatos ad;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructor
        public ClientesDireccionModel()
        {
            ad = new clsSelvenix.clsAccesoDatos();
        }
        #endregion

        public string buscarClienteDireccionAttr(string codigoCliente, string campoParaBuscar)
        {
            // Doubling ] keeps the name inside the brackets, e.g. "a]b" becomes [a]]b].
            string consulta = string.Format("SELECT [{0}] FROM [Tabla]{1} WHERE CodigoCliente = @p0", campoParaBuscar.Replace("]", "]]"), tabla);
            DataTable clienteDireccion = ad.RegistroConsultado(out error, consulta, codigoCliente);
            // No matching row returns "", so callers cannot tell a missing address row from an
            // empty field.
            if (clienteDireccion.Rows.Count > 0)
            {
                return clienteDireccion.Rows[0][campoParaBuscar].ToString();
            }
            return "";
        }
        /// <summary>
        /// Returns the written value on success. On failure it logs, shows a modal message box that
        /// blocks the calling thread until dismissed, and then returns "".
        /// </summary>
        public string cambiarClienteDireccion(string codigoCliente, string campoParaActualizar, string valor)
        {
            string consulta = string.Format("UPDATE [Tabla]{0} SET [{1}] = @p0 WHERE CodigoCliente = @p1", tabla, campoParaActualizar.Replace("]", "]]"));
            string error = ad.RegistroModificado(consulta, "", "", valor, codigoCliente);            
            if (error == "")
            {
                return valor;
            }
            else
            {
                logger.Debug("Error actuliazado {0}, Valor {1}, CodigoCliente {2}", campoParaActualizar, valor, codigoCliente);
                MessageBox.Show("Error actualizando " + campoParaActualizar);
                return "";
            }
        }
    }
}
