/*
 * Uploads locally stored charges (cobros) and payments (pagos) and rewrites their local folios
 * with the ones the server returns. All rows of each folio are read, wrapped in a DataSet with a
 * named table, written as XML and encoded with serializarBase64. They are then sent through
 * SubirDatos with action "cobros" or "pagos", and the decoded reply is the server folio. Failures
 * are collected into one error string. An exception outside the per-upload try ends the run early
 * and appends its message.
 */
using NLog;
using PelviVan.models;
using System;
using System.Data;
using System.IO;

namespace PelviVan.controllers
{
    class SyncCobros : SyncDocuments
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        CobroModel cobroModel;
        public SyncCobros()
        {
            cobroModel = new CobroModel();
        }

        /// <summary>
        /// The folios come from CobroModel.ConsultarCobros, and each one is sent on its own, so a
        /// rejected folio does not stop the others.
        /// </summary>
        public string init()
        {
            clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
            CobroModel cobro = new CobroModel();
            DataTable cobros = new DataTable();
            string Error = "";
            try
            {
                cobros = cobro.ConsultarCobros();
                for (int i = 0; i < cobros.Rows.Count; i++)
                {
                    // Every row and column with this folio is read here, so the upload carries the
                    // whole charge.
                    DataTable tblCobros = ad.RegistroConsultado(out _, "SELECT * FROM [Tabla]cobros WHERE Folio='" + cobros.Rows[i]["Folio"].ToString().Replace("'", "''") + "'");
                    DataSet dataCobros = new DataSet();
                    dataCobros.Tables.Add(tblCobros);
                    dataCobros.Tables[0].TableName = "cobros";

                    StringWriter swCobros = new StringWriter();
                    dataCobros.WriteXml(swCobros);
                    string serializedDataCobros = swCobros.ToString();
                    serializedDataCobros = serializarBase64(serializedDataCobros);
                    string folioCobro = cobros.Rows[i]["Folio"].ToString();
                    string accion = "cobros";
                    string folio = "";
                    string xmlData = "";
                    try
                    {
                        xmlData = ad.wsDescargaXml(out _, "SubirDatos", "",
                        App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, accion, "", serializedDataCobros);

                        folio = deserializarBase64(xmlData);
                    }
                    catch
                    {
                        string datosVerificados = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializedDataCobros, app);
                        folio = "Error al sincronizar cobros, intente de nuevo " + datosVerificados;
                        App.SessionCargandoDatos = "";
                    }

                    // An empty reply is turned into an error so it is never stored as a folio.
                    if (folio == "") folio = "Error: No se pudo guardar el cobro o no se pudo obtener el Folio";
                    // On success both the charge folio and its group folio are moved to the
                    // server's folio.
                    if (!folio.Contains("Error") && !folio.Contains("error"))
                    {
                        cobroModel.actualizarFolio(folioCobro, folio);
                        cobroModel.actualizarFolioGrupo(folioCobro, folio);
                    }
                    else if (folio.Contains("cobro ya existe"))
                    {
                        ad.RegistroModificado("DELETE FROM [Tabla]cobros WHERE Folio = '" + folioCobro.Replace("'", "''") + "'", "", "");
                    }
                    else Error += folio;
                }
            }
            catch (Exception ex)
            {
                Error += ex.Message;
            }

            return Error;
        }

        /// <summary>
        /// Uploads once each folio of the pagos whose folio contains "TMP" and are not "Cancelado".
        /// A folio is picked up again until it no longer contains "TMP".
        /// </summary>
        public string SubirPagos()
        {
            clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
            DataTable cobros = new DataTable();
            string Error = "";
            try
            {
                string buscar = "SELECT DISTINCT Folio FROM [Tabla]pagos WHERE Folio LIKE '%TMP%'"+" AND Estado <> 'Cancelado'";
                // The query's own error text goes into Error through the out parameter, so a
                // failed lookup starts the returned text.
                cobros = ad.RegistroConsultado(out Error, buscar);
                for (int i = 0; i < cobros.Rows.Count; i++)
                {
                    DataTable tblPagos = ad.RegistroConsultado(out _, "SELECT * FROM [Tabla]pagos WHERE Folio='" + cobros.Rows[i]["Folio"].ToString().Replace("'", "''") + "'");
                    DataSet dataCobros = new DataSet();
                    dataCobros.Tables.Add(tblPagos);
                    dataCobros.Tables[0].TableName = "pagos";

                    StringWriter swCobros = new StringWriter();
                    dataCobros.WriteXml(swCobros);
                    string serializedDataPagos = swCobros.ToString();
                    serializedDataPagos = serializarBase64(serializedDataPagos);
                    string folioPago = cobros.Rows[i]["Folio"].ToString();
                    string accion = "pagos";
                    string folio = "";
                    string xmlData = "";

                    try
                    {
                        xmlData = ad.wsDescargaXml(out _, "SubirDatos", "",
                        App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, accion, "", serializedDataPagos);
                        folio = deserializarBase64(xmlData);
                    }
                    catch
                    {
                        string datosVerificados = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializedDataPagos, app);
                        folio = "Error al sincronizar pagos, intente de nuevo " + datosVerificados;
                        App.SessionCargandoDatos = "";
                    }

                    // The reply rules match init, except that a rejected pago is only reported;
                    // there is no "already exists" branch.
                    if (folio == "") folio = "Error: No se pudo guardar el pago o no se pudo obtener el Folio";
                    if (!folio.Contains("Error") && !folio.Contains("error"))
                    {
                        // Only the pago folio is replaced; pagos have no group folio to update.
                        cobroModel.ActualizarFolioPago(folioPago, folio);
                    }
                    else Error += folio;
                }
            }
            catch (Exception ex)
            {
                Error += ex.Message;
            }

            return Error;
        }

        

    }
}
