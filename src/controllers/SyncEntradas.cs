/*
 * Uploads locally captured entry documents to the web service one at a time and, when the upload
 * succeeds, renames their folio in the document, detail and tax tables to the one the service
 * returns. For each row chosen by getUpdateData(syncTime), the document row, its detail lines and
 * its taxes are packed as three named tables, turned into XML by datasetToXml, Base64-encoded and
 * sent through wsDescargaXml. The decoded reply is either the new folio or an error text. A
 * failure does not stop the loop: its message is appended to the returned string, so an empty
 * result means every document was uploaded.
 */
using PelviVan.clsSelvenix;
using PelviVan.models;
using System;
using System.Collections.Generic;
using System.Data;

namespace PelviVan.controllers
{
    class SyncEntradas : SyncDocuments
    {
        /// <summary>
        /// Models for the entry header, detail and tax tables, created once in the constructor and
        /// reused for every document that init uploads.
        /// </summary>
        private DocumentoEntradaModel DocEntrada;
        private DesgloseEntradaModel DesEntrada;
        private ImpuestosEntradaModel ImpEntrada;

        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public SyncEntradas()
        {
            DocEntrada = new DocumentoEntradaModel();
            DesEntrada = new DesgloseEntradaModel();
            ImpEntrada = new ImpuestosEntradaModel();
        }

        public string init()
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            DataTable documentos = DocEntrada.getUpdateData(syncTime);

            string error = "";
            string errorAccesoDatos = "";
            string mensajeWebService = "";
            string codigo = "";

            foreach (DataRow dr in documentos.Rows)
            {
                // obtenemos los desgloses con el folio del documento actual de los datarows que se iteran
                DataTable desgloses = DesEntrada.obtenerDesglose(dr["Folio"].ToString());
                DataTable impuestos = ImpEntrada.ObtenerImpuestos(dr["Folio"].ToString());
                // The CodigoDestinatario of the current row is sent as the destination code of the
                // SubirEntrada call.
                codigo = dr["CodigoDestinatario"].ToString() ;

                List<DataTable> xmlS = new List<DataTable>();
                if (desgloses.Rows.Count > 0)
                {
                    // Clone copies only the schema, so after ImportRow documento holds just the
                    // current row. The three table names set below label the tables handed to
                    // datasetToXml.
                    DataTable documento = documentos.Clone();
                    documento.Clear();
                    documento.ImportRow(dr);
                    documento.TableName = "documentoentrada";
                    desgloses.TableName = "desgloseentrada";
                    impuestos.TableName = "impuestos";

                    xmlS.Add(documento);
                    xmlS.Add(desgloses);
                    xmlS.Add(impuestos);
                    // convertimos los desgloses a bas64
                    string xmlStr = datasetToXml(xmlS);
                    // The local folio is kept before the upload because it is the key of the local
                    // rows that are renamed after success.
                    string folioActualEnDoc = dr["folio"].ToString();
                    xmlStr = serializarBase64(xmlStr);

                    try
                    {
                        // The argument order differs from the upload of outgoing documents: here
                        // the destination code and App.SessionCodigo fill the two positions that
                        // are App.SessionCodigo and an empty string there.
                        mensajeWebService = ad.wsDescargaXml(out _, "SubirEntrada", "",
                            App.SessionCurrentUser, App.SessionContrasenaUsuario, codigo, "documentoentrada", App.SessionCodigo, xmlStr);
                        errorAccesoDatos = deserializarBase64(mensajeWebService);
                    }
                    catch
                    {
                        // si ocurre un error el dañillo todo completo lo mejor es avisarle al usuario de eso
                        string mensajeVerif = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser,
                            App.SessionContrasenaUsuario, App.SessionCodigo, xmlStr, app);

                        // Any exception from the call or from decoding lands here.
                        // VerificarDatosSubidaBajada is asked for extra detail, which is appended
                        // to the error text.
                        errorAccesoDatos = "Error al sincronizar documentoentrada, intente de nuevo " + mensajeVerif;
                        App.SessionCargandoDatos = "";// no quitaba la ventanita que siempre sale lo hacemos manualmente
                    }
                    //si no ocurre un error; una respuesta vacía es un error
                    if (errorAccesoDatos == "") errorAccesoDatos = "Error: No se pudo guardar el documento o no se pudo obtener el Folio";
                    // A reply containing "Error" or "error" is a failure. Otherwise the whole
                    // decoded reply is taken as the new folio; for example, a reply of "E-120"
                    // renames local folio "A12" to "E-120" in all three tables.
                    if (!errorAccesoDatos.Contains("Error") && !errorAccesoDatos.Contains("error"))
                    {
                        DocEntrada.actualizarDocumentoFolio(folioActualEnDoc, errorAccesoDatos);
                        DesEntrada.actualizarDesgloseEntrada(folioActualEnDoc, errorAccesoDatos);
                        ImpEntrada.actualizarImpuestos(folioActualEnDoc, errorAccesoDatos);
                    }
                    else
                    {
                        error += errorAccesoDatos;
                    }
                }
                else // si no tiene desgloses es porque se borró como tal el documento completo 
                {
                    // Messages from this branch start with a comma, while service errors are
                    // appended with no separator.
                    error += ",Este documento no tiene desglose folio " + dr["folio"].ToString();
                }
            } // final FOR
            return error;
        }
    }
}
