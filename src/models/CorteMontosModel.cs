/*
 * Reads and renames the amount rows of a cash box cut in CorteMontos, and clears records with
 * final folios from the local sale, tax, payment and cut tables. Amount rows are tied to a cut
 * through FolioCorte, the same column that CorteCajaModel.actualizarFolio renames.
 */
using System.Data;
using System.Windows;
using NLog;

namespace PelviVan.models
{
    class CorteMontosModel
    {
        #region CONSTANTES
        const string tabla = "CorteMontos";
        #endregion

        #region VARIABLES       
        clsSelvenix.clsAccesoDatos ad;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructor
        public CorteMontosModel()
        {            
            ad = new clsSelvenix.clsAccesoDatos();
        }
        #endregion

        #region Corte Monto
        
        /// <summary>
        /// folioDocumento is matched against FolioCorte. On error the message is logged with the
        /// table name, and the result is still returned.
        /// </summary>
        public DataTable obtenerCorteMonto(string folioDocumento)
        {
            string error = "";
            string sql = string.Format("SELECT * FROM [Tabla]{0} WHERE FolioCorte = @p0", tabla);
            DataTable resultado = ad.RegistroConsultado(out error, sql, folioDocumento);
            if (error != "") logger.Error(error, "Error obteniendo los registro a sincronizar Documento {0}", tabla);
            return resultado;
        }

        /// <summary>
        /// Returns true when the update reports no error; nothing is logged on failure.
        /// </summary>
        public bool actualizarCorteMontos(string oldFolio, string newFolio)
        {
            string query = "UPDATE [Tabla]CorteMontos SET FolioCorte = @p0 WHERE FolioCorte = @p1";
            string error = ad.RegistroModificado(query, "", "", newFolio, oldFolio);

            if (error == "")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Removes only rows whose folios lack TMP, leaving anything containing TMP in place. The
        /// returned strings of all seven statements are ignored, so each runs whether or not the
        /// previous one failed.
        /// </summary>
        public void BorrarDatos()
        {
            //borra ventas
            string consulta = "DELETE FROM [Tabla]documentoventa WHERE Saldo = 0 AND Folio NOT LIKE '%TMP%'";
            // Because of the Saldo = 0 condition, sales without TMP that still carry a balance
            // remain, while their detail and tax lines below are deleted anyway.
            ad.RegistroModificado(consulta);
            //borra desgloseventa
            consulta = "DELETE FROM [Tabla]desgloseventa WHERE FolioDocumento NOT LIKE '%TMP%'";
            ad.RegistroModificado(consulta);
            //borra impuestoventa
            consulta = "DELETE FROM [Tabla]impuestosventa WHERE FolioDocumento NOT LIKE '%TMP%'";
            ad.RegistroModificado(consulta);            
            //borra cobros
            consulta = "DELETE FROM [Tabla]cobros WHERE Folio NOT LIKE '%TMP%' AND FolioVentaCompra NOT LIKE '%TMP%' AND FolioCaja NOT LIKE '%TMP%'";
            // A cobro, and likewise a pago below, is kept if any of its three folios still
            // contains TMP.
            ad.RegistroModificado(consulta);
            //borra pagos
            consulta = "DELETE FROM [Tabla]pagos WHERE Folio NOT LIKE '%TMP%' AND FolioVentaCompra NOT LIKE '%TMP%' AND FolioCaja NOT LIKE '%TMP%'";
            ad.RegistroModificado(consulta);
            //borra cortecaja
            consulta = "DELETE FROM [Tabla]cortecaja WHERE Folio NOT LIKE '%TMP%' ";
            ad.RegistroModificado(consulta);
            //borra Cortemontos
            consulta = "DELETE FROM [Tabla]cortemontos WHERE FolioCorte NOT LIKE '%TMP%'";
            ad.RegistroModificado(consulta);
        }

        #endregion

    }
}
