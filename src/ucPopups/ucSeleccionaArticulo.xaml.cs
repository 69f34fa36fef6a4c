/*
 * Shows an article search dialog. A search text, given to the constructor or typed in, is sent to
 * clsWpfModelo.Listados, and the returned table fills the list with one column per table column.
 * Picking a row writes its first cell to App.SessionValor01Dialogo and sets
 * App.SessionBotonDialogo to "Aceptar"; cancelling, or a pick that throws, sets "Cancelar". After
 * each search a five-second timer moves focus back to the search box unless a key is pressed in
 * the list first.
 */
using PelviVan.clsSelvenix;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucSeleccionaArticulo.xaml
    /// </summary>
    public partial class ucSeleccionaArticulo : UserControl
    {
        private string Error;
        private DataTable Tabla;
        /// <summary>
        /// Current search text. When it is empty nothing is loaded, and the search box is shown
        /// instead of results.
        /// </summary>
        private string _TextoBusqueda;
        private DispatcherTimer Temporizador = new DispatcherTimer();
        private clsWpfModelo WM = new clsWpfModelo();

        public ucSeleccionaArticulo(string TextoBusqueda)
        {
            InitializeComponent();
            // "//" is handled the same as no search text, so the dialog opens on the search box.
            if (TextoBusqueda == "//") TextoBusqueda = "";
            _TextoBusqueda = TextoBusqueda;

            App.SessionNombreDialogo = "SeleccionarArticulo";
            Temporizador.Tick += new EventHandler(Temporizador_Tick);
            Temporizador.Interval = new TimeSpan(0, 0, 5);
        }

        private void LlenarListado()
        {
            clsWpfModelo WM = new clsWpfModelo();
            // Fills Tabla and Error with the "articulos" listing for the search text. The progress
            // bar is hidden whether or not the call fails.
            WM.Listados(out Error, out Tabla, "articulos", _TextoBusqueda, 100);
            barAvance.Visibility = Visibility.Hidden;
            if (Error != "") MessageBox.Show(Error);
        }

        private void SeleccionaArticulo()
        {
            try
            {
                // With no row selected the cast gives null and reading Row throws. The catch then
                // records "Cancelar" instead of a value.
                DataRowView vRow = (DataRowView)lstListaArticulos.SelectedItem;
                App.SessionValor01Dialogo = vRow.Row.ItemArray[0].ToString();
                App.SessionBotonDialogo = "Aceptar";
                btnAceptar.Command.Execute(null);
            }
            catch
            {
                App.SessionBotonDialogo = "Cancelar";
            }
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            SeleccionaArticulo();
        }

        private void lstListaArticulos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SeleccionaArticulo();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            App.SessionBotonDialogo = "Cancelar";
        }

        private void barAvance_Loaded(object sender, RoutedEventArgs e)
        {
            // Serves both as the progress bar's Loaded handler and as the search routine, which
            // the search box and button call with null arguments.
            if (_TextoBusqueda == "") 
            {
                barAvance.Visibility = Visibility.Hidden;
                txtBuscarArticulo.Focus();
            }
            else
            {
                LlenarListado();
                if (Error == "")
                {
                    lstListaArticulos.ItemsSource = Tabla.DefaultView;
                    GridView vGridView = (GridView)lstListaArticulos.View;
                    GridView gridViewnew = new GridView();

                    // The view is rebuilt on every search because its columns come from whatever
                    // the returned table holds. Each column binds to its own column name.
                    for (int i = 0; i < Tabla.Columns.Count; ++i)
                    {
                        var vColumna = new GridViewColumn();
                        vColumna.Header = Tabla.Columns[i].ColumnName;
                        vColumna.DisplayMemberBinding = new Binding(Tabla.Columns[i].ColumnName);
                        gridViewnew.Columns.Add(vColumna);
                    }

                    lstListaArticulos.View = gridViewnew;
                    // An empty result disables Aceptar and selects the search text for retyping.
                    // Otherwise the first row is selected, so Return or Aceptar picks it at once.
                    if (Tabla.Rows.Count == 0)
                    {
                        btnAceptar.IsEnabled = false;
                        txtBuscarArticulo.Focus();
                        txtBuscarArticulo.SelectAll();
                    }
                    else
                    {
                        btnAceptar.IsEnabled = true;
                        lstListaArticulos.Focus();
                        lstListaArticulos.SelectedIndex = 0;
                    }
                }
            }
        }

        private void txtBuscarArticulo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _TextoBusqueda = txtBuscarArticulo.Text;
                barAvance_Loaded(null, null);
                WM.ContadorBusquedas();
                // Five seconds later Temporizador_Tick refocuses the search box and stops the
                // timer, unless a key in the list stops it first.
                Temporizador.Start();
            }
        }

        private void btnBuscarArticulo_Click(object sender, RoutedEventArgs e)
        {
            _TextoBusqueda = txtBuscarArticulo.Text;
            barAvance_Loaded(null, null);
            WM.ContadorBusquedas();
            Temporizador.Start();
        }

        private void lstListaArticulos_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) SeleccionaArticulo();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_TextoBusqueda == "") czBuscarArticulo.Visibility = Visibility.Visible;
        }

        private void Temporizador_Tick(object sender, EventArgs e)
        {
            txtBuscarArticulo.Focus();
            txtBuscarArticulo.SelectAll();
            Temporizador.Stop();
        }

        private void lstListaArticulos_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key in the list cancels the pending refocus, so keyboard navigation is not
            // interrupted.
            Temporizador.Stop();
        }
    }
}
