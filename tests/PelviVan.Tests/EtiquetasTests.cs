/*
 * Checks the EPL text built by ZebraCommands and BorderedLabel, and the column lookup in
 * clsImprimirEtiqueta. Commands are kept in the order they are added. ToZebraInstruction wraps
 * them between a leading newline with N and a closing P line, and the copy count it receives as a
 * string goes after the P.
 */
using PelviVan.controllers;
using PelviVan.etiquetaszebra;
using System.Data;
using Xunit;

namespace PelviVan.Tests
{
    public class EtiquetasTests
    {
        [Fact]
        public void ZebraCommands_arma_la_etiqueta_EPL_con_texto_codigo_de_barras_y_copias()
        {
            ZebraCommands Etiqueta = new ZebraCommands();
            Etiqueta.Add(ZebraCommands.TextCommand(300, 120, ElementRotation.NO_ROTATION, 4, 2, 2, false, "$ 25.50"));
            Etiqueta.Add(ZebraCommands.BarCodeCommand(300, 30, ElementRotation.ROTATE_90_DEGREES, "1", 3, 2, 60, true, "A100"));
            Etiqueta.Add(ZebraCommands.TextCommand(10, 5, ElementRotation.ROTATE_270_DEGREES, 1, 1, 1, true, "Dice \"hola\""));

            // The rotations become 0, 1 and 3, the barcode flag becomes B, the text flag picks R
            // instead of N, and quotes inside the text are escaped with a backslash.
            Assert.Equal("\nN\n" +
                "A300,120,0,4,2,2,N,\"$ 25.50\"\n" +
                "B300,30,1,1,3,2,60,B,\"A100\"\n" +
                "A10,5,3,1,1,1,R,\"Dice \\\"hola\\\"\"\n" +
                "P3\n", Etiqueta.ToZebraInstruction("3"));
        }

        [Fact]
        public void BorderedLabel_coloca_cada_elemento_en_el_At_que_le_sigue()
        {
            // BorderedLabel places its box, barcode, two text lines and GG graphic at fixed
            // coordinates.
            Assert.Equal("\nN\n" +
                "X5,5,2,195,400\n" +
                "B15,50,0,1,2,2,60,B,\"750100\"\n" +
                "A15,150,0,3,1,1,N,\"Linea uno\"\n" +
                "A15,250,0,3,1,1,N,\"Linea dos\"\n" +
                "GG150,150,\"logo\"\n" +
                "P1\n", new BorderedLabel("Linea uno", "Linea dos", "750100").ToZebraInstruction("5"));
        }

        [Fact]
        public void encontrarCampoDocumento_toma_el_dato_del_documento_o_avisa_que_no_esta()
        {
            DataTable Documento = new DataTable();
            Documento.Columns.Add("Folio");
            Documento.Rows.Add("V100");
            clsImprimirEtiqueta Etiqueta = new clsImprimirEtiqueta();

            Assert.True(Etiqueta.encontrarCampoDocumento("Folio", Documento.Rows[0], out string Folio));
            Assert.Equal("V100", Folio);
            // When the column is missing, the method returns false and sets the out value to an
            // empty string rather than null.
            Assert.False(Etiqueta.encontrarCampoDocumento("Cliente", Documento.Rows[0], out string Cliente));
            Assert.Equal("", Cliente);
        }
    }
}
