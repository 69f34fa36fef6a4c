using PelviVan.clsSelvenix;
using System.Data;
using System.Linq;

namespace ModeloSelvenix.clsSelvenix
{
    /// <summary>
    /// Catálogos del SAT y condiciones de búsqueda de los listados.
    /// </summary>
    public class clsCatalogos
    {
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>
        /// Condición que busca el texto en cada campo de Filtros (separados por coma):
        /// "Codigo LIKE '%x%' OR Descripcion LIKE '%x%'". Vacía si no hay texto o campos.
        /// Alias, si se indica, antecede a cada campo.
        /// </summary>
        public void CondicionListado(out string Condicion, string Filtros, string TextoBusqueda, string Alias)
        {
            Condicion = "";
            if (string.IsNullOrWhiteSpace(TextoBusqueda) || string.IsNullOrWhiteSpace(Filtros)) return;
            string Texto = TextoBusqueda.Trim().Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
            string Prefijo = Alias != "" ? Alias + "." : "";
            Condicion = string.Join(" OR ", Filtros.Split(',').Select(f => f.Trim()).Where(f => f != "")
                .Select(Campo => Prefijo + Campo + " LIKE '%" + Texto + "%'"));
        }

        /// <summary>Estados del país: columna 0 la clave, 1 el nombre.</summary>
        public DataTable SeleccionarEstados(string Pais)
        {
            return Catalogo("c_Estado", "ClavePais = @p0", Pais);
        }

        /// <summary>Municipios del estado: columna 0 la clave, 1 el nombre.</summary>
        public DataTable SeleccionarMunicipios(string Estado)
        {
            return Catalogo("c_Municipio", "ClaveEstado = @p0", Estado);
        }

        /// <summary>Localidades del estado: columna 0 la clave, 1 el nombre.</summary>
        public DataTable SeleccionarLocalidades(string Estado)
        {
            return Catalogo("c_Localidad", "ClaveEstado = @p0", Estado);
        }

        DataTable Catalogo(string NombreCatalogo, string Condicion, string Valor)
        {
            string Error;
            return AD.RegistroConsultado(out Error, "SELECT Codigo, Descripcion FROM CatalogosSAT WHERE NombreCatalogo = '" + NombreCatalogo + "' AND " + Condicion + " ORDER BY Descripcion", Valor)
                ?? new DataTable();
        }
    }
}
