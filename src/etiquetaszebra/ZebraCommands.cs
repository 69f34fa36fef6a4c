using System.Collections.Generic;
using System.Text;

namespace PelviVan.etiquetaszebra
{
    /// <summary>
    /// Un comando de etiqueta en lenguaje EPL de Zebra.
    /// </summary>
    public interface IZebraCommand
    {
        string ToZebraInstruction(string copias);
    }

    /// <summary>
    /// Rotación de un texto o código de barras (el valor es el de EPL).
    /// </summary>
    public enum ElementRotation
    {
        NO_ROTATION = 0,
        ROTATE_90_DEGREES = 1,
        ROTATE_180_DEGREES = 2,
        ROTATE_270_DEGREES = 3
    }

    /// <summary>
    /// Los comandos de una etiqueta EPL y la fábrica de comandos de texto, código de barras e
    /// imagen.
    /// </summary>
    public class ZebraCommands : List<IZebraCommand>
    {
        /// <summary>Un renglón EPL ya formado.</summary>
        internal class Renglon : IZebraCommand
        {
            private readonly string instruccion;
            public Renglon(string instruccion) { this.instruccion = instruccion; }
            public string ToZebraInstruction(string copias) { return instruccion; }
        }

        /// <summary>
        /// Texto (comando A): fuente 1 a 5, multiplicadores horizontal y vertical, R = en negativo.
        /// </summary>
        public static IZebraCommand TextCommand(int left, int top, ElementRotation rotation, int fontSelection, int horizontalMultiplier, int verticalMultiplier, bool isReverse, string text)
        {
            return new Renglon(string.Format("A{0},{1},{2},{3},{4},{5},{6},\"{7}\"", left, top, (int)rotation, fontSelection,
                horizontalMultiplier, verticalMultiplier, isReverse ? "R" : "N", Escapar(text)));
        }

        /// <summary>
        /// Código de barras (comando B) del tipo barcodeSelection ("1" = Code 128), con el texto
        /// legible debajo cuando printHumanReadable.
        /// </summary>
        public static IZebraCommand BarCodeCommand(int left, int top, ElementRotation rotation, string barcodeSelection, int narrowBarWidth, int wideBarWidth, int height, bool printHumanReadable, string barcodeData)
        {
            return new Renglon(string.Format("B{0},{1},{2},{3},{4},{5},{6},{7},\"{8}\"", left, top, (int)rotation, barcodeSelection,
                narrowBarWidth, wideBarWidth, height, printHumanReadable ? "B" : "N", Escapar(barcodeData)));
        }

        /// <summary>La imagen del archivo BMP, enviada con la etiqueta (comando GW).</summary>
        public static IZebraCommand BMPCommand(string fileName, int left, int top)
        {
            return new BMPZebraCommand(fileName, left, top);
        }

        /// <summary>
        /// La etiqueta completa: limpia el área de impresión, agrega cada comando e imprime el
        /// número de copias.
        /// </summary>
        public string ToZebraInstruction(string copias)
        {
            StringBuilder etiqueta = new StringBuilder("\nN\n");
            foreach (IZebraCommand comando in this)
                etiqueta.Append(comando.ToZebraInstruction(copias)).Append('\n');
            return etiqueta.Append('P').Append(copias).Append('\n').ToString();
        }

        private static string Escapar(string texto)
        {
            return (texto ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
