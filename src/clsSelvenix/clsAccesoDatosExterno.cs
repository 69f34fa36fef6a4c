/*
 * Runs SQL text against a second SQL Server, using a connection string built from a configuration
 * value or set directly. The constructor reads the "Externo" setting through clsAccesoDatos, and
 * CambiarServidor can replace the result later. Each query method opens its own connection from
 * that string, runs one statement and closes the connection in finally, so no connection outlives
 * a call. Failures are logged and reported through the return value rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;



namespace PelviVan.clsSelvenix
{
    class clsAccesoDatosExterno
    {
        private string StringConnect = "";

        public clsAccesoDatosExterno()
        {
            // The setting is read as four ';'-separated parts in the order server, catalog, user,
            // password, e.g. "srv;db;usr;pwd". When it is empty, StringConnect stays empty and
            // every later call fails at Open until CambiarServidor sets a string.
            clsAccesoDatos ADatos = new clsAccesoDatos();
            string Dato = ADatos.DatoConfiguracion("Externo");
            string[] Datos = Dato.Split(';');
            if (Dato != "")
            {
                string Data_Source = Datos[0];
                string Initial_Catalog = Datos[1];
                string User_Id = Datos[2];
                string Password = Datos[3];

                this.StringConnect = "Data Source=" + Data_Source + ";Initial Catalog=" + Initial_Catalog + "; User Id=" + User_Id + "; Password=" + Password;
            }
        }


        /// <summary>
        /// Metodo para consultar y leer los resgistor
        /// </summary>
        /// <param name="InstruccionSQL">instrccion T_SQL</param>
        /// <param name="Error">Devuelve el ultimo error ocurrido al ejecutar la instrucción</param>
        /// <returns>Retorna una tabla con los datos consultados</returns>
        public System.Data.DataTable RegistroConsultado( out string Error, string InstruccionSQL)
        {
            System.Data.DataTable Tabla = new System.Data.DataTable();
            Error = "";

            SqlConnection Acceso = new SqlConnection(StringConnect);
            SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);
            try
            {
                Acceso.Open();
                SqlDataAdapter Datos = new SqlDataAdapter(Comando);            
                // Returns the filled table. On any failure it returns null and Error holds the
                // exception message; the finally block closes the connection on both paths.
                Datos.Fill(Tabla);
                return Tabla;
            }
            catch(Exception Err)
            {
                Error = Err.Message;
                logger.Error(Err, InstruccionSQL);
                return null;
            }
            finally
            {
                Acceso.Close();
                Acceso.Dispose();
                
            }

        }

        /// <summary>
        /// Runs a statement that returns no rows. On success the Tabla argument comes back
        /// unchanged (an empty string by default), and on failure the result is null; CodigoEmpresa
        /// is not read.
        /// </summary>
        public string RegistroModificado(string InstruccionSQL, string Tabla = "", string CodigoEmpresa = "")
        {
            string Error = "";
            System.Data.DataTable Tablas = new System.Data.DataTable();

            SqlConnection Acceso = new SqlConnection(StringConnect);
            SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);            

            try
            {
                Acceso.Open();
                Comando.ExecuteNonQuery();

                return Tabla;
            }
            catch (System.Exception err)
            {
                Error = err.Message;
                logger.Error(err, InstruccionSQL);
                return null;
            }
            finally
            {
                Acceso.Close();
                Acceso.Dispose();
                Comando.Dispose();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. An empty result makes Rows[0] throw,
        /// so it yields "" just as a query error does.
        /// </summary>
        public string DatoTablas(string InstruccionSQL, string CodigoEmpresa = "")
        {
            string Error = "";
            System.Data.DataTable Tablas = new System.Data.DataTable();

            SqlConnection Acceso = new SqlConnection(StringConnect);
            SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);

            try
            {
                Acceso.Open();
                SqlDataAdapter Datos = new SqlDataAdapter(Comando);
                Datos.Fill(Tablas);
                return Tablas.Rows[0][0].ToString();
            }
            catch (System.Exception er)
            {
                Error = er.Message;
                logger.Error(er, InstruccionSQL);
                return "";
            }
            finally
            {
                Acceso.Close();
                Acceso.Dispose();
            }
        }

        /// <summary>
        /// Takes effect on the next call of any query method, because each one builds its
        /// connection from StringConnect at that point.
        /// </summary>
        public void CambiarServidor(string Servidor, string NombreDB, string Usuario, string Pass)
        {
            this.StringConnect = "Data Source=" + Servidor + ";Initial Catalog=" + NombreDB + "; User Id=" + Usuario + "; Password=" + Pass;
        }

        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
