/*
 * Edits the four-part "Externo" setting: the constructor splits the string from
 * AD.DatoConfiguracion("Externo") into the server, database, user and password boxes, and the
 * obtener methods return what the boxes currently hold. btnAceptar_Click joins the four boxes with
 * ';', saves them under the same key, then calls clsTimbradoArcos.CrearTablaCfdiEmitidos.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucConfiguracionExterno.xaml
    /// </summary>
    public partial class ucConfiguracionExterno : UserControl
    {
        clsAccesoDatos AD;
        string datosExternos = "";

        public ucConfiguracionExterno()
        {
            InitializeComponent();
            AD = new clsAccesoDatos();
            datosExternos = AD.DatoConfiguracion("Externo", "", "");
            // The stored value is read as 'server;database;user;password', the same order
            // btnAceptar_Click writes it in. An empty value leaves all four boxes blank.
            string[] datos = datosExternos.Split(';');
            if (datosExternos != "")
            {
                txtIPServidor.Text = datos[0];
                txtNombreDB.Text = datos[1];
                txtUser.Text = datos[2];
                txtPass.Password = datos[3];
            }
        }

        public string obtenerServidor()
        {
            return txtIPServidor.Text;
        }

        public string obtenerDB()
        {
            return txtNombreDB.Text;
        }

        public string obtenerUsuario()
        {
            return txtUser.Text;
        }

        public string obtenerPass()
        {
            return txtPass.Password;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // The boxes are joined in the order the constructor reads them back, e.g. s, d, u and
            // p give 's;d;u;p'. For that reason none of the four values may contain ';'.
            string valores = txtIPServidor.Text + ";" + txtNombreDB.Text + ";" + txtUser.Text + ";" + txtPass.Password;
            AD.GuardarenConfiguraciones("Externo", valores, "", "", "");
            // CrearTablaCfdiEmitidos runs only after GuardarenConfiguraciones has stored the new
            // value.
            clsTimbradoArcos timbrado = new clsTimbradoArcos();
            timbrado.CrearTablaCfdiEmitidos();
            btnAceptar.Command = DialogHost.CloseDialogCommand;
        }
    }
}
