/*
 * Popup that collects a generic article line from four text boxes into a string list, which the
 * host reads back through obtenerArticulo. Pressing Enter moves to the next field, and focusing a
 * box selects all of its text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucArticuloGenerico.xaml
    /// </summary>
    public partial class ucArticuloGenerico : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// This field is static, so every instance shares the list, and each new control replaces
        /// it with an empty one.
        /// </summary>
        private static List<string> _data;

        public ucArticuloGenerico()
        {
            InitializeComponent();
            _data = new List<string>();
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // Entries are stored in the order description, quantity, price, discount. Each click
            // appends four more entries and does not clear earlier ones.
            _data.Add(txtDescripcionAvanzada.Text);
            _data.Add(txtCantidad.Text);
            _data.Add(txtPrecio.Text);
            _data.Add(txtDescuento.Text);
        }

        public List<string> obtenerArticulo()
        {
            return _data;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.SelectAll();
        }

        private void txt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            // Closing throws away the entries, so obtenerArticulo then returns an empty list.
            _data = new List<string>();
        }
    }
}
