namespace PelviVan.etiquetaszebra
{
    /// <summary>
    /// Arma una etiqueta EPL: cada elemento (Barcode, Text, Image) se coloca con el At que le sigue.
    /// </summary>
    public class LabelBuilder
    {
        private readonly ZebraCommands comandos = new ZebraCommands();
        private string tipo = "", dato = "";

        /// <summary>Recuadro (comando X) de esquina (x1, y1) a (x2, y2).</summary>
        public LabelBuilder Border(int x1, int y1, int x2, int y2)
        {
            comandos.Add(new ZebraCommands.Renglon("X" + x1 + "," + y1 + ",2," + x2 + "," + y2));
            return this;
        }

        public LabelBuilder Barcode(string data) { return Elemento("B", data); }

        public LabelBuilder Text(string text) { return Elemento("A", text); }

        /// <summary>Imagen guardada en la impresora (comando GG), por su nombre sin extensión.</summary>
        public LabelBuilder Image(string file) { return Elemento("G", System.IO.Path.GetFileNameWithoutExtension(file)); }

        private LabelBuilder Elemento(string tipo, string dato)
        {
            this.tipo = tipo;
            this.dato = dato;
            return this;
        }

        /// <summary>Coloca en (x, y) el último elemento.</summary>
        public LabelBuilder At(int x, int y)
        {
            if (tipo == "B")
                comandos.Add(ZebraCommands.BarCodeCommand(x, y, ElementRotation.NO_ROTATION, "1", 2, 2, 60, true, dato));
            else if (tipo == "A")
                comandos.Add(ZebraCommands.TextCommand(x, y, ElementRotation.NO_ROTATION, 3, 1, 1, false, dato));
            else if (tipo == "G")
                comandos.Add(new ZebraCommands.Renglon("GG" + x + "," + y + ",\"" + dato + "\""));
            tipo = "";
            return this;
        }

        public string ToZebraInstruction()
        {
            return comandos.ToZebraInstruction("1");
        }
    }
}
