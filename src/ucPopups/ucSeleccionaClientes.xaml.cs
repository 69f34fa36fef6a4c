/*
 * Lets the user pick clients in a paged grid and add them to, or remove them from, a
 * selected-clients list handled by clsDocumentoSalida. On opening it shows the already selected
 * clients; if there are none, it shows page one of the client search. Paging runs through
 * txtNumPag: the navigation buttons and the page-size combo only change its text, and its
 * TextChanged handler stores the page and reloads. Each grid selection change rebuilds
 * ElementosSeleccionados as code and branch pairs, which the add and delete buttons pass on before
 * refilling the selected list.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using PelviVan.models;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucSeleccionaClientes.xaml
    /// </summary>
    public partial class ucSeleccionaClientes : System.Windows.Controls.UserControl
    {
        // ------------------------------------------------------------------------
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private ModeloSelvenix.clsSelvenix.clsClientes Cliente;
        private PelviVan.models.ConfiguracionModel Configuracion;
        private clsDocumentoSalida Salida = new clsDocumentoSalida();
        private string[,] ElementosSeleccionados;
        private clsAccesoDatos ad;

        public ucSeleccionaClientes()
        {
            // Both the formatting culture and the UI culture of the thread are set to es-MX before
            // the XAML is loaded.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");

            InitializeComponent();
            Cliente = new ModeloSelvenix.clsSelvenix.clsClientes();
            Configuracion = new PelviVan.models.ConfiguracionModel();
            LlenarListadoSeleccionados();
            inicio = true;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            App.SessionBotonDialogo = "Aceptar";
        }

        private void LlenarListadoSeleccionados()
        {
            string Error = "";
            DataTable Tabla = Salida.ListadoClientesSeleccionados(out Error);
            if (Error != "") MessageBox.Show(Error);
            // With no selected clients, the dialog falls back to the unfiltered search listing.
            if(Tabla != null && Tabla.Rows.Count > 0) gridClientes.ItemsSource = Tabla.DefaultView;
            else LlenarListado("");

        }
        private void LlenarListado(string textABuscar = "")
        {
            string Error = "", divPags = "";
            DataTable Tabla = new DataTable();
            // Pagina and LimitePagina are passed as text. divPags comes back as the page count
            // shown in lbDivPag, which the paging handlers compare with the current page.
            Tabla = Salida.ListadoClientesBuscados(out Error,out divPags, textABuscar, this.Pagina, this.LimitePagina);
            if (Error != "") MessageBox.Show(Error);
            
            // An empty result leaves the grid and the page count showing the previous listing
            // instead of clearing them.
            if(Tabla != null && Tabla.Rows.Count > 0) {
                lbDivPag.Content = divPags;
                gridClientes.ItemsSource = Tabla.DefaultView;
            }
        }

        private void gridClientes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Holds one row per selected item, with the client code in column 0 and the branch in
            // column 1. It is rebuilt on every change, so deselected rows drop out.
            ElementosSeleccionados = new string[gridClientes.SelectedItems.Count,2];
            
            if (gridClientes.SelectedItems.Count >0)
            {
                string Codigo, Sucursal;
                int i= 0;
                while(i < gridClientes.SelectedItems.Count)
                {
                    DataRowView vRow = (DataRowView)gridClientes.SelectedItems[i];
                    // A listing without a Codigo column gives an empty code. A missing Sucursal
                    // column stops the loop with a message and leaves that row and all later rows
                    // null.
                    Codigo = vRow.Row.Table.Columns.Contains("Codigo") ? vRow["Codigo"].ToString() : "";
                    if (vRow.Row.Table.Columns.Contains("Sucursal")) Sucursal = vRow["Sucursal"].ToString();
                    else
                    {
                        MessageBox.Show("Este listado no contiene la columna necesaria ''Sucursal'' del cliente");
                        break;
                    }
                    ElementosSeleccionados[i, 0] = Codigo;
                    ElementosSeleccionados[i, 1] = Sucursal;

                    i += 1;
                }
            }
        }


        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            LlenarListado(txtBuscarElemento.Text);
        }

        // Click en configuración para mostrar busqueda de campos
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            ucConfiguracionListados conf = new ucConfiguracionListados("Clientes");
            // The listing is reloaded with an empty search text once the configuration dialog
            // closes, whatever its result.
            var result = await DialogHostEx.ShowDialog(this, conf);
            LlenarListado("");
        }

        private int Mask = 0;
        private int MaxCount = 10;
        private bool verificadoInicial = false;
        private int MascaraIndividual = 0;
        private bool CambioCliente = true;
        private string nombreCliente = "";
        private int[] Mascaras = new int[10];
        private DPFP.Template[] Huellas = new DPFP.Template[10];

        private int numElemento = 0;
        private int elementoSelect = 0;
        /// <summary>
        /// Current page and page size, kept as text because that is how ListadoClientesBuscados
        /// receives them.
        /// </summary>
        private string Pagina = "1";
        private string LimitePagina = "25";
        private string OffSet = "0";

        private void Btn_Guardar(object sender, RoutedEventArgs e)
        {
            CambioCliente = true;
            verificadoInicial = false;
        }

        private void Btn_Cancelar(object sender, RoutedEventArgs e)
        {
            App.SessionCargandoDatos = "";
        }

        /// <summary>
        /// True once the dialog is built; the paging handlers, also raised while the XAML sets
        /// their first values, reload only after that.
        /// </summary>
        bool inicio = false;

        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(inicio)
            {
                ComboBoxItem typeItem = (ComboBoxItem)cmbLimitePag.SelectedItem;
                LimitePagina = typeItem.Content.ToString();
                LlenarListado(txtBuscarElemento.Text);
                // If the new page size leaves fewer pages than the current page, the box is set to
                // the last page, and its TextChanged handler reloads it. For example, page 4 with
                // lbDivPag showing 3 becomes page 3.
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));

                }
            }
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inicio)
            {
                // An empty box, or one that holds no page number, keeps the last page.
                if (!short.TryParse(txtNumPag.Text, out short Numero) || Numero < 1) return;
                // Every page change, whether typed or set by the buttons or the page-size combo,
                // arrives here. This is the one place that stores the page and reloads the grid.
                Pagina = txtNumPag.Text;
                LlenarListado(txtBuscarElemento.Text);
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));

                }
            }
        }

        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            // Next stops at the last page, the page count shown in lbDivPag.
            if(Convert.ToInt16(Pagina) < Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) + 1);
            }
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            // Previous stops at page one. Like the other navigation buttons, it only edits
            // txtNumPag and leaves the reload to the TextChanged handler.
            if (Convert.ToInt16(Pagina) > 1)
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) - 1);

            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the page count currently shown, which is the last page of the latest
            // listing.
            txtNumPag.Text = lbDivPag.Content.ToString();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            txtNumPag.Text = "1";
        }

        string Error = "";

        private void btnEliminar_Click(object sender, RoutedEventArgs e)
        {
            
            // Sends the pairs from the last selection change. On success
            // LlenarListadoSeleccionados refills the grid.
            Salida.EliminarSalidas(out Error, ElementosSeleccionados);
            if (Error == "") LlenarListadoSeleccionados();
            else MessageBox.Show(Error);

        }

        private void btnAgregarSeleccionados_Click(object sender, RoutedEventArgs e)
        {
            // Follows the same flow as deletion: the selected code and branch pairs are added,
            // then the selected list is reloaded.
            Salida.AgregarSalidas(out Error, ElementosSeleccionados);
            if (Error == "") LlenarListadoSeleccionados();
            else MessageBox.Show(Error);

        }
    }
}
