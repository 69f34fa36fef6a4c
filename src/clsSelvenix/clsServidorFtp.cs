/*
 * Moves files between this machine and remote servers. EnviarArchivoFTP uploads a local file to
 * the revisionbd folder of the FTP server set in the application settings. DescargarArchivo
 * downloads one FTP file using credentials passed in by the caller, and DescargaArchivoWeb fetches
 * a file with WebClient. The methods keep no state between calls, so they can be called
 * independently and in any order.
 */
using System.IO;
using System.Net;

namespace PelviVan.clsSelvenix
{
    internal class clsServidorFtp
    {
        /// <summary>
        /// Reports failure through Error rather than by throwing: an empty string means the upload
        /// finished, otherwise Error holds the WebException message. Only WebException is caught,
        /// so a missing local file makes File.OpenRead throw to the caller. RutaLocal and
        /// NombreArchivo are joined with no separator, so RutaLocal must end with one. For example,
        /// C:\tmp\ plus a.bak reads C:\tmp\a.bak and sends it to /revisionbd/a.bak.
        /// </summary>
        public void EnviarArchivoFTP(out string Error, string RutaLocal, string NombreArchivo)
        {
            Error = "";
            try
            {
                //Creamos la petición con el servidor FTP
                FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create("ftp://" + Properties.Settings.Default.ServidorFTP + "/revisionbd/" + NombreArchivo);
                //Indicamos el tipo de metodo que queremos utilizar, En este caso Stor = subir archvo
                ftpWebRequest.Method = "STOR";
                //Indicamos nuestros credenciales para accesar al servidor FTP
                ftpWebRequest.Credentials = new NetworkCredential(Properties.Settings.Default.UsuarioFTP, Properties.Settings.Default.ContrasenaFTP);
                //Indicamos el canal de datos para por donde se transferiran los archivos hacia el servidor FTP
                ftpWebRequest.UsePassive = true;
                //indicamos el tipo de transferencia que deseas hacer
                ftpWebRequest.UseBinary = true;
                //Le decimos al servidor dejar su conexion abierta
                ftpWebRequest.KeepAlive = true;
                //Indicamos el tamaño del buffer ó almacen de memoria donde se guardaran los datos mientras son transmitidos hacia el servidor FTP
                int buffLength = 8192;
                //Abrimos el archivo a transferir [OpenRead = Lectura]
                using (FileStream fs = File.OpenRead(RutaLocal + NombreArchivo))
                {
                    //El tamaño del archvo en bytes sera la longitud de nuestro contenido
                    ftpWebRequest.ContentLength = fs.Length;
                    // Request properties can no longer change once the request stream is open, so
                    // ContentLength is copied from the file length before this call.
                    using (Stream strm = ftpWebRequest.GetRequestStream())
                    {
                        //Creamos un buffer temporal que sera el puente medio entre el archivo a enviar y el servidor.
                        byte[] buff = new byte[buffLength];
                        //Cantidad de bytes leidos en cada vuelta, que son los que se envian
                        int contentLen;
                        //Mientras se lean bytes del archivo, se escriben en la petición
                        while ((contentLen = fs.Read(buff, 0, buffLength)) != 0)
                            strm.Write(buff, 0, contentLen);
                        //Cerramos el stream.
                        strm.Close();
                    }
                    //Por ultimo cerramos el archivo que le estabamos enviando
                    fs.Close();
                }
            }
            catch (WebException WebEx)
            {
                Error = WebEx.Message;
            }
        }


        /// <summary>
        /// Nothing is caught here: login failures, a missing remote file and local write errors all
        /// reach the caller. strFileNameFTP follows the server name directly, so it may include
        /// folders, as in revisionbd/a.bak.
        /// </summary>
        public void DescargarArchivo(string strServer, string strUser, string strPassword, string strFileNameFTP, string strFileNameLocal)
        {
            FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/{1}", strServer, strFileNameFTP));

            ftpRequest.Credentials = new NetworkCredential(strUser, strPassword);

            ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
            //El tipo de transferencia
            ftpRequest.UsePassive = true;
            ftpRequest.UseBinary = true;
            ftpRequest.KeepAlive = false;
            //El tamaño del buffer
            int intBuffer = 2048;
            // The local file is created or truncated before the server is contacted, so if
            // GetResponse fails an empty file is left at strFileNameLocal.
            using (FileStream ostrm = new FileStream(strFileNameLocal, FileMode.Create))
            {
                using (Stream strm = ((FtpWebResponse)ftpRequest.GetResponse()).GetResponseStream())
                {
                    //Bytes buffer
                    byte[] buff = new byte[intBuffer];
                    int contentLen;
                    //Leemos y escribimos el archivo
                    while ((contentLen = strm.Read(buff, 0, intBuffer)) != 0)
                        ostrm.Write(buff, 0, contentLen);
                    //Limpiamos y cerramos
                    strm.Close();
                }
                ostrm.Flush();
                ostrm.Close();
            }
        }

        /// <summary>
        /// Url and NombreArchivo are joined as they stand, so Url needs a trailing slash, and the
        /// same name is appended to RutaGuardar for the target. Any download error comes straight
        /// out of DownloadFile.
        /// </summary>
        public void DescargaArchivoWeb(string Url, string NombreArchivo, string RutaGuardar)
        {
            WebClient myWebClient = new WebClient();
            string dir = Url + NombreArchivo;
            string file = RutaGuardar + NombreArchivo;
            myWebClient.DownloadFile(dir, file);
        }
    }
}
