/*
 * Data access for sales documents: lists those waiting to be uploaded, renames a document's folio
 * after upload and reads a document's balance. Failures are logged through NLog and returned as
 * false or 0 instead of being thrown.
 */
using PelviVan.clsSelvenix;
using System;
using System.Data;

namespace PelviVan.models
{
    class DocumentoVentaModel
    {
        private clsAccesoDatos ad;
        private string error = "";
        public DocumentoVentaModel()
        {
            ad = new clsAccesoDatos();
        }
        const string tabla = "DocumentoVenta";
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public DataTable getUpdateData(string date)
        {
            string error = "";
            // Pending documents are those whose folio contains TMP and whose state is not
            // EnEspera, Cancelada or Capturando, oldest first.
            string consulta = "SELECT * FROM [Tabla]documentoventa WHERE Folio LIKE" +
                "'%TMP%' AND (Estado <> 'EnEspera' AND Estado <> 'Cancelada' AND Estado <> 'Capturando') ORDER BY FechaCreacion ASC";

            DataTable dt = ad.RegistroConsultado(out error, consulta);
            if (error != "") logger.Error("{0} Error obteniendo los registro a sincronizar Documento {1}", error, tabla);
            return dt;
        }

        public bool actualizarDocumentoFolio(string oldFolio, string newFolio)
        {
            // Folio and FolioVentaCompra both take the new folio, with quotes doubled in every
            // value.
            string sql = "UPDATE [Tabla]DocumentoVenta SET Folio='" + newFolio?.Replace("'", "''") + "', FolioVentaCompra='" + newFolio?.Replace("'", "''") + "' WHERE Folio='" + oldFolio?.Replace("'", "''") + "'";
            string resultado = ad.RegistroModificado(sql,"","");
            
            // An empty message from RegistroModificado counts as success.
            if (resultado == "") { return true; }
            else
            {
                logger.Error("Error actualizando el Folio, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return false;
            }
        }

        public double obtenerSaldo(string folio)
        {
            string consulta = string.Format("SELECT Saldo FROM [Tabla]{0} WHERE Folio = '{1}'", tabla, folio?.Replace("'", "''"));

            DataTable resultado = ad.RegistroConsultado(out error, consulta);
            // A folio with no row returns 0, the same value as a real zero balance, and the miss
            // is logged.
            if (resultado.Rows.Count > 0)
            {
                return Convert.ToDouble(resultado.Rows[0]["Saldo"]);
            } else
            {
                logger.Error("Error obteniendo el saldo Folio documentoVenta {0}", folio);
                return 0;
            }
        }
    }
}
