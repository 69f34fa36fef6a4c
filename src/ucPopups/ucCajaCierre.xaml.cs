using PelviVan.clsSelvenix;
using PelviVan.controllers;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Cierre de la caja abierta, la contraparte de ucCajaApertura: cuenta el efectivo, guarda el
    /// corte en cortecaja y cortemontos, marca la caja 'Cerrada', imprime el corte y lo sube.
    /// </summary>
    public partial class ucCajaCierre : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        readonly clsAccesoDatos ad = new clsAccesoDatos();

        public ucCajaCierre()
        {
            InitializeComponent();
            App.SessionBotonDialogo = "Cancelar";
            txtMensaje.Text = "Indica el efectivo en caja para cerrar la caja " + App.SessionFolioCaja + ":";
        }

        private void MostrarTabulador(object sender, RoutedEventArgs e)
        {
            PnlCorte.Visibility = Visibility.Collapsed;
            PnlTabulador.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Cada campo tiene la cantidad de piezas de la denominación de su Tag: 3 de $500 y 4 de
        /// $0.50 son 1502.
        /// </summary>
        private void ContarEfectivo(object sender, RoutedEventArgs e)
        {
            double Total = PnlTabulador.Children.OfType<TextBox>().Where(t => t.Text != "")
                .Sum(t => Helper.stringToDouble(t.Text) * Helper.stringToDouble(t.Tag.ToString()));
            txtEfectivo.Text = Total.ToString();
            PnlTabulador.Visibility = Visibility.Collapsed;
            PnlCorte.Visibility = Visibility.Visible;
        }

        private async void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            string Folio = App.SessionFolioCaja;
            double Efectivo = txtEfectivo.Text == "" ? 0 : Helper.stringToDouble(txtEfectivo.Text);
            if (Folio == "" || Efectivo < 0)
            {
                MessageBox.Show(Folio == "" ? "No hay una caja abierta." : "El valor debe ser mayor o igual a cero.");
                return;
            }
            btnAceptar.IsEnabled = false;
            btnCancelar.IsEnabled = false;
            string Error = "";
            await Task.Run(() => Error = CerrarCaja(Folio, Efectivo));
            if (Error != "")
            {
                MessageBox.Show(Error);
                btnAceptar.IsEnabled = true;
                btnCancelar.IsEnabled = true;
                return;
            }
            App.SessionBotonDialogo = "Aceptar";
            MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, this);
        }

        /// <summary>
        /// Guarda en cortemontos, por forma de pago, lo cobrado menos lo pagado en la caja (el
        /// efectivo '01' con lo contado), cierra la caja, imprime el corte y, con conexión, lo sube.
        /// </summary>
        private string CerrarCaja(string Folio, double Efectivo)
        {
            string Fecha = ad.FechaIngles();
            string Resultado = ad.RegistroModificado(
                "INSERT INTO [Tabla]cortemontos (FolioCorte, FormatoPago, MontoSistema, MontoContado, Diferencia) " +
                "SELECT @p0, M.FormatoPago, SUM(M.Monto), CASE WHEN M.FormatoPago = '01' THEN @p1 ELSE SUM(M.Monto) END, " +
                "CASE WHEN M.FormatoPago = '01' THEN @p1 - SUM(M.Monto) ELSE 0 END FROM (" +
                "SELECT FormatoPago, AbonoTotal AS Monto FROM [Tabla]cobros WHERE FolioCaja = @p0 AND Estado <> 'Cancelado' " +
                "UNION ALL SELECT FormatoPago, -AbonoTotal FROM [Tabla]pagos WHERE FolioCaja = @p0 AND Estado <> 'Cancelado' " +
                "UNION ALL SELECT '01', SaldoInicial FROM [Tabla]cortecaja WHERE Folio = @p0) M GROUP BY M.FormatoPago; " +
                "UPDATE [Tabla]cortecaja SET Estado = 'Cerrada', SaldoFinal = @p1, UsuarioCierre = @p2, FechaCierre = @p3 WHERE Folio = @p0",
                "", "", Folio, Efectivo, App.SessionCurrentUser, Fecha);
            if (Resultado == null) return "No se pudo cerrar la caja " + Folio;

            // La caja ya quedó cerrada: una falla al imprimir, al guardar el PDF o al subir solo
            // se registra, cada una con su error. Con conexión, la apertura se sube antes, para
            // que el corte se imprima y se guarde con el folio que le da el servidor (la caja de
            // la sesión lo toma); el resto se sube después, porque al subir el cierre se borran
            // los datos de la caja que lee la impresión.
            try
            {
                clsWpfModelo WM = new clsWpfModelo();
                bool Internet = WM.hayInternet();
                if (Internet)
                {
                    string ErrorApertura = new SyncAbrirCaja().init();
                    if (ErrorApertura != "") logger.Error(ErrorApertura, "ucCajaCierre.SubirApertura");
                    Folio = App.SessionFolioCaja;
                }
                WM.ImpresionModoTexto(out string ErrorImpresion, Folio, "CorteCaja", "1", true, "");
                if (ErrorImpresion != "") logger.Error(ErrorImpresion, "ucCajaCierre.Imprimir");
                WM.GuardarPDF(out string ErrorPDF, Folio, "CorteCaja", "1", false);
                if (ErrorPDF != "") logger.Error(ErrorPDF, "ucCajaCierre.GuardarPDF");
                if (Internet)
                {
                    new clsSincronizar().SubirDatos(out string ErrorSubida, true);
                    if (ErrorSubida != "") logger.Error(ErrorSubida, "ucCajaCierre.SubirDatos");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucCajaCierre.CerrarCaja");
            }
            App.SessionFolioCaja = "";
            return "";
        }
    }
}
