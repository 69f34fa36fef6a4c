/*
 * Asks a question with the given message and focuses Aceptar. App.SessionBotonDialogo starts as
 * "Cancelar" and btnAceptar_Click sets it to "Aceptar", so the caller reads the answer there.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucPopupPregunta.xaml
    /// </summary>
    public partial class ucPopupPregunta : System.Windows.Controls.UserControl
    {
        public ucPopupPregunta(String Mensaje)
        {
            InitializeComponent();
            btnAceptar.Focus();
            txtMensaje.Text = Mensaje;
            App.SessionBotonDialogo = "Cancelar";
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            App.SessionBotonDialogo = "Aceptar";
        }
    }
}
