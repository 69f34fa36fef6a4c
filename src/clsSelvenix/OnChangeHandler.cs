namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Aviso de cambio de los datos de huellas (AppData.OnChange).
    /// </summary>
    public delegate void OnChangeHandler();
}
