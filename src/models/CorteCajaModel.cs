/*
 * Reads and maintains cash box cut records in CorteCaja and in the tables that point at a cut by
 * folio. It lists cuts by folio, by TMP marker or by Cerrada state, reports whether any cut is
 * still open, clears local cut data, and renames a cut's folio in every table that refers to it.
 * The constructor switches the calling thread to the es-MX culture before creating its data access
 * object.
 */
using System;
using System.Data;
using System.Threading;
using System.Globalization;
using System.Windows;
using NLog;

namespace PelviVan.models
{
    class CorteCajaModel
    {
        #region CONSTANTES
        const string tabla = "CorteCaja";
        const string camposSeleccionados = "Folio, Estado, SaldoInicial, CajaChica, UsuarioApertura, FechaApertura, SaldoInicial ";
        #endregion

        #region VARIABLES
        clsSelvenix.clsAccesoDatos ad;
        string error = "";
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Constructor
        public CorteCajaModel()
        {
            // This sets the culture for the whole thread, not just this model. Later number and
            // date parsing and formatting on the same thread, such as decimal.Parse, follow es-MX
            // rules.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-MX");            
            ad = new clsSelvenix.clsAccesoDatos();
        }
        #endregion

        /// <summary>
        /// Returns only the columns in camposSeleccionados; obtenerCajaFolio below returns every
        /// column for the same folio.
        /// </summary>
        public DataTable obtenerCaja(string folio)
        {
            string consulta = string.Format("SELECT {0} FROM [Tabla]{1} WHERE Folio = @p0", camposSeleccionados, tabla);
           
            DataTable caja = ad.RegistroConsultado(out error, consulta, folio);
            return caja;
        }

        public DataTable obtenerCajaFolio(String Folio)
        {
            string consulta = "SELECT * FROM [Tabla]cortecaja WHERE Folio = @p0";
            DataTable caja = ad.RegistroConsultado(out error, consulta, Folio);
            return caja;
        }

        /// <summary>
        /// Lists the cuts whose folio contains TMP; the query's error string is kept only in a
        /// local and then discarded.
        /// </summary>
        public DataTable obtenerCajas()
        {
            string error;
            string consulta = "SELECT Folio, Estado, SaldoInicial, CajaChica, UsuarioApertura, FechaApertura, SaldoInicial  FROM [Tabla]CorteCaja WHERE Folio LIKE '%TMP%'";
            return ad.RegistroConsultado(out error, consulta);
        }
        /// <summary>
        /// Returns true when any cut's Estado differs from 'Cerrada', whatever its folio.
        /// </summary>
        public bool CajasActivas()
        {
            bool activa = false;
            string consulta = "SELECT * FROM [Tabla]cortecaja WHERE Estado<>'Cerrada'";
            DataTable Tabla = ad.RegistroConsultado(out error, consulta);
            if (Tabla.Rows.Count > 0) activa = true;
            return activa;
        }

        /// <summary>
        /// App.SessionFolioCaja is placed between quotes in the SQL text, and the Folio column of
        /// the matching cut is requested.
        /// </summary>
        public string obtenerCajaActiva()
        {
            string consulta = "SELECT Folio FROM [Tabla]cortecaja WHERE Folio='" + App.SessionFolioCaja + "'";
            return ad.DatoTablas(consulta, "");
        }

        /// <summary>
        /// Deletes every cut and every amount row, removes cobros whose Folio has no TMP, and
        /// blanks FolioCaja on the cobros that remain. The four statements run in this order, and
        /// their returned strings are ignored.
        /// </summary>
        public void CerrarCaja()
        {
            string consulta = "DELETE FROM [Tabla]cortecaja ";
            ad.RegistroModificado(consulta);
            consulta = "DELETE FROM [Tabla]cortemontos ";
            ad.RegistroModificado(consulta);
            consulta = "DELETE FROM [Tabla]cobros WHERE Folio NOT LIKE '%TMP%'";
            ad.RegistroModificado(consulta);
            consulta = "UPDATE [Tabla]cobros SET FolioCaja=''";
            ad.RegistroModificado(consulta);
        }

        /// <summary>
        /// Returns every cut whose Estado is 'Cerrada'.
        /// </summary>
        public DataTable obtenerCajasCerradas(string date)
        {
            string error;
            string consulta = "SELECT * FROM [Tabla]CorteCaja WHERE Estado='Cerrada'";
            return ad.RegistroConsultado(out error, consulta);
        }

        /// <summary>
        /// Renames the folio in CorteCaja and in every column that references it:
        /// cortemontos.FolioCorte, cobros.FolioCaja and pagos.FolioCaja. All four updates run even
        /// if one fails, and the updates that succeeded stay applied.
        /// </summary>
        public bool actualizarFolio(string oldFolio, string newFolio)
        {
            String fecha = ad.FechaActual();
            string query = "UPDATE [Tabla]CorteCaja SET Folio=@p0 WHERE Folio=@p1";
            // &= keeps correcto false once any step fails; for example, results true, false, true,
            // true give false.
            bool correcto = ad.RegistroModificado(query, "", "", newFolio, oldFolio) == "";
             query = "UPDATE [Tabla]cortemontos SET FolioCorte=@p0 WHERE FolioCorte=@p1";
             correcto &= ad.RegistroModificado(query, "", "", newFolio, oldFolio) == "";
             query = "UPDATE [Tabla]cobros SET FolioCaja=@p0 WHERE FolioCaja=@p1";
             correcto &= ad.RegistroModificado(query, "", "", newFolio, oldFolio) == "";
             query = "UPDATE [Tabla]pagos SET FolioCaja=@p0 WHERE FolioCaja=@p1";
             correcto &= ad.RegistroModificado(query, "", "", newFolio, oldFolio) == "";
            
            if (correcto)
                return true;
            else
            {                
                logger.Error("Error actualizando el Folio, FolioDocumentoViejo {0} FolioDocumentoNuevo {1}", oldFolio, newFolio);
                return false;
            }
        }
    }
}
