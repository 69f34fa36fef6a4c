/*
 * Reads and renames the tax rows of a sales document, keyed by FolioDocumento. A query error is
 * logged and the table is returned anyway; a rename returns true only when RegistroModificado
 * reports an empty message.
 */
using PelviVan.clsSelvenix;
using System.Data;

namespace PelviVan.models
{
    class ImpuestosVentaModel
    {
        private clsAccesoDatos ad;
        const string tabla = "ImpuestosVenta";
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ImpuestosVentaModel()
        {
            ad = new clsAccesoDatos();
        }
        public DataTable ObtenerImpuestos(string folioDocumento)
        {
            string error = "";
            string consulta = string.Format("SELECT * FROM [Tabla]{0} WHERE FolioDocumento = '{1}'", tabla, folioDocumento?.Replace("'", "''"));
            DataTable dt = ad.RegistroConsultado(out error, consulta);
            if (error != "") logger.Error("{0} Error obteniendo los registro a sincronizar Documento {1}", error, tabla);

            return dt;
        }

        public bool actualizarImpuestos(string oldFolio, string newFolio)
        {
            // Every tax row of the old folio moves to the new one; for example, rows with
            // FolioDocumento "TMP3" get "V-88".
            string sql = "UPDATE [Tabla]ImpuestosVenta SET FolioDocumento='" + newFolio?.Replace("'", "''") + "' WHERE FolioDocumento='" + oldFolio?.Replace("'", "''") + "'";
            string resultado = ad.RegistroModificado(sql,"","");

            if (resultado == "") { return true; }
            else
            {
                logger.Error("Error actualizando el Folio, Impuestos {0} FolioDocumentoNuevo {1}", oldFolio, newFolio);
                return false;
            }
        }
    }
}
