// Part of the web-service stand-in (stubs/ServidorWeb): the methods that PelviVan calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ServidorWeb
{
    class Servicios
    {
        /// <summary>Lo que no se pudo guardar en la última subida, para VerificarDatosSubidaBajada.</summary>
        static string UltimoError = "";

        /// <summary>La cultura con la que el programa escribe los importes que sube en texto (CorteCajaModel).</summary>
        static readonly CultureInfo CulturaPrograma = new CultureInfo("es-MX");

        static string B64(string Texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Texto));
        }

        static string Texto(string Base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(Base64));
        }

        /// <summary>La contraseña como la guarda el programa.</summary>
        public static string Encriptar(string Contrasena)
        {
            return new PelviVan.clsSelvenix.clsAccesoDatosGeneral().Encriptar(Contrasena);
        }

        public object Invocar(string Metodo, Dictionary<string, string> P)
        {
            string Valor(string Nombre) => P.TryGetValue(Nombre, out string v) ? v : "";
            switch (Metodo)
            {
                case "NombreServidor":
                    return B64(Autenticado(Valor("Usuario"), Valor("Contrasena")) ? "localhost" : "Usuario o contraseña incorrectos");
                case "VerificarDatosSubidaBajada":
                    return Verificar(Valor("Datos"));
                case "DescargaXml":
                    return DescargaXml(Valor("Metodo"), Valor("Usuario"), Valor("Contrasena"), Valor("CodigoEmpresa"), Valor("Tabla"), Valor("Condicion"), Valor("Datos"));
                case "ActualizarAplicacion":
                    return Actualizacion(Valor("Aplicacion"), Valor("Version"));
                case "generacfdi":
                case "descargacfdi":
                case "cancelacfdi":
                    if (!Autenticado(Valor("Usuario"), Valor("Contrasena")))
                        throw new Exception("Usuario o contraseña incorrectos");
                    return Cfdi(Metodo, Empresa(Valor("CodigoEmpresa")), Valor("XML"), Valor("Folio"));
                default:
                    throw new Exception("El servicio no tiene el método " + Metodo);
            }
        }

        /// <summary>
        /// El instalador de esa versión de la aplicación, actualizaciones\&lt;Aplicacion&gt;_&lt;Version&gt;.msi
        /// junto al servidor; sin él, nada, que el programa toma como "no hay versión nueva".
        /// </summary>
        static byte[] Actualizacion(string Aplicacion, string Version)
        {
            string Nombre = Aplicacion + "_" + Version + ".msi";
            string Ruta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "actualizaciones", Nombre);
            return Nombre.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !Nombre.Contains("..") && File.Exists(Ruta) ? File.ReadAllBytes(Ruta) : new byte[0];
        }

        /// <summary>Un usuario de la tabla usuarios, no eliminado, con esa contraseña.</summary>
        static bool Autenticado(string Usuario, string Contrasena)
        {
            using (SqlConnection Acceso = BaseDatos.Conexion())
                return Contrasena != "" && (int)BaseDatos.Escalar(Acceso, null, "SELECT COUNT(*) FROM usuarios WHERE Usuario = @p0 AND Contrasena = @p1 " +
                    "AND Estado <> 'Eliminado'", Usuario, Encriptar(Contrasena)) > 0;
        }

        /// <summary>El prefijo de las tablas de la empresa: su código con la 'E'; debe existir.</summary>
        static string Empresa(string Codigo)
        {
            string Prefijo = Codigo.StartsWith("E") ? Codigo : "E" + Codigo;
            using (SqlConnection Acceso = BaseDatos.Conexion())
                if (!Regex.IsMatch(Prefijo, @"^E\w+$") || (int)BaseDatos.Escalar(Acceso, null, "SELECT COUNT(*) FROM empresas WHERE Codigo = @p0", Prefijo) == 0)
                    throw new Exception("No existe la empresa " + Codigo);
            return Prefijo;
        }

        /// <summary>
        /// Los métodos de DescargaXml. Las respuestas van en Base64, salvo la de cerrarcorte, que
        /// el programa usa como llega; un error responde su texto, que contiene "Error".
        /// </summary>
        string DescargaXml(string Metodo, string Usuario, string Contrasena, string CodigoEmpresa, string Tabla, string Condicion, string Datos)
        {
            bool Directa = Metodo == "SubirDatos" && Tabla == "cerrarcorte";
            try
            {
                if (!Autenticado(Usuario, Contrasena))
                    throw new Exception("usuario o contraseña incorrectos");
                switch (Metodo)
                {
                    case "DescargarTabla":
                        return B64(Descargar(Empresa(CodigoEmpresa), Tabla, Condicion, Datos));
                    case "DescargarTablaGeneral":
                        return B64(Descargar("", Tabla, Condicion, Datos));
                    case "FechaActual":
                        return B64(FechaEmpresa(Empresa(CodigoEmpresa)).ToString("yyyy-MM-dd HH:mm:ss"));
                    case "VerificarCaja":
                        using (SqlConnection Acceso = BaseDatos.Conexion())
                            return B64(BaseDatos.Escalar(Acceso, null, "SELECT Estado FROM " + Empresa(CodigoEmpresa) + "cortecaja WHERE Folio = @p0", Condicion)
                                .ToString() == "Cerrada" ? "Cerrada" : "Abierta");
                    case "SubirEntrada":
                        return B64(Documento(Empresa(CodigoEmpresa), Conjunto(Texto(Datos)), "documentoentrada", "desgloseentrada", "impuestosentrada", "E"));
                    case "SubirDatos":
                        string Resultado = Subir(Empresa(CodigoEmpresa), Tabla, Texto(Datos));
                        return Directa ? Resultado : B64(Resultado);
                    default:
                        return B64("Error: el servicio no conoce el método " + Metodo);
                }
            }
            catch (Exception ex)
            {
                UltimoError = Metodo + " " + Tabla + ": " + ex.Message;
                return Directa ? "Error: " + UltimoError : B64("Error: " + UltimoError);
            }
        }

        /// <summary>La hora de la empresa: la UTC más las horas de su configuración HorarioLocal, como en el programa.</summary>
        static DateTime FechaEmpresa(string Prefijo)
        {
            using (SqlConnection Acceso = BaseDatos.Conexion())
                return DateTime.UtcNow.AddHours(Convert.ToDouble(BaseDatos.Escalar(Acceso, null,
                    "SELECT ISNULL(MAX(Valor), '0') FROM " + Prefijo + "Configuraciones WHERE Dato = 'HorarioLocal'")));
        }

        /// <summary>
        /// SELECT Datos FROM la tabla de la empresa, o el fragmento FROM cuya primera tabla lleva
        /// o no [Tabla] y las demás sí, y la Condicion, que puede
        /// empezar con WHERE, con un alias y su JOIN, o solo con la condición. La respuesta es el
        /// DataSet en XML con su esquema; la tabla lleva la primera palabra de Tabla.
        /// </summary>
        static string Descargar(string Prefijo, string Tabla, string Condicion, string Datos)
        {
            string Desde = (Tabla.TrimStart().StartsWith("[Tabla]") ? "" : Prefijo) + Tabla.Trim().Replace("[Tabla]", Prefijo);
            string Donde = Condicion.Replace("[Tabla]", Prefijo).Trim();
            if (Donde != "" && !Regex.IsMatch(Donde, @"^(WHERE|ORDER\s+BY)\b|^\w+\s+(WHERE|((INNER|LEFT|RIGHT)\s+(OUTER\s+)?)?JOIN)\b", RegexOptions.IgnoreCase))
                Donde = "WHERE " + Donde;
            DataSet Respuesta = new DataSet();
            using (SqlConnection Acceso = BaseDatos.Conexion())
                Respuesta.Tables.Add(BaseDatos.Consultar(Acceso, null, "SELECT " + (Datos.Trim() == "" ? "*" : Datos) + " FROM " + Desde + " " + Donde));
            Respuesta.Tables[0].TableName = Regex.Match(Tabla.Replace("[Tabla]", ""), @"\w+").Value;
            StringWriter Escritor = new StringWriter();
            Respuesta.WriteXml(Escritor, XmlWriteMode.WriteSchema);
            return Escritor.ToString();
        }

        static DataSet Conjunto(string Xml)
        {
            DataSet Datos = new DataSet();
            Datos.ReadXml(new XmlTextReader(new StringReader(Xml)));
            return Datos;
        }

        /// <summary>
        /// Guarda lo que sube el programa con la Accion; devuelve el folio o el Id que le da el
        /// servidor, o el texto del error.
        /// </summary>
        static string Subir(string Prefijo, string Accion, string Datos)
        {
            switch (Accion)
            {
                case "abrircorte":
                    string[] Apertura = Datos.Split(';');
                    return EnTransaccion((Acceso, Transaccion) =>
                    {
                        string Folio = BaseDatos.SiguienteFolio(Acceso, Transaccion, Prefijo + "cortecaja", "Folio", "K");
                        BaseDatos.Ejecutar(Acceso, Transaccion, "INSERT INTO " + Prefijo + "cortecaja (Folio, Estado, SaldoInicial, UsuarioApertura, FechaApertura) " +
                            "VALUES (@p0, '', @p1, @p2, @p3)", Folio, Convert.ToDecimal(Apertura[0], CulturaPrograma), Apertura[1],
                            Convert.ToDateTime(Apertura[2], CulturaPrograma));
                        return Folio;
                    });
                case "documentoventa":
                    string FolioVenta = Documento(Prefijo, Conjunto(Datos), "documentoventa", "desgloseventa", "impuestosventa", "V");
                    return EnTransaccion((Acceso, Transaccion) =>
                    {
                        CreditoEjercido(Acceso, Transaccion, Prefijo, FolioVenta);
                        return FolioVenta;
                    });
                case "documentosalida":
                    return Documento(Prefijo, Conjunto(Datos), "documentosalida", "desglosesalida", "impuestossalida", "S");
                case "cobros":
                case "pagos":
                    return EnTransaccion((Acceso, Transaccion) =>
                    {
                        DataTable Abonos = Conjunto(Datos).Tables[Accion];
                        string Folio = BaseDatos.SiguienteFolio(Acceso, Transaccion, Prefijo + Accion, "Folio", Accion == "cobros" ? "C" : "P");
                        string Grupo = Abonos.Columns.Contains("FolioGrupo") ? Abonos.Rows[0]["FolioGrupo"].ToString() : "";
                        BaseDatos.Insertar(Acceso, Transaccion, Prefijo + Accion, Abonos, new Dictionary<string, object>
                            { { "Folio", Folio }, { "FolioGrupo", Grupo == "" || Grupo.Contains("TMP") ? Folio : Grupo } });
                        if (Accion == "cobros" && Abonos.Columns.Contains("FolioVentaCompra"))
                            foreach (DataRow Abono in Abonos.Rows)
                                CreditoEjercido(Acceso, Transaccion, Prefijo, Abono["FolioVentaCompra"].ToString());
                        return Folio;
                    });
                case "clienteshuellas":
                case "usuarioshuellas":
                    return EnTransaccion((Acceso, Transaccion) =>
                    {
                        string Tabla = Accion == "clienteshuellas" ? Prefijo + "ClientesHuellas" : "usuarioshuellas";
                        // Un registro que llega con el Id que le dio el servidor reemplaza ese registro
                        // (así se sube también una huella eliminada); uno nuevo toma el siguiente Id.
                        DataTable Huella = Conjunto(Datos).Tables[0];
                        long Id = Convert.ToInt64(Huella.Rows[0]["Id"], CultureInfo.InvariantCulture);
                        if (Id <= 0 || BaseDatos.Ejecutar(Acceso, Transaccion, "DELETE FROM " + Tabla + " WHERE Id = @p0", Id) == 0)
                            Id = (long)BaseDatos.Escalar(Acceso, Transaccion, "SELECT ISNULL(MAX(Id), 0) + 1 FROM " + Tabla + " WITH (TABLOCKX) WHERE Id > 0");
                        BaseDatos.Insertar(Acceso, Transaccion, Tabla, Huella, new Dictionary<string, object> { { "Id", Id } });
                        return Id + ";" + Huella.Rows[0]["Mascara"];
                    });
                case "actualizardoc":
                    return EnTransaccion((Acceso, Transaccion) =>
                    {
                        foreach (DataRow Venta in Conjunto(Datos).Tables["documentoventa"].Rows)
                        {
                            BaseDatos.Ejecutar(Acceso, Transaccion, "DELETE FROM " + Prefijo + "documentoventa WHERE Folio = @p0", Venta["Folio"]);
                            BaseDatos.Insertar(Acceso, Transaccion, Prefijo + "documentoventa", Venta.Table.Clone().Rows.Add(Venta.ItemArray).Table, new Dictionary<string, object>());
                            CreditoEjercido(Acceso, Transaccion, Prefijo, Venta["Folio"].ToString());
                        }
                        return "Actualizado";
                    });
                case "cerrarcorte":
                    return EnTransaccion((Acceso, Transaccion) =>
                    {
                        DataSet Corte = Conjunto(Datos);
                        string Folio = Corte.Tables["cortecaja"].Rows[0]["Folio"].ToString();
                        BaseDatos.Ejecutar(Acceso, Transaccion, "DELETE FROM " + Prefijo + "cortecaja WHERE Folio = @p0; DELETE FROM " + Prefijo +
                            "cortemontos WHERE FolioCorte = @p0", Folio);
                        BaseDatos.Insertar(Acceso, Transaccion, Prefijo + "cortecaja", Corte.Tables["cortecaja"], new Dictionary<string, object>());
                        BaseDatos.Insertar(Acceso, Transaccion, Prefijo + "cortemontos", Corte.Tables["cortemontos"], new Dictionary<string, object>());
                        return Folio;
                    });
                default:
                    throw new Exception("el servicio no conoce la acción " + Accion);
            }
        }

        /// <summary>
        /// Guarda el documento, su desglose y sus impuestos con el siguiente folio del Prefijo; un
        /// documento que ya se subió (el mismo FolioAleatorio) conserva el folio que tiene.
        /// </summary>
        static string Documento(string Empresa, DataSet Datos, string Encabezado, string Desglose, string Impuestos, string Prefijo)
        {
            return EnTransaccion((Acceso, Transaccion) =>
            {
                DataTable Documento = Datos.Tables[Encabezado];
                string Aleatorio = Documento.Columns.Contains("FolioAleatorio") ? Documento.Rows[0]["FolioAleatorio"].ToString() : "";
                string Folio = Aleatorio == "" ? "" : BaseDatos.Escalar(Acceso, Transaccion, "SELECT MAX(Folio) FROM " + Empresa + Encabezado +
                    " WHERE FolioAleatorio = @p0", Aleatorio).ToString();
                if (Folio != "") return Folio;
                Folio = BaseDatos.SiguienteFolio(Acceso, Transaccion, Empresa + Encabezado, "Folio", Prefijo);
                Dictionary<string, object> Renglones = new Dictionary<string, object> { { "FolioDocumento", Folio } };
                BaseDatos.Insertar(Acceso, Transaccion, Empresa + Encabezado, Documento, new Dictionary<string, object> { { "Folio", Folio } });
                BaseDatos.Insertar(Acceso, Transaccion, Empresa + Desglose, Datos.Tables[Desglose], Renglones);
                BaseDatos.Insertar(Acceso, Transaccion, Empresa + Impuestos, Datos.Tables["impuestos"], Renglones);
                return Folio;
            });
        }

        /// <summary>
        /// El crédito ejercido del cliente de la venta: el saldo de sus ventas no canceladas, con
        /// FechaModificacionCredito de ahora, para que la siguiente descarga de clientes lo traiga.
        /// </summary>
        static void CreditoEjercido(SqlConnection Acceso, SqlTransaction Transaccion, string Prefijo, string FolioVenta)
        {
            BaseDatos.Ejecutar(Acceso, Transaccion, "UPDATE C SET CreditoEjercido = (SELECT ISNULL(SUM(V.Saldo), 0) FROM " + Prefijo + "documentoventa V " +
                "WHERE V.ReceptorFacturacion = C.Codigo AND ISNULL(V.Estado, '') <> 'Cancelado'), FechaModificacionCredito = @p1 FROM " + Prefijo + "clientes C " +
                "WHERE C.Codigo IN (SELECT ReceptorFacturacion FROM " + Prefijo + "documentoventa WHERE Folio = @p0)", FolioVenta, FechaEmpresa(Prefijo));
        }

        static string EnTransaccion(Func<SqlConnection, SqlTransaction, string> Trabajo)
        {
            using (SqlConnection Acceso = BaseDatos.Conexion())
            using (SqlTransaction Transaccion = Acceso.BeginTransaction())
            {
                string Resultado = Trabajo(Acceso, Transaccion);
                Transaccion.Commit();
                return Resultado;
            }
        }

        /// <summary>En texto, lo que el servidor no pudo tomar de los Datos subidos.</summary>
        static string Verificar(string Datos)
        {
            string Contenido;
            try
            {
                Contenido = Texto(Datos);
            }
            catch (FormatException)
            {
                return "Error: los datos no están en Base64";
            }
            if (Contenido.TrimStart().StartsWith("<"))
                try
                {
                    Conjunto(Contenido);
                }
                catch (Exception ex)
                {
                    return "Error: los datos no son un DataSet en XML: " + ex.Message;
                }
            return UltimoError == "" ? "Error: el servidor no recibió la llamada" : "Error: " + UltimoError;
        }

        /// <summary>
        /// Stand-in del timbrado: no timbra nada. Registra el comprobante en cfdiemitidos de la
        /// empresa y responde el zip con el PDF que abre el programa, que solo nombra el documento.
        /// </summary>
        static byte[] Cfdi(string Metodo, string Prefijo, string Xml, string Folio)
        {
            using (SqlConnection Acceso = BaseDatos.Conexion())
            {
                if (Metodo == "generacfdi")
                {
                    Dictionary<string, string> Encabezado = Xml.Split(';').Select(c => c.Split(new[] { ':' }, 2)).Where(c => c.Length == 2)
                        .GroupBy(c => c[0]).ToDictionary(g => g.Key, g => g.First()[1]);
                    Folio = Encabezado["Serie"] + Encabezado["Folio"];
                }
                bool Emitido = (int)BaseDatos.Escalar(Acceso, null, "SELECT COUNT(*) FROM " + Prefijo + "cfdiemitidos WHERE FolioFactura = @p0", Folio) > 0;
                if (Metodo == "generacfdi")
                {
                    if (Emitido)
                        throw new Exception("El comprobante " + Folio + " ya se emitió");
                    BaseDatos.Ejecutar(Acceso, null, "INSERT INTO " + Prefijo + "cfdiemitidos (FolioFactura, UUID, Estado) VALUES (@p0, @p1, 'Timbrado')",
                        Folio, Guid.NewGuid().ToString().ToUpper());
                }
                else if (!Emitido)
                    throw new Exception("No existe el comprobante " + Folio);
                else if (Metodo == "cancelacfdi")
                    BaseDatos.Ejecutar(Acceso, null, "UPDATE " + Prefijo + "cfdiemitidos SET Estado = 'Cancelado' WHERE FolioFactura = @p0", Folio);
            }
            string Nombre = "PDF_Factura_" + (Metodo == "cancelacfdi" ? "cancelacion" : "") + Folio + ".pdf";
            MemoryStream Zip = new MemoryStream();
            using (ZipArchive Archivo = new ZipArchive(Zip, ZipArchiveMode.Create, true))
            using (Stream Entrada = Archivo.CreateEntry(Nombre).Open())
            {
                // El PDF es el del stand-in del visor de reportes, que solo nombra el documento.
                byte[] Pdf = new Microsoft.Reporting.WebForms.LocalReport { ReportPath = (Metodo == "cancelacfdi" ? "Acuse de cancelacion " : "Comprobante ") +
                    Folio + " sin timbrar" }.Render("PDF", "", out _, out _, out _, out _, out _);
                Entrada.Write(Pdf, 0, Pdf.Length);
            }
            return Zip.ToArray();
        }
    }
}
