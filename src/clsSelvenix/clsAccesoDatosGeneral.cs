/*
 * Central data access for the application, switching on Aplicacion between a LocalDB database file
 * and remote sources. In "WPF" mode statements run against pelvivan_.mdf through AttachDbFileName,
 * and VerificarDBG, which the read methods call first, recreates that file with its schema when it
 * is missing. In other modes queries go to the connBDopravy01 to 03 connection strings from the
 * application configuration, and single values come from a web service after NombreServidor has
 * stored the server name in App.SessionNombreServidor. Settings live in the configuraciones table
 * and feed the date helpers. The class also formats numbers, spells amounts in Spanish words and
 * encrypts strings with TripleDES.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Configuration;
using System.Web.Services.Protocols;
using System.Data.OleDb;
using System.Windows;
using System.Web.Services;
using System.CodeDom.Compiler;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;



namespace PelviVan.clsSelvenix
{
    class clsAccesoDatosGeneral
    {

        /// <summary>
        /// Selects the storage path: "WPF" uses the local database file, and any other value, null
        /// included, uses the configured connection strings and the web service.
        /// </summary>
        public string Aplicacion;

        /// <summary>
        /// Direccion en donde reside la base de datos en modo usuario.
        /// </summary>
        public string DireccionBD;

        /// <summary>
        /// Verifica les existencia de la base de datos
        /// </summary>    
        public void VerificarDBG()
        {

            // Only the presence of the file is checked. When it exists the method does nothing, so
            // calling it before every read costs one File.Exists.
            string Archivo = @"C:\Selvenix\PelviVan\pelvivan_.mdf";
            if (!File.Exists(Archivo))
            {

                System.Data.DataTable dtPunto = new DataTable();
                // Connects to the LocalDB instance without naming a database so that it can drop,
                // create and detach pelvivan_. Every error inside is logged and swallowed, so
                // callers carry on and then fail at their own query.
                SqlConnection objconn = new SqlConnection(@"server=(localdb)\opravy; Integrated Security=true");
                using (objconn)
                {
                    try
                    {
                        objconn.Open();
                        string SQLDatabases = "SELECT name FROM sys.databases";
                        SqlCommand comandoDB = new SqlCommand(SQLDatabases, objconn);
                        comandoDB.CommandType = CommandType.Text;
                        SqlDataAdapter DatosD = new SqlDataAdapter(comandoDB);
                        DatosD.Fill(dtPunto);

                        // A name still registered while its file is gone would make CREATE
                        // DATABASE fail, so that stale entry is dropped first; the loop stops at
                        // the first match.
                        for (int i = 0; i < dtPunto.Rows.Count; i++)
                            if (dtPunto.Rows[i][0].ToString() == "pelvivan_")
                            {

                                string sqlBORRA = "DROP DATABASE pelvivan_";
                                SqlCommand comando = new SqlCommand(sqlBORRA, objconn);
                                comando.ExecuteNonQuery();
                                break;
                            }

                        // Places the data file at the same fixed path that the existence check
                        // tests, so the next call finds it and skips this work.
                        string SQLCREAR = "CREATE DATABASE pelvivan_ " +
                            "ON PRIMARY (NAME=pelvivan_, FILENAME = 'C:\\Selvenix\\PelviVan\\pelvivan_.mdf')";

                        SqlCommand comando1 = new SqlCommand(SQLCREAR, objconn);
                        comando1.ExecuteNonQuery();

                        // Las tablas comunes; después se separa la base de datos para que las
                        // conexiones con AttachDbFileName la adjunten con su propio nombre.
                        objconn.ChangeDatabase("pelvivan_");
                        foreach (string Instruccion in clsAccesoDatos.Esquema(false))
                            new SqlCommand(Instruccion, objconn).ExecuteNonQuery();
                        // The connection must leave pelvivan_ before sp_detach_db, since a
                        // database in use by this connection cannot be detached.
                        objconn.ChangeDatabase("master");
                        new SqlCommand("EXEC sp_detach_db 'pelvivan_'", objconn).ExecuteNonQuery();
                        objconn.Close();
                        objconn.Dispose();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "VerificarDBG");
                    }


                }


            }

        }

        /// <summary>
        /// Metodo para consultar y leer los resgistor
        /// </summary>
        /// <param name="InstruccionSQL">instrccion T_SQL</param>
        /// <param name="Error">Devuelve el ultimo error ocurrido al ejecutar la instrucción</param>
        /// <returns>Retorna una tabla con los datos consultados</returns>
        public System.Data.DataTable RegistroConsultado(out string Error, string InstruccionSQL)
        {
            // Ensures the database file exists before any read. In WPF mode the file is then
            // opened from the same fixed path that VerificarDBG creates, not from DireccionBD.
            VerificarDBG();
            if (Aplicacion == "WPF")
            {
                var SQLString = @"Server = (LocalDB)\opravy; Integrated Security = true; AttachDbFileName = C:\Selvenix\PelviVan\pelvivan_.mdf";
                SqlConnection Acceso = new SqlConnection(SQLString);
                SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);
                Error = "";
            try
            {
                // Returns the filled table, or null with Error set when opening or reading fails.
                Acceso.Open();
                SqlDataAdapter Datos = new SqlDataAdapter(Comando);
                DataTable Tabla = new DataTable();
                Datos.Fill(Tabla);
                Acceso.Close();
                return Tabla;
            }
            catch (Exception Err)
            {
                Error = "Registro Consultado: " + Err.Message;
                logger.Error(Err, InstruccionSQL);
                return null;
            }
            }
            else
            {
                SqlConnection Acceso = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["connBDopravy01"].ConnectionString);
                SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);
                Comando.CommandType = CommandType.Text;
                Error = "";

                // Each connection string is tried in turn, 01 then 02 then 03. Fill opens and
                // closes a closed connection by itself, which is why no Open call appears. Only a
                // failure of the last one sets Error and is logged; the first two failures are
                // swallowed.
                try
                {                    
                    SqlDataAdapter Datos = new SqlDataAdapter(Comando);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    return Tabla;
                }
                catch
                {
                    try
                    {
                        Acceso = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["connBDopravy02"].ConnectionString);
                        Comando = new SqlCommand(InstruccionSQL, Acceso);
                        Comando.CommandType = CommandType.Text;
                        SqlDataAdapter Datos = new SqlDataAdapter(Comando);
                        DataTable Tabla = new DataTable();
                        Datos.Fill(Tabla);
                        return Tabla;
                    }
                    catch
                    {
                        try
                        {
                            Acceso = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["connBDopravy03"].ConnectionString);
                            Comando = new SqlCommand(InstruccionSQL, Acceso);
                            Comando.CommandType = CommandType.Text;
                            SqlDataAdapter Datos = new SqlDataAdapter(Comando);
                            DataTable Tabla = new DataTable();
                            Datos.Fill(Tabla);
                            return Tabla;
                        }
                        catch (Exception Err)
                        {
                            Error = "Registro Consultado: " + Err.Message;
                            logger.Error(Err, InstruccionSQL);
                            return null;
                        }
                    }
                }
                finally
                {
                    // Runs after whichever attempt returned and releases the connection and
                    // command last assigned to Acceso and Comando.
                    Acceso.Close();
                    Acceso.Dispose();
                    Comando.Dispose();
                }
            }
           

        }

        /// <summary>
        /// Executes a statement that returns no rows. When Tabla names a table, the result is that
        /// table's IDENT_CURRENT value read through wsDatoTablas, e.g. "42" after an insert into a
        /// table whose last id was 41; otherwise the result is the empty string. Any failure
        /// returns "" with Error set.
        /// </summary>
        public string RegistroModificado(out string Error, string InstruccionSQL, string Tabla = "")
        {

            if (Aplicacion == "WPF")
            {
                // DireccionBD must be the folder that holds the file, with no trailing backslash,
                // e.g. C:\Selvenix\PelviVan, because "\pelvivan_.mdf" is appended to it.
                SqlConnection Acceso = new SqlConnection(@"server=(localdb)\opravy; Integrated Security = true; AttachDbFileName = " + this.DireccionBD + @"\pelvivan_.mdf");
                SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);
                Comando.CommandType = CommandType.Text;
                Error = "";
                try
                {
                    Acceso.Open();
                    Comando.ExecuteNonQuery();
                    if (Tabla != "")
                        Tabla = wsDatoTablas(out Error, "SELECT IDENT_CURRENT('" + Tabla + "')", "", "", "", "", "");
                    return Tabla;
                }
                catch (Exception err)
                {
                    Error = "Registro Modificado: " + err.Message;
                    logger.Error(err, InstruccionSQL);
                    return "";
                }
                finally
                {
                    Acceso.Close();
                    Acceso.Dispose();
                    Comando.Dispose();
                }
            }
            else
            {
                // Unlike RegistroConsultado, writes go only to connBDopravy01, with no fallback to
                // the other connection strings.
                SqlConnection Acceso = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["connBDopravy01"].ConnectionString);
                SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);
                Comando.CommandType = CommandType.Text;
                Error = "";
                try
                {
                    Acceso.Open();
                    Comando.ExecuteNonQuery();
                    if (Tabla != "")
                        Tabla = wsDatoTablas(out Error, "SELECT IDENT_CURRENT('" + Tabla + "')", "", "", "", "", "");
                    return Tabla;
                }
                catch (Exception err)
                {
                    Error = "Registro Modificado: " + err.Message;
                    logger.Error(err, InstruccionSQL);
                    return "";
                }
                finally
                {
                    Acceso.Close();
                    Acceso.Dispose();
                    Comando.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores a byte array through a statement that refers to the Datos parameter. An empty
        /// array returns true without touching the database. The DireccionBD file is used whatever
        /// Aplicacion holds, and a failure returns false with Error set.
        /// </summary>
        public bool InsertarArchivo(out string Error, string InstruccionSQL, byte[] Datos)
        {
            Error = "";
            if (Datos.Length == 0)
                return true;

            SqlConnection Acceso = new SqlConnection(@"server=(localdb)\opravy; Integrated Security = true; AttachDbFileName = " + this.DireccionBD + @"\pelvivan_.mdf");
            SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);
            Comando.CommandType = CommandType.Text;
            Error = "";

            try
            {
                Acceso.Open();
                // Passing the bytes as a parameter keeps the binary value out of the SQL text.
                Comando.Parameters.AddWithValue("Datos", Datos);
                Comando.ExecuteNonQuery();
                return true;
            }
            catch (Exception err)
            {
                Error = "Registro Consultado: " + err.Message;
                logger.Error(err, InstruccionSQL);
                return false;
            }
            finally
            {
                Acceso.Close();
                Acceso.Dispose();
                Comando.Dispose();
            }
        }

        /// <summary>
        /// Inserts or updates one row of configuraciones keyed by Dato. Single quotes are doubled
        /// so that text such as it's stays inside the SQL literals.
        /// </summary>
        public void GuardarenConfiguraciones(string Dato, string Valor, string Descripcion = "")
        {
            string Error = "";
            string Busca = "";
            string DatoSeguro = (Dato ?? "").Replace("'", "''");

            // Dato+Valor is non-empty whenever the row exists, even when Valor is empty: Dato
            // "IVA" with Valor "" yields "IVA", which selects the UPDATE.
            string DatoActual = wsDatoTablas(out Error, "SELECT Dato+Valor FROM configuraciones WHERE Dato ='" + DatoSeguro + "'", "", "", "", "", "");
            // A failed lookup ("Error" outside WPF) is a setting that isn't stored yet.
            if (DatoActual != "" && DatoActual != null && Error == "")
            {

                Busca = "UPDATE configuraciones SET Valor='" + Valor.Replace("'", "''") + "' WHERE Dato='" + DatoSeguro + "'";

                // Passing "configuraciones" makes RegistroModificado also read the table's
                // identity value, and that value is discarded here.
                RegistroModificado(out Error, Busca, "configuraciones");
            }
            else
                RegistroModificado(out Error, "INSERT INTO configuraciones(Dato, Valor) VALUES ('" + DatoSeguro + "','" + (Valor ?? "").Replace("'", "''") + "')");
        }

        /// <summary>
        /// Busca los datos de tabla Configuraciones, sino existe el campo, va crear un valor en configuración, y le devolvera el valor por defecto
        /// </summary>
        /// <param name="Error">Devuelve el Error en la consula si es que existe</param>
        /// <param name="Campo">Campo que desea buscar en Configuración</param>
        /// <param name="ValorPredeterminado">Si no existe el campo consultado, va devolver este campo si es que existe</param>
        /// <returns></returns>
        public string DatoConfiguracion(out string Error, string Campo, string ValorPredeterminado = "")
        {
            // Reads Valor for Campo. If the lookup throws, which includes the case where no row
            // matches and Rows[0] is out of range, an empty ValorPredeterminado returns "" with
            // Error set, and a non-empty one is stored and returned. For example,
            // DatoConfiguracion(out e, "HorarioLocal", "0") on a fresh database returns "0" and
            // inserts that row.
            VerificarDBG();
            string Busca = "SELECT Valor FROM configuraciones WHERE Dato='" + (Campo ?? "").Replace("'", "''") + "'";
            string Valor = "";


            if (Aplicacion == "WPF")
            {
                // This branch never calls Open; Fill opens and closes the connection itself.
                SqlConnection Acceso = new SqlConnection(@"server=(localdb)\opravy; Integrated Security = true; AttachDbFileName = " + this.DireccionBD + @"\pelvivan_.mdf");
                SqlCommand Comando = new SqlCommand(Busca, Acceso);
                Error = "";


                try
                {
                    SqlDataAdapter Datos = new SqlDataAdapter(Comando);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    Valor = Tabla.Rows[0]["Valor"].ToString();
                    return Valor;
                }
                catch (Exception err)
                {
                    if (ValorPredeterminado == "")
                    {
                        Error = "Registro Consultado: " + err.Message;
                        logger.Error(err, Busca);
                        return "";
                    }
                    else
                    {
                        // Any failure leads to this insert, not only a missing row, and the
                        // insert's outcome overwrites Error.
                        RegistroModificado(out Error, "INSERT INTO configuraciones(Dato, Valor) VALUES ('" + (Campo ?? "").Replace("'", "''") + "','" + (ValorPredeterminado ?? "").Replace("'", "''") + "')");
                        return ValorPredeterminado;

                    }

                }
                finally
                {
                    Acceso.Close();
                    Acceso.Dispose();
                    Comando.Dispose();
                }
            }
            else
            {
                SqlConnection Acceso = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["connBDopravy01"].ConnectionString);
                SqlCommand Comando = new SqlCommand(Busca, Acceso);
                Comando.CommandType = CommandType.Text;
                Error = "";
                try
                {
                    SqlDataAdapter Datos = new SqlDataAdapter(Comando);
                    System.Data.DataTable Tabla = new System.Data.DataTable();
                    Datos.Fill(Tabla);
                    return Tabla.Rows[0]["Valor"].ToString();
                }
                catch (Exception err)
                {
                    // Error is set and logged here even when the default is then returned, so
                    // callers outside WPF see a message on the first read of a new setting.
                    Error = "Registro Consultado: " + err.Message;
                    logger.Error(err, Busca);
                    if (ValorPredeterminado == "") return "";
                    // As in WPF, a missing setting is stored with its default, which is returned.
                    GuardarenConfiguraciones(Campo, ValorPredeterminado);
                    return ValorPredeterminado;
                }
                finally
                {
                    Acceso.Close();
                    Acceso.Dispose();
                    Comando.Dispose();
                }
            }
        }

        //------------------------------------------------ WEBSERVICE------------------------------------------------

        public string wsDatoTablas(out string Error, string InstruccionSQL, string Usuario = "", string Contrasena = "", string NombreTabla = "", string Filtros = "", string Campos = "")
        {
            // Returns one value as text. In WPF mode it is the first column of the first row of
            // InstruccionSQL, or null on any failure, an empty result included. In other modes
            // InstruccionSQL appears only in the log, and the value is column Campos of the first
            // row of table NombreTabla, downloaded from the web service.
            VerificarDBG();
            if (Aplicacion == "WPF")
            {
                String SQLString = @"server=(localdb)\opravy; Integrated Security = true; AttachDbFileName = " + this.DireccionBD + @"\pelvivan_.mdf";
                SqlConnection Acceso = new SqlConnection(SQLString);

                SqlCommand Comando = new SqlCommand(InstruccionSQL, Acceso);
                Error = "";
                try
                {
                    Acceso.Open();
                    SqlDataAdapter Datos = new SqlDataAdapter(Comando);
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    return Tabla.Rows[0][0].ToString();
                }
                catch (Exception Err)
                {
                    Error = "Registro Consultado: " + Err.Message;
                    logger.Error(Err, InstruccionSQL);
                    return null;
                }
                finally
                {
                    Acceso.Close();
                    Acceso.Dispose();
                    Comando.Dispose();
                }
            }
            else
            {
                Error = "";
                String Respuesta = null;

                try
                {
                    // The server name is resolved once per session. NombreServidor sets Error when
                    // authentication fails, and that ends the call with "".
                    if (App.SessionNombreServidor == "")
                        this.NombreServidor(out Error, Usuario, Contrasena);

                    if (Error != "") return "";
                    clsAccesoDatos Datos = new clsAccesoDatos();
                    // The reply is Base64 text of UTF-8 XML, which DataSet.ReadXml turns into
                    // tables; a null reply returns "" at once.
                    Respuesta = Datos.wsDescargaXml(out Error, "DescargarTablaGeneral", "", Usuario, Contrasena, "E0001", NombreTabla);
                    if (Respuesta == null) return "";
                    DataSet DatosXml = new System.Data.DataSet();
                    byte[] bytes = Convert.FromBase64String(Respuesta);
                    System.Text.Encoding Codifica = System.Text.Encoding.GetEncoding("utf-8");
                    String Xml = Codifica.GetString(bytes);
                    DatosXml.ReadXml(new XmlTextReader(new StringReader(Xml)));
                    DataTable Tabla = DatosXml.Tables[NombreTabla].Copy();
                    return Tabla.Rows[0][Campos].ToString();
                }
                catch (Exception err)
                {
                    Error = "Registro Consultado:  - " + err.Message;
                    logger.Error(err, InstruccionSQL);
                    // Callers can therefore see three failure results from this method: null in
                    // WPF mode, "" after failed authentication or a null reply, and the text
                    // "Error" here.
                    return "Error";
                }
            }
        }

        /// <summary>
        /// Resolves the server name for this user through the web service and keeps it in
        /// App.SessionNombreServidor. That value is cleared first, so a failed attempt never leaves
        /// an older name behind.
        /// </summary>
        public void NombreServidor(out string Error, string Usuario, string Contrasena)
        {
            Error = "";
            string Respuesta = "";
            App.SessionNombreServidor = "";
            try
            {
                // The wsopravynetaux service is tried first, and wsopravynet only when this call
                // throws. A reply whose decoded text contains "incorrecto" counts as a rejection,
                // and in that case the second service is not tried.
                PelviVan.wsopravynetaux.selvenix Selvenix = new PelviVan.wsopravynetaux.selvenix();
                Respuesta = Selvenix.NombreServidor(Usuario, Contrasena, "wpf");
                App.SessionNombreServidor = deserializarBase64(Respuesta);
                if (App.SessionNombreServidor.Contains("incorrecto"))
                    App.SessionNombreServidor = "";
                else return;
            }
            catch
            {
                try
                {
                    PelviVan.wsopravynet.selvenix Selvenix = new PelviVan.wsopravynet.selvenix();

                    Respuesta = Selvenix.NombreServidor(Usuario, Contrasena, "wpf");

                    App.SessionNombreServidor = deserializarBase64(Respuesta);
                    if (App.SessionNombreServidor.Contains("incorrecto"))
                        App.SessionNombreServidor = "";
                    else return;
                }
                catch
                { }
            }

            // Error is set only when neither service left a name.
            if (App.SessionNombreServidor == "")
                Error = "No se pudo autenticar al usuario";
        }

        

        /// <summary>
        /// Dar formato al Dato
        /// </summary>    
        /// <param name="Numero">Dato que se desea formatear</param>
        /// <param name="Tipo">Se elige entre: Moneda, Cantidad, Porcentaje</param>
        /// <returns>Retorna el numero ya con formato string</returns>
        public string Formato(double Numero, string Tipo)
        {
            // Examples with 1234.567: Moneda gives "1234.57", Cantidad "1235" and Porcentaje
            // "1234.6", and any other Tipo falls back to two decimals. The decimal separator comes
            // from the current culture.
            string NuevoNumero = "";

            if (Tipo == "Moneda")
            {
                NuevoNumero = string.Format("{0:0.00}", Numero);
            }
            else if (Tipo == "Cantidad")
            {
                NuevoNumero = string.Format("{0:0}", Numero);
            }
            else if (Tipo == "Porcentaje")
            {
                NuevoNumero = string.Format("{0:0.0}", Numero);
            }
            else
            {
                NuevoNumero = string.Format("{0:0.00}", Numero);
            }

            return NuevoNumero;
        }

        public DateTime Fecha()
        {
            // Shifts UtcNow by the whole hours stored in HorarioLocal, e.g. "-6" turns 18:00 UTC
            // into 12:00. The first read stores "0", and text that is not an Int16 number makes
            // Convert throw to the caller. The result keeps DateTimeKind.Utc after the shift.
            int HorarioLocal;
            String Error = "";
            
                HorarioLocal = Convert.ToInt16(DatoConfiguracion(out Error, "HorarioLocal", "0"));
            
            
        
            return DateTime.UtcNow.AddHours(HorarioLocal);
        }


        public string FechaIngles()
        {
            // Uses a fixed year-month-day, 24-hour layout that does not depend on the FormatoFecha
            // setting.
            return Fecha().ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string FechaActual()
        {
            string Error = "";
            // FormatoFecha has no default. When it is missing, the empty format string makes
            // DateTime.ToString use the general "G" pattern.
            return Fecha().ToString(DatoConfiguracion(out Error, "FormatoFecha"));
        }



        public string CantidadEnLetra(double Cantidad)
        {

            // The cast truncates toward zero and the fraction is taken as an absolute value, so
            // -12.75 yields Entero -12 and decimales 0.75, which gives "MENOS DOCE PESOS 75/100
            // M.N.".
            double decimales;
            // declaracion de variable 
            Int64 Entero = (Int64)Cantidad;
            decimales = Math.Abs(Cantidad - Entero);
            string Letras = this.NumeroAtexto(Entero);
            // Formato gives text such as "0.75", and Substring(2, 2) keeps the two digits that
            // follow the "0." prefix.
            Letras = Letras + " PESOS " + Formato(decimales, "Moneda").Substring(2, 2) + "/100 M.N.";
            return Letras;
        }


        /// <summary>
        /// convierte un numero a su representación en texto
        /// </summary>
        /// <param name="Entero">Cantidad que se desea convertir</param>
        /// <returns>retorna el número en texto</returns>
        protected string NumeroAtexto(Int64 Entero)
        {
            // Builds the Spanish words recursively, from the largest unit down. 45 becomes
            // NumeroAtexto(40) + " Y " + NumeroAtexto(5), "CUARENTA Y CINCO", and 2500 becomes
            // "DOS MIL QUINIENTOS". Values of one trillion or more match no branch and return "".
            string Texto = "";
            if (Entero < 0)
            {
                Texto = "MENOS " + NumeroAtexto(-Entero);
            }
            else if (Entero == 0)
            {
                Texto = "CERO";
            }
            else if (Entero == 1)
            {
                // UN is the form that reads correctly before PESOS or MIL, e.g. 21000 gives
                // "VEINTIUN MIL".
                Texto = "UN";
            }
            else if (Entero == 2)
            {
                Texto = "DOS";
            }
            else if (Entero == 3)
            {
                Texto = "TRES";
            }
            else if (Entero == 4)
            {
                Texto = "CUATRO";
            }
            else if (Entero == 5)
            {
                Texto = "CINCO";
            }
            else if (Entero == 6)
            {
                Texto = "SEIS";
            }
            else if (Entero == 7)
            {
                Texto = "SIETE";
            }
            else if (Entero == 8)
            {
                Texto = "OCHO";
            }
            else if (Entero == 9)
            {
                Texto = "NUEVE";
            }
            else if (Entero == 10)
            {
                Texto = "DIEZ";
            }
            else if (Entero == 11)
            {
                Texto = "ONCE";
            }
            else if (Entero == 12)
            {
                Texto = "DOCE";
            }
            else if (Entero == 13)
            {
                Texto = "TRECE";
            }
            else if (Entero == 14)
            {
                Texto = "CATORCE";
            }
            else if (Entero == 15)
            {
                Texto = "QUINCE";
            }
            else if (Entero < 20)
            {
                // Covers 16 to 19: 17 gives "DIECI" + "SIETE", that is "DIECISIETE".
                Texto = "DIECI" + NumeroAtexto(Entero - 10);
            }
            else if (Entero == 20)
            {
                Texto = "VEINTE";
            }
            else if (Entero < 30)
            {
                Texto = "VEINTI" + NumeroAtexto(Entero - 20);
            }
            else if (Entero == 30)
            {
                Texto = "TREINTA";
            }
            else if (Entero == 40)
            {
                Texto = "CUARENTA";
            }
            else if (Entero == 50)
            {
                Texto = "CINCUENTA";
            }
            else if (Entero == 60)
            {
                Texto = "SESENTA";
            }
            else if (Entero == 70)
            {
                Texto = "SETENTA";
            }
            else if (Entero == 80)
            {
                Texto = "OCHENTA";
            }
            else if (Entero == 90)
            {
                Texto = "NOVENTA";
            }
            else if (Entero < 100)
            {
                Texto = NumeroAtexto((Entero / 10) * 10) + " Y " + NumeroAtexto(Entero % 10);
            }
            else if (Entero == 100)
            {
                Texto = "CIEN";
            }
            else if (Entero < 200)
            {
                Texto = "CIENTO " + NumeroAtexto(Entero - 100);
            }
            else if (Entero == 200)
            {
                Texto = "DOSCIENTOS";
            }
            else if (Entero == 300)
            {
                Texto = "TRESCIENTOS";
            }
            else if (Entero == 400)
            {
                Texto = "CUATROCIENTOS";
            }
            else if (Entero == 500)
            {
                Texto = "QUINIENTOS";
            }
            else if (Entero == 600)
            {
                Texto = "SEISCIENTOS";
            }
            else if (Entero == 700)
            {
                Texto = "SETECIENTOS";
            }
            else if (Entero == 800)
            {
                Texto = "OCHOCIENTOS";
            }
            else if (Entero == 900)
            {
                Texto = "NOVECIENTOS";
            }
            else if (Entero < 1000)
            {
                // Splits the hundreds from the rest: 250 gives "DOSCIENTOS" + " " + "CINCUENTA".
                Texto = NumeroAtexto((Entero / 100) * 100) + " " + NumeroAtexto(Entero % 100);
            }
            else if (Entero == 1000)
            {
                Texto = "MIL";
            }
            else if (Entero < 2000)
            {
                Texto = "MIL " + NumeroAtexto(Entero % 1000);
            }
            else if (Entero < 1000000)
            {
                Texto = NumeroAtexto(Entero / 1000) + " MIL";
                if ((Entero % 1000) > 0)
                {
                    Texto = Texto + " " + NumeroAtexto(Entero % 1000);
                }
            }
            else if (Entero == 1000000)
            {
                // The trailing DE lets CantidadEnLetra read "UN MILLON DE PESOS". Round millions
                // above one get "DE " the same way, e.g. 3000000 gives "TRES MILLONES DE ".
                Texto = "UN MILLON DE";
            }
            else if (Entero < 2000000)
            {
                Texto = "UN MILLON " + NumeroAtexto(Entero % 1000000);
            }
            else if (Entero < 1000000000000)
            {
                Texto = NumeroAtexto(Entero / 1000000) + " MILLONES ";
                // This is the remainder below one million: 2500000 gives "DOS MILLONES " followed
                // by " QUINIENTOS MIL".
                if ((Entero - ((Entero / 1000000) * 1000000)) > 0)
                {
                    Texto = Texto + " " + NumeroAtexto(Entero - ((Entero / 1000000) * 1000000));
                }
                else
                    Texto += "DE ";
            }



            return Texto;

        }



        /// <summary>
        /// Metodo para enciptar una cadena
        /// </summary>
        /// <param name="Dato">Cadena a Enciptar</param>
        /// <returns>Retorna la cadena encriptada</returns>
        public string Encriptar(string Dato)
        {
            try
            {

                // The key is the 16-byte MD5 hash of this fixed passphrase, which gives two-key
                // TripleDES. DesEncriptar derives the same key, so the two methods round-trip only
                // with each other. ECB mode with PKCS7 padding needs no IV.
                string Clave = "CLAVE_CIFRADO";

                byte[] Codigoencriptado;
                byte[] Codigo = System.Text.Encoding.UTF8.GetBytes(Dato);


                MD5CryptoServiceProvider Algoritmo = new MD5CryptoServiceProvider();

                Codigoencriptado = Algoritmo.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Clave));

                Algoritmo.Clear();

                TripleDESCryptoServiceProvider Encriptar = new TripleDESCryptoServiceProvider();
                Encriptar.Key = Codigoencriptado;
                Encriptar.Mode = CipherMode.ECB;
                Encriptar.Padding = PaddingMode.PKCS7;

                ICryptoTransform tr = Encriptar.CreateEncryptor();
                byte[] ComprobarEncriptado = tr.TransformFinalBlock(Codigo, 0, Codigo.Length);

                Encriptar.Clear();
                // The result is Base64 text. Any exception, a null Dato included, returns ""
                // instead.
                return Convert.ToBase64String(ComprobarEncriptado, 0, ComprobarEncriptado.Length);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Metodo para desenciptar una cadena
        /// </summary>
        /// <param name="Dato">Cadena a desencriptar</param>
        /// <returns></returns>
        public string DesEncriptar(string Dato)
        {
            try
            {

                string Clave = "CLAVE_CIFRADO";

                byte[] Codigoencriptado;
                // The input must be Base64 produced by Encriptar. Bad Base64, a different key or
                // bad padding throws, and the method then returns "".
                byte[] Codigo = Convert.FromBase64String(Dato);

                MD5CryptoServiceProvider Algoritmo = new MD5CryptoServiceProvider();

                Codigoencriptado = Algoritmo.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Clave));

                Algoritmo.Clear();

                TripleDESCryptoServiceProvider Encriptar = new TripleDESCryptoServiceProvider();
                Encriptar.Key = Codigoencriptado;
                Encriptar.Mode = CipherMode.ECB;
                Encriptar.Padding = PaddingMode.PKCS7;

                ICryptoTransform tr = Encriptar.CreateDecryptor();
                byte[] ComprobarDesencriptado = tr.TransformFinalBlock(Codigo, 0, Codigo.Length);

                Encriptar.Clear();

                return System.Text.Encoding.UTF8.GetString(ComprobarDesencriptado);

            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Decodes Base64 into UTF-8 text. Null or malformed input returns "" instead of throwing.
        /// </summary>
        public string deserializarBase64(string encodedString)
        {
            string decodedString = "";
            try
            {
                byte[] data = Convert.FromBase64String(encodedString);
                decodedString = System.Text.Encoding.UTF8.GetString(data);
            }
            catch
            {
            }
            return decodedString;

        }

        /// <summary>
        /// Shared NLog logger; the data methods log each failure here, with the SQL text or the
        /// method name as the message.
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
