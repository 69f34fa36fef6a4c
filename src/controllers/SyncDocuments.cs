/*
 * Base class for the upload controllers. Its constructor reads the last sync time from
 * configuration once, and it gives subclasses helpers that turn text into base64 UTF-8 and back
 * and join tables into one XML document. Subclasses serialize rows, encode them with these helpers
 * and decode the web service reply the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using PelviVan.Properties;

namespace PelviVan.controllers
{
    class SyncDocuments
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        protected string syncTime;
        private clsSelvenix.clsAccesoDatos ad;
        private clsConfiguracion Conf;
        public string app = "wpf";

        public SyncDocuments()
        {
            Conf = new clsConfiguracion();
            ad = new clsSelvenix.clsAccesoDatos();
            // Read once per instance, so a controller built earlier keeps this value even if the
            // stored time changes.
            syncTime = Conf.obtenerConfiguracionNoBoleana("UltimaSincronizacion", "", "");
        }

        /// <summary>
        /// Base64-encodes the UTF-8 bytes of the text, so "ab" becomes "YWI="; any exception is
        /// logged and an empty string is returned.
        /// </summary>
        public string serializarBase64(string Objeto)
        {
            string nuevo = "";
            try
            {
               
                    byte[] utfBytes = new byte[Objeto.Length];
                    utfBytes = System.Text.Encoding.UTF8.GetBytes(Objeto);
                    nuevo = System.Convert.ToBase64String(utfBytes);
           }
            catch (Exception objError)
            {
                logger.Error(objError, "Error serializando el dataset de las tablas");
            }
            return (nuevo);
        }

        public string deserializarBase64(string encodedString)
        {
            string texto = "";
            try
            {
                //Deserializar el modelo
                byte[] data = System.Convert.FromBase64String(encodedString);
                texto = System.Text.Encoding.UTF8.GetString(data);
             }
            catch (Exception objError)
            {
                // Bad base64 yields an empty string, which the callers take as a failed upload.
                logger.Error(objError, "Error desserealizando el Folio nuevo");
            }
            return (texto);
        }

        /// <summary>
        /// GetXml writes no declaration, so a UTF-8 header is put in front. Add throws if a table
        /// already belongs to another DataSet, and nothing here catches that.
        /// </summary>
        public string datasetToXml(List<DataTable> tables)
        {
            DataSet set = new DataSet();
            foreach (DataTable table in tables)
            {
                set.Tables.Add(table);
            }
           return "<?xml version='1.0' encoding='UTF-8'?>\r\n" + set.GetXml().ToString();
        }

      

    }
}
