// Stand-in of the maker's SOAP web services (wsopravynet, wsopravynetaux, wsopravyaux,
// wsopravycfdi), which can't be had here. It answers, on this machine, only the methods that
// PelviVan calls, in the forms its callers read (shared/servicios.md), and keeps its data in a
// LocalDB database of its own (BaseDatos). Its sign-in is a plain stand-in that checks the users
// of its own seed; its stamping service stamps nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ServidorWeb
{
    class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        static string Carpeta;

        /// <summary>Uso: ServidorWeb.exe [puerto], 8090 si no se indica.</summary>
        static void Main(string[] args)
        {
            int Puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            Carpeta = AppDomain.CurrentDomain.BaseDirectory;
            BaseDatos.Inicializar(Carpeta);
            HttpListener Escucha = new HttpListener();
            Escucha.Prefixes.Add("http://localhost:" + Puerto + "/");
            Escucha.Start();
            Console.WriteLine("Servicios web de prueba en http://localhost:" + Puerto + "/ (Ctrl+C para terminar)");
            while (true)
            {
                HttpListenerContext Contexto = Escucha.GetContext();
                Task.Run(() => Atender(Contexto));
            }
        }

        static void Atender(HttpListenerContext Contexto)
        {
            string Metodo = "";
            try
            {
                if (Contexto.Request.HttpMethod == "GET")
                {
                    Archivo(Contexto);
                    return;
                }
                XElement Llamada = XDocument.Load(Contexto.Request.InputStream).Descendants(Soap + "Body").First().Elements().First();
                Metodo = Llamada.Name.LocalName;
                Dictionary<string, string> Parametros = Llamada.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                object Resultado = new Servicios().Invocar(Metodo, Parametros);
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + Metodo + " " + (Parametros.TryGetValue("Metodo", out string m) ? m + " " : "") +
                    (Parametros.TryGetValue("Tabla", out string t) ? t : ""));
                Responder(Contexto, 200, new XElement(Tempuri + (Metodo + "Response"), new XElement(Tempuri + (Metodo + "Result"),
                    Resultado is byte[] Bytes ? Convert.ToBase64String(Bytes) : Resultado)));
            }
            catch (Exception ex)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + Metodo + " falla: " + ex.Message);
                Responder(Contexto, 500, new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)));
            }
        }

        static void Responder(HttpListenerContext Contexto, int Estado, XElement Contenido)
        {
            byte[] Respuesta = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", Contenido)).ToString(SaveOptions.DisableFormatting));
            Contexto.Response.StatusCode = Estado;
            Contexto.Response.ContentType = "text/xml; charset=utf-8";
            Contexto.Response.OutputStream.Write(Respuesta, 0, Respuesta.Length);
            Contexto.Response.Close();
        }

        /// <summary>GET /imagenes/&lt;empresa&gt;/&lt;archivo&gt;: el archivo de la carpeta imagenes del servidor.</summary>
        static void Archivo(HttpListenerContext Contexto)
        {
            string[] Partes = Contexto.Request.Url.AbsolutePath.Trim('/').Split('/');
            string Ruta = Partes.Length == 3 && Partes[0] == "imagenes" && Partes.All(p => p != ".." && p.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                ? Path.Combine(Carpeta, "imagenes", Partes[1], Partes[2]) : "";
            if (Ruta != "" && File.Exists(Ruta))
            {
                byte[] Datos = File.ReadAllBytes(Ruta);
                Contexto.Response.OutputStream.Write(Datos, 0, Datos.Length);
            }
            else
                Contexto.Response.StatusCode = 404;
            Contexto.Response.Close();
        }
    }
}
