/*
 * Uploads till openings to the web service and replaces each local till folio with the one the
 * server assigns. For each till from CorteCajaModel.obtenerCajas, init sends the opening balance,
 * user and formatted opening date as one ";"-separated value with action "abrircorte". It then
 * stores the decoded reply as the new folio, both locally and in the session. RevisarCaja asks the
 * server whether the active till is still open.
 */
using NLog;
using PelviVan.models;
using System;
using System.Data;
using System.Linq;

namespace PelviVan.controllers
{
    class SyncAbrirCaja : SyncDocuments
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        CorteCajaModel CajaModel;
        public SyncAbrirCaja()
        {
            CajaModel = new CorteCajaModel();
        }

        /// <summary>
        /// Error is the out parameter of every web call and is also set by each failed till, so the
        /// returned text is the last value written, not a list of all failures.
        /// </summary>
        public string init()
        {
            clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
            DataTable cajas = CajaModel.obtenerCajas();
            string folioCaja = "";
            string Error = "";
            string xmlData = "";
            string aperturaData = "";
            foreach (DataRow caja in cajas.Rows)
            {
                clsSelvenix.clsAccesoDatos adf = new clsSelvenix.clsAccesoDatos();
                string fechaFormateada = adf.FechaFormateada(caja["FechaApertura"].ToString());
                // The fields go in the order balance;user;date and are sent as a single encoded
                // value.
                aperturaData = caja["SaldoInicial"].ToString() + ";" + caja["UsuarioApertura"].ToString() + ";" + fechaFormateada;
                string serializedData = serializarBase64(aperturaData);
                string folio = caja["folio"].ToString();
                try
                {
                    xmlData = adf.wsDescargaXml(out Error, "SubirDatos", "", App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, "abrircorte", "", serializedData);
                    folioCaja = deserializarBase64(xmlData);
                }
                catch
                {
                    // When the call throws, the upload is checked with VerificarDatosSubidaBajada,
                    // that text is folded into an error message, and SessionCargandoDatos is
                    // cleared.
                    string datosVerificadosApertura = ad.VerificarDatosSubidaBajada(App.SessionCurrentUser, App.SessionContrasenaUsuario, App.SessionCodigo, serializedData, app);
                    folioCaja = "Error al sincronizar apertura de caja "+datosVerificadosApertura;
                    App.SessionCargandoDatos = "";
                }
                if (folioCaja == "") folioCaja = "Error: No se pudo obtener Folio Caja o no se guardo la caja en web";
                // A reply containing "Error" or "error" counts as a failure; any other non-empty
                // reply is taken as the new folio.
                if (!folioCaja.Contains("Error") && !folioCaja.Contains("error") && folioCaja != "")
                {
                    CajaModel.actualizarFolio(folio, folioCaja);
                    // The session's till keeps following its row under the server's folio.
                    if (App.SessionFolioCaja == folio) App.SessionFolioCaja = folioCaja;
                }
                else Error = folioCaja;
            }
            return Error;

        }
        /// <summary>
        /// Returns false only when the decoded reply is exactly "Cerrada". Any other reply counts
        /// as open, and so does a call that throws and leaves the reply empty.
        /// </summary>
        public bool RevisarCaja()
        {
            bool estado = false;
            string verifyCaja = "";
            string folio = CajaModel.obtenerCajaActiva();
            string Error = "";
            try
            {
                clsSelvenix.clsAccesoDatos ad = new clsSelvenix.clsAccesoDatos();
                verifyCaja = ad.wsDescargaXml(out Error, "VerificarCaja", "", App.SessionCurrentUser
                        , App.SessionContrasenaUsuario, App.SessionCodigo, "", folio, "");
                verifyCaja = deserializarBase64(verifyCaja);
            }
            catch
            {
                App.SessionCargandoDatos = "";
            }

            if (verifyCaja == "Cerrada")
                estado = false;
            else
                estado = true;
            return estado;



        }
    }
}
