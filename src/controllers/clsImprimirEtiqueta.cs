/*
 * Prints product labels on TSC or Zebra printers. ImprimirEtiqueta drives the TSC library directly
 * for a weighed item. ImprimirEtiquetaArticulos picks a label builder by Modo and sends the output
 * to the printer named by Impresora. encontrarCampoDocumento reads a column from an optional
 * document row without throwing.
 */
using System;
using System.Data;
using PelviVan.etiquetaszebra;
using PelviVan.etiquetastsc;
using PelviVan.models;
using System.Windows;
using PelviVan.controllers;

namespace PelviVan.controllers{
    class clsImprimirEtiqueta{

        /// <summary>
        /// The TSC calls run in order: open the port, set up the label, clear the buffer, draw,
        /// print and close. The barcode holds Codigo followed directly by Pesada, and the text
        /// below it shows Pesadakg with " KG". CantidadEtiquetas is passed to printlabel.
        /// </summary>
        public void ImprimirEtiqueta(string Codigo, string Descripcion, string Pesada, string Pesadakg, string CantidadEtiquetas, string Impresora)
        {
            clsImpresionTSC.openport(Impresora);
            clsImpresionTSC.setup("50", "25", "4", "8", "0", "2", "0");
            clsImpresionTSC.clearbuffer();
            clsImpresionTSC.barcode("180", "0", "128", "100", "1", "0", "2", "2", Codigo + Pesada);
            clsImpresionTSC.printerfont("10", "130", "3", "0", "1", "1", Descripcion);
            clsImpresionTSC.printerfont("95", "158", "3", "0", "2", "2", Pesadakg + " KG");
            clsImpresionTSC.printlabel("1", CantidadEtiquetas);
            clsImpresionTSC.closeport();
        }

        /// <summary>
        /// Modo "EcLine" uses the TSC builder, "Zebra" an IZebraCommand, and "ZebraZPL" a ZPL
        /// string sent through ZebraPrinter; any other Modo prints nothing. A null CodigoBarras
        /// becomes "".
        /// </summary>
        public void ImprimirEtiquetaArticulos(string Codigo, string CodigoBarras, string Descripcion, string Precio, string CantidadEtiquetas, string Impresora, string Formato, string Modo, DataRow datosDocumento = null)
        {
            try
            {
                if (CodigoBarras == null) CodigoBarras = "";
                // A missing printer throws here. The catch below logs every exception instead of
                // passing it on, so callers see no failure.
                if (Impresora == "" || Impresora == null) throw new Exception("No seleccionaste una impresora");
                if (Modo == "EcLine") { 
                    ImprimirEtiquetaTSC t = new ImprimirEtiquetaTSC();
                    t.ImprimirEtiquetaTsc(
                        Codigo,
                        CantidadEtiquetas,
                        Formato,
                        Impresora,
                        CodigoBarras,
                        datosDocumento
                        );
                }
                else if (Modo == "Zebra") EtiquetaZebra(new etiquetaszebra.ImprimirEtiquetaZebra(
                        Codigo,
                        CantidadEtiquetas,
                        Formato,
                        CodigoBarras,
                        datosDocumento
                    ), Impresora);
                else if (Modo == "ZebraZPL")
                {
                    ImprimirEtiquetaZPL i = new ImprimirEtiquetaZPL();
                    string zplData = i.ImprimirEtiquetaZpl(
                                Codigo,
                                CantidadEtiquetas,
                                Formato,
                                Impresora,
                                CodigoBarras,
                                datosDocumento
                            );
                    ZebraPrinter printer = new ZebraPrinter(Impresora);
                    printer.Print(zplData);
                }
            }catch(Exception ex)
            {
                logger.Error(ex, "ImprimirEtiquetaArticulos");
            }
        }

        /// <summary>
        /// The command is turned into printer instructions with the argument "1" and sent as one
        /// print job.
        /// </summary>
        private void EtiquetaZebra(IZebraCommand command , string Impresora)
        {
            string hexArray = command.ToZebraInstruction("1");
            ZebraPrinter printer = new ZebraPrinter(Impresora);

            printer.Print(hexArray);
            
        }

        private void EtiquetaTSC(string Codigo, string CantidadEtiquetas, string Formato, string Impresora)
        {
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

         /// <summary>
         /// Returns true with the column's text when datosDocumento has a column named
         /// ValorBuscado. A missing column or a null row is caught and gives "" and false.
         /// </summary>
         public bool encontrarCampoDocumento(string ValorBuscado, DataRow datosDocumento, out string ValorEncontrado)
        {
            try
            {
                ValorEncontrado = datosDocumento[ValorBuscado].ToString();
                return true;
            }
            catch
            {
                ValorEncontrado = "";
                return false;
            }
        }
    }
}
