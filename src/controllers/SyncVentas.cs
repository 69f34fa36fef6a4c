/*
 * Sends local sales to the server in two passes. init uploads each sale picked for the inherited
 * sync time, with its breakdown and tax rows, as one base64 XML document. When the reply carries a
 * new folio, it renames the old folio in the DocVenta, DesVenta, ImpVenta and Cobros data.
 * VentasAbonadas sends each sale again on its own if its FechaAbono is later than the stored sync
 * time and its folio lacks TMP, and it only collects error text. Both return the error text they
 * collected.
 */
using System;
using System.Collections.Generic;
using PelviVan.Properties;
using System.Data;
using System.IO;
using PelviVan.clsSelvenix;

namespace PelviVan.controllers
{
    class SyncVentas : SyncDocuments
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private models.DocumentoVentaModel DocVenta;
        private models.DesgloseVentaModel DesVenta;
        private models.ImpuestosVentaModel ImpVenta;
        private models.CobroModel Cobros;
        public SyncVentas()
        {
            DocVenta = new models.DocumentoVentaModel();
            DesVenta = new models.DesgloseVentaModel();
            ImpVenta = new models.ImpuestosVentaModel();
            Cobros = new models.CobroModel();
        }

        public string init()
        {
            clsAccesoDatos ad = new clsAccesoDatos();

            // Which sales count as changed is decided by the model from syncTime.
            DataTable dtVentas = DocVenta.getUpdateData(syncTime);

            string error = "";
            string serializado = "";
            string nuevoFolio = "";

            foreach (DataRow venta in dtVentas.Rows)
            {
                DataTable dtDesglose = DesVenta.obtenerDesglose(venta["Folio"].ToString());
                DataTable dtImpuestos = ImpVenta.ObtenerImpuestos(venta["Folio"].ToString());
                List<DataTable> list = new List<DataTable>();

                // A sale with no breakdown rows is not sent; its folio is added to the error text
                // after a comma and the loop continues.
                if (dtDesglose.Rows.Count > 0)
                {
                    // Clone copies only the schema, and ImportRow copies the sale into this
                    // one-row table, because the row itself still belongs to dtVentas.
                    DataTable doc = dtVentas.Clone();
                    doc.Clear();
                    doc.ImportRow(venta);
                    // These names become the element names of the three tables in the uploaded
                    // XML.
                    doc.TableName = "documentoventa";
                    dtDesglose.TableName = "desgloseventa";
                    dtImpuestos.TableName = "impuestos";

                    list.Add(doc);
                    list.Add(dtDesglose);
                    list.Add(dtImpuestos);

                    string xml = datasetToXml(list);
                    // The old folio is saved before the upload because it is the key for the
                    // renames below.
                    string Folio = venta["folio"].ToString();

                    xml = serializarBase64(xml);
                    try
                    {
                        nuevoFolio = ad.wsDescargaXml(out _, "SubirDatos", "", App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "documentoventa", "", xml);
                        serializado = deserializarBase64(nuevoFolio);
                    }
                    catch
                    {
                        // The catch text contains "Error", so a failed call also skips the renames
                        // and is added to the result.
                        String verificacion = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, xml, app);
                        serializado = "Error al sincronizar documentoventa, intente de nuevo " + verificacion;
                        App.SessionCargandoDatos = "";
                    }

                    // The folio is renamed in all four tables only after a reply with no error
                    // text, so a failed upload keeps the old folio for the next run. An empty
                    // reply is a failure.
                    if (serializado == "") serializado = "Error: No se pudo guardar el documento o no se pudo obtener el Folio";
                    if (!serializado.Contains("Error") && !serializado.Contains("error"))
                    {
                        //actualizar el folio en la base de datos
                        DocVenta.actualizarDocumentoFolio(Folio, serializado);
                        DesVenta.actualizarDesgloseVenta(Folio, serializado);
                        ImpVenta.actualizarImpuestos(Folio, serializado);
                        Cobros.ActualizarFolioVentaCompra(Folio, serializado);
                    }
                    else error += serializado;

                }
                else
                {
                    error += ",Este documento no tiene desglose folio " + venta["folio"].ToString();
                }
            }
            return error;
        }

        public string VentasAbonadas()
        {
            clsAccesoDatos ad = new clsAccesoDatos();
            DataTable dtRegistro = new System.Data.DataTable();
            string error = "", serializado = "", nuevoFolio = "";
            // The sync time is read again from the configuration table here rather than taken from
            // syncTime; if no value is stored, nothing is sent.
            string fecha = ad.DatoTablas("SELECT Valor FROM [Tabla]Configuraciones WHERE Dato ='UltimaSincronizacion'", "");
            if (fecha == "") return "";
            else
            {
                fecha = ad.FechaFormateada(fecha);
                // error first gets this query's out text, and later failures are added to it.
                // Single quotes are doubled so the date and the folios stay inside their SQL
                // literals.
                dtRegistro = ad.RegistroConsultado(out error, "SELECT Folio FROM [Tabla]documentoventa WHERE Folio NOT LIKE '%TMP%' AND FechaAbono >'" + fecha.Replace("'", "''") + "'");
                if (dtRegistro.Rows.Count == 0) return "";
                else
                {
                    for (int i = 0; i < dtRegistro.Rows.Count; i++)
                    {
                        //convertir los datos a un dataset 
                        DataSet ds = new System.Data.DataSet();
                        // Each folio is read in full and sent under "actualizardoc" instead of
                        // "documentoventa"; the reply is not used to rename anything.
                        DataTable dato = ad.RegistroConsultado(out _, "SELECT * FROM [Tabla]documentoventa WHERE Folio='" + dtRegistro.Rows[i]["Folio"].ToString().Replace("'", "''") + "'");
                        ds.Tables.Add(dato);
                        ds.Tables[0].TableName = "documentoventa";

                        //convertir a xml serializado en base64 y pedir que lo actualice
                        System.IO.StringWriter writer1 = new System.IO.StringWriter();
                        ds.WriteXml(writer1);
                        string folios = writer1.ToString();
                        folios = serializarBase64(folios);
                        try
                        {
                            nuevoFolio = ad.wsDescargaXml(out _, "SubirDatos", "", App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "actualizardoc", "", folios);
                            serializado = deserializarBase64(nuevoFolio);
                            // Only a reply containing "Error" is counted; an empty reply adds
                            // nothing.
                            if (serializado.Contains("Error")) error += serializado;
                        }
                        catch
                        {
                            String verificacion = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, folios, app);
                            serializado = "Error al sincronizar documentoventa, intente de nuevo " + verificacion;
                            error += serializado;
                            App.SessionCargandoDatos = "";
                        }
                    }
                    return error;
                }

            }
        }
    }
}
