/*
 * Prints one label through the clsImpresionTSC calls, laid out by a semicolon-separated template
 * file chosen by FormatoImpresion. The template is read line by line. A CONFIGURACION line opens
 * the printer port, sets it up and clears its buffer. Each IMAGEN, TEXTO or CODIGOBARRAS line
 * draws one element at its scaled position. An element's value is either the template text or, for
 * DATO, a field looked up first in the optional document row, then by serial number, by
 * sale-detail id or by article code. The draw calls, printlabel and closeport all rely on the port
 * that a CONFIGURACION line opened earlier in the file.
 */
using PelviVan.controllers;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PelviVan.etiquetastsc
{
    class ImprimirEtiquetaTSC
    {
        /// <summary>
        /// Codigo may carry a second part after a semicolon, as in "A100;57", which is kept in
        /// impTxt and used as a DesgloseVenta Id. A codigoBarras containing "Serie" sends DATO
        /// lookups to the series query. Any template line that fails ends the call with an
        /// exception before printlabel is reached.
        /// </summary>
        public void ImprimirEtiquetaTsc(string Codigo, string CantidadEtiquetas, string FormatoImpresion, string Impresora, string codigoBarras = "", System.Data.DataRow datosDocumento = null )
        {
            //Variables envio
            int posx;
            int posy;
            int tamano;
            int tamano2;
            int Rotacion, TipoFuente;
            // Dividing a template value by 0.0125 multiplies it by 80, so an element x of 1.5
            // becomes 120.
            double unidadMedida = 0.0125;
            // CONFIGURACION values are divided by 10 instead, so 40 becomes 4.
            double pulgadaMedida = 10;
            string impTxt = "";
            bool encontradoEnDocumento = false;

            clsImprimirEtiqueta objImprimirEtiquetas = new clsImprimirEtiqueta();

            string mensajeBuscar, valor = "";

            // Only the first two parts are used, so "A100;57;9" still gives Codigo "A100" and
            // impTxt "57".
            if (Codigo.Contains(";"))
            {
                string[] txtSeparado = Codigo.Split(';');

                Codigo = txtSeparado[0];
                impTxt = txtSeparado[1];
            }

            bool consultaSerie;
            // Any occurrence of "Serie" counts. The serial number is what remains after every
            // "Serie" is removed, so "Serie0042" looks up "0042".
            if (codigoBarras.Contains("Serie")) consultaSerie = true;
            else consultaSerie = false;

            // The folder is fixed, and a missing template file makes the StreamReader below throw
            // before any port is opened.
            string nombreManual = $"C:\\Selvenix\\PelviVan\\impresiones\\{FormatoImpresion}.txt";

            clsSelvenix.clsAccesoDatos objetoAccesoDatos = new clsSelvenix.clsAccesoDatos();

            objetoAccesoDatos.DireccionBD = "C:\\Selvenix\\PelviVan";
            objetoAccesoDatos.Aplicacion = "WPF";
            objetoAccesoDatos.Codigo = App.SessionCodigo;
            objetoAccesoDatos.NombreBD = App.SessionNombreBD;

            string contenido = "";

            StreamReader _file = new StreamReader(nombreManual, System.Text.Encoding.Default);
            try
            {
                while (!_file.EndOfStream)
                {
                    // Columns are 0 kind, 1 x, 2 y, 3 value source and 4 field name or literal
                    // text, with element-specific ones from 5 on. A line whose first column
                    // matches no kind, a blank one included, is skipped.
                    string[] leer = _file.ReadLine().Split(';');

                    try
                    {
                        // Errors from the port calls are swallowed here, so a printer that cannot
                        // be opened only shows up through later calls.
                        if (leer[0].Trim() == "CONFIGURACION")
                        {
                            // Convert.ToInt16 rounds halves to even, so 65 / 10 = 6.5 gives 6 and
                            // 75 / 10 = 7.5 gives 8.
                            posx = Convert.ToInt16(Convert.ToDouble(leer[1].Trim()) / pulgadaMedida);
                            posy = Convert.ToInt16(Convert.ToDouble(leer[2].Trim()) / pulgadaMedida);

                            try
                            {
                                clsImpresionTSC.openport(Impresora);
                                clsImpresionTSC.setup(posx.ToString(), posy.ToString(), "4", "8", "0", "2", "0");
                                clsImpresionTSC.clearbuffer();
                            }
                            catch { }
                        }
                        else
                        if (leer[0].Trim() == "IMAGEN" || leer[0].Trim() == "TEXTO" || leer[0].Trim() == "CODIGOBARRAS")
                        {
                            // Convert.ToInt16 throws OverflowException once the scaled value
                            // passes 32767. A coordinate above about 409.58 therefore aborts the
                            // whole label through the catch below.
                            posx = Convert.ToInt16(Convert.ToDouble(leer[1].Trim()) / unidadMedida);
                            posy = Convert.ToInt16(Convert.ToDouble(leer[2].Trim()) / unidadMedida);

                            if (leer[3].Trim() == "DATO")
                            {
                                // The document row wins. When encontrarCampoDocumento reports a
                                // match, valor already holds its out value and no query runs.
                                if(datosDocumento != null) encontradoEnDocumento = objImprimirEtiquetas.encontrarCampoDocumento(leer[4].Trim(), datosDocumento, out valor);

                                if (encontradoEnDocumento)
                                {
                                    encontradoEnDocumento = false;
                                }
                                else if (consultaSerie)
                                {
                                    try
                                    {
                                        string tabla = "articulos AS articulos LEFT JOIN [Tabla]series AS series ON articulos.Codigo = series.CodigoArticulo";
                                        string condicion = "articulos.Codigo = '" + EscaparTexto(Codigo) + "' AND series.CodigoSerie = '" + EscaparTexto(codigoBarras.Replace("Serie", "")) + "'";
                                        string campo = leer[4].Trim();

                                        // Queries through the wsDescargaXml service with the
                                        // session user and password. It asks for column 4 of the
                                        // article joined to the series row that matches both
                                        // Codigo and the serial number.
                                        contenido = objetoAccesoDatos.wsDescargaXml(out mensajeBuscar, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo,
                                        tabla, condicion, campo);
                                        System.Data.DataSet dt1 = new System.Data.DataSet();
                                        byte[] bytearr;
                                        // Base64 of UTF-8 DataSet XML, of which only the first
                                        // cell is used. Any failure aborts the label rather than
                                        // print another value.
                                        bytearr = Convert.FromBase64String(contenido);

                                        System.Text.Encoding utf8 = System.Text.Encoding.GetEncoding("utf-8");
                                        string cadena = utf8.GetString(bytearr);

                                        dt1.ReadXml(new System.Xml.XmlTextReader(new System.IO.StringReader(cadena)) { DtdProcessing = System.Xml.DtdProcessing.Prohibit });

                                        // An empty result makes Rows[0] throw, and the catch
                                        // rethrows it as a serial lookup error, ending the print.
                                        valor = dt1.Tables[0].Rows[0].ItemArray[0].ToString();
                                        if (valor.Contains("'"))
                                            valor = valor.Replace('\'', ' ');
                                    }
                                    catch (Exception excepcion)
                                    {
                                        throw new Exception("Error al buscar la serie: " + excepcion.Message);
                                    }
                                }
                                else if (impTxt != "")
                                {
                                    string Id = objetoAccesoDatos.DatoTablas("SELECT FolioDocumento FROM [Tabla]DesgloseVenta WHERE Id = '" + EscaparTexto(impTxt) + "'", "");

                                    System.Data.DataTable dt = new System.Data.DataTable();
                                    // Column 4 is placed verbatim as the select list, so it can
                                    // name any column of dv, ds or a for the sale-detail row whose
                                    // Id is impTxt.
                                    dt = objetoAccesoDatos.RegistroConsultado(out mensajeBuscar, "SELECT " + leer[4].Trim() + " FROM [Tabla]documentoventa AS dv INNER JOIN [Tabla]desgloseventa AS ds ON dv.Folio = ds.FolioDocumento INNER JOIN [Tabla]articulos AS a ON ds.CodigoArticulo = a.codigo " +
                                        "WHERE ds.Id = '" + EscaparTexto(impTxt) + "'");
                                    // A null table makes the template text itself print, for
                                    // example the column name "a.Descripcion".
                                    if (dt != null)
                                        valor = dt.Rows[0].ItemArray[0].ToString();
                                    else
                                        valor = leer[4].Trim();
                                }
                                else
                                {
                                    System.Data.DataTable dt = new System.Data.DataTable();
                                    // The same fallback, by article code. Here single quotes in
                                    // the result are replaced by spaces, which the sale-detail
                                    // branch does not do.
                                    dt = objetoAccesoDatos.RegistroConsultado(out mensajeBuscar, "SELECT " + leer[4].Trim() + " FROM [Tabla]articulos WHERE Codigo='" + EscaparTexto(Codigo) + "'");
                                    if (dt != null)
                                        valor = dt.Rows[0].ItemArray[0].ToString();
                                    else
                                        valor = leer[4].Trim();

                                    if (valor.Contains("'"))
                                        valor = valor.Replace('\'', ' ');
                                }
                            }
                            else if (leer[3].Trim() == "CAPTURA")
                                valor = leer[4].Trim();
                            else
                                valor = leer[4].Trim();

                            if (leer[0].Trim() == "IMAGEN")
                            {
                                // The file is read from C:\Selvenix\PelviVan\ plus the template
                                // value and stored on the printer under that name. It is always
                                // placed at 1,10, not at the template x,y.
                                clsImpresionTSC.downloadpcx(@"C:\Selvenix\PelviVan\" + valor, valor);
                                clsImpresionTSC.sendcommand("PUTBMP 1,10,\"" + valor + "\"");
                            }
                            else
                            if (leer[0].Trim() == "TEXTO")
                            {
                                // Column 6 is added to column 5, so 20 and 4 pass 24 to
                                // windowsfont.
                                tamano = Convert.ToInt16(leer[5].Trim());
                                tamano2 = tamano + Convert.ToInt16(leer[6].Trim());
                                Rotacion = 0;
                                TipoFuente = 0;

                                try
                                {
                                    // A numeric value is formatted with column 7; other text is
                                    // kept as it is, and both read their rotation and style.
                                    try { valor = String.Format(leer[7].Trim(), Convert.ToDouble(valor)); } catch { }

                                    if (valor.Contains("'"))
                                        valor = valor.Replace('\'', ' ');

                                    // A line ending after column 7 or 8 stops this block at the
                                    // missing index, keeping 0 for rotation or style. A rotation
                                    // other than 0, 90, 180 or 270, such as 45, is also set to 0.
                                    Rotacion = Convert.ToInt16(leer[8].Trim());
                                    if (Rotacion != 0 && Rotacion != 90 && Rotacion != 180 && Rotacion != 270)
                                        Rotacion = 0;
                                    // Style codes are case-sensitive: "i" gives 1, "B" 2 and "Bi"
                                    // 3, while anything else, "b" included, stays 0.
                                    if (leer[9].Trim() == "i") TipoFuente = 1;
                                    else if (leer[9].Trim() == "B") TipoFuente = 2;
                                    else if (leer[9].Trim() == "Bi") TipoFuente = 3;
                                }
                                catch { }

                                clsImpresionTSC.windowsfont(posx, posy, tamano2, Rotacion, TipoFuente, 0, "ARIAL", valor);
                            }
                            else
                            if (leer[0].Trim() == "CODIGOBARRAS")
                            {
                                // Both sizes use the ×80 scale. Column 5 goes as the eighth
                                // barcode argument and column 6 as the fourth, and the symbology
                                // "128" is fixed.
                                tamano = Convert.ToInt16(Convert.ToDouble(leer[5].Trim()) / unidadMedida);
                                tamano2 = Convert.ToInt16(Convert.ToDouble(leer[6].Trim()) / unidadMedida);

                                clsImpresionTSC.barcode(posx.ToString(), posy.ToString(), "128", tamano2.ToString(), "1", "0", "2", tamano.ToString(), valor);
                            }
                        }
                    }
                    catch (Exception excep)
                    {
                        // Any failure in a line aborts the whole print, with the column 4 text
                        // appended to the message, and closes the port opened by CONFIGURACION.
                        try { clsImpresionTSC.closeport(); } catch { }
                        throw new Exception(excep.Message + leer[4].Trim());
                    }
                }
            }
            finally
            {
                if (_file != null)
                    ((IDisposable)_file).Dispose();
            }
            // Reached only after every line has succeeded. It passes CantidadEtiquetas as the copy
            // count and then closes the port.
            clsImpresionTSC.printlabel("1", CantidadEtiquetas);
            clsImpresionTSC.closeport();
        }

        private static string EscaparTexto(string texto)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil inside the quoted SQL literals,
            // and null is returned unchanged.
            return texto == null ? texto : texto.Replace("'", "''");
        }
    }
}
