/*
 * Popup that sends pending outgoing documents to destination companies. The grid is filled from
 * clsDocumentoSalida's pending list. Each row's combo box lists the companies and writes the
 * chosen company code into that row's Referencia column. Accepting collects the folio and
 * reference of every row, then sends and prints them on a worker task and closes the dialog. A
 * failure re-enables the buttons and shows the message.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MaterialDesignThemes.Wpf;
using ModeloOpravy;
using PelviVan.clsOpravy;
using PelviVan.clsSelvenix;
using static PelviVan.clsSelvenix.clsDocumentoSalida;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucEmpresasDestino.xaml
    /// </summary>
    public partial class ucEmpresasDestino : System.Windows.Controls.UserControl
    {
        clsDocumentoSalida Salida = new clsDocumentoSalida();
        private string Error;
        DataTable Tabla = new DataTable();

        public ucEmpresasDestino()
        {
            InitializeComponent();
            LlenarListado();
        }

        private async void Aceptar(object sender, RoutedEventArgs e)
        {
            // Both buttons stay disabled while sending, so the dialog cannot be closed or sent
            // again mid-run.
            btnAceptar.IsEnabled = false;
            btnCancelar.IsEnabled = false;
            barAvance.Visibility = Visibility.Visible;
            try
            {
                await EnviarSalidas();
                btnCancelar.IsEnabled = true;
                btnCancelar.Content = "TERMINAR";
                barAvance.Visibility = Visibility.Hidden;
                MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, null);
            }
            catch (Exception ex)
            {
                btnAceptar.IsEnabled = true;
                btnCancelar.IsEnabled = true;
                barAvance.Visibility = Visibility.Hidden;
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        async Task EnviarSalidas()
        {
            // There is one row per grid item. Column 0 holds the document folio and column 1 the
            // destination code, and each is empty when the table lacks that column. Every grid row
            // is sent, not only the selected ones.
            string[,] ElementosSeleccionados = new string[gridEmpresaDestino.Items.Count, 2];
            if (gridEmpresaDestino.Items.Count > 0)
            {
                for (int i = 0; i < gridEmpresaDestino.Items.Count; i++)
                {
                    DataRowView file = (DataRowView)gridEmpresaDestino.Items[i];
                    string FolioDocumento;
                    string Referencia;
                    FolioDocumento = file.Row.Table.Columns.Contains("Folio") ? file["Folio"].ToString() : "";
                    Referencia = file.Row.Table.Columns.Contains("Referencia") ? file["Referencia"].ToString() : "";
                    ElementosSeleccionados[i, 0] = FolioDocumento;
                    ElementosSeleccionados[i, 1] = Referencia;
                }
            }
            // Sending and printing run off the UI thread. An exception thrown here surfaces at the
            // await and reaches Aceptar's catch.
            await Task.Run(() =>
            {
                Salida.EnviarSalidas(out Error, ElementosSeleccionados);
                // An error that mentions the third step, entry synchronisation, is tolerated and
                // the run goes on to printing. Any other non-empty error stops the run.
                if (Error != "" && (!Error.Contains("Paso 3 de 3 Sincronizar Entradas")))
                    throw new Exception(Error);
                Salida.ImprimirSalidas(out Error, "1");
                // Print errors are only shown, never thrown, and a single space counts as no
                // error.
                if (Error != "" && Error != " ")
                    MessageBox.Show(Error);
            });
        }

        private void LlenarListado()
        {
            Tabla = Salida.ListadoEnviarSalidas(out Error);
            gridEmpresaDestino.ItemsSource = Tabla.DefaultView;
            // Limits every column to 235 device-independent pixels.
            gridEmpresaDestino.MaxColumnWidth = 235;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The combo's own row keeps the chosen company code, not its display name, because
                // SelectedValuePath is CodigoEmpresa.
                System.Windows.Controls.ComboBox comboBox = sender as System.Windows.Controls.ComboBox;
                if (comboBox.DataContext is DataRowView cargaDetails)
                {
                    // A null SelectedValue throws here; the empty catch swallows it and Referencia
                    // stays unchanged.
                    string value = comboBox.SelectedValue.ToString();
                    cargaDetails["Referencia"] = value;
                }
            }
            catch { }
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.ComboBox comboBox = sender as System.Windows.Controls.ComboBox;
            // Only an empty combo box gets filled, from its own row, so one that loads again keeps
            // its items.
            if (comboBox.Items.IsEmpty)
            {
                try
                {
                    DataRowView fila = (DataRowView)comboBox.DataContext;
                    string value = fila.Row.Table.Columns.Contains("Referencia") ? fila["Referencia"].ToString() : "";
                    // Each combo box queries the company list separately, and a failure leaves
                    // that combo box empty.
                    var emp = Salida.ListadoEmpresas(out Error);
                    comboBox.ItemsSource = emp;
                    comboBox.DisplayMemberPath = "NombreSucursal";
                    comboBox.SelectedValuePath = "CodigoEmpresa";
                    // Preselects the code already stored in the row's Referencia, if it matches a
                    // company.
                    comboBox.SelectedValue = value;
                }
                catch { }
            }
        }
    }
}
