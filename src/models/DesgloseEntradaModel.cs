/*
 * Reads and rewrites rows of the DesgloseEntrada table that are keyed by FolioDocumento, through
 * an access object created with each instance. Both methods build their SQL text inline, treat a
 * null folio as empty and double its single quotes. Both log the error text the access object
 * reports.
 */
using System;
using NLog;
using PelviVan.clsSelvenix;
using System.Windows;
using System.Data;

namespace PelviVan.models
{
    class DesgloseEntradaModel
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private const string tabla = "DesgloseEntrada";
        private clsAccesoDatos ad;

        public DesgloseEntradaModel()
        {
            ad = new clsAccesoDatos();
        }

        public DataTable obtenerDesglose(string folioDocumento)
        {
            // Doubling quotes keeps a folio such as A'1 inside the literal as 'A''1'; a null folio
            // becomes '' and so matches only rows whose folio is empty.
            string sql = String.Format("SELECT * FROM [Tabla]{0} WHERE FolioDocumento = '{1}'", tabla, (folioDocumento ?? "").Replace("'", "''"));
            string error = "";
            // The table is returned to the caller even when error is non-empty; the failure only
            // reaches the log.
            DataTable dtbRegistros = ad.RegistroConsultado(out error, sql);
            if (error != "") logger.Error(error, "Error obteniendo los registro a sincronizar Documento {0}", tabla);
            return dtbRegistros;
        }
        /// <summary>
        /// Moves every row of oldFolio to newFolio in one statement. It returns true when
        /// RegistroModificado reports empty error text; otherwise it logs both folios and returns
        /// false.
        /// </summary>
        public bool actualizarDesgloseEntrada(string oldFolio, string newFolio)
        {
            string sql = "UPDATE [Tabla]" +
                        "DesgloseEntrada SET FolioDocumento='" + (newFolio ?? "").Replace("'", "''") + "' WHERE FolioDocumento='" + (oldFolio ?? "").Replace("'", "''") + "'";

            string error = ad.RegistroModificado(sql);

            if (error == "")
            {
                return true;
            }
            else
            {
                logger.Error("Error actualizando el Folio, FolioDocumentoViejo {0} FolioDocumentoNuevo {1}", oldFolio, newFolio);
                return false;
            }
        }
    }
}
