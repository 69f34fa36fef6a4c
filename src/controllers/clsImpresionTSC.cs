/*
 * These are P/Invoke declarations for the functions of TSCLIB.dll, which drive TSC label printers.
 * Each call goes straight to the native export named in EntryPoint, and each returns an int. Most
 * take their values as strings; windowsfont takes its position and style as ints. The DLL is
 * loaded on the first call, so if it is missing the failure appears only at that moment.
 */
using System.Runtime.InteropServices;

namespace PelviVan.controllers
{
    /// <summary>
    /// Funciones de TSCLIB.dll, el controlador de las impresoras de etiquetas TSC que se instala
    /// en Windows con la impresora; la biblioteca no forma parte de este proyecto.
    /// </summary>
    static class clsImpresionTSC
    {
        /// <summary>
        /// openport takes the printer name and has to be called before the drawing functions, which
        /// act on the open port. closeport releases it.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "openport")]
        public static extern int openport(string printername);

        [DllImport("TSCLIB.dll", EntryPoint = "setup")]
        public static extern int setup(string width, string height, string speed, string density, string sensor, string vertical, string offset);

        [DllImport("TSCLIB.dll", EntryPoint = "clearbuffer")]
        public static extern int clearbuffer();

        [DllImport("TSCLIB.dll", EntryPoint = "barcode")]
        public static extern int barcode(string x, string y, string type, string height, string readable, string rotation, string narrow, string wide, string code);

        [DllImport("TSCLIB.dll", EntryPoint = "printerfont")]
        public static extern int printerfont(string x, string y, string fonttype, string rotation, string xmul, string ymul, string text);

        [DllImport("TSCLIB.dll", EntryPoint = "windowsfont")]
        public static extern int windowsfont(int x, int y, int fontheight, int rotation, int fontstyle, int fontunderline, string szFaceName, string content);

        [DllImport("TSCLIB.dll", EntryPoint = "downloadpcx")]
        public static extern int downloadpcx(string filename, string image_name);

        [DllImport("TSCLIB.dll", EntryPoint = "sendcommand")]
        public static extern int sendcommand(string printercommand);

        /// <summary>
        /// printlabel is called last, once the label has been drawn in the buffer, with the number
        /// of sets and copies given as strings.
        /// </summary>
        [DllImport("TSCLIB.dll", EntryPoint = "printlabel")]
        public static extern int printlabel(string set, string copy);

        [DllImport("TSCLIB.dll", EntryPoint = "closeport")]
        public static extern int closeport();
    }
}
