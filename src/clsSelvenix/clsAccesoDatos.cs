using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Acceso a las tablas de la empresa en la base de datos local y a los servicios web.
    /// En las instrucciones SQL, [Tabla] se reemplaza por el código de la empresa.
    /// </summary>
    public class clsAccesoDatos
    {
        public string Aplicacion;

        /// <summary>
        /// Direccion en donde reside la base de datos en modo usuario.
        /// </summary>
        public string DireccionBD = @"C:\Selvenix\PelviVan";

        /// <summary>
        /// Código de la empresa que reemplaza a [Tabla]; vacío usa la empresa de la sesión.
        /// </summary>
        public string Codigo = "";

        public string NombreBD;

        public string ConexionBD()
        {
            return @"Server=(localdb)\opravy; Integrated Security=true; AttachDbFileName=" + Path.Combine(DireccionBD, "pelvivan_.mdf");
        }

        string Instruccion(string InstruccionSQL, string CodigoEmpresa)
        {
            string Empresa = !string.IsNullOrEmpty(CodigoEmpresa) ? CodigoEmpresa : !string.IsNullOrEmpty(Codigo) ? Codigo : App.SessionCodigo;
            return InstruccionSQL.Replace("[Tabla]", Empresa);
        }

        /// <summary>
        /// Comando sobre la instrucción; los Valores son los parámetros @p0, @p1...
        /// </summary>
        SqlCommand Comando(SqlConnection Acceso, string SQL, object[] Valores)
        {
            SqlCommand Comando = new SqlCommand(SQL, Acceso);
            for (int i = 0; i < Valores.Length; i++)
                Comando.Parameters.AddWithValue("@p" + i, Valores[i] ?? DBNull.Value);
            return Comando;
        }

        /// <summary>
        /// Metodo para consultar y leer los registros
        /// </summary>
        /// <param name="Valores">Valores de los parámetros @p0, @p1... de la instrucción</param>
        /// <returns>La tabla consultada, o null con el mensaje en Error</returns>
        public DataTable RegistroConsultado(out string Error, string InstruccionSQL, params object[] Valores)
        {
            Error = "";
            string SQL = Instruccion(InstruccionSQL, "");
            try
            {
                using (SqlConnection Acceso = new SqlConnection(ConexionBD()))
                using (SqlDataAdapter Datos = new SqlDataAdapter(Comando(Acceso, SQL, Valores)))
                {
                    DataTable Tabla = new DataTable();
                    Datos.Fill(Tabla);
                    return Tabla;
                }
            }
            catch (Exception Err)
            {
                Error = "Registro Consultado: " + Err.Message;
                logger.Error(Err, SQL);
                return null;
            }
        }

        /// <summary>
        /// Ejecuta la instrucción. Devuelve "" si se ejecutó, el último Id de la tabla cuando se
        /// indica Tabla, o null si hubo error.
        /// </summary>
        public string RegistroModificado(string InstruccionSQL, string Tabla = "", string CodigoEmpresa = "", params object[] Valores)
        {
            string SQL = Instruccion(InstruccionSQL, CodigoEmpresa);
            try
            {
                using (SqlConnection Acceso = new SqlConnection(ConexionBD()))
                using (SqlCommand Ejecuta = Comando(Acceso, SQL, Valores))
                {
                    Acceso.Open();
                    Ejecuta.ExecuteNonQuery();
                    if (Tabla == "") return "";
                    Ejecuta.CommandText = "SELECT IDENT_CURRENT(@Tabla)";
                    Ejecuta.Parameters.AddWithValue("@Tabla", Instruccion("[Tabla]" + Tabla, CodigoEmpresa));
                    return Ejecuta.ExecuteScalar().ToString();
                }
            }
            catch (Exception Err)
            {
                logger.Error(Err, SQL);
                return null;
            }
        }

        /// <summary>
        /// Devuelve el primer dato de la consulta, o "" si no hay registro.
        /// </summary>
        public string DatoTablas(string InstruccionSQL, string CodigoEmpresa = "", params object[] Valores)
        {
            string SQL = Instruccion(InstruccionSQL, CodigoEmpresa);
            try
            {
                using (SqlConnection Acceso = new SqlConnection(ConexionBD()))
                using (SqlCommand Consulta = Comando(Acceso, SQL, Valores))
                {
                    Acceso.Open();
                    object Dato = Consulta.ExecuteScalar();
                    return Dato == null ? "" : Dato.ToString();
                }
            }
            catch (Exception Err)
            {
                logger.Error(Err, SQL);
                return "";
            }
        }

        /// <summary>
        /// Instrucciones del esquema de la base de datos local (Esquema.sql), una por tabla: con
        /// Empresa las de las tablas de cada empresa, que llevan [Tabla], y sin ella las comunes.
        /// </summary>
        public static List<string> Esquema(bool Empresa)
        {
            using (StreamReader Lector = new StreamReader(typeof(clsAccesoDatos).Assembly.GetManifestResourceStream("PelviVan.Esquema.sql")))
                return Regex.Split(Lector.ReadToEnd(), @"^\s*GO\s*$", RegexOptions.Multiline)
                    .Where(i => i.Contains("CREATE ") && i.Contains("[Tabla]") == Empresa).ToList();
        }

        /// <summary>
        /// Crea las tablas de la empresa que aún no existen.
        /// </summary>
        public void CrearTablasEmpresa(out string Error, string CodigoEmpresa)
        {
            Error = "";
            foreach (string Instruccion in Esquema(true))
                if (RegistroModificado(Instruccion, "", CodigoEmpresa) == null)
                    Error = "No se pudieron crear las tablas de la empresa " + CodigoEmpresa;
        }

        /// <summary>
        /// Valor de la configuración de la empresa; ValorPredeterminado si no existe.
        /// Condicion agrega filtros, por ejemplo "Referencia = 'Venta'".
        /// </summary>
        public string DatoConfiguracion(string Dato, string ValorPredeterminado = "", string Condicion = "")
        {
            string Error;
            DataTable Tabla = RegistroConsultado(out Error, "SELECT Valor FROM [Tabla]Configuraciones WHERE Dato = @p0" + (Condicion.Trim() != "" ? " AND " + Condicion : ""), Dato);
            if (Tabla == null || Tabla.Rows.Count == 0) return ValorPredeterminado;
            return Tabla.Rows[0]["Valor"].ToString();
        }

        /// <summary>
        /// Guarda el valor de la configuración: lo actualiza si existe el Dato y si no lo agrega.
        /// </summary>
        public void GuardarenConfiguraciones(string Dato, string Valor, string Descripcion, string Usuario, string Referencia)
        {
            GuardarConfiguracion("Dato = @p0", Dato, Valor, Descripcion, Usuario, Referencia);
        }

        /// <summary>
        /// Como GuardarenConfiguraciones, pero el registro es el del Dato de ese usuario y referencia.
        /// </summary>
        public void GuardarenUsuarioyReferenciaConfiguraciones(string Dato, string Valor, string Descripcion, string Usuario, string Referencia)
        {
            GuardarConfiguracion("Dato = @p0 AND Usuario = @p3 AND Referencia = @p4", Dato, Valor, Descripcion, Usuario, Referencia);
        }

        void GuardarConfiguracion(string Condicion, string Dato, string Valor, string Descripcion, string Usuario, string Referencia)
        {
            object[] Valores = { Dato, Valor, Descripcion, Usuario, Referencia, FechaIngles() };
            if (DatoTablas("SELECT COUNT(*) FROM [Tabla]Configuraciones WHERE " + Condicion, "", Valores) != "0")
                RegistroModificado("UPDATE [Tabla]Configuraciones SET Valor = @p1, FechaModificacion = @p5 WHERE " + Condicion, "", "", Valores);
            else
                RegistroModificado("INSERT INTO [Tabla]Configuraciones (Dato, Valor, Descripcion, Usuario, Referencia, FechaModificacion) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", "", "", Valores);
        }

        /// <summary>
        /// Fecha y hora local: la hora UTC más las horas de la configuración HorarioLocal.
        /// </summary>
        public DateTime Fecha()
        {
            return DateTime.UtcNow.AddHours(Convert.ToInt16(DatoConfiguracion("HorarioLocal", "0")));
        }

        public string FechaActual()
        {
            return Fecha().ToString(DatoConfiguracion("FormatoFecha"));
        }

        public string FechaIngles()
        {
            return Fecha().ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Da a la fecha el formato que se usa en las instrucciones SQL.
        /// </summary>
        public string FechaFormateada(string Fecha)
        {
            return Convert.ToDateTime(Fecha).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string CantidadEnLetra(double Cantidad, string Moneda)
        {
            string Letras = new clsAccesoDatosGeneral().CantidadEnLetra(Cantidad);
            if (Moneda == "" || Moneda == "MXN") return Letras;
            return Letras.Replace(" PESOS ", " ").Replace("M.N.", Moneda);
        }

        public string DesEncriptar(string Dato)
        {
            return new clsAccesoDatosGeneral().DesEncriptar(Dato);
        }

        //------------------------------------------------ WEBSERVICE------------------------------------------------

        /// <summary>
        /// Llama al Metodo del servicio web (SubirDatos, DescargarTabla...) y devuelve su respuesta
        /// en Base64. Las excepciones del servicio llegan al llamador.
        /// </summary>
        public string wsDescargaXml(out string Error, string Metodo, string Parametro, string Usuario, string Contrasena, string CodigoEmpresa, string Tabla = "", string Condicion = "", string Datos = "")
        {
            Error = "";
            return new wsopravynet.selvenix().DescargaXml(Metodo, Parametro, Usuario, Contrasena, CodigoEmpresa, Tabla, Condicion, Datos);
        }

        public string VerificarDatosSubidaBajada(string Usuario, string Contrasena, string CodigoEmpresa, string Datos, string Aplicacion)
        {
            try
            {
                return new wsopravynet.selvenix().VerificarDatosSubidaBajada(Usuario, Contrasena, CodigoEmpresa, Datos, Aplicacion);
            }
            catch (Exception Err)
            {
                logger.Error(Err, "VerificarDatosSubidaBajada");
                return Err.Message;
            }
        }

        /// <summary>
        /// Descarga del servicio web los Campos de la Tabla de la empresa que cumplen la Condicion.
        /// </summary>
        public DataSet wsDescargarTabla(out string Error, string Tabla, string Condicion, string Campos)
        {
            try
            {
                string Respuesta = wsDescargaXml(out Error, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, Tabla, Condicion, Campos);
                DataSet DatosXml = new DataSet();
                DatosXml.ReadXml(new XmlTextReader(new StringReader(Encoding.UTF8.GetString(Convert.FromBase64String(Respuesta)))));
                return DatosXml;
            }
            catch (Exception Err)
            {
                Error = "Descargar Tabla: " + Err.Message;
                logger.Error(Err, Tabla);
                return null;
            }
        }

        public byte[] wsgeneracfdi(out string Error, string XML, string ARCO)
        {
            return Cfdi(out Error, s => s.generacfdi(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, XML, ARCO));
        }

        public byte[] wscancelacfdi(out string Error, string Folio, string TipoComprobante)
        {
            return Cfdi(out Error, s => s.cancelacfdi(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, Folio, TipoComprobante));
        }

        public byte[] wsdescargacfdi(out string Error, string Folio, string TipoComprobante)
        {
            return Cfdi(out Error, s => s.descargacfdi(App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo, Folio, TipoComprobante));
        }

        /// <summary>
        /// Llama al servicio de timbrado; devuelve el archivo comprimido, o null con el mensaje en Error.
        /// </summary>
        byte[] Cfdi(out string Error, Func<wsopravycfdi.opravycfdi, byte[]> Llamada)
        {
            Error = "";
            try
            {
                return Llamada(new wsopravycfdi.opravycfdi());
            }
            catch (Exception Err)
            {
                Error = "Timbrado: " + Err.Message;
                logger.Error(Err, "Timbrado");
                return null;
            }
        }

        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
