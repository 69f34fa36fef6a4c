/*
 * Edits six stored query texts kept under the keys QueryExterno1 to QueryExterno6. The constructor
 * loads each key into its numbered box, and GetQuery1 to GetQuery6 return the boxes' current text.
 * btnAceptar_Click saves them only when every box is within a 500-character limit.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucConfigurarBusquedasFacturacion.xaml
    /// </summary>
    public partial class ucConfigurarBusquedasFacturacion : UserControl
    {
        clsAccesoDatos AD;

        public ucConfigurarBusquedasFacturacion()
        {
            InitializeComponent();
            AD = new clsAccesoDatos();
            txtQuery1.Text = AD.DatoConfiguracion("QueryExterno1", "", "");
            txtQuery2.Text = AD.DatoConfiguracion("QueryExterno2", "", "");
            txtQuery3.Text = AD.DatoConfiguracion("QueryExterno3", "", "");
            txtQuery4.Text = AD.DatoConfiguracion("QueryExterno4", "", "");
            txtQuery5.Text = AD.DatoConfiguracion("QueryExterno5", "", "");
            txtQuery6.Text = AD.DatoConfiguracion("QueryExterno6", "", "");
        }

        public string GetQuery1()
        {
            return txtQuery1.Text;
        }

        public string GetQuery2()
        {
            return txtQuery2.Text;
        }

        public string GetQuery3()
        {
            return txtQuery3.Text;
        }

        public string GetQuery4()
        {
            return txtQuery4.Text;
        }

        public string GetQuery5()
        {
            return txtQuery5.Text;
        }

        public string GetQuery6()
        {
            return txtQuery6.Text;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in box order and stop at the first box over 500 characters, which is
            // the only one reported; in that case nothing is saved. Example: with 501 characters
            // in box 2 and 600 in box 5, only box 2's message appears and all six stored values
            // stay as they were. Exactly 500 characters passes.
            if (txtQuery1.Text.Length > 500)
                MessageBox.Show("El campo 1 excede los 500 caracteres.");
            else if (txtQuery2.Text.Length > 500)
                MessageBox.Show("El campo 2 excede los 500 caracteres.");
            else if (txtQuery3.Text.Length > 500)
                MessageBox.Show("El campo 3 excede los 500 caracteres.");
            else if (txtQuery4.Text.Length > 500)
                MessageBox.Show("El campo 4 excede los 500 caracteres.");
            else if (txtQuery5.Text.Length > 500)
                MessageBox.Show("El campo 5 excede los 500 caracteres.");
            else if (txtQuery6.Text.Length > 500)
                MessageBox.Show("El campo 6 excede los 500 caracteres.");
            else
            {
                // This is reached only after all six boxes have passed. Each box is then written
                // back under the key it was loaded from.
                AD.GuardarenConfiguraciones("QueryExterno1", txtQuery1.Text, "", "", "");
                AD.GuardarenConfiguraciones("QueryExterno2", txtQuery2.Text, "", "", "");
                AD.GuardarenConfiguraciones("QueryExterno3", txtQuery3.Text, "", "", "");
                AD.GuardarenConfiguraciones("QueryExterno4", txtQuery4.Text, "", "", "");
                AD.GuardarenConfiguraciones("QueryExterno5", txtQuery5.Text, "", "", "");
                AD.GuardarenConfiguraciones("QueryExterno6", txtQuery6.Text, "", "", "");
                btnAceptar.Command = DialogHost.CloseDialogCommand;
            }
        }
    }
}
