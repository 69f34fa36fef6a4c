/*
 * Prints a document as raw text lines by following a layout file, filling its fields from a
 * DataSet. ImprimirModoTexto checks the configuration lines first and hands the job to
 * clsImprimirModoGrafico when the mode asks for graphics. Otherwise preparaImpresion reads the
 * whole file once per copy and handles the same markers as graphics mode. Each command is built
 * into one string whose fields are padded to their token width, giving fixed columns. Each line is
 * sent through clsImpresora followed by a fixed feed sequence.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;

namespace PelviVan.clsSelvenix
{
    class clsImprimirModoTexto
    {
        private string RutaArchivo;
        private DataSet _Datos;
        private string _Impresora;
        /// <summary>
        /// EstaEnOperacion makes ProcesaCampo return raw operand values. EsOperacion marks a
        /// computed or joined field so it skips the lookup, and it is cleared at the end of each
        /// ProcesaCampo.
        /// </summary>
        private bool EstaEnOperacion = false;
        private bool EsOperacion = false;
        private string ModoImpresion;


        public void ImprimirModoTexto(out string Error, DataSet Datos, string Copias, string FormatoImpresion, string Impresora)
        {
            Error = "";
            string Linea = "";

            _Datos = Datos;
            _Impresora = Impresora;
            RutaArchivo = string.Format(@"{0}\impresiones\{1}.txt", @"C:\Selvenix\PelviVan", FormatoImpresion);

            try
            {
                StreamReader Reader = new StreamReader(RutaArchivo, Encoding.Default);

                while (!Reader.EndOfStream)
                {
                    Linea = Reader.ReadLine();
                    // Every configuration line is checked. Any that names graphics mode hands the
                    // job over and returns.
                    if (Linea.Contains("***") && Linea.Contains("CONFIGURA"))
                    {
                        string[] arrTmp = Linea.Split(';');
                        ModoImpresion = arrTmp[1];
                        if (ModoImpresion.Contains("Grafico"))
                        {
                            Reader.Close();
                            clsImprimirModoGrafico Impresion = new clsImprimirModoGrafico();
                            Impresion.ImprimirModoGrafico(out Error, Datos, Copias, FormatoImpresion, Impresora);
                            return;
                        }
                    }
                }

                // Each copy reads the layout file again. A value of 1, 0 or less prints once; a
                // non-numeric value throws into the catch.
                int CopiasImp = Convert.ToInt16(Copias);
                if (CopiasImp > 1)
                {
                    for (int y = 0; y < CopiasImp; y++)
                    {
                        preparaImpresion();
                    }
                }
                else
                    preparaImpresion();
                Reader.Close();
            }

            catch (System.Exception ex)
            {
                Error = ex.Message;
            }
        }

        /// <summary>
        /// Returns true only when the last "Saldo" in the first table whose name contains
        /// "dtsDocumento" is above 0.000001. Any failure gives false.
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
        /// Unlike graphics mode, every "&lt;-" block here depends on ChecarSaldo, and block headers
        /// take no font options. The using block closes the file when FIN returns.
        /// </summary>
        private void preparaImpresion()
        {
            string Linea = "";
            string Comando = "";
            string DetalleTabla = "";
            string Cortesias = "";
            int iLimiteLineasCortesias = -1;
            bool show = false;
            bool Esta = false;

            using (StreamReader Reader = new StreamReader(RutaArchivo, Encoding.Default))
            while (!Reader.EndOfStream)
            {
                try
                {
                    Linea = Reader.ReadLine();
                    if (Linea.Contains("***") && Linea.Contains("FIN"))
                        return;
                    else if (Linea.Contains("***") && Linea.Contains("CONFIGURA"))
                        ModoImpresion = "ModoTexto";
                    else if (Linea.Contains("IMG"))
                        ProcesaImagen(Linea);
                    else if (Linea.Contains("<<"))
                    {
                        if (Linea.Contains("|"))
                        {
                            string[] Clave = Linea.Split('|');
                            Cortesias = Clave[0].Replace("<<", "");
                            // "<<Tabla|n" reserves n printed lines for the table. Body lines lower
                            // the count before the table is printed.
                            iLimiteLineasCortesias = Convert.ToInt32(Clave[1].ToString());
                        }
                        else
                            Cortesias = Linea.Replace("<<", "");
                    }
                    else if (Linea.Contains(">>"))
                    {
                        int lines;
                        // ProcesaTabla prints no more than the remaining limit and reports how
                        // many rows it visited. With "|10" and one body line the limit is 9, so
                        // four rows leave 5 filler lines. With no limit, the count stays negative
                        // and no filler is added.
                        ProcesaTabla(Cortesias, DetalleTabla, _Datos, out lines, iLimiteLineasCortesias);
                        Cortesias = "";
                        DetalleTabla = "";
                        iLimiteLineasCortesias = iLimiteLineasCortesias - lines;
                        if (iLimiteLineasCortesias > 0)
                        {
                            for (int x = 0; x < iLimiteLineasCortesias; x++)
                                ProcesaComando("\n", _Datos);
                        }
                        iLimiteLineasCortesias = -1;
                    }
                    else if (Linea.Contains("<-"))
                    {
                        Comando = Linea.Replace("<-", "");
                        // A block prints only while the document shows a positive balance.
                        // Otherwise its lines match no branch, because Esta is true.
                        show = ChecarSaldo(_Datos);
                        Esta = true;
                    }
                    else if (Linea.Contains("->"))
                    {
                        Comando = "";
                        Esta = false;
                        show = false;
                    }
                    else if (show && Comando != "")
                        ProcesaComando(Linea, _Datos);
                    else if (Cortesias != "")
                    {
                        // Body lines of an open table are collected for ProcesaTabla, and each one
                        // lowers the reserved count.
                        if (iLimiteLineasCortesias != -1)
                            iLimiteLineasCortesias--;
                        DetalleTabla += Linea;
                    }
                    else if (!Esta)
                        ProcesaComando(Linea, _Datos);
                }
                catch (System.Exception ex)
                {
                    Reader.Close();
                    throw new System.Exception(Linea + " - " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds one output string per command. Empty, CORTE and ABRIR commands become fixed
        /// sequences. Bracketed fields are replaced in place by padded values, and literal text is
        /// copied. The result is always sent, followed by a feed.
        /// </summary>
        private void ProcesaComando(string Comando, DataSet Datos, DataRow FilaSeleccionada = null)
        {
            string EnviaComando = "";
            string Campo = "";
            string Aux = "";
            bool Identificador = false;

            if (Comando == "")
                EnviaComando = "\x1bd\x01";
            else if (Comando.Contains("***") && Comando.Contains("CORTE"))
                EnviaComando = "\x1bm";
            else if (Comando.Contains("***") && Comando.Contains("ABRIR"))
                EnviaComando = "\x1bp\0\x0f\x96";
            else if (Comando.Contains("["))
            {
                for (int x = 0; x < Comando.Length; x++)
                {
                    Campo = Comando.Substring(x, 1);
                    if (Campo == "[")
                        Identificador = true;

                    if (Identificador)
                        Aux += Campo;
                    else
                        EnviaComando += Campo;
                    if (Campo == "]")
                    {
                        // The field is passed with its brackets and returns padded to the token's
                        // length, so later text keeps its column. Text after a '[' that never
                        // closes is dropped.
                        EnviaComando += ProcesaCampo(Aux, Datos, FilaSeleccionada);
                        Aux = "";
                        Identificador = false;
                    }
                }
            }
            else
                EnviaComando = Comando;
            ImprimeTexto(EnviaComando);
        }

        /// <summary>
        /// maximo lets the parts of a '&amp;' field use the whole token's width instead of their
        /// own.
        /// </summary>
        private string ProcesaCampo(string Campo, DataSet Datos, DataRow FilaSeleccionada = null, int maximo = 0)
        {
            int Tamano;
            if (maximo > 0)
                Tamano = maximo;
            else
                Tamano = Campo.Length;
            string txtResult = "";
            string AuxCampo = "";
            string Alineacion = "I";
            if (Campo.Contains("[ ") && Campo.Contains(" ]"))
                Alineacion = "C";
            else if (Campo.Contains("[ "))
                Alineacion = "D";
            // Brackets are always removed here, after they have set the alignment.
            Campo = Campo.Replace("[", "");
            Campo = Campo.Replace("]", "");
            Campo = Campo.Trim();

            if (Campo.Contains("+") || Campo.Contains("-") || Campo.Contains("*") || Campo.Contains("/"))
            {
                Campo = OperacionesCampos(Campo, Datos, FilaSeleccionada);
                EsOperacion = true;
            }
            if (Campo.Contains("&"))
            {
                string[] Campos = Campo.Split('&');
                Campo = "";
                // The text built so far is trimmed before each part is added, so parts are joined
                // by single spaces. "[Cli.Nombre&Cli.Apellido]" gives both values separated by one
                // space.
                for (int i = 0; i < Campos.Length; i++)
                {
                    Campo = Campo.Trim();
                    Campo = Campo + " " + ProcesaCampo(Campos[i], Datos, FilaSeleccionada, Tamano);
                }
                EsOperacion = true;
            }


            if (!EsOperacion)
            {
                // A field with no '.' is replaced through the first matching
                // "&&;alias;replacement;format" line. The optional format is kept for the value
                // read from the data.
                if (!Campo.Contains("."))
                {
                    using (StreamReader Reader2 = new StreamReader(RutaArchivo, Encoding.Default))
                    while (!Reader2.EndOfStream)
                    {
                        string[] Valor = Reader2.ReadLine().Split(';');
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
                }

                // "Tabla.Columna" is read from the current row, or from the last row of the first
                // table whose name contains "dts" plus the table part. Text without '.' stays as
                // written.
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

                    // A Folio value containing "TMP" is resolved again as the centred field "[ 51
                    // ]".
                    if (txtResult.Contains("TMP") && arrTmp[1].ToString() == "Folio")
                    {
                        txtResult = ProcesaCampo("[ 51 ]", Datos);
                    }
                }
                catch { }
                try
                {
                    if (AuxCampo != "") txtResult = String.Format(AuxCampo, Convert.ToDouble(txtResult));
                }
                catch { }
                try
                {
                    Campo = Campo.Replace(Campo, txtResult);
                }
                catch
                { }
            }

            // Same padding as graphics mode: left keeps the start, right keeps the end, centre
            // splits the spare space with the extra space going right.
            int result = Campo.Length - Tamano;
            if (result < 0) result = 0;
            if (Alineacion == "I")
                Campo = Campo.PadRight(Tamano).Substring(0, Tamano);
            else if (Alineacion == "D")
                Campo = Campo.PadLeft(Tamano).Substring(result, Tamano);
            else
            {
                int r = Tamano - Campo.Length;
                int w = (r / 2) + Campo.Length;
                Campo = Campo.PadLeft(w).PadRight(Tamano).Substring(0, Tamano);
            }
            EsOperacion = false;
            if (EstaEnOperacion)
                return txtResult;
            else
                return Campo;
        }

        private string OperacionesCampos(string campo, DataSet Datos, DataRow FilaSeleccionada = null)
        {
            string Result = "";
            double ResultOpe = 0;
            // Operands return raw values while this is set. Addition sums from 0; the other
            // operators start from the first operand. Operands that fail to parse are skipped.
            EstaEnOperacion = true;

            if (campo.Contains("+"))
            {
                string[] Campos = campo.Split('+');
                for (int i = 0; i < Campos.Length; i++)
                {
                    try
                    {
                        Campos[i] = "[" + Campos[i] + "]";
                        Result = ProcesaCampo(Campos[i], Datos, FilaSeleccionada);
                        ResultOpe += Convert.ToDouble(Result);
                    }
                    catch { }
                }
            }
            else if (campo.Contains("-"))
            {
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
            }
            else if (campo.Contains("*"))
            {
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
            }
            else if (campo.Contains("/"))
            {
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
            }
            EstaEnOperacion = false;
            // The result always has two decimals, so "5*3" gives "15.00".
            Result = String.Format("{0:F2}", ResultOpe);
            return Result;
        }

        /// <summary>
        /// Alias items 3 and 4 give top and left. The printer itself places the image file, so no
        /// size is sent.
        /// </summary>
        private void ProcesaImagen(string Comando)
        {
            string Comando2 = Comando.Trim();
            Comando2 = Comando2.Replace("[", "");
            Comando2 = Comando2.Replace("]", "");

            if (!Comando2.Contains("."))
            {
                using (StreamReader Reader2 = new StreamReader(RutaArchivo, Encoding.Default))
                while (!Reader2.EndOfStream)
                {
                    string[] Valor = Reader2.ReadLine().Split(';');
                    if (Valor[0] == "&&" && Comando2.Contains(Valor[1]))
                    {
                        Comando2 = Comando2.Replace(Valor[1], Valor[2]);
                        string RutaArchivo = string.Format(@"{0}\{1}", @"C:\Selvenix\PelviVan", Comando2.Trim());
                        if (Comando.Contains("IMG0"))
                            RutaArchivo = string.Format(@"{0}\{1}", @"C:\Selvenix\PelviVan", App.SessionCodigo + "logotipo.jpg");
                        
                        // The local path hides the layout-file field, so later alias reads still
                        // open the layout file.
                        ImprimeImagen(Valor[3].Trim() ,Valor[4].Trim() ,RutaArchivo);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every call ends with the same feed sequence, so each command prints as its own line.
        /// </summary>
        private void ImprimeTexto(string Comando)
        {
            clsImpresora.SendStringToPrinter(_Impresora, Comando);
            clsImpresora.SendStringToPrinter(_Impresora, "\x1bd\x01");
        }

        /// <summary>
        /// lines counts the rows visited, including the row that triggers the stop. With a limit of
        /// 4, the fifth row breaks, so four rows print and 5 is reported.
        /// </summary>
        private void ProcesaTabla(string NombreTabla, string Comando, DataSet Datos, out int lines, int LimiteLineas)
        {
            lines = 0;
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
                lines = lines + 1;
                if (lines == LimiteLineas + 1)
                {
                    break;
                }
                for (int i = 0; i < arrTmp.Length; i++)
                    ProcesaComando(arrTmp[i], Datos, Item);
            }
        }

        

        private void ImprimeImagen(string top, string left, string RutaArchivo)
        {
            try
            {
                double Multiplicador = 0.0125;
                // Dividing by 0.0125 multiplies by 80, so 0.5 gives 40. Values above about 409.6
                // overflow Int16 and are caught.
                int T = Convert.ToInt16(Convert.ToDouble(top) / Multiplicador);
                int L = Convert.ToInt16(Convert.ToDouble(left) / Multiplicador);
                clsImpresora.SendImageToPrinter(_Impresora, T, L, RutaArchivo);
            }
            catch (System.Exception ex)
            {
                // On failure a feed line is still sent, then the image path is prefixed to the
                // rethrown message.
                ImprimeTexto("\x1bd\x01");
                throw new System.Exception(RutaArchivo + " - " + ex.Message);
            }
        }
    }
}
