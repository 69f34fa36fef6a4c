/*
 * Uploads fingerprint records one at a time and takes on the Id and mask that the server assigns.
 * For each Id in the input table it reads the full usuarioshuellas row again, writes it as DataSet
 * XML, base64-encodes it with the inherited helper and sends it through wsDescargaXml. A reply
 * with no error text is decoded into a new Id and mask, which overwrite the local row. If an
 * exception is thrown, it runs a connectivity check and the loop goes on with the next record.
 */
using System;

namespace PelviVan.controllers
{
    class SyncHuellasUsuarios : SyncDocuments
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private models.HuellasUsuariosModelo   huellasUsuariosModelo;
        public SyncHuellasUsuarios()
        {
            huellasUsuariosModelo = new models.HuellasUsuariosModelo();
        }

        public string SubirHuellas(System.Data.DataTable huellas)
        {
            clsSelvenix.clsAccesoDatosGeneral acceso = new clsSelvenix.clsAccesoDatosGeneral();
            clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
            string textError = "";
            acceso.Aplicacion = "WPF";
            // Points the general data access object at the local database folder before any query
            // runs.
            acceso.DireccionBD = "C:\\Selvenix\\PelviVan";
            try
            {

                //Subiendo las huellas no sincronizadas 
                for (int i = 0; i < huellas.Rows.Count; i++)
                {
                    // obtener datos de la huella actual 
                    System.Data.DataTable dtRegistro = new System.Data.DataTable();
                    // Only the Id column of the input row is used; the whole record is read again
                    // so the upload carries every column.
                    dtRegistro = acceso.RegistroConsultado(out textError, "SELECT * FROM usuarioshuellas WHERE Id = " + huellas.Rows[i]["Id"].ToString() + ";");

                    //convertir los datos a un dataset 
                    System.Data.DataSet ds = new System.Data.DataSet();
                    ds.Tables.Add(dtRegistro);
                    // The table name becomes the XML element name, so each record is written as
                    // usuarioshuellas elements.
                    ds.Tables[0].TableName = "usuarioshuellas";
                    //convertir a xml serializado en base64 y pedir que lo actualice
                    System.IO.StringWriter writer1 = new System.IO.StringWriter();
                    ds.WriteXml(writer1);
                    string folios = writer1.ToString();
                    folios = serializarBase64(folios);
                    //envair nuevo folio 
                    string folioNuevo = "";
                    string folioCambiado = "";
                    string tableName = "usuarioshuellas";
                    try
                    {
                        folioNuevo = ad.wsDescargaXml(out textError, "SubirDatos", "", App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, tableName, "", folios);
                        folioCambiado = deserializarBase64(folioNuevo);
                        if (!folioCambiado.Contains("Error") && !folioCambiado.Contains("error"))
                        {
                            //remplazar en bd el Id y la mascara si no hubo ningun error
                            string[] valores = folioCambiado.Split(new Char[] { ';' });
                            long idNuevo, mascaraNueva;
                            if (long.TryParse(valores[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out idNuevo)
                                && long.TryParse(valores[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out mascaraNueva))
                            {
                                acceso.RegistroModificado(out textError, "UPDATE usuarioshuellas SET Id = " + idNuevo.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", Mascara = " + mascaraNueva.ToString(System.Globalization.CultureInfo.InvariantCulture) + " WHERE Id = " + dtRegistro.Rows[0][0].ToString(), "");
                            }
                            else
                            {
                                textError = "Respuesta no valida al sincronizar huellas: " + folioCambiado;
                            }
                        }
                    }
                    catch
                    {
                        //Verificar la conectividad
                        string verificacion = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, folios, app);
                        folioCambiado = "Error al sincronizar cobros, intente de nuevo " + verificacion;
                        App.SessionCargandoDatos = "";
                    }
                }
            }
            catch (Exception error)
            {
                textError = error.Message;
            }

            // Each data call overwrites textError through its out parameter, so the returned text
            // shows only the last call or the last invalid reply, not every failure.
            return (textError);
        }
    }
}
