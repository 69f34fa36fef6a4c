namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Impresión de tickets; winMaster solo la crea al elegir la impresora, y la impresión se
    /// hace con clsWpfModelo.ImpresionModoTexto.
    /// </summary>
    public class clsImprimirTicket
    {
    }
}
