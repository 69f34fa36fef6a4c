using PelviVan.etiquetaszebra;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Texto y comandos ESC/POS e imágenes para la impresora de tickets, enviados sin procesar
    /// por el spooler de Windows (RawPrinter).
    /// </summary>
    static class clsImpresora
    {
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            return RawPrinter.SendBytesToPrinter("Ticket", System.Text.Encoding.GetEncoding(1252).GetBytes(szString), szPrinterName);
        }

        /// <summary>
        /// Imprime la imagen en blanco y negro (GS v 0), bajando Top puntos y con un margen
        /// izquierdo de Left puntos.
        /// </summary>
        public static bool SendImageToPrinter(string szPrinterName, int Top, int Left, string RutaArchivo)
        {
            using (Bitmap Imagen = new Bitmap(RutaArchivo))
                return RawPrinter.SendBytesToPrinter("Ticket", ComandoImagen(Imagen, Top, Left), szPrinterName);
        }

        /// <summary>
        /// Los comandos ESC/POS de la imagen: un punto se imprime cuando su gris es oscuro
        /// (menor a 128).
        /// </summary>
        private static byte[] ComandoImagen(Bitmap Imagen, int Top, int Left)
        {
            int Ancho = (Imagen.Width + 7) / 8;
            List<byte> Bytes = new List<byte>();
            for (int t = Top; t > 0; t -= 255)
                Bytes.AddRange(new byte[] { 0x1b, 0x4a, (byte)Math.Min(t, 255) });
            Bytes.AddRange(new byte[] { 0x1d, 0x4c, (byte)(Left % 256), (byte)(Left / 256) });
            Bytes.AddRange(new byte[] { 0x1d, 0x76, 0x30, 0, (byte)(Ancho % 256), (byte)(Ancho / 256), (byte)(Imagen.Height % 256), (byte)(Imagen.Height / 256) });
            for (int y = 0; y < Imagen.Height; y++)
                for (int b = 0; b < Ancho; b++)
                {
                    byte Octeto = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int x = b * 8 + bit;
                        if (x >= Imagen.Width) continue;
                        Color c = Imagen.GetPixel(x, y);
                        if (c.A > 127 && c.R * 0.3 + c.G * 0.59 + c.B * 0.11 < 128)
                            Octeto |= (byte)(0x80 >> bit);
                    }
                    Bytes.Add(Octeto);
                }
            Bytes.AddRange(new byte[] { 0x1d, 0x4c, 0, 0 });
            return Bytes.ToArray();
        }
    }
}
