// Part of the web-service stand-in (stubs/ServidorWeb): its own LocalDB database, on the
// instance MSSQLLocalDB, made at the first start from PelviVan's schema (src/Esquema.sql) and
// filled from Semilla.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PelviVan.clsSelvenix;

namespace ServidorWeb
{
    /// <summary>
    /// La base de datos del servidor: las tablas comunes con su nombre y las de cada empresa con
    /// su código como prefijo, como en la base de datos local del programa.
    /// </summary>
    class BaseDatos
    {
        const string Instancia = @"Server=(localdb)\MSSQLLocalDB;Integrated Security=true";
        public const string Nombre = "PelviVanServidor";
        public const string NombreExterno = "PelviVanExterno";

        public static SqlConnection Conexion(string BaseDeDatos = Nombre)
        {
            SqlConnection Acceso = new SqlConnection(Instancia + ";Database=" + BaseDeDatos);
            Acceso.Open();
            return Acceso;
        }

        /// <summary>
        /// En el primer inicio crea la base de datos con el esquema del programa, las tablas
        /// comunes y las de cada empresa de la semilla, y la llena con Semilla.sql. Las
        /// contraseñas de la semilla se guardan como las guarda el programa. También crea la base
        /// de datos externa de facturación con Externo.sql.
        /// </summary>
        public static void Inicializar(string Carpeta)
        {
            using (SqlConnection Acceso = new SqlConnection(Instancia))
            {
                Acceso.Open();
                if (Escalar(Acceso, null, "SELECT DB_ID(@p0)", Nombre) is DBNull)
                    try
                    {
                        Ejecutar(Acceso, null, "CREATE DATABASE " + Nombre);
                        Acceso.ChangeDatabase(Nombre);
                        List<string> Semilla = Bloques(File.ReadAllText(Path.Combine(Carpeta, "Semilla.sql")));
                        foreach (string Instruccion in clsAccesoDatos.Esquema(false).Concat(Semilla.Where(i => !i.Contains("[Tabla]"))))
                            Ejecutar(Acceso, null, Instruccion);
                        foreach (DataRow Empresa in Consultar(Acceso, null, "SELECT Codigo FROM empresas").Rows)
                            foreach (string Instruccion in clsAccesoDatos.Esquema(true).Concat(Semilla.Where(i => i.Contains("[Tabla]"))))
                                Ejecutar(Acceso, null, Instruccion.Replace("[Tabla]", Empresa[0].ToString()));
                        foreach (DataRow Usuario in Consultar(Acceso, null, "SELECT Usuario, CodigoEmpresa, Contrasena FROM usuarios").Rows)
                            Ejecutar(Acceso, null, "UPDATE usuarios SET Contrasena = @p0 WHERE Usuario = @p1 AND CodigoEmpresa = @p2",
                                Servicios.Encriptar(Usuario["Contrasena"].ToString()), Usuario["Usuario"], Usuario["CodigoEmpresa"]);
                    }
                    catch
                    {
                        Acceso.ChangeDatabase("master");
                        Ejecutar(Acceso, null, "DROP DATABASE " + Nombre);
                        throw;
                    }
                Acceso.ChangeDatabase("master");
                if (Escalar(Acceso, null, "SELECT DB_ID(@p0)", NombreExterno) is DBNull)
                {
                    Ejecutar(Acceso, null, "CREATE DATABASE " + NombreExterno);
                    Acceso.ChangeDatabase(NombreExterno);
                    foreach (string Instruccion in Bloques(File.ReadAllText(Path.Combine(Carpeta, "Externo.sql"))))
                        Ejecutar(Acceso, null, Instruccion);
                }
            }
        }

        static List<string> Bloques(string Script)
        {
            return Regex.Split(Script, @"^\s*GO\s*$", RegexOptions.Multiline).Where(i => i.Trim() != "").ToList();
        }

        static SqlCommand Comando(SqlConnection Acceso, SqlTransaction Transaccion, string SQL, object[] Valores)
        {
            SqlCommand Instruccion = new SqlCommand(SQL, Acceso, Transaccion);
            for (int i = 0; i < Valores.Length; i++)
                Instruccion.Parameters.AddWithValue("@p" + i, Valores[i] ?? DBNull.Value);
            return Instruccion;
        }

        public static int Ejecutar(SqlConnection Acceso, SqlTransaction Transaccion, string SQL, params object[] Valores)
        {
            return Comando(Acceso, Transaccion, SQL, Valores).ExecuteNonQuery();
        }

        public static object Escalar(SqlConnection Acceso, SqlTransaction Transaccion, string SQL, params object[] Valores)
        {
            return Comando(Acceso, Transaccion, SQL, Valores).ExecuteScalar() ?? DBNull.Value;
        }

        public static DataTable Consultar(SqlConnection Acceso, SqlTransaction Transaccion, string SQL, params object[] Valores)
        {
            DataTable Tabla = new DataTable();
            new SqlDataAdapter(Comando(Acceso, Transaccion, SQL, Valores)).Fill(Tabla);
            return Tabla;
        }

        /// <summary>
        /// Agrega a la Tabla los Registros subidos, con las columnas que las dos tienen salvo las
        /// de identidad; Valores reemplaza el valor de esas columnas en cada registro. El XML sin
        /// esquema llega como texto, que se convierte al tipo de la columna.
        /// </summary>
        public static void Insertar(SqlConnection Acceso, SqlTransaction Transaccion, string Tabla, DataTable Registros, Dictionary<string, object> Valores)
        {
            if (Registros == null) return;
            DataTable Columnas = Consultar(Acceso, Transaccion, "SELECT TOP 0 * FROM " + Tabla);
            HashSet<string> Identidad = new HashSet<string>(Consultar(Acceso, Transaccion,
                "SELECT name FROM sys.columns WHERE object_id = OBJECT_ID(@p0) AND is_identity = 1", Tabla).Rows.Cast<DataRow>().Select(r => r[0].ToString()),
                StringComparer.OrdinalIgnoreCase);
            List<DataColumn> Campos = Columnas.Columns.Cast<DataColumn>()
                .Where(c => !Identidad.Contains(c.ColumnName) && (Registros.Columns.Contains(c.ColumnName) || Valores.ContainsKey(c.ColumnName))).ToList();
            foreach (DataRow Registro in Registros.Rows)
                Ejecutar(Acceso, Transaccion, "INSERT INTO " + Tabla + " (" + string.Join(", ", Campos.Select(c => "[" + c.ColumnName + "]")) + ") VALUES (" +
                    string.Join(", ", Campos.Select((c, i) => "@p" + i)) + ")",
                    Campos.Select(c => Valores.TryGetValue(c.ColumnName, out object Valor) ? Valor : Convertir(Registro[c.ColumnName], c.DataType)).ToArray());
        }

        /// <summary>El valor subido con el tipo de la columna; los textos del XML usan la cultura invariante.</summary>
        public static object Convertir(object Valor, Type Tipo)
        {
            if (!(Valor is string Texto) || Tipo == typeof(string)) return Valor;
            if (Texto == "") return DBNull.Value;
            if (Tipo == typeof(DateTime)) return DateTimeOffset.Parse(Texto, CultureInfo.InvariantCulture).DateTime;
            if (Tipo == typeof(bool)) return Texto == "1" || Texto.Equals("true", StringComparison.OrdinalIgnoreCase);
            return Convert.ChangeType(Texto, Tipo, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// El siguiente folio de la Tabla con ese Prefijo: el prefijo y uno más que el mayor número
        /// de los folios que ya lo llevan.
        /// </summary>
        public static string SiguienteFolio(SqlConnection Acceso, SqlTransaction Transaccion, string Tabla, string Campo, string Prefijo)
        {
            return Prefijo + Escalar(Acceso, Transaccion, "SELECT ISNULL(MAX(CAST(SUBSTRING(" + Campo + ", LEN(@p0) + 1, 20) AS BIGINT)), 0) + 1 FROM " +
                Tabla + " WITH (TABLOCKX) WHERE " + Campo + " LIKE @p0 + '[0-9]%' AND " + Campo + " NOT LIKE @p0 + '%[^0-9]%'", Prefijo);
        }
    }
}
