namespace ModeloSelvenix.clsSelvenix
{
    /// <summary>
    /// Clientes de la empresa (el selector de clientes solo crea la instancia).
    /// </summary>
    public class clsClientes
    {
    }
}
