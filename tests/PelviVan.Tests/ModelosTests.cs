/*
 * Checks ArticulosModel.obtenerPrecioFinal on a one-row article table. The name Historico yields
 * 0, while Precio1 reads that column and gives 10, not the 12.50 stored in PrecioVentaPieza.
 */
using System.Data;
using PelviVan.models;
using Xunit;

namespace PelviVan.Tests
{
    public class ModelosTests
    {
        [Fact]
        public void obtenerPrecioFinal_da_cero_al_precio_Historico_y_lee_la_columna_del_precio_preferente()
        {
            DataTable Articulo = new DataTable();
            Articulo.Columns.Add("PrecioVentaPieza");
            Articulo.Columns.Add("Precio1");
            Articulo.Rows.Add("12.50", "10.00");
            ArticulosModel Modelo = new ArticulosModel();

            Assert.Equal(0m, Modelo.obtenerPrecioFinal(Articulo, "Historico", "C001"));
            Assert.Equal(10m, Modelo.obtenerPrecioFinal(Articulo, "Precio1", "C001"));
        }
    }
}
