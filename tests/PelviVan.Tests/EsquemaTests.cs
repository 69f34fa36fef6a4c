/*
 * Inspects the list of SQL statements returned by clsAccesoDatos.Esquema. Passing false gives the
 * statements for the shared database tables, and passing true gives the per-company ones, whose
 * table names carry a literal [Tabla] prefix. Tablas collects every name that follows CREATE TABLE
 * across all statements and keeps their order and repeats, so the asserts can check both.
 */
using System.Linq;
using System.Text.RegularExpressions;
using PelviVan.clsSelvenix;
using Xunit;

namespace PelviVan.Tests
{
    public class EsquemaTests
    {
        static string[] Tablas(bool Empresa)
        {
            return clsAccesoDatos.Esquema(Empresa).SelectMany(i => Regex.Matches(i, @"CREATE TABLE (\S+)").Cast<Match>().Select(m => m.Groups[1].Value)).ToArray();
        }

        [Fact]
        public void Las_tablas_comunes_se_crean_con_la_base_y_las_de_la_empresa_con_su_prefijo()
        {
            // The shared tables must appear in exactly this order, with no others.
            Assert.Equal(new[] { "usuarios", "empresas", "configuraciones", "usuarioshuellas", "CatalogosSAT" }, Tablas(false));
            string[] Empresa = Tablas(true);
            Assert.All(Empresa, t => Assert.StartsWith("[Tabla]", t));
            // The count is the same before and after Distinct only when no company table is
            // created twice.
            Assert.Equal(Empresa.Length, Empresa.Distinct().Count());
            Assert.Subset(Empresa.ToHashSet(), new[] { "[Tabla]articulos", "[Tabla]Configuraciones", "[Tabla]documentoventa",
                "[Tabla]desgloseventa", "[Tabla]cobros", "[Tabla]pagos", "[Tabla]cortecaja", "[Tabla]cortemontos",
                "[Tabla]documentosalida", "[Tabla]documentoentrada", "[Tabla]ClientesHuellas" }.ToHashSet());
        }

        [Fact]
        public void Los_usuarios_tienen_los_permisos_de_cancelar_y_sus_limites_nombran_un_precio()
        {
            string Usuarios = clsAccesoDatos.Esquema(false).Single(i => i.Contains("CREATE TABLE usuarios ("));
            Assert.Contains("FacturasCancelar NVARCHAR", Usuarios);
            Assert.Contains("CreditosCancelar NVARCHAR", Usuarios);
            Assert.Contains("LimiteInferiorPrecio NVARCHAR", Usuarios);
            Assert.Contains("LimiteSuperiorPrecio NVARCHAR", Usuarios);
        }

        [Fact]
        public void La_secuencia_de_las_huellas_se_crea_antes_que_su_tabla()
        {
            var Instrucciones = clsAccesoDatos.Esquema(true);
            int Secuencia = Instrucciones.FindIndex(i => i.Contains("CREATE SEQUENCE [Tabla]SecuenciaClientesHuellas"));
            int Tabla = Instrucciones.FindIndex(i => i.Contains("CREATE TABLE [Tabla]ClientesHuellas"));
            // The upper bound Tabla - 1 also makes the check fail when either statement is
            // missing, because FindIndex then returns -1.
            Assert.InRange(Secuencia, 0, Tabla - 1);
        }
    }
}
