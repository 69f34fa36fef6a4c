namespace Modelo_Selvenix
{
    /// <summary>
    /// Sesión de la biblioteca de modelos: el usuario que inicia sesión.
    /// </summary>
    public static class App
    {
        public static string SessionCurrentUser { get; set; }
    }
}
