/*
 * Maintains the Cobros table by numbering new folios, recomputing group totals, renaming folio
 * references in Cobros and pagos, and listing cobros by the state of their sale documents. Most
 * queries select rows by whether the cobro folio, the sale folio and the cash box folio contain
 * "TMP". Each rename method touches one column and reports success as a bool, so a caller renaming
 * a folio everywhere runs several of them and checks each result.
 */
using System;
using System.Linq;
using System.Data;
using NLog;

namespace PelviVan.models
{
    class CobroModel
    {

        #region CONSTANTES
        const string tabla = "Cobros";
        /// <summary>
        /// Used only inside MAX() by folioConsecutivo.
        /// </summary>
        const string camposSeleccionados = "Folio";
        #endregion

        #region VARIABLES
        string error;
        clsSelvenix.clsAccesoDatos ad;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        
        #endregion

        #region Constructor
        public CobroModel()
        {
            ad = new clsSelvenix.clsAccesoDatos();            
        }
        #endregion

        /// <summary>
        /// Takes MAX(Folio), keeps only its digits, prepends "0" so a folio with no digits parses
        /// as 0, and adds 1. For example, "TMP41" gives "041", then 41 + 1 = "42", and an empty
        /// table, whose MAX is NULL, gives "1".
        /// </summary>
        public string folioConsecutivo()
        {
            string consulta = string.Format("SELECT MAX({0}) FROM [Tabla]{1}", camposSeleccionados, tabla);
            DataTable cantidadRegistros = ad.RegistroConsultado(out error, consulta);
            if (cantidadRegistros.Rows[0][0] == DBNull.Value)
            {              
                return "1";
            }
            else return (long.Parse("0" + new string(cantidadRegistros.Rows[0][0].ToString().Where(char.IsDigit).ToArray())) + 1).ToString();
        }

        public bool actualizarAbonoTotalGrupo(String folio)
        {
            string query = string.Format("UPDATE [Tabla]{0} SET abonoTotalGrupo = (SELECT SUM(abonoTotal) FROM [Tabla]{0} WHERE FolioGrupo = @p0) WHERE FolioGrupo = @p0", tabla);
            string error = ad.RegistroModificado(query, "", "", folio);            
            if (error == "")
                return true;
            else
            {
                logger.Error("Error actualizando el abono total grupo Folio {0}", folio);
                return false;
            }
        }

        /// <summary>
        /// Renames only the cobro's own Folio; FolioGrupo and FolioVentaCompra references are
        /// renamed by the separate methods below.
        /// </summary>
        public bool actualizarFolio(string oldFolio, string newFolio)
        {
            string query = "UPDATE [Tabla]Cobros SET Folio=@p0 WHERE Folio=@p1";
            string error = ad.RegistroModificado(query, "", "", newFolio, oldFolio);
            if (error == "")
                return true;
            else
            {                
                logger.Error("Error actualizando el Folio del Cobro, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return false;
            }
        }

        /// <summary>
        /// Works on the pagos table, and sets both Folio and FolioGrupo of the matched pago to the
        /// new folio.
        /// </summary>
        public bool ActualizarFolioPago(string oldFolio, string newFolio)
        {
            string query = "UPDATE [Tabla]pagos SET Folio=@p0, FolioGrupo=@p0 WHERE Folio=@p1";
            string error = ad.RegistroModificado(query, "", "", newFolio, oldFolio);
            if (error == "")
                return true;
            else
            {
                logger.Error("Error actualizando el Folio del Pago, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return false;
            }
        }

        /// <summary>
        /// Repoints every cobro that referenced the old sale or purchase folio; unlike the other
        /// rename methods, it logs nothing on failure.
        /// </summary>
        public bool ActualizarFolioVentaCompra(string oldFolio, string newFolio)
        {
            string query = "UPDATE [Tabla]Cobros SET FolioVentaCompra=@p0 WHERE FolioVentaCompra=@p1";
            string error = ad.RegistroModificado(query, "", "", newFolio, oldFolio);
            if (error == "")
                return true;
            else
                return false;
        }
        public bool actualizarFolioGrupo(string oldFolio, string newFolio)
        {
            string query = "UPDATE [Tabla]Cobros SET FolioGrupo = @p0 WHERE FolioGrupo = @p1";
            string error = ad.RegistroModificado(query, "", "", newFolio, oldFolio);
            if (error == "")
                return true;
            else
            {
                logger.Error("Error actualizando el FolioGRupo  del Cobro, folioViejo {0} Folionuevo {1}", oldFolio, newFolio);
                return false;
            }
        }

        /// <summary>
        /// Selects TMP cobros whose sale is also TMP but whose sale's FolioCaja is not. The inner
        /// join to desgloseventa keeps only sales with detail lines, and since there is no GROUP
        /// BY, a cobro repeats once per detail line.
        /// </summary>
        public DataTable obtenerCobros()
        {
            string error = "";
            string consulta = "SELECT c.* FROM [Tabla]Cobros c INNER JOIN [Tabla]documentoventa v ON c.FolioVentaCompra=v.Folio INNER JOIN [Tabla]desgloseventa d ON v.Folio=d.FolioDocumento WHERE c.Folio LIKE '%TMP%' AND v.Folio LIKE '%TMP%' AND v.FolioCaja NOT LIKE '%TMP%' ";
            DataTable resultado = ad.RegistroConsultado(out error, consulta);
            if (error != "")
                logger.Error(error, "Error obteniendo los cobros");

            return resultado;
        }

        /// <summary>
        /// Selects TMP cobros whose sale already has a folio without TMP and has no desgloseventa
        /// rows, via the LEFT JOIN and d.Id IS NULL. GROUP BY returns one row per cobro folio.
        /// </summary>
        public DataTable obtenerCobranza()
        {
            string error = "";
            string consulta = "SELECT c.* FROM [Tabla]Cobros c INNER JOIN [Tabla]documentoventa v ON c.FolioVentaCompra=v.Folio LEFT JOIN [Tabla]desgloseventa d ON v.Folio=d.FolioDocumento WHERE c.Folio LIKE '%TMP%' AND v.Folio NOT LIKE '%TMP%' AND d.Id IS NULL GROUP BY c.Folio";

            DataTable resultado = ad.RegistroConsultado(out error, consulta);
            if (error != "")
                logger.Error(error, "Error obteniendo el listado de cobranza");

            return resultado;
        }

        /// <summary>
        /// Same as obtenerCobranza, but requires the sale to have at least one desgloseventa row.
        /// </summary>
        public DataTable obtenerCobrosSubidos()
        {
            string error = "";
            string consulta = "SELECT c.* FROM [Tabla]Cobros c INNER JOIN [Tabla]documentoventa v ON c.FolioVentaCompra=v.Folio INNER JOIN [Tabla]desgloseventa d ON v.Folio=d.FolioDocumento WHERE c.Folio LIKE '%TMP%' AND v.Folio NOT LIKE '%TMP%' AND d.Id IS NOT NULL GROUP BY c.Folio";

            DataTable resultado = ad.RegistroConsultado(out error, consulta);
            if (error != "")
                logger.Error(error, "Error obteniendo el listado de cobros subidos");

            return resultado;
        }
        #region CobrosDB

        /// <summary>
        /// First stamps the session's cash box folio onto cobros still holding a TMP FolioCaja.
        /// This happens only when the session folio is non-empty and has no TMP, and any exception
        /// in that step is swallowed. It then returns TMP cobros whose sale and cash box folios
        /// have no TMP. If the query throws, the empty table created here is returned.
        /// </summary>
        public DataTable ConsultarCobros()
        {
            DataTable Cobro = new DataTable();
            try
            {
                if (!(App.SessionFolioCaja.Contains("TMP")) && App.SessionFolioCaja != "")
                    ad.RegistroModificado("UPDATE [Tabla]cobros SET FolioCaja='" + App.SessionFolioCaja + "' WHERE FolioCaja LIKE '%TMP%'");
            }
            catch { }
            string consulta = "SELECT * FROM [Tabla]cobros WHERE Folio LIKE '%TMP%' AND FolioVentaCompra NOT LIKE '%TMP%' AND FolioCaja NOT LIKE '%TMP%'";
            string getError = "";
            try
            {
                Cobro = ad.RegistroConsultado(out getError, consulta);
            }
            catch (Exception ex)
            {
                getError = ex.Message;
            }
            return Cobro;
        }

        /// <summary>
        /// Refreshes FolioVentaCompra on each row in place by reading it back from cobros by that
        /// row's Folio. It issues one query per row and returns the same table instance.
        /// </summary>
        public DataTable ActualizarConsulta(DataTable Tabla)
        {
            for (int i = 0; i < Tabla.Rows.Count; i++)
                Tabla.Rows[i]["FolioVentaCompra"] = ad.DatoTablas("SELECT FolioVentaCompra FROM [Tabla]cobros WHERE Folio='" + Tabla.Rows[i]["Folio"].ToString() + "'", "");

            return Tabla;
        }
        #endregion
    }
}
