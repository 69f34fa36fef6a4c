/*
 * Fills a panel with one ucBotonArticulo per code that ListarCodigosArticulos returns for the
 * given category. Codes and descriptions come back as parallel arrays and are paired by index.
 * Each child button's left and right click events are subscribed here and relayed outward through
 * this control's own events. The sender stays the code string, so a parent only needs to subscribe
 * to this control.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucMDI
{
    /// <summary>
    /// Lógica de interacción para ucBotonesArticulos.xaml
    /// </summary>
    public partial class ucBotonesArticulos : UserControl
    {
        /// <summary>
        /// Receives the out error text from ListarCodigosArticulos.
        /// </summary>
        string Error;

        public ucBotonesArticulos(string CategoriaSeleccionada)
        {
            InitializeComponent();
            ListarBotonesArticulos(CategoriaSeleccionada);
        }

        #region Métodos

        private void ListarBotonesArticulos(string CategoriaSeleccionada)
        {
            clsSelvenix.clsWpfModelo objWpfModelo = new clsSelvenix.clsWpfModelo();
            objWpfModelo.ListarCodigosArticulos(out Error, out string[] aCodigos, out string[] aDescripciones, CategoriaSeleccionada);

            // Index i pairs aCodigos[i] with aDescripciones[i], so aDescripciones must be at least
            // as long as aCodigos. Buttons are added in array order.
            for (int i = 0; i < aCodigos.Length; i++)
            {
                CrearBoton(aCodigos[i], aDescripciones[i]);
            }

        }

        private void CrearBoton(string Codigo, string Descripcion)
        {
            // A button whose construction throws is silently skipped, so the remaining codes still
            // get buttons.
            try
            {
                ucBotonArticulo objt = new ucBotonArticulo(Codigo, Descripcion);
                // Both handlers are attached before the button joins the panel, so every shown
                // button relays its clicks.
                objt.eveBotonArticulo_Click += chipBotonArticulo_Click;
                objt.eveBotonDerechoArticulo_Click += chipBotonArticulo_MouseRightButtonDown;
                panBotonesArticulos.Children.Add(objt);
            }
            catch
            {

            }
        }

        #endregion


        #region EVENTOS


        public event RoutedEventHandler eveBotonArticulo_Click;

        private void chipBotonArticulo_Click(object sender, RoutedEventArgs e)
        {
            // The child raises its event with the code string as sender. The "as" cast yields null
            // if a non-string sender ever arrives, and that null is relayed unchanged.
            string _codigoarticulo = sender as string;
            eveBotonArticulo_Click?.Invoke(_codigoarticulo, new RoutedEventArgs());
        }


        public event MouseButtonEventHandler eveBotonDerechoArticulo_Click;

        private void chipBotonArticulo_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            string _codigoarticulo = sender as string;
            // As in the child, new right-button arguments are built from the same device and
            // timestamp instead of passing e on.
            eveBotonDerechoArticulo_Click?.Invoke(_codigoarticulo, new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Right));
        }



        #endregion

    }
}
