/*
 * Captures a general discount amount and its type from a popup and keeps them in static fields
 * when the accept handler runs, so a caller can read them through the static getters after the
 * dialog closes. The amount box can only be edited if the current user has the discount-modify
 * permission. Pressing Enter moves focus to the next control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using MaterialDesignThemes.Wpf;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucDescuentoGeneral.xaml
    /// </summary>
    public partial class ucDescuentoGeneral : UserControl
    {
        /// <summary>
        /// Because these are static, every instance shares them and the values outlive the popup.
        /// They stay "" until an accept happens, and they keep the last accepted values afterwards.
        /// </summary>
        private static string _descuentoGeneral = "";
        private static string _tipoDescuento = "";

        public ucDescuentoGeneral()
        {
            InitializeComponent();
            clsSelvenix.clsWpfModelo WM = new clsSelvenix.clsWpfModelo();
            //Si no tiene permiso solo es lectura.
            txtDescuento.IsReadOnly = !WM.tienePermiso("DescuentoVentasModificar", "1");
        }

        private void aceptar_btn(object sender, RoutedEventArgs e)
        {
            _descuentoGeneral = txtDescuento.Text;
            _tipoDescuento = cmbTipoDescuento.Text;
        }

        public static string getDescuentoGeneral()
        {
            return _descuentoGeneral;
        }

        public static string getTipoDescuento()
        {
            return _tipoDescuento;
        }

        /// <summary>
        /// Marking Return as handled stops the control from processing Enter itself, and focus
        /// moves on instead.
        /// </summary>
        private void txt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var element = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
