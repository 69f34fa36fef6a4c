/*
 * Checks that clsWpfModelo turns template bytes into Base64 text and back. Text that is not Base64
 * must give an empty array, not an exception.
 */
using PelviVan.clsSelvenix;
using Xunit;

namespace PelviVan.Tests
{
    public class WpfModeloTests
    {
        readonly clsWpfModelo Modelo = new clsWpfModelo();

        [Fact]
        public void SerializacionB64_y_DeserializarByte_devuelven_la_plantilla_de_la_huella()
        {
            byte[] Plantilla = { 0, 1, 2, 250, 255, 128 };

            string Texto = Modelo.SerializacionB64(Plantilla);

            // Six bytes give eight Base64 characters with no padding.
            Assert.Equal("AAEC+v+A", Texto);
            Assert.Equal(Plantilla, Modelo.DeserializarByte(Texto));
        }

        [Fact]
        public void DeserializarByte_de_texto_que_no_es_Base64_no_da_bytes()
        {
            Assert.Empty(Modelo.DeserializarByte("no es base64"));
        }
    }
}
