/*
 * Exercises the static parsing helpers in Helper and clsCatalogos.CondicionListado, which returns
 * an SQL WHERE fragment through an out parameter. Amount parsing must accept a currency sign,
 * thousands separators and surrounding spaces, and it must give 0 for text with no number in it.
 */
using ModeloSelvenix.clsSelvenix;
using PelviVan.controllers;
using Xunit;

namespace PelviVan.Tests
{
    public class ControladoresTests
    {
        [Theory]
        [InlineData("$1,234.50", 1234.5)]
        [InlineData(" 12.5 ", 12.5)]
        [InlineData("sin numero", 0)]
        public void stringToDouble_y_stringToDecimal_leen_importes_con_formato_es_MX(string Texto, double Esperado)
        {
            Assert.Equal(Esperado, Helper.stringToDouble(Texto));
            Assert.Equal((decimal)Esperado, Helper.stringToDecimal(Texto));
        }

        [Fact]
        public void dosDecimalesParser_da_formato_solo_a_precios_y_porcentajes()
        {
            // Only the Precio and Porcentaje columns are wrapped in FORMAT(...,'N2') and aliased
            // back to their own names. The other columns pass through unchanged, and the column
            // order is kept.
            Assert.Equal("Codigo,FORMAT(Precio1,'N2') AS Precio1,Descripcion,FORMAT(Porcentaje2a,'N2') AS Porcentaje2a",
                Helper.dosDecimalesParser("Codigo,Precio1,Descripcion,Porcentaje2a"));
        }

        [Fact]
        public void CondicionListado_busca_el_texto_en_cada_campo_de_los_filtros()
        {
            // The field list has spaces and a trailing comma, and the text has padding. The result
            // must use the trimmed text, put the A. prefix on each field, skip the empty field and
            // join the fields with OR.
            new clsCatalogos().CondicionListado(out string Condicion, "Codigo, Descripcion,", " caja ", "A");

            Assert.Equal("A.Codigo LIKE '%caja%' OR A.Descripcion LIKE '%caja%'", Condicion);
        }

        [Theory]
        [InlineData("Codigo", "")]
        [InlineData("", "caja")]
        public void CondicionListado_sin_texto_o_sin_campos_queda_vacia(string Filtros, string Texto)
        {
            new clsCatalogos().CondicionListado(out string Condicion, Filtros, Texto, "");

            Assert.Equal("", Condicion);
        }

        [Fact]
        public void CondicionListado_escapa_comillas_y_comodines_del_texto()
        {
            // The percent sign and the underscore become [%] and [_], and the quote is doubled, so
            // the user's text matches literally inside the LIKE string.
            new clsCatalogos().CondicionListado(out string Condicion, "Descripcion", "50% o'neil_", "");

            Assert.Equal("Descripcion LIKE '%50[%] o''neil[_]%'", Condicion);
        }
    }
}
