/*
 * Renders a LocalReport with format "PDF" and empty device info, and returns the bytes in a
 * MemoryStream positioned at the start. On failure it returns null and puts the message and the
 * inner exception in Error.
 */
using Microsoft.Reporting.WebForms;
using System;
using System.IO;

namespace PelviVan.clsSelvenix
{
    class clsImprimirPDF
    {
        public MemoryStream CrearPDF(out string Error, LocalReport rptDocumento)
        {
            Warning[] warnings;
            string deviceInfo = "PDF";
            Error = "";
            try
            {
                string mimeType;
                string encoding;
                string extension;
                string[] streams;
                MemoryStream pdf = new MemoryStream();
                byte[] bytes = rptDocumento.Render(deviceInfo, "", out mimeType, out encoding, out extension, out streams, out warnings);
                
                pdf = new MemoryStream(bytes);
                return pdf;
            }
            catch (System.Exception ex)
            {
                Error = "Crear Pdf: "+ex.Message +ex.InnerException;
                return null;
            }
        }
    }
}
