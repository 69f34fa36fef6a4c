/*
 * Lists outgoing documents in DocumentoSalida that still carry TMP folios, and renames a
 * document's folio. getUpdateData first resets the Capturando state on TMP documents and then
 * selects the TMP documents that are neither EnEspera nor Cancelada, oldest first.
 */
using System.Data;
using NLog;

namespace PelviVan.models
{
    class DocumentoSalidaModel
    {
        const string tabla = "DocumentoSalida";

        clsSelvenix.clsAccesoDatos ad;
        private string error = "";
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public DocumentoSalidaModel()
        {
            ad = new clsSelvenix.clsAccesoDatos();
        }

        /// <summary>
        /// Order matters here. The reset runs first, so documents left in Capturando get an empty
        /// Estado and are then included by the select, which excludes only EnEspera and Cancelada.
        /// </summary>
        public DataTable getUpdateData(string date)
        {
            // Se limpia los registros en estado de captura
            string error;
            // The reset matches folios that start with TMP, while the select matches TMP anywhere,
            // so a folio like "A-TMP1" is listed but not reset.
            string consulta = "UPDATE [Tabla]documentosalida SET Estado = '' WHERE Folio LIKE'TMP%' AND Estado = 'Capturando'";
            ad.RegistroModificado(consulta);
            consulta = "SELECT * FROM [Tabla]documentosalida WHERE Folio LIKE'%TMP%' AND (Estado <> 'EnEspera' AND Estado <> 'Cancelada') ORDER BY FechaCreacion ASC";
            DataTable resultado = ad.RegistroConsultado(out error, consulta);
            if (error != "") logger.Error(error, "Error obteniendo los registro a sincronizar Documento {0}", tabla);
            return resultado;
        }

        /// <summary>
        /// Sets both Folio and FolioSalidaEntrada of the matched document to the new folio. Returns
        /// true only when no error string comes back, and logs both folios otherwise.
        /// </summary>
        public bool actualizarDocumentoFolio(string oldFolio, string newFolio)
        {
            string query = "UPDATE [Tabla]DocumentoSalida SET Folio=@p0, FolioSalidaEntrada=@p0 WHERE Folio=@p1";
            string error = ad.RegistroModificado(query, "", "", newFolio, oldFolio);
            if (error == "")
                return true;
            else
            {
                logger.Error("Error actualizando el Folio, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return false;
            }
        }
    }
}
