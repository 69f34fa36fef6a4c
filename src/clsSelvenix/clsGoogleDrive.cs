using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using System.Linq;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Archivos de la cuenta de Google Drive.
    /// </summary>
    public class clsGoogleDrive
    {
        /// <summary>Los nombres de los archivos de Drive, uno por renglón.</summary>
        public void Main(out string ListaArchivos)
        {
            FilesResource.ListRequest Solicitud = new DriveService().Files.List();
            Solicitud.PageSize = 100;
            Solicitud.Fields = "files(id, name)";
            FileList Archivos = Solicitud.Execute();
            ListaArchivos = Archivos.Files.Count == 0 ? "No hay archivos en Google Drive."
                : string.Join("\r\n", Archivos.Files.Select(a => a.Name));
        }
    }
}
