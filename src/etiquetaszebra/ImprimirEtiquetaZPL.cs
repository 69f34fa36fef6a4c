/*
 * Builds a ZPL label as a string from a semicolon-separated template file chosen by
 * FormatoImpresion, and returns it without sending it. ImprimirEtiquetaZpl resolves each IMAGEN,
 * TEXTO or CODIGOBARRAS line's value from the template text or, for DATO, from the optional
 * document row, a serial number, a sale-detail id or the article. It then appends one ^FO field
 * command per line to the instructions field, turning images into raw bytes with BMP. After the
 * last line it adds the ^PQ quantity and wraps everything in ^XA and ^XZ. StandardZebraFont offers
 * five numbered font codes, and ZebraPrinter sends a raw string or an IZebraCommand to a named
 * printer through RawPrinter.
 */
using PelviVan.controllers;
using System;
using System.IO;
using System.Text;
using static PelviVan.clsSelvenix.clsAccesoDatos;
using PelviVan;
using System.Data;
using PelviVan.clsSelvenix;
using System.Drawing;

namespace PelviVan.etiquetaszebra
{
    class ImprimirEtiquetaZPL
    {
        /// <summary>
        /// This is a field, not a local. Each call starts it empty, each element command is appended
        /// to it, and at the end it is replaced by the wrapped ^XA...^XZ label.
        /// </summary>
        private string instructions;

        /// <summary>
        /// The label is returned, not sent. Because it is built in a field, calls on one instance
        /// must not overlap. Codigo's part after a semicolon becomes campoArticuloAlternativo, and
        /// a codigoBarras containing "Serie" switches DATO to the series query.
        /// </summary>
        public string ImprimirEtiquetaZpl(string Codigo, string CantidadEtiquetas, string FormatoImpresion, string Impresora, string codigoBarras = "", DataRow datosDocumento = null)
        {
            int posx, posy, tamano, tamano2;
            // Each call builds its own label.
            instructions = "";
            // Dividing by 0.0125 multiplies by 80, so a template x of 2.5 becomes ^FO200.
            double unidadMedida = 0.0125;

            string valor = "";

            string contenido = "";
            string cmd = "", mensajeBuscar, encabezadoImagenZebra = "";

            int imagenCantidadBites = 0;
            double imagenAnchura = 0;

            string campoArticuloAlternativo = "";

            bool encontradoEnDocumento = false;

            ZebraCommands _zebraCommand = new ZebraCommands();

            clsImprimirEtiqueta objImprimirEtiqueta = new clsImprimirEtiqueta();

            // Only the first two parts count, and campoArticuloAlternativo is later used as a
            // DesgloseVenta Id.
            if (Codigo.Contains(";"))
            {
                string[] txtSeparado = Codigo.Split(';');

                Codigo = txtSeparado[0];
                campoArticuloAlternativo = txtSeparado[1];
            }

            bool consultaSerie;
            // The serial number is codigoBarras with every "Serie" removed, so "Serie0042" looks
            // up "0042".
            if (codigoBarras.Contains("Serie")) consultaSerie = true;
            else consultaSerie = false;

            string nombreManual = $"C:\\Selvenix\\PelviVan\\impresiones\\{FormatoImpresion}.txt";

            clsSelvenix.clsAccesoDatos objetoAccesoDatos = new clsSelvenix.clsAccesoDatos();

            objetoAccesoDatos.DireccionBD = "C:\\Selvenix\\PelviVan";
            objetoAccesoDatos.Aplicacion = "WPF";
            objetoAccesoDatos.Codigo = App.SessionCodigo;
            objetoAccesoDatos.NombreBD = App.SessionNombreBD;

            DataTable dt = objetoAccesoDatos.RegistroConsultado(out mensajeBuscar, "SELECT * FROM [Tabla]articulos WHERE Codigo='" + EscaparTexto(Codigo) + "'");

            StreamReader _file = new StreamReader(nombreManual, System.Text.Encoding.Default);
            try
            {
                while (!_file.EndOfStream)
                {
                    // Columns are 0 kind, 1 x, 2 y, 3 source and 4 field or literal. From 5 on
                    // their use depends on the kind, and here CODIGOBARRAS reads columns 6 to 9.
                    string[] leer = _file.ReadLine().Split(';');
                    try
                    {
                        // Any other first column, CONFIGURACION included, adds nothing to the
                        // label.
                        if (leer[0].Trim() == "IMAGEN" || leer[0].Trim() == "TEXTO" || leer[0].Trim() == "CODIGOBARRAS")
                        {
                            // Convert.ToInt16 overflows past 32767, so a coordinate above about
                            // 409.58 aborts the label.
                            posx = Convert.ToInt16(Convert.ToDouble(leer[1].Trim()) / unidadMedida);
                            posy = Convert.ToInt16(Convert.ToDouble(leer[2].Trim()) / unidadMedida);

                            if (leer[3].Trim() == "DATO")
                            {
                                // The document row wins. On a match, valor already holds its out
                                // value and no query runs.
                                if(datosDocumento != null) encontradoEnDocumento = objImprimirEtiqueta.encontrarCampoDocumento(leer[4].Trim(), datosDocumento, out valor);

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

                                        // Asks the wsDescargaXml service, with the session user
                                        // and password, for column 4 of the article joined to the
                                        // series row matching Codigo and the serial number.
                                        contenido = objetoAccesoDatos.wsDescargaXml(out mensajeBuscar, "DescargarTabla", "", App.SessionUsuario, App.SessionContrasenaUsuario, App.SessionCodigo,
                                        tabla, condicion, campo);
                                        DataSet dt1 = new DataSet();
                                        byte[] bytearr;
                                        // The service answers with Base64 of a UTF-8 DataSet XML,
                                        // and only the first column of the first row is read. Any
                                        // failure aborts the label rather than print another value.
                                        bytearr = Convert.FromBase64String(contenido);

                                        System.Text.Encoding utf8 = System.Text.Encoding.GetEncoding("utf-8");
                                        string cadena = utf8.GetString(bytearr);

                                        dt1.ReadXml(new System.Xml.XmlTextReader(new System.IO.StringReader(cadena)) { DtdProcessing = System.Xml.DtdProcessing.Prohibit });

                                        // An empty result makes Rows[0] throw, which is rethrown
                                        // as a serial lookup error.
                                        valor = dt1.Tables[0].Rows[0].ItemArray[0].ToString();
                                        if (valor.Contains("'"))
                                            valor = valor.Replace('\'', ' ');
                                    }
                                    catch (Exception excepcion)
                                    {
                                        throw new Exception("Error al buscar la serie: " + excepcion.Message);
                                    }
                                }
                                else if (campoArticuloAlternativo != "")
                                {
                                    string Id = objetoAccesoDatos.DatoTablas("SELECT FolioDocumento FROM [Tabla]DesgloseVenta WHERE Id = '" + EscaparTexto(campoArticuloAlternativo) + "'", "");

                                    // Column 4 is the select list verbatim, over documentoventa,
                                    // desgloseventa and articulos, for the detail row whose Id is
                                    // campoArticuloAlternativo. A null table prints column 4's own
                                    // text.
                                    dt = objetoAccesoDatos.RegistroConsultado(out mensajeBuscar, "SELECT " + leer[4].Trim() + " FROM [Tabla]documentoventa AS dv INNER JOIN [Tabla]desgloseventa AS ds ON dv.Folio = ds.FolioDocumento INNER JOIN [Tabla]articulos AS a ON ds.CodigoArticulo = a.codigo " +
                                        "WHERE ds.Id = '" + EscaparTexto(campoArticuloAlternativo) + "'");
                                    if (dt != null)
                                        valor = dt.Rows[0][0].ToString();
                                    else
                                        valor = leer[4].Trim();
                                }
                                else
                                {
                                    // The same lookup by article code. Only this branch and the
                                    // series one replace single quotes with spaces.
                                    dt = objetoAccesoDatos.RegistroConsultado(out mensajeBuscar, "SELECT " + leer[4].Trim() + " FROM [Tabla]articulos WHERE Codigo='" + EscaparTexto(Codigo) + "'");
                                    if (dt != null)
                                        valor = dt.Rows[0][0].ToString();
                                    else
                                        valor = leer[4].Trim();

                                    if (valor.Contains("'"))
                                        valor = valor.Replace('\'', ' ');
                                }
                            }
                            else if (leer[3].Trim() == "CAPTURA")
                            {
                                valor = leer[4].Trim();
                            }
                            else
                            {
                                valor = leer[4].Trim();
                            }

                            // valor is the image path as given, with no folder prefix. If BMP
                            // throws, the error is swallowed and ^GFB is still written with the
                            // path text as its data.
                            if (leer[0].Trim() == "IMAGEN")
                            {
                                try
                                {
                                    valor = BMP(valor, out imagenCantidadBites, out imagenAnchura);
                                }
                                catch { }

                                // ^GFB takes the total byte count twice and then the bytes per
                                // row, so a 16-byte stride and 50 rows give ^GFB,800,800,16
                                // followed by the raw data.
                                cmd = String.Format("^FO{0},{1}^GFB,{2},{3},{4},{5}^FS", posx, posy, imagenCantidadBites, imagenCantidadBites, imagenAnchura, valor);
                                instructions += cmd;
                            }
                            else
                            if (leer[0].Trim() == "TEXTO")
                            {
                                tamano = Convert.ToInt16(leer[5].Trim());
                                tamano2 = Convert.ToInt16(leer[6].Trim());

                                try
                                {
                                    // A numeric value is formatted with column 7 as a composite
                                    // format, so "{0:000}" turns "7" into "007". Non-numeric text
                                    // or a missing column 7 leaves valor as it is.
                                    valor = String.Format(leer[7].Trim(), Convert.ToDouble(valor));
                                }
                                catch { }

                                string tipoRotacionZebra = "N";
                                if (leer[8].Trim() == "90") tipoRotacionZebra = "R";
                                else if (leer[8].Trim() == "180") tipoRotacionZebra = "I";
                                else if (leer[8].Trim() == "270") tipoRotacionZebra = "B";


                                // ^AD selects font D with that orientation, then column 5 as
                                // height and column 6 as width, both in dots and without the ×80
                                // scale.
                                cmd = String.Format("^FO{0},{1},^AD{2},{3},{4}^FD{5}^FS", posx, posy, tipoRotacionZebra, tamano, tamano2, valor);
                                instructions += cmd;
                            }
                            else
                            if (leer[0].Trim() == "CODIGOBARRAS")
                            {
                                // Column 8 becomes the ^BY module width and column 6 the bar
                                // height, both ×80, so 0.025 gives ^BY2 and 0.5 a height of 40.
                                tamano = Convert.ToInt16(Convert.ToDouble(leer[8].Trim()) / unidadMedida);
                                tamano2 = Convert.ToInt16(Convert.ToDouble(leer[6].Trim()) / unidadMedida);

                                string tipoRotacionZebra = "N";
                                if (leer[9].Trim() == "90") tipoRotacionZebra = "R";
                                else if (leer[9].Trim() == "180") tipoRotacionZebra = "I";
                                else if (leer[9].Trim() == "270") tipoRotacionZebra = "B";

                                // Column 7 picks the barcode command. "0" and "1" give ^BC with
                                // mode U or A, and "1A" to "1D" give ^BC with no mode. "3" and
                                // "3C" give ^B3 without or with its check digit. Any other code is
                                // written after ^B as it stands.
                                string tipoZebra = leer[7].Trim();
                                if (tipoZebra == "0") tipoZebra = String.Format("C{0},{1},Y,N,N,U", tipoRotacionZebra, tamano2);
                                else if (tipoZebra == "1") tipoZebra = String.Format("C{0},{1},Y,N,N,A", tipoRotacionZebra, tamano2);
                                else if (tipoZebra == "1A") tipoZebra = String.Format("C{0},{1},Y,N,N", tipoRotacionZebra, tamano2);
                                else if (tipoZebra == "1B") tipoZebra = String.Format("C{0},{1},Y,N,N", tipoRotacionZebra, tamano2);
                                else if (tipoZebra == "1C") tipoZebra = String.Format("C{0},{1},Y,N,N", tipoRotacionZebra, tamano2);
                                else if (tipoZebra == "1D") tipoZebra = String.Format("C{0},{1},Y,N,N", tipoRotacionZebra, tamano2);
                                else if (tipoZebra == "3") tipoZebra = String.Format("3{0},N,{1},Y,N", tipoRotacionZebra, tamano2);
                                else if (tipoZebra == "3C") tipoZebra = String.Format("3{0},Y,{1},Y,N", tipoRotacionZebra, tamano2);

                                // The field data is the resolved valor, for example
                                // ^FO80,160^BY2^BCN,40,Y,N,N,U^FD12345^FS.
                                cmd = String.Format("^FO{0},{1}^BY{5}^B{6}^FD{4}^FS", posx, posy, tipoRotacionZebra, tamano2, valor, tamano, tipoZebra);
                                instructions += cmd;
                            }
                        }
                    }
                    catch (Exception excepcion)
                    {
                        // A failing line aborts the whole label with column 4's text appended to
                        // the message, so no partial string is returned.
                        throw new Exception(excepcion.Message + leer[4].Trim());
                    }
                }
            }
            finally
            {
                if (_file != null)
                    ((IDisposable)_file).Dispose();
            }

            // ^PQ sets the number of copies from CantidadEtiquetas and has to sit inside the
            // label, so it is added before wrapping.
            cmd = String.Format("^PQ{0}", CantidadEtiquetas);
            instructions += cmd;

            // The finished label replaces the accumulated commands, so the field holds the same
            // string that is returned.
            cmd = String.Format("{0}^XA{1}^XZ", encabezadoImagenZebra, instructions);
            instructions = cmd;

            return instructions;
        }

        private static string EscaparTexto(string texto)
        {
            // Doubles single quotes for the quoted SQL literals, and null passes through.
            return texto == null ? texto : texto.Replace("'", "''");
        }

        /// <summary>
        /// Loads the image file, copies its locked pixel rows and inverts them. It returns the
        /// bytes as a string, along with the total byte count and the row stride. Bytes are taken
        /// in the bitmap's own pixel format, so the layout suits ^GFB only for a 1-bit-per-pixel
        /// image.
        /// </summary>
        private static string BMP(string nombreArchivo, out int tamanoImagen, out double anchoImagen)
        {
            System.Drawing.Bitmap sourceBitmap = (System.Drawing.Bitmap)Image.FromFile(nombreArchivo);

            // GDI+ conversion. Zebra imaging
            System.Drawing.Imaging.BitmapData bmd = sourceBitmap.LockBits(
            new System.Drawing.Rectangle(System.Drawing.Point.Empty, sourceBitmap.Size),
            System.Drawing.Imaging.ImageLockMode.ReadOnly, sourceBitmap.PixelFormat);

            // This is integer division: a 100-pixel row gives 12. With a 16-byte stride, bytes 0
            // to 11 are inverted, and bytes 12 to 15, holding pixels 96 to 99 and padding, are set
            // to 0.
            int bytesperrow = bmd.Width / 8;

            // Stride can include row padding, so the copy covers stride × height bytes, not width
            // × height.
            int lengthOfRawData = bmd.Stride * bmd.Height;

            byte[] byArray = new byte[lengthOfRawData];

            System.Runtime.InteropServices.Marshal.Copy(bmd.Scan0, byArray, 0, lengthOfRawData);

            // INVERT: NOT white
            for (int y = 0; y < bmd.Height; ++y)
            {
                // For a byte, 255 - b equals the bitwise NOT, so every pixel bit flips.
                for (int bitmapX = 0; bitmapX < bmd.Stride; ++bitmapX)
                    byArray[y * bmd.Stride + bitmapX] = (byte)(bitmapX < bytesperrow ? (255 - byArray[y * bmd.Stride + bitmapX]) : 0x00);
            }

            // Code page 1252 is single-byte, so the string has one character per byte, matching
            // lengthOfRawData.
            string datosImagen = System.Text.Encoding.GetEncoding(1252).GetString(byArray);

            sourceBitmap.UnlockBits(bmd);


            tamanoImagen = lengthOfRawData;
            anchoImagen = bmd.Stride;

            return datosImagen;
        }
    }

    /// <summary>
    /// A fixed set of five font codes, 1 to 5. The private constructor allows no others, and
    /// ToString yields the digit for use in a command string.
    /// </summary>
    public class StandardZebraFont
    {
        public static readonly StandardZebraFont LARGEST = new StandardZebraFont(5);
        public static readonly StandardZebraFont LARGE = new StandardZebraFont(4);
        public static readonly StandardZebraFont NORMAL = new StandardZebraFont(3);
        public static readonly StandardZebraFont SMALL = new StandardZebraFont(2);
        public static readonly StandardZebraFont SMALLEST = new StandardZebraFont(1);
        private readonly int code;
        private StandardZebraFont(int code) { this.code = code; }

        public override string ToString()
        {
            return code.ToString();
        }
    }

    /// <summary>
    /// Holds the target printer name and a job name, which the public constructor fixes as "Zebra
    /// Printing".
    /// </summary>
    public class ZebraPrinter : IRawPrinter { 
  private readonly string rawPrinterName; 
  private readonly string jobName; 
  public ZebraPrinter(string rawPrinterName) : 
    this(rawPrinterName, "Zebra Printing") { } 
 
  private ZebraPrinter(string rawPrinterName,  string jobName) { 
    this.rawPrinterName = rawPrinterName; 
    this.jobName = jobName; 
  } 
 
  // Sends zebra print job to the raw printer 
  public void Print(String rawData) { 
    // Hands the string unchanged to RawPrinter.SendToPrinter under the stored job and printer
    // names.
    RawPrinter.SendToPrinter(jobName, rawData, rawPrinterName); 
  } 
 
  // Creates and sends zebra print job to the printer 
  public void Print(IZebraCommand command) { 
    // Converts the command with the argument "1" and sends it through the string overload.
    Print(command.ToZebraInstruction("1")); 
  } 
 } 
}
