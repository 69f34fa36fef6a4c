/*
 * Shows a message in a popup, optionally with a custom font size, and reports acceptance by
 * setting App.SessionBotonDialogo to "OK". Two dependency properties, CompanyName and Progreso,
 * are changed in sequence by Button_Click so that bound XAML can react.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel;

namespace PelviVan.ucPopups
{
    public partial class ucPopupAviso : UserControl
    {
        /// <summary>
        /// An empty size keeps the font size set in XAML; otherwise it is parsed with
        /// Convert.ToInt16, so "18" gives 18 and non-numeric text throws FormatException.
        /// </summary>
        public ucPopupAviso(String Mensaje, String size = "")
        {            
            InitializeComponent();
            txtMensaje.Text = Mensaje;
            if (size != "")
                txtMensaje.FontSize = Convert.ToInt16(size);
        }
        #region fenomeno del link
        private void Inicializar()
        {
        }
        #endregion
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private Action<PropertyChangedEventArgs> RaisePropertyChanged()
        {
            // The returned delegate raises PropertyChanged on this instance; with no subscribers
            // the null-conditional makes it do nothing.
            return args => PropertyChanged?.Invoke(this, args);
        }
        #endregion
        public bool Mostrando { get; set; }

      
        public bool CompanyName
        {
            get { return (bool)GetValue(CompanyNameProperty); }
            set { SetValue(CompanyNameProperty, value); }
        }
        public static readonly DependencyProperty CompanyNameProperty =
            DependencyProperty.Register("CompanyName", typeof(bool), typeof(ucPopupAviso), new UIPropertyMetadata(false));

        public int Progreso
        {
            get { return (int)GetValue(ProgresoProperty); }
            set { SetValue(ProgresoProperty, value); }
        }
        public static readonly DependencyProperty ProgresoProperty =
            DependencyProperty.Register("Progreso", typeof(int), typeof(ucPopupAviso), new UIPropertyMetadata(0));

        /// <summary>
        /// Progreso steps through -1, 30 and 100 while CompanyName is true, and each modal
        /// MessageBox holds one value on screen until it is dismissed.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CompanyName = true;
            Progreso = -1;
            MessageBox.Show("Espera...");
            Progreso = 30;
            MessageBox.Show("Espera...");
            Progreso = 100;            
            MessageBox.Show("Espera...");
            Progreso = 100;
            CompanyName = false;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            App.SessionBotonDialogo = "OK";
        }
    }
}
