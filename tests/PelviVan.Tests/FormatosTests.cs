/*
 * Runs the print formats from the impresiones folder through clsImprimirModoTexto one field at a
 * time. Campo uses reflection to point the private RutaArchivo at a format file and to call the
 * private ProcesaCampo with the bracketed field text, the DataSet, the row being printed and 0.
 * The layout file therefore decides how each tag maps to a table column and a width. Tabla builds
 * a one-row table of strings, so each test controls raw values such as 36.0000.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using PelviVan.clsSelvenix;
using Xunit;

namespace PelviVan.Tests
{
    /// <summary>
    /// Los formatos de impresión que trae el programa, leídos por clsImprimirModoTexto con los
    /// datos que arma clsImprimir.DatosReporte.
    /// </summary>
    public class FormatosTests
    {
        static string Campo(string Formato, string Texto, DataSet Datos, DataRow Fila = null)
        {
            clsImprimirModoTexto Impresion = new clsImprimirModoTexto();
            // Reflection ties these tests to the names RutaArchivo and ProcesaCampo. If either is
            // renamed, the lookup returns null and every test here throws.
            typeof(clsImprimirModoTexto).GetField("RutaArchivo", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Impresion, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "impresiones", Formato + ".txt"));
            return (string)typeof(clsImprimirModoTexto).GetMethod("ProcesaCampo", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Impresion, new object[] { Texto, Datos, Fila, 0 });
        }

        static DataTable Tabla(DataSet Datos, string Nombre, string Columnas, params object[] Valores)
        {
            // Columns are untyped and values go in as text, so any rounding or padding in the
            // results comes from the print code.
            DataTable Tabla = Datos.Tables.Add(Nombre);
            foreach (string Columna in Columnas.Split(',')) Tabla.Columns.Add(Columna);
            Tabla.Rows.Add(Valores);
            return Tabla;
        }

        [Fact]
        public void El_ticket_da_el_folio_aleatorio_a_la_venta_temporal_y_los_importes_con_dos_decimales()
        {
            DataSet Datos = new DataSet();
            Tabla(Datos, "dtsDocumento", "Folio,FolioAleatorio,Total", "TMP3", "5f2c9a", "36.0000");
            DataTable Desglose = Tabla(Datos, "dtsDesglose", "Cantidad,Descripcion,Total", "2.0000", "Refresco", "36.0000");

            // For Folio TMP3, the FolioAleatorio value is printed. The padded widths come from the
            // format: 36.0000 becomes "    36.00" and 2.0000 becomes "       2".
            Assert.Equal("5f2c9a", Campo("Ticket", "[Documento.Folio]", Datos).Trim());
            Assert.Equal("    36.00", Campo("Ticket", "[  TOTAL]", Datos));
            Assert.Equal("       2", Campo("Ticket", "[  CANT]", Datos, Desglose.Rows[0]));
        }

        [Fact]
        public void El_ticket_imprime_el_descuento_de_los_articulos_y_el_general_por_separado()
        {
            DataSet Datos = new DataSet();
            Tabla(Datos, "dtsDocumento", "SubImporte,DescuentoIndividual,DescuentoGeneral,Total", "100.0000", "10.0000", "4.5000", "85.5000");

            Assert.Equal("10.00", Campo("Ticket", "[     DESCINDIV]", Datos).Trim());
            Assert.Equal("4.50", Campo("Ticket", "[     DESCUENTO]", Datos).Trim());
        }

        [Fact]
        public void Los_campos_unidos_con_ampersand_leen_el_renglon_que_se_imprime()
        {
            DataSet Datos = new DataSet();
            DataTable Desglose = Tabla(Datos, "dtsDesglose", "Codigo,Descripcion", "A001", "Refresco");
            Desglose.Rows.Add("A002", "Galletas");

            // Row 0 is passed explicitly, so both joined fields must read from that row and not
            // from the second one.
            string Texto = Campo("Ticket", "[Desglose.Codigo&Desglose.Descripcion]", Datos, Desglose.Rows[0]);

            Assert.Contains("A001", Texto);
            Assert.DoesNotContain("A002", Texto);
        }

        [Fact]
        public void El_corte_lee_sus_tablas_sin_el_prefijo_dts()
        {
            DataSet Datos = new DataSet();
            Tabla(Datos, "CorteCaja", "Folio,SaldoInicial", "TMP1", "500.0000");
            Tabla(Datos, "CorteMontos", "FolioCorte,FormatoPago", "TMP1", "01");

            // Tags in the corte format look up tables named CorteCaja and CorteMontos, without the
            // dts prefix.
            Assert.Equal("500.00", Campo("CorteCaja", "[ INICIAL]", Datos).Trim());
            Assert.Equal("TMP1", Campo("CorteCaja", "[CorteMontos.FolioCorte]", Datos).Trim());
        }
    }
}
