/*
 * Uploads locally captured outgoing documents with their detail lines and taxes, and renames their
 * folio in all three tables to the folio the service returns. The flow matches the upload of entry
 * documents: one document at a time, an XML of three named tables encoded in Base64, then the
 * decoded reply read as either a folio or an error. Errors are gathered into the returned string,
 * and an empty string means every document was uploaded.
 */
using PelviVan.clsSelvenix;
using PelviVan.controllers;
using PelviVan.models;
using System;
using System.Collections.Generic;
using System.Data;

namespace PelviVan.controllers
{
    class SyncSalidas : SyncDocuments
    {
        private DocumentoSalidaModel DocSalida;
        private DesgloseSalidaModel DesSalida;
        private ImpuestosSalidaModel ImpSalida;

        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public SyncSalidas()
        {
            DocSalida = new DocumentoSalidaModel();
            DesSalida = new DesgloseSalidaModel();
            ImpSalida = new ImpuestosSalidaModel();
        }

        public string init()
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            DataTable documentos = DocSalida.getUpdateData(syncTime);


            string error = "";
            string errorAccesoDatos = "";
            string mensajeWebService = "";

            foreach (DataRow dr in documentos.Rows)
            {
                // obtenemos los desgloses con el folio del documento actual de los datarows que se iteran
                DataTable desgloses = DesSalida.obtenerDesglose(dr["Folio"].ToString());
                DataTable impuestos = ImpSalida.ObtenerImpuestos(dr["Folio"].ToString());


                List<DataTable> xmlS = new List<DataTable>();
                if (desgloses.Rows.Count > 0)
                {
                    // Only the schema is cloned, so the document table carries just the row being
                    // uploaded.
                    DataTable documento = documentos.Clone();
                    documento.Clear();
                    documento.ImportRow(dr);
                    documento.TableName = "documentosalida";
                    desgloses.TableName = "desglosesalida";
                    impuestos.TableName = "impuestos";

                    xmlS.Add(documento);
                    xmlS.Add(desgloses);
                    xmlS.Add(impuestos);

                    // convertimos los desgloses a bas64
                    string xmlStr = datasetToXml(xmlS);
                    // The folio is read before the upload so that the local rows can still be
                    // found after the service assigns a new one.
                    string folioActualEnDoc = dr["folio"].ToString() ;
                    xmlStr = serializarBase64(xmlStr);
                 
                    try
                    {
                        // Uses the SubirDatos operation with App.SessionCodigo in the code
                        // position and an empty string in the one after the table name.
                        mensajeWebService = ad.wsDescargaXml(out _, "SubirDatos", "",
                            App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, 
                            "documentosalida", "", xmlStr);
                        errorAccesoDatos = deserializarBase64(mensajeWebService);
                    }
                    catch
                    {
                        // si ocurre un error el dañillo todo completo lo mejor es avisarle al usuario de eso
                        string mensajeVerif = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser,
                            App.SessionContrasenaUsuario, App.SessionCodigo, xmlStr, app);

                        // Any exception from the call or from decoding ends up here, and the
                        // verification message is appended to the error text.
                        errorAccesoDatos = "Error al sincronizar documentosalida, intente de nuevo " + mensajeVerif;
                        App.SessionCargandoDatos = "";// no quitaba la ventanita que siempre sale lo hacemos manualmente
                    }
                    //si no ocurre un error; una respuesta vacía es un error
                    if (errorAccesoDatos == "") errorAccesoDatos = "Error: No se pudo guardar el documento o no se pudo obtener el Folio";
                    // Only a reply free of "Error" and "error" is used as the new folio. For
                    // example, "S-45" replaces the local folio in the document, detail and tax
                    // rows.
                    if (!errorAccesoDatos.Contains("Error") && !errorAccesoDatos.Contains("error"))
                    {
                        DocSalida.actualizarDocumentoFolio(folioActualEnDoc, errorAccesoDatos);
                        DesSalida.actualizarDesgloseSalida(folioActualEnDoc, errorAccesoDatos);
                        ImpSalida.actualizarImpuestos(folioActualEnDoc, errorAccesoDatos);
                    }
                    else
                    {
                        error += errorAccesoDatos;
                    }
                }
                else // si no tiene desgloses es porque se borró como tal el documento completo 
                {
                    // Messages for documents without detail lines are comma-prefixed; service
                    // errors are appended as received.
                    error += ",Este documento no tiene desglose folio " + dr["folio"].ToString();
                }
            } // final FOR
            return error;
        }
    }
}
