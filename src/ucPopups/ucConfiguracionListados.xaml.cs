/*
 * Shows and saves two text settings, "Filtros" and "Campos", for the listing name passed to the
 * constructor. The constructor reads both through clsConfiguracion into their text boxes, and
 * btnAceptar_Click writes the edited texts back under the same keys and listing name.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.controllers;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucConfiguracionListados.xaml
    /// </summary>
    public partial class ucConfiguracionListados : UserControl
    {
        clsConfiguracion Configuracion;
        string _nombreListado;
        /// <summary>
        /// _filtros and _campos are static, so they hold the latest results of
        /// actualizarConfiguracionNoBoleana for every instance, whichever listing each was opened
        /// for.
        /// </summary>
        static string _filtros;
        static string _campos;

        public ucConfiguracionListados(string nombreListado)
        {
            InitializeComponent();
            Configuracion = new clsConfiguracion();
            _nombreListado = nombreListado;
            obtenerConfiguracionesArticulo(nombreListado);
        }

        private void obtenerConfiguracionesArticulo(string nombreListado)
        {
            txtCamposParaFiltrar.Text = Configuracion.obtenerConfiguracionNoBoleana("Filtros", nombreListado, "");
            txtCamposParaMostrar.Text = Configuracion.obtenerConfiguracionNoBoleana("Campos", nombreListado, "");
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            _filtros = Configuracion.actualizarConfiguracionNoBoleana(txtCamposParaFiltrar.Text, "Filtros", _nombreListado, "");
            _campos = Configuracion.actualizarConfiguracionNoBoleana(txtCamposParaMostrar.Text, "Campos", _nombreListado, "");
            btnAceptar.Command = DialogHost.CloseDialogCommand;
        }
    }
}
