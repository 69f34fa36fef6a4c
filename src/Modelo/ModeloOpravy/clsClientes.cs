using PelviVan.clsSelvenix;
using System.Data;

namespace ModeloOpravy.clsOpravy
{
    /// <summary>
    /// Listado de clientes de la empresa con sus sucursales.
    /// </summary>
    public class clsClientes
    {
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>
        /// Página del listado de clientes (C) y sus direcciones (D), con el permiso
        /// ClientesConsultar del usuario; el texto se busca en los campos de Filtros.
        /// Columnas: Codigo, Sucursal, Telefono, NombreEmpresa.
        /// </summary>
        public DataTable Listar(out string Error, string Condicion, int Nivel, string Orden, string OrdenDireccionYLimite, string Filtros,
            string TextoBusqueda, string Opcion, string CodigoEmpresa, string Usuario)
        {
            if (new ModeloSelvenix.clsSelvenix.clsAutorizacion().ValidaPermiso(Usuario, CodigoEmpresa, "ClientesConsultar", CodigoEmpresa) != "1")
            {
                Error = "No tiene permiso para consultar Clientes";
                return null;
            }
            new ModeloSelvenix.clsSelvenix.clsCatalogos().CondicionListado(out string Busqueda, Filtros, TextoBusqueda, "");
            return AD.RegistroConsultado(out Error, "SELECT C.Codigo, D.Sucursal, D.Telefono, C.NombreEmpresa FROM [Tabla]clientes AS C " +
                "LEFT JOIN [Tabla]ClientesDireccion D ON D.CodigoCliente = C.Codigo AND D.Sucursal NOT LIKE 'x_x%' WHERE " + Condicion +
                (Busqueda != "" ? " AND (" + Busqueda + ")" : "") + " ORDER BY " + Orden + " " + OrdenDireccionYLimite);
        }
    }
}
