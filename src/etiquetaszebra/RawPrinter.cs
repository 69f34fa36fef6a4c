/*
 * Sends a print job straight to a Windows printer through the spooler, so the bytes reach the
 * device as they are. SendToPrinter turns the text into code page 1252 bytes, one byte per
 * character, and passes them to SendBytesToPrinter. SendBytesToPrinter opens the printer and
 * starts a level 1 document of data type RAW. It then starts a page, writes, ends the page and the
 * document, and closes the handle. The result is true only when the spooler reports every byte as
 * written.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PelviVan.etiquetaszebra
{
    /// <summary>
    /// Impresora que recibe los comandos tal cual.
    /// </summary>
    public interface IRawPrinter
    {
        void Print(string rawData);
    }

    /// <summary>
    /// Envía bytes sin procesar a una impresora de Windows por medio del spooler (winspool.drv).
    /// </summary>
    public static class RawPrinter
    {
        /// <summary>
        /// Marshaled as a class, so an instance reaches StartDocPrinter as a pointer to the level 1
        /// structure; leaving pOutputFile null sends the job to the printer rather than to a file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPWStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPWStr)] public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO di);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// Envía el texto a la impresora; cada carácter es un byte (página de códigos 1252).
        /// </summary>
        public static void SendToPrinter(string jobName, string rawData, string printerName)
        {
            SendBytesToPrinter(jobName, Encoding.GetEncoding(1252).GetBytes(rawData), printerName);
        }

        /// <summary>
        /// Envía los bytes como un trabajo de impresión RAW; devuelve si se escribieron todos.
        /// </summary>
        public static bool SendBytesToPrinter(string jobName, byte[] bytes, string printerName)
        {
            // If the printer cannot be opened there is no handle, so the method returns false
            // here, before the try block that would close it.
            if (!OpenPrinter(printerName.Normalize(), out IntPtr hPrinter, IntPtr.Zero))
                return false;
            // Stays 0 when any step fails, which makes the result false, except for an empty
            // array, where 0 equals its length and the result is true even if no job started.
            int escritos = 0;
            try
            {
                if (StartDocPrinter(hPrinter, 1, new DOCINFO { pDocName = jobName, pDataType = "RAW" }))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        WritePrinter(hPrinter, bytes, bytes.Length, out escritos);
                        EndPagePrinter(hPrinter);
                    }
                    // EndDocPrinter runs after EndPagePrinter, and only when StartDocPrinter
                    // succeeded.
                    EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
            return escritos == bytes.Length;
        }
    }
}
