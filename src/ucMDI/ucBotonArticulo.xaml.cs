/*
 * Builds one button that shows an item description and an image picked by its code, and keeps the
 * code in the text block's Tag. A left or right click copies that code into
 * App.SessionCodigoArticulo and re-raises the event to subscribers. The code string is passed as
 * sender, not the control.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Lógica de interacción para ucBotonArticulo.xaml
    /// </summary>
    public partial class ucBotonArticulo : UserControl
    {
        public ucBotonArticulo(string Codigo, string Descripcion)
        {
            InitializeComponent();
            LlenarBoton(Codigo, Descripcion);
        }

        #region Métodos

        private void LlenarBoton(string Codigo, string Descripcion)
        {
            clsSelvenix.clsWpfModelo objWpfModelo = new clsSelvenix.clsWpfModelo();

            // Tag is the only place the code is kept, and the click handlers read it back from
            // here.
            txtBotonArticulo.Tag = Codigo;
            txtBotonArticulo.Text = Descripcion;
            txtBotonArticulo.ToolTip = Codigo + " | " + Descripcion;

            // The .jpg file is tried first. If loading throws, the .png is tried. If that also
            // throws, the image is left empty and no error surfaces. For example, code A1 tries
            // C:/Selvenix/PelviVan/img/A1.jpg, then A1.png.
            try
            {
                string rutaImagen = "C:/Selvenix/PelviVan/img/" + Codigo + ".jpg";
                imgBotonArticulo.Source = objWpfModelo.CargarImagen(rutaImagen);
            }
            catch
            {
                try
                {
                    string rutaImagen = "C:/Selvenix/PelviVan/img/" + Codigo + ".png";
                    imgBotonArticulo.Source = objWpfModelo.CargarImagen(rutaImagen);
                }
                catch { }
            }

        }

        #endregion


        #region EVENTOS


        public event RoutedEventHandler eveBotonArticulo_Click;

        private void btnArticulo_Click(object sender, RoutedEventArgs e)
        {
            // Needs a non-null Codigo, since a null Tag would throw on ToString.
            App.SessionCodigoArticulo = txtBotonArticulo.Tag.ToString();
            // Subscribers get the code string as sender and must cast it, not the button.
            eveBotonArticulo_Click?.Invoke(App.SessionCodigoArticulo, new RoutedEventArgs());
        }


        public event MouseButtonEventHandler eveBotonDerechoArticulo_Click;

        private void btnArticulo_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.SessionCodigoArticulo = txtBotonArticulo.Tag.ToString();
            // The original arguments are not forwarded. A fresh MouseButtonEventArgs reuses the
            // device and timestamp and is fixed to the right button, so marking it handled does
            // not affect e.
            eveBotonDerechoArticulo_Click?.Invoke(App.SessionCodigoArticulo, new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Right));
        }




        #endregion

    }
}
