/*
 * Holds a title, its tooltip text and any object for a tab item.
 */
namespace PelviVan.ucMDI
{
    #region Clase Encabezado de Clasificaciones

    public class EncabezadoClasificacion
    {
        public string Titulo { get; set; }

        public string TituloToolTip { get; set; }

        public object TabItemObj { get; set; }
    }

    #endregion
}
