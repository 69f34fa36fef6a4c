/*
 * Shows a waiting popup with the given message; its accept button is enabled once the progress bar
 * barAvance raises Loaded, so the user can close it only after that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucPopupCargando.xaml
    /// </summary>
    public partial class ucPopupCargando : System.Windows.Controls.UserControl
    {
        public ucPopupCargando(String Mensaje)
        {
            InitializeComponent();
            txtMensaje.Text = Mensaje;
        }

        private void barAvance_Loaded(object sender, RoutedEventArgs e)
        {
            btnAceptar.IsEnabled = true;
        }
    }
}
