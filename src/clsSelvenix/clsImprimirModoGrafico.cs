/*
 * Prints a document onto a graphics print page by following a layout file, filling its fields from
 * a DataSet. ImprimirModoGrafico reads the file's configuration line to set the font, line height,
 * character width, printer and copies. If that line asks for text mode, it hands the whole job to
 * clsImprimirModoTexto; otherwise it starts printing. The PrintPage handler rereads the file line
 * by line and routes each line to images, table blocks, conditional blocks or plain lines.
 * ProcesaComando splits a line into literal runs and bracketed fields, ProcesaCampo resolves and
 * pads each piece, and ImprimeTexto draws it at the shared PosX/PosY, while the operation flags
 * stop operands from being drawn.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Drawing.Printing;

namespace PelviVan.clsSelvenix
{
    class clsImprimirModoGrafico
    {
        /// <summary>
        /// Printed once per call; its PrintPage handler draws the page, and HasMorePages is never
        /// set, so the output is one page.
        /// </summary>
        private PrintDocument DocPrint = new PrintDocument();
        /// <summary>
        /// Set at the start of each PrintPage event, then used by ImprimeTexto and ImprimeImagen
        /// for every draw on that page.
        /// </summary>
        private Graphics G;

        private Font FuenteImpresion;

        /// <summary>
        /// Vertical step per printed line: the font height times the multiplier from the
        /// configuration line.
        /// </summary>
        private float AltoRenglon = 0;
        /// <summary>
        /// Page width given to one layout character. A field's column index times this value gives
        /// its X position. The configuration line replaces this default.
        /// </summary>
        private float AnchoCaracter = 4.4646F;
        /// <summary>
        /// Current drawing position. PosY grows as lines and images are drawn; PosX is reset to 0
        /// at the start of every command.
        /// </summary>
        private float PosY = 0;
        private float PosX = 0;
        /// <summary>
        /// While true, ImprimeTexto draws with FuenteImpresionAux instead of the configured font.
        /// </summary>
        private bool FuenteAuxiliar = false;
        private Font FuenteImpresionAux;
        /// <summary>
        /// Font family from the configuration line, reused for every auxiliary font.
        /// </summary>
        private string NombreLetra = "";

        /// <summary>
        /// While any of these flags is set, ProcesaCampo returns its value without drawing it, so
        /// operands and joined parts are not printed on their own.
        /// </summary>
        private bool EstaEnOperacion = false;
        private bool Suma = false;
        private bool Resta = false;
        private bool Division = false;
        private bool Multi = false;
        private bool Concatenar = false;

        private DataSet _Datos;
        private string RutaArchivo;
        private string _Impresora;
        private string ModoImpresion;

        public void ImprimirModoGrafico(out string Error, DataSet Datos, string Copias, string FormatoImpresion, string Impresora)
        {
            Error = "";
            string Linea = "";
            string[] arrTmp;
            int SizeFont;

            _Datos = Datos;
            _Impresora = Impresora;
            // The layout file is named after FormatoImpresion and sits in the fixed impresiones
            // folder. ProcesaCampo and ProcesaImagen reopen the same file later.
            RutaArchivo = string.Format(@"{0}\impresiones\{1}.txt", @"C:\Selvenix\PelviVan", FormatoImpresion);

            try
            {
                StreamReader Reader = new StreamReader(RutaArchivo, Encoding.Default);
                while (!Reader.EndOfStream)
                {
                    Linea = Reader.ReadLine();
                    if (Linea.Contains("***") && Linea.Contains("CONFIGURA"))
                    {
                        // The configuration fields are split by ';': [1] mode, [2] font name, [3]
                        // size, [4] character width, [5] optional line-height multiplier. For
                        // example, "***CONFIGURA;Grafico;Arial;8;4.5;1.2".
                        arrTmp = Linea.Split(';');
                        ModoImpresion = arrTmp[1];
                        // The two printer classes hand off to each other on this value, so the
                        // mode on the configuration line decides which one draws. The delegate's
                        // Error is passed back unchanged.
                        if (ModoImpresion.Contains("Texto"))
                        {
                            Reader.Close();
                            clsImprimirModoTexto Impresion = new clsImprimirModoTexto();
                            Impresion.ImprimirModoTexto(out Error, Datos, Copias, FormatoImpresion, Impresora);
                            return;
                        }
                        NombreLetra = arrTmp[2];
                        // A non-integer size makes Convert.ToInt16 throw, and the outer catch puts
                        // that message in Error.
                        SizeFont = Convert.ToInt16(arrTmp[3]);
                        FuenteImpresion = new Font(NombreLetra, SizeFont);
                        // Field 5 is used only when it exists and has no '*'. Values below 1 are
                        // raised to 1. With a font height of 13 and 1.5 the step is 19.5; with no
                        // multiplier it is 13 × 1.05 = 13.65.
                        if (arrTmp.Length > 5 && !arrTmp[5].Contains("*"))
                        {
                            float Multiplicador = (float)Convert.ToDouble(arrTmp[5]);
                            if (Multiplicador < 1) Multiplicador = 1;
                            AltoRenglon = FuenteImpresion.Height * Multiplicador;
                        }
                        else
                            AltoRenglon = FuenteImpresion.Height * 1.05F;
                        AnchoCaracter = (float)Convert.ToDecimal(arrTmp[4]);
                        DocPrint.DefaultPageSettings.PrinterSettings.PrinterName = _Impresora;
                        DocPrint.DefaultPageSettings.PrinterSettings.Copies = Convert.ToInt16(Copias);
                        // Only the first configuration line is read here. The remaining lines are
                        // left for the PrintPage handler.
                        break;
                    }
                }

                // The handler must be attached before Print. An exception it throws carries the
                // failing layout line, and this catch reports that message in Error.
                DocPrint.PrintPage += new PrintPageEventHandler(preparaImpresion);
                DocPrint.Print();
                Reader.Close();
            }
            catch (System.Exception ex)
            {
                Error = ex.Message;
            }
        }

        /// <summary>
        /// Reads "Saldo" from the last row of the first table whose name contains "dtsDocumento". A
        /// missing table, missing column, empty table or unparsable text leaves 0, so the result is
        /// false.
        /// </summary>
        private bool ChecarSaldo(DataSet Data)
        {
            string Saldo = "";
            double SaldoDouble = 0;
            try
            {
                foreach (DataTable Tabla in Data.Tables)
                {
                    if (Tabla.TableName.Contains("dtsDocumento"))
                    {
                        foreach (DataRow Fila in Tabla.Rows)
                        {
                            Saldo = Fila["Saldo"].ToString();
                        }
                        break;
                    }
                }
                Saldo.Trim();
                SaldoDouble = Convert.ToDouble(Saldo);
            }
            catch { }

            // The small threshold treats rounding residue as no balance. For example, 0.0000005
            // gives false and 0.01 gives true.
            if (SaldoDouble > 0.000001)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Reads the layout file from the start for the page. The tests are ordered: FIN,
        /// CONFIGURA, IMG, "&lt;&lt;" table start, "&gt;&gt;" table end, "&lt;-" block start,
        /// "-&gt;" block end, then body lines. A line is handled by the first test it matches, so a
        /// line holding both "IMG" and "&lt;&lt;" is treated as an image.
        /// </summary>
        private void preparaImpresion(object sender, PrintPageEventArgs e)
        {
            string Linea = "";
            string Comando = "";
            string DetalleTabla = "";
            string Cortesias = "";
            bool show = false;
            bool Esta = false;
            bool EstaBN = false;
            // -1 means the table block reserves no fixed number of lines.
            int iLimiteLineasCortesias = -1;
            G = e.Graphics;

            StreamReader Reader = new StreamReader(RutaArchivo, Encoding.Default);
            while (!Reader.EndOfStream)
            {
                try
                {
                    Linea = Reader.ReadLine();
                    // Lines after FIN are never printed. Alias lines there are still found,
                    // because ProcesaCampo and ProcesaImagen scan the whole file.
                    if (Linea.Contains("***") && Linea.Contains("FIN"))
                    {
                        break;
                    }
                    else if (Linea.Contains("***") && Linea.Contains("CONFIGURA"))
                        ModoImpresion = "ModoGrafico";
                    else if (Linea.Contains("IMG"))
                        ProcesaImagen(Linea);
                    else if (Linea.Contains("<<"))
                    {
                        // "<<Tabla|n" names the DataTable and reserves n lines, for example
                        // "<<Detalle|5".
                        if (Linea.Contains("|"))
                        {
                            string[] Clave = Linea.Split('|');
                            Cortesias = Clave[0].Replace("<<", "");
                            iLimiteLineasCortesias = Convert.ToInt32(Clave[1].ToString());
                        }
                        else
                            Cortesias = Linea.Replace("<<", "");
                    }
                    else if (Linea.Contains(">>"))
                    {
                        // Body lines are joined with no separator and split again on ';' in
                        // ProcesaTabla, so each detail command must end with ';'.
                        ProcesaTabla(Cortesias, DetalleTabla, _Datos);
                        Cortesias = "";
                        DetalleTabla = "";
                        // The count was lowered once per body line and does not depend on how many
                        // rows were printed. "|5" with two body lines adds three blank steps of
                        // AltoRenglon after the table.
                        if (iLimiteLineasCortesias > 0)
                        {
                            for (int x = 0; x < iLimiteLineasCortesias; x++)
                                ProcesaComando("", _Datos);
                        }
                        iLimiteLineasCortesias = -1;
                    }
                    else if (Linea.Contains("<-"))
                    {
                        if (Linea.Contains("|"))
                        {
                            string[] Clave = Linea.Split('|');
                            Comando = Clave[0].Replace("<-", "");
                            Double TamanoFuente = Convert.ToDouble(Clave[1]);
                            if (Clave[2].Trim() != "")
                            {
                                if (Clave[2].Trim() == "R")
                                    FuenteImpresionAux = new Font(NombreLetra, (float)TamanoFuente, FontStyle.Regular);
                                else if (Clave[2].Trim() == "B")
                                    FuenteImpresionAux = new Font(NombreLetra, (float)TamanoFuente, FontStyle.Bold);
                                else if (Clave[2].Trim() == "I")
                                    FuenteImpresionAux = new Font(NombreLetra, (float)TamanoFuente, FontStyle.Italic);
                                FuenteAuxiliar = true;
                            }
                            else
                                FuenteImpresionAux = new Font(NombreLetra, (float)TamanoFuente);

                            FuenteAuxiliar = true;

                            // A block whose name contains "Pagare" prints only when ChecarSaldo
                            // finds a positive balance. EstaBN marks the block as conditional.
                            if(Comando.Contains("Pagare"))
                            {
                                show = ChecarSaldo(_Datos);
                                EstaBN = true;
                            }
                            Esta = true;
                        }
                        else
                        {
                            Comando = Linea.Replace("<-", "");
                            // A Pagare block without a size also prints only with a balance.
                            if(Comando.Contains("Pagare"))
                            {
                                show = ChecarSaldo(_Datos);
                                EstaBN = true;
                            }
                            Esta = true;
                        }
                    }
                    else if (Linea.Contains("->"))
                    {
                        // Closing a block clears its name, its conditional state and the auxiliary
                        // font, so later lines go back to the configured font.
                        Comando = "";
                        Esta = false;
                        FuenteAuxiliar = false;
                        show = false;
                        EstaBN = false;
                    }
                    else if (show && EstaBN)
                        ProcesaComando(Linea, _Datos);
                    else if (Esta && !EstaBN)
                        ProcesaComando(Linea, _Datos);
                    else if (Cortesias != "")
                    {
                        // Body lines of an open table are collected, not printed. Lines of a
                        // "Pagare" block with no balance match no branch while Esta is true, so
                        // they are skipped.
                        if (iLimiteLineasCortesias != -1)
                            iLimiteLineasCortesias--;
                        DetalleTabla += Linea;
                    }
                    else if (!Esta && Linea.Contains("|"))
                    {
                        // A line outside any block may carry its own font: "text|size|style". That
                        // font applies to this line only. A blank style uses Arial, not the
                        // configured family.
                        string[] Clave = Linea.Split('|');
                        Double TamanoFuente = Convert.ToDouble(Clave[1]);
                        if (Clave[2].Trim() != "")
                        {
                            if (Clave[2].Trim() == "R")
                                FuenteImpresionAux = new Font(NombreLetra, (float)TamanoFuente, FontStyle.Regular);
                            else if (Clave[2].Trim() == "B")
                                FuenteImpresionAux = new Font(NombreLetra, (float)TamanoFuente, FontStyle.Bold);
                            else if (Clave[2].Trim() == "I")
                                FuenteImpresionAux = new Font(NombreLetra, (float)TamanoFuente, FontStyle.Italic);
                            FuenteAuxiliar = true;
                        }
                        else
                            FuenteImpresionAux = new Font("Arial", (float)TamanoFuente);
                        FuenteAuxiliar = true;
                        ProcesaComando(Clave[0], _Datos);
                        FuenteAuxiliar = false;
                    }
                    else if (!Esta)
                        ProcesaComando(Linea, _Datos);
                }
                catch (System.Exception ex)
                {
                    // The reader is closed before rethrowing, and the failing line is prefixed to
                    // the message, as in "[Doc.Total] - message".
                    Reader.Close();
                    throw new System.Exception(Linea + " - " + ex.Message);
                }
            }
            Reader.Close();
        }

        /// <summary>
        /// Prints one layout line at the current PosY. An empty command advances one line. CORTE
        /// and ABRIR send fixed raw sequences straight to the printer without moving PosY. A line
        /// with '[' is cut into literal runs and fields that share one row. Any other line is drawn
        /// as a single piece.
        /// </summary>
        private void ProcesaComando(string Comando, DataSet Datos, DataRow FilaSeleccionada = null)
        {
            string EnviaComando = "";
            string Campo = "";
            string Aux = "";
            bool Identificador = false;
            PosX = 0;

            if (Comando == "")
                PosY += AltoRenglon;
            else if (Comando.Contains("***") && Comando.Contains("CORTE"))
            {
                clsImpresora.SendStringToPrinter(_Impresora, "\x1bm");
                EnviaComando = "";
            }
            else if (Comando.Contains("***") && Comando.Contains("ABRIR"))
            {
                clsImpresora.SendStringToPrinter(_Impresora, "\x1bp\0\x0f\x96");
                EnviaComando = "";
            }
            else if (Comando.Contains("["))
            {
                // Each ImprimeTexto call moves PosY down, so the row's Y is saved and restored
                // after every piece to keep the pieces on one line.
                float PosAuxY = PosY;
                for (int x = 0; x < Comando.Length; x++)
                {
                    Campo = Comando.Substring(x, 1);
                    if (Campo == "[")
                    {
                        Identificador = true;
                        // The pending literal ends just before '[', so its start column is x minus
                        // its length. In "Total: [Doc.Total]", '[' is at 7 and the literal is 7
                        // characters, so PosX is 0.
                        PosX = (x - EnviaComando.Length - Aux.Length) * AnchoCaracter;
                        ProcesaCampo(EnviaComando, Datos, FilaSeleccionada);
                        PosY = PosAuxY;
                        EnviaComando = "";
                    }
                    // Everything from '[' through ']' goes into Aux, brackets and spaces included,
                    // so ProcesaCampo can read the alignment and width.
                    if (Identificador)
                        Aux += Campo;
                    else
                        EnviaComando += Campo;
                    if (Campo == "]")
                    {
                        // Aux holds x − start + 1 characters, so with '[' at 7 and ']' at 17 PosX
                        // is (17 − 11) × AnchoCaracter. A field at column 0 gives −1, which is
                        // clamped to 0.
                        PosX = (x - Aux.Length) * AnchoCaracter;
                        if (PosX < 0) PosX = 0;
                        ProcesaCampo(Aux, Datos, FilaSeleccionada);
                        PosY = PosAuxY;
                        Aux = "";
                        Identificador = false;
                    }

                    // Literal text after the last field is drawn when the final character is
                    // reached.
                    if ((x + 1) == Comando.Length && EnviaComando != "")
                    {
                        PosX = (x - EnviaComando.Length - Aux.Length) * AnchoCaracter;
                        ProcesaCampo(EnviaComando, Datos, FilaSeleccionada);
                        PosY = PosAuxY;
                        EnviaComando = "";
                    }
                }
                // Whatever the number of pieces, the row advances exactly one line.
                PosY = PosAuxY + AltoRenglon;
            }
            else
            {
                // A line without brackets is treated as a single field. Text that matches no alias
                // or table comes back unchanged and prints as written.
                ProcesaCampo(Comando, Datos, FilaSeleccionada);
            }
        }

        /// <summary>
        /// Resolves one field and draws it padded to the width of the original token. The alignment
        /// comes from the inner spaces: "[ x ]" is centred, "[ x]" is right-aligned, anything else
        /// is left-aligned.
        /// </summary>
        private string ProcesaCampo(string Campo, DataSet Datos, DataRow FilaSeleccionada = null, int maximo = 0)
        {
            // The width is taken before the brackets are removed, so a token reserves its full
            // length. "[Doc.Total   ]" reserves 14 columns.
            int Tamano = Campo.Length;
            string txtResult = "";
            string AuxCampo = "";
            bool Result = false;
            string Alineacion = "I";
            if (Campo.Contains("[ ") && Campo.Contains(" ]"))
                Alineacion = "C";
            else if (Campo.Contains("[ "))
                Alineacion = "D";

            if (Campo.Contains("[") && Campo.Contains("]"))
            {
                Campo = Campo.Replace("[", "");
                Campo = Campo.Replace("]", "");
                Campo = Campo.Trim();
            }
            
            // Any field holding + - * or / is evaluated by OperacionesCampos. Its two-decimal
            // result skips the lookup below.
            if (Campo.Contains("+") || Campo.Contains("-") || Campo.Contains("*") || Campo.Contains("/"))
            {
                Campo = OperacionesCampos(Campo, Datos, FilaSeleccionada);
                Result = true;
            }
            // The parts are joined with no separator. Each part is padded only to its own length.
            if (Campo.Contains("&"))
            {
                string[] Campos = Campo.Split('&');
                Campo = "";
                // The parts are read from the current row and drawn only once joined.
                Concatenar = true;
                for (int i = 0; i < Campos.Length; i++)
                    Campo += ProcesaCampo(Campos[i], Datos, FilaSeleccionada, Tamano);
                Concatenar = false;
                Result = true;
            }

            if (!Result)
            {
                // A field with no '.' is matched against the "&&;alias;replacement;format" lines.
                // The first alias found inside the field is replaced. "&&;Total;Doc.Total;{0:N2}"
                // turns "Total" into "Doc.Total", and the format is kept for the value read below.
                // A missing fourth item throws, is caught, and leaves no format.
                if (!Campo.Contains("."))
                {
                    StreamReader Reader = new StreamReader(RutaArchivo, Encoding.Default);
                    while (!Reader.EndOfStream)
                    {
                        string[] Valor = Reader.ReadLine().Split(';');
                        if (Valor[0] == "&&" && Campo.Contains(Valor[1]))
                        {
                            Campo = Campo.Replace(Valor[1], Valor[2]);
                            try
                            {
                                if (Valor[3] != null)
                                {
                                    AuxCampo = Valor[3].Trim();
                                    Campo = String.Format(Valor[3].Trim(), Convert.ToDouble(Campo));
                                }
                            }
                            catch { }
                            break;
                        }
                    }
                    Reader.Close();
                }

                // "Tabla.Columna" gets "dts" put in front of the table name unless the name
                // contains "Corte". The first table whose name contains that text is used, and the
                // value comes from its last row. With a current row, the column is read from that
                // row. Text without '.' throws on arrTmp[1], so it stays as written.
                string[] arrTmp = Campo.Split('.');
                txtResult = Campo;
                try
                {
                    if (!arrTmp[0].Contains("Corte"))
                        arrTmp[0] = "dts" + arrTmp[0];

                    if (FilaSeleccionada != null)
                    {
                        txtResult = FilaSeleccionada[arrTmp[1]].ToString();
                    }
                    else
                    {
                        foreach (DataTable Tabla in Datos.Tables)
                        {
                            if (Tabla.TableName.Contains(arrTmp[0]))
                            {
                                foreach (DataRow Fila in Tabla.Rows)
                                {
                                    txtResult = Fila[arrTmp[1]].ToString();
                                }
                                break;
                            }
                        }
                    }
                }
                catch { }
                try
                {
                    // The alias format is applied to the value read from the data, for example
                    // "1234.5" with "{0:N2}", in the current culture.
                    if (AuxCampo != "") txtResult = String.Format(AuxCampo, Convert.ToDouble(txtResult));
                }
                catch { }
                try
                {
                    // This sets Campo to txtResult. An empty Campo makes Replace throw, which
                    // leaves Campo empty.
                    Campo = Campo.Replace(Campo, txtResult);
                }
                catch
                { }
            }

            // The count of characters beyond the width. Right alignment uses it to keep the
            // rightmost characters.
            int result = Campo.Length - Tamano;
            if (result < 0) result = 0;

            StringFormat strFormato = new StringFormat();
            if (Alineacion == "I")
            {
                // For width 6, "ABCDEFGH" becomes "ABCDEF" and "AB" becomes "AB    ".
                Campo = Campo.PadRight(Tamano).Substring(0, Tamano);
            }
            else if (Alineacion == "D")
            {
                // For width 6, "12.50" becomes " 12.50", and "1234567.00" has 4 extra characters,
                // so it becomes "567.00".
                Campo = Campo.PadLeft(Tamano).Substring(result, Tamano);
                strFormato.Alignment = StringAlignment.Far;
                strFormato.LineAlignment = StringAlignment.Far;
            }
            else
            {
                // For width 9 and "ABC", r is 6 and w is 6, which gives "   ABC   ". For width 5
                // and "ABCDEFG", r is −2 and w is 6, and the cut keeps "ABCDE".
                int r = Tamano - Campo.Length;
                int w = (r / 2) + Campo.Length;
                Campo = Campo.PadLeft(w).PadRight(Tamano).Substring(0, Tamano);
                strFormato.Alignment = StringAlignment.Center;
                strFormato.LineAlignment = StringAlignment.Center;
            }
            Result = false;

            // Operands and concatenated parts are only returned. The outer call draws the finished
            // result once the flags are cleared.
            if (!EstaEnOperacion && !Suma && !Resta && !Division && !Multi && !Concatenar)
            {
                ImprimeTexto(Campo, strFormato);
            }

            if (EstaEnOperacion)
                return txtResult;
            else
                return Campo;
        }

        /// <summary>
        /// Evaluates one kind of operator per field, checked in order +, -, *, /; the first
        /// operand is the start value and the others are applied left to right. Unparsable operands
        /// are skipped. Result is formatted with two decimals, e.g. 10.5+2 gives "12.50".
        /// </summary>
        private string OperacionesCampos(string campo, DataSet Datos, DataRow FilaSeleccionada = null)
        {
            string Result = "";
            double ResultOpe = 0;
            // With this flag set, each operand's ProcesaCampo returns the raw value and draws
            // nothing.
            EstaEnOperacion = true;

            if (campo.Contains("+"))
            {
                Suma = true;
                string[] Campos = campo.Split('+');
                for (int i = 0; i < Campos.Length; i++)
                {
                    try
                    {
                        // Each operand is wrapped in brackets again so ProcesaCampo strips and
                        // trims it. Operands without '.' are resolved through the aliases or kept
                        // as written.
                        Campos[i] = "[" + Campos[i] + "]";
                        Result = ProcesaCampo(Campos[i], Datos, FilaSeleccionada);
                        // Addition starts from 0 and adds every operand. The other operators start
                        // from the first operand. Any operand that fails to parse is skipped by
                        // the catch.
                        ResultOpe += Convert.ToDouble(Result);
                    }
                    catch { }
                }
                Suma = false;
            }
            else if (campo.Contains("-"))
            {
                Resta = true;
                string[] Campos = campo.Split('-');
                for (int i = 0; i < Campos.Length; i++)
                {
                    try
                    {
                        Campos[i] = "[" + Campos[i] + "]";
                        Result = ProcesaCampo(Campos[i], Datos, FilaSeleccionada);
                        if (i == 0)
                            ResultOpe = Convert.ToDouble(Result);
                        else
                            ResultOpe -= Convert.ToDouble(Result);
                    }
                    catch { }
                }
                Resta = false;
            }
            else if (campo.Contains("*"))
            {
                Multi = true;
                string[] Campos = campo.Split('*');
                for (int i = 0; i < Campos.Length; i++)
                {
                    try
                    {
                        Campos[i] = "[" + Campos[i] + "]";
                        Result = ProcesaCampo(Campos[i], Datos, FilaSeleccionada);
                        if (i == 0)
                            ResultOpe = Convert.ToDouble(Result);
                        else
                            ResultOpe *= Convert.ToDouble(Result);
                    }
                    catch { }
                }
                Multi = false;
            }
            else if (campo.Contains("/"))
            {
                Division = true;
                string[] Campos = campo.Split('/');
                for (int i = 0; i < Campos.Length; i++)
                {
                    try
                    {
                        Campos[i] = "[" + Campos[i] + "]";
                        Result = ProcesaCampo(Campos[i], Datos, FilaSeleccionada);
                        if (i == 0)
                            ResultOpe = Convert.ToDouble(Result);
                        else
                            ResultOpe /= Convert.ToDouble(Result);
                    }
                    catch { }
                }
                Division = false;
            }
            EstaEnOperacion = false;
            // Two fixed decimals in the current culture, so 12.5 gives "12.50".
            Result = String.Format("{0:F2}", ResultOpe);
            return Result;
        }

        /// <summary>
        /// Finds the table by exact name. A missing table throws, and preparaImpresion reports the
        /// error with its line. For each row, every ';'-separated command is printed with that row
        /// as the current row. A trailing ';' leaves an empty command, which adds a blank line for
        /// each row.
        /// </summary>
        private void ProcesaTabla(string NombreTabla, string Comando, DataSet Datos)
        {
            string[] arrTmp;
            DataTable Tabla = Datos.Tables[NombreTabla];
            if (Comando.Contains(";"))
            {
                arrTmp = Comando.Split(';');
            }
            else
            {
                arrTmp = new string[] { Comando };
            }
            foreach (DataRow Item in Tabla.Rows)
            {
                for (int i = 0; i < arrTmp.Length; i++)
                    ProcesaComando(arrTmp[i], Datos, Item);
            }
        }

        /// <summary>
        /// Brackets are removed and only names without '.' are handled. The first alias found
        /// supplies the image file, relative to the fixed folder, and its items 3 to 6 give top,
        /// left, width and height. If no alias matches, nothing is drawn.
        /// </summary>
        private void ProcesaImagen(string Comando)
        {
            string Comando2 = Comando.Trim();
            Comando2 = Comando2.Replace("[", "");
            Comando2 = Comando2.Replace("]", "");

            if (!Comando2.Contains("."))
            {
                using (StreamReader Reader = new StreamReader(RutaArchivo, Encoding.Default))
                while (!Reader.EndOfStream)
                {
                    string[] Valor = Reader.ReadLine().Split(';');
                    if (Valor[0] == "&&" && Comando2.Contains(Valor[1]))
                    {
                        Comando2 = Comando2.Replace(Valor[1], Valor[2]);
                        // This local path hides the field, so the field still points to the layout
                        // file for later reads.
                        string RutaArchivo = string.Format(@"{0}\{1}", @"C:\Selvenix\PelviVan", Comando2.Trim());
                        if (Comando.Contains("IMG0"))
                            RutaArchivo = string.Format(@"{0}\{1}", @"C:\Selvenix\PelviVan", App.SessionCodigo + "logotipo.jpg");
                        ImprimeImagen(Valor[3].Trim(), Valor[4].Trim(), Valor[5].Trim(), Valor[6].Trim(), RutaArchivo);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The rectangle is as wide as the padded text's column count times AnchoCaracter and as
        /// tall as the font in use. The text is trimmed, aligned inside the rectangle, and then
        /// PosY moves down one line.
        /// </summary>
        private void ImprimeTexto(string Comando, StringFormat strFormato)
        {
            float Width = Comando.Length * AnchoCaracter;

            if (FuenteAuxiliar)
            {
                Rectangle Rect = new Rectangle((int)PosX, (int)PosY, (int)Width, FuenteImpresionAux.Height);

                G.DrawString(Comando.Trim(), FuenteImpresionAux, Brushes.Black, Rect, strFormato);
            }
            else
            {
                Rectangle Rect = new Rectangle((int)PosX, (int)PosY, (int)Width, FuenteImpresion.Height);

                G.DrawString(Comando.Trim(), FuenteImpresion, Brushes.Black, Rect, strFormato);
            }
            PosY += AltoRenglon;
        }

        private void ImprimeImagen(string top, string left, string ancho, string alto, string RutaArchivo)
        {
            try
            {
                double Multiplicador = 0.0125;
                // Dividing by 0.0125 multiplies by 80, so a top of 0.5 becomes 40 units below the
                // current PosY. Left, width and height are absolute. Values above about 409.6
                // overflow Int16 and end up in the catch.
                int T = Convert.ToInt16(Convert.ToDouble(top) / Multiplicador) + (int)PosY;
                int L = Convert.ToInt16(Convert.ToDouble(left) / Multiplicador);
                int A = Convert.ToInt16(Convert.ToDouble(ancho) / Multiplicador);
                int H = Convert.ToInt16(Convert.ToDouble(alto) / Multiplicador);

                G.DrawImage(Image.FromFile(RutaArchivo), L, T, A, H);
                // Text after the image starts below it.
                PosY += Convert.ToSingle(H);
            }
            catch (System.Exception ex)
            {
                // On failure the position still moves down one line, and the image path is
                // prefixed to the rethrown message.
                PosY += AltoRenglon;
                throw new System.Exception(RutaArchivo + " - " + ex.Message);
            }
        }
    }
}
