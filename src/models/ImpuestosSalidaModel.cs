/*
 * Reads and renames the tax rows of an outgoing document in ImpuestosSalida, which are linked to
 * their document through FolioDocumento.
 */
using System.Data;
using NLog;

namespace PelviVan.models
{
    class ImpuestosSalidaModel
    {
        const string tabla = "ImpuestosSalida";
        clsSelvenix.clsAccesoDatos ad;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ImpuestosSalidaModel()
        {
            ad = new clsSelvenix.clsAccesoDatos();
        }

        /// <summary>
        /// Returns every tax row of the document. A failed query is logged with the table name, and
        /// whatever the call produced is still returned.
        /// </summary>
        public DataTable ObtenerImpuestos(string folioDocumento)
        {

            string consulta = string.Format("SELECT * FROM [Tabla]{0} WHERE FolioDocumento = @p0", tabla);
            string error = "";
            DataTable Tabla = ad.RegistroConsultado(out error, consulta, folioDocumento);
            if (error != "") logger.Error(error, "Error obteniendo los registro a sincronizar Documento {0}", tabla);

            return Tabla;
        }

        /// <summary>
        /// Moves every tax row from oldFolio to newFolio in one statement. A failure is logged with
        /// both folios and returns false.
        /// </summary>
        public bool actualizarImpuestos(string oldFolio, string newFolio)
        {
            string query = "UPDATE [Tabla]ImpuestosSalida SET FolioDocumento=@p0 WHERE FolioDocumento=@p1";
            string error = ad.RegistroModificado(query, "", "", newFolio, oldFolio);
            // if error return false 
            if (error == "")
                return true;
            else
            {
                logger.Error("Error actualizando el Folio, Impuestos {0} FolioDocumentoNuevo {1}", oldFolio, newFolio);
                return false;
            }
        }
    }
}
