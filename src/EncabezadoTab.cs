/*
 * Pairs a tab title with an arbitrary content object, with no logic.
 */
namespace PelviVan
{
    public class EncabezadoTab
    {
        public string Titulo { get; set; }
        public object TabItemObj { get; set; }
    }

}
