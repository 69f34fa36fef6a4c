/*
 * Uploads client fingerprint rows one at a time and renumbers each local row with the Id and
 * Mascara the server returns. For each Id in the given table, the full ClientesHuellas row is
 * read, written as XML in a DataSet, encoded and sent with action "clienteshuellas". The reply is
 * decoded, checked and written back with an UPDATE.
 */
using NLog;
using PelviVan.models;
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace PelviVan.controllers
{
    class SyncHuellasClientes : SyncDocuments
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        HuellasModelo huellasModelo;

        public SyncHuellasClientes()
        {
            huellasModelo = new HuellasModelo();
        }

        /// <summary>
        /// Error is reassigned by every query and web call through out parameters and by the reply
        /// check, so the returned text reflects the latest row rather than all of them.
        /// </summary>
        public string SubirHuellas(DataTable huellas)
        {
            clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
            string Error = "";
            try
            {
                for (int i = 0; i < huellas.Rows.Count; i++)
                {
                    DataTable dtCell = ad.RegistroConsultado(out Error, "SELECT * FROM [Tabla]ClientesHuellas WHERE Id = " + huellas.Rows[i]["Id"].ToString() + ";");

                    DataSet dataCell = new DataSet();
                    dataCell.Tables.Add(dtCell);
                    dataCell.Tables[0].TableName = "ClientesHuellas";

                    StringWriter swCell = new StringWriter();
                    dataCell.WriteXml(swCell);
                    string serializedDataCell = swCell.ToString();
                    serializedDataCell = serializarBase64(serializedDataCell);
                    string cellImg = "";
                    string cellName = "";
                    string accion = "clienteshuellas";

                    try
                    {
                        cellImg = ad.wsDescargaXml(out Error, "SubirDatos", "",
                        App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, accion, "", serializedDataCell);
                        cellName = deserializarBase64(cellImg);
                        if (!cellName.Contains("Error") && !cellName.Contains("error"))
                        {
                            // The decoded reply is expected as "Id;Mascara", so "153;7" sets Id
                            // 153 and Mascara 7. A reply without ";" makes fullName[1] throw, and
                            // the inner catch handles it.
                            string[] fullName = cellName.Split(';');
                            string nuevoId = fullName[0].Trim();
                            string nuevaMascara = fullName[1].Trim();
                            // Both parts must pass esNumero before they are placed into the UPDATE
                            // text.
                            if (esNumero(nuevoId) && esNumero(nuevaMascara))
                            {
                                // The local row is matched by the value in the first column of the
                                // fetched row.
                                ad.RegistroModificado("UPDATE [Tabla]ClientesHuellas SET Id = " + nuevoId + ", Mascara = " + nuevaMascara + " WHERE Id = " + dtCell.Rows[0][0].ToString(), "", "");
                            }
                            else
                            {
                                Error = "Error: respuesta no valida al sincronizar huella " + dtCell.Rows[0][0].ToString();
                            }
                        }
                    }
                    catch
                    {
                        string datosVerificados = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializedDataCell, app);
                        cellName = "Error al sincronizar cobros, intente de nuevo " + datosVerificados;
                        App.SessionCargandoDatos = "";
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }

            return Error;
        }

        /// <summary>
        /// True only when the whole string is digits with an optional leading "-" and an optional
        /// fraction. "12" and "-1.5" match; "1e3", "1," and "" do not.
        /// </summary>
        private static bool esNumero(string valor)
        {
            return Regex.IsMatch(valor, @"^-?\d+(\.\d+)?$");
        }
    }
}
