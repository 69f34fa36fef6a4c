/*
 * Checks clsAccesoDatosGeneral's text helpers through one shared instance. CantidadEnLetra must
 * spell an amount in Mexican-peso words with the cents as NN/100 M.N., and Encriptar followed by
 * DesEncriptar must give back the original string. DesEncriptar must return an empty string for
 * input that is not Base64, and Formato must round a number by a type name. Every case compares
 * strings exactly, so spacing and accents in the expected values matter.
 */
using PelviVan.clsSelvenix;
using Xunit;

namespace PelviVan.Tests
{
    public class AccesoDatosGeneralTests
    {
        readonly clsAccesoDatosGeneral General = new clsAccesoDatosGeneral();

        /// <summary>
        /// The rows cover zero, the short forms UN and VEINTIUN, CIEN against CIENTO, MILLON DE for
        /// an exact million, fractional cents and the MENOS prefix. The 2000007.25 row expects two
        /// spaces where the empty thousands group would go.
        /// </summary>
        [Theory]
        [InlineData(1234.5, "MIL DOSCIENTOS TREINTA Y CUATRO PESOS 50/100 M.N.")]
        [InlineData(0, "CERO PESOS 00/100 M.N.")]
        [InlineData(1, "UN PESOS 00/100 M.N.")]
        [InlineData(16, "DIECISEIS PESOS 00/100 M.N.")]
        [InlineData(21, "VEINTIUN PESOS 00/100 M.N.")]
        [InlineData(100, "CIEN PESOS 00/100 M.N.")]
        [InlineData(115, "CIENTO QUINCE PESOS 00/100 M.N.")]
        [InlineData(999, "NOVECIENTOS NOVENTA Y NUEVE PESOS 00/100 M.N.")]
        [InlineData(1000, "MIL PESOS 00/100 M.N.")]
        [InlineData(25300, "VEINTICINCO MIL TRESCIENTOS PESOS 00/100 M.N.")]
        [InlineData(1000000, "UN MILLON DE PESOS 00/100 M.N.")]
        [InlineData(1500001, "UN MILLON QUINIENTOS MIL UN PESOS 00/100 M.N.")]
        [InlineData(2000007.25, "DOS MILLONES  SIETE PESOS 25/100 M.N.")]
        [InlineData(-1234.5, "MENOS MIL DOSCIENTOS TREINTA Y CUATRO PESOS 50/100 M.N.")]
        public void CantidadEnLetra_escribe_cada_rango_con_sus_centavos(double Cantidad, string Esperado)
        {
            Assert.Equal(Esperado, General.CantidadEnLetra(Cantidad));
        }

        [Fact]
        public void Encriptar_y_DesEncriptar_devuelven_el_texto_original()
        {
            string Cifrado = General.Encriptar("Contraseña 123");

            Assert.NotEqual("Contraseña 123", Cifrado);
            Assert.Equal("Contraseña 123", General.DesEncriptar(Cifrado));
        }

        [Fact]
        public void DesEncriptar_de_texto_que_no_es_Base64_da_vacio()
        {
            Assert.Equal("", General.DesEncriptar("esto no es base64!"));
        }

        [Theory]
        [InlineData(12.345, "Moneda", "12.35")]
        [InlineData(12.6, "Cantidad", "13")]
        [InlineData(12.34, "Porcentaje", "12.3")]
        [InlineData(12.3, "Otro", "12.30")]
        public void Formato_redondea_segun_el_tipo(double Numero, string Tipo, string Esperado)
        {
            Assert.Equal(Esperado, General.Formato(Numero, Tipo));
        }
    }
}
