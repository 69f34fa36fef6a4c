/*
 * Uploads closed tills together with their amount breakdown. For each till that
 * obtenerCajasCerradas returns for syncTime, the cortecaja row and its cortemontos rows are packed
 * into one DataSet. The DataSet is written as XML, encoded with serializarBase64 and sent with
 * action "cerrarcorte", and a reply accepted as a folio is stored through actualizarCorteMontos.
 * init also counts accepted uploads and clears local data when every till went up and none remains
 * active. CajasCerradas does the same uploads without that cleanup, and both concatenate the error
 * text of every till.
 */
using NLog;
using PelviVan.models;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace PelviVan.controllers
{
    class SyncCerrarCaja : SyncDocuments
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        CorteCajaModel CajaModel;
        CorteMontosModel CorteModel;
        public SyncCerrarCaja() {
            CajaModel = new CorteCajaModel();
            CorteModel = new CorteMontosModel();
        }
        /// <summary>
        /// Returns the joined error text, or "" when every till closed since syncTime was accepted.
        /// </summary>
        public string init()
        {
            
            clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
            DataTable cajas = CajaModel.obtenerCajasCerradas(syncTime);

            string Error = "";
            string folioCierre = "";
            string folio = "";
            string serializedData = "";
            // Counts accepted uploads; with 3 closed tills and 2 accepted, the local data stays in
            // place.
            int Subidas = 0;
            for (int i = 0; i < cajas.Rows.Count; i++)
            {
                DataTable cortemontos = CorteModel.obtenerCorteMonto(cajas.Rows[i]["Folio"].ToString());
                DataTable cajaData = CajaModel.obtenerCajaFolio(cajas.Rows[i]["Folio"].ToString());

                // A till without cortemontos rows is not sent. It adds an error naming its folio
                // and counts as not uploaded, which also blocks the final cleanup.
                if (cortemontos.Rows.Count > 0)
                {
                    try
                    {
                        DataSet cierreData = new DataSet();
                        // The table names set here become the XML element names, so the server
                        // receives "cortecaja" and "cortemontos".
                        cierreData.Tables.Add(cajaData);
                        cierreData.Tables[0].TableName = "cortecaja";
                        cierreData.Tables.Add(cortemontos);
                        cierreData.Tables[1].TableName = "cortemontos";

                        StringWriter sw = new StringWriter();
                        cierreData.WriteXml(sw);
                        serializedData = sw.ToString();
                        serializedData = serializarBase64(serializedData);
                        folio = cajas.Rows[i]["Folio"].ToString();
                        // This reply is used as returned, without deserializarBase64, unlike the
                        // folio replies for openings and payments.
                        folioCierre = ad.wsDescargaXml(out _, "SubirDatos", "", App.SessionCurrentUser
                            , App.SessionContrasenaUsuario, App.SessionCodigo, "cerrarcorte", "", serializedData);
                        // Only the words "Error" or "error" mark a failure; any other reply, even
                        // an empty one, is stored as the closing folio.
                        if (!folioCierre.Contains("Error") && !folioCierre.Contains("error"))
                        {
                            CorteModel.actualizarCorteMontos(folio, folioCierre);
                            Subidas++;
                        }
                        else Error += folioCierre;

                    }
                    catch
                    {
                        // When the call throws, the text from VerificarDatosSubidaBajada is
                        // appended to Error and the loop moves on to the next till.
                        string datosVerificadosApertura = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializedData, app);
                        Error += datosVerificadosApertura;
                    }


                }
                else
                {
                    Error += "Error: Esta caja no tiene corte montos " + cajas.Rows[i]["Folio"].ToString();
                }



            }
            // Once every closed shift is uploaded, the local data is cleared if no shift is still
            // active.
            if (Subidas > 0 && Subidas == cajas.Rows.Count && !CajaModel.CajasActivas()) CorteModel.BorrarDatos();
            return Error;
        }

        /// <summary>
        /// Performs the same per-till upload as init for tills closed since syncTime. It neither
        /// counts successes nor clears local data, and it returns the joined errors.
        /// </summary>
        public string CajasCerradas()
        {

            clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
            DataTable cajas = CajaModel.obtenerCajasCerradas(syncTime);

            string Error = "";
            string folioCierre = "";
            string folio = "";
            string serializedData = "";
            for (int i = 0; i < cajas.Rows.Count; i++)
            {
                DataTable cortemontos = CorteModel.obtenerCorteMonto(cajas.Rows[i]["Folio"].ToString());
                DataTable cajaData = CajaModel.obtenerCajaFolio(cajas.Rows[i]["Folio"].ToString());

                if (cortemontos.Rows.Count > 0)
                {
                    try
                    {
                        DataSet cierreData = new DataSet();
                        cierreData.Tables.Add(cajaData);
                        cierreData.Tables[0].TableName = "cortecaja";
                        cierreData.Tables.Add(cortemontos);
                        cierreData.Tables[1].TableName = "cortemontos";

                        StringWriter sw = new StringWriter();
                        cierreData.WriteXml(sw);
                        serializedData = sw.ToString();
                        serializedData = serializarBase64(serializedData);
                        folio = cajas.Rows[i]["Folio"].ToString();
                        folioCierre = ad.wsDescargaXml(out _, "SubirDatos", "", App.SessionCurrentUser
                            , App.SessionContrasenaUsuario, App.SessionCodigo, "cerrarcorte", "", serializedData);
                        if (!folioCierre.Contains("Error") && !folioCierre.Contains("error"))
                        {
                            CorteModel.actualizarCorteMontos(folio, folioCierre);
                        }
                        else Error += folioCierre;

                    }
                    catch
                    {
                        string datosVerificadosApertura = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializedData, app);
                        Error += datosVerificadosApertura;
                    }


                }
                else
                {
                    Error += "Error: Esta caja no tiene corte montos " + cajas.Rows[i]["Folio"].ToString();
                }



            }
            return Error;
        }
    }
}
