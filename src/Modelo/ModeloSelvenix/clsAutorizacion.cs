using PelviVan.clsSelvenix;

namespace ModeloSelvenix.clsSelvenix
{
    /// <summary>
    /// Permisos de los usuarios: cada permiso es una columna de la tabla usuarios.
    /// </summary>
    public class clsAutorizacion
    {
        readonly clsAccesoDatos AD = new clsAccesoDatos();

        /// <summary>
        /// Valor del Permiso del usuario en la empresa ("1" = permitido); "" si no existe.
        /// CodigoEmpresaSesion es la empresa que reemplaza a [Tabla].
        /// </summary>
        public string ValidaPermiso(string Usuario, string CodigoEmpresa, string Permiso, string CodigoEmpresaSesion)
        {
            return AD.DatoTablas("SELECT [" + Permiso.Replace("]", "") + "] FROM usuarios WHERE Usuario = @p0 AND CodigoEmpresa = @p1", CodigoEmpresaSesion, Usuario, CodigoEmpresa);
        }
    }
}
