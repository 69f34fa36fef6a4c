/*
 * Lets the user pick the client and branch of a document and edit its header values, working on
 * the string array the caller passes in. The constructor fills the controls from that array and
 * from configuration. UserControl_Loaded marks the dialog as cancelled by default and lists the
 * clients, and Listar reselects the document's current client. Picking another client copies its
 * price, seller and route into the controls. ACEPTAR writes a copy of the array to the App session
 * fields that the caller reads once the dialog closes.
 */
using PelviVan.controllers;
using PelviVan.models;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Datos del encabezado del documento para el cliente elegido, tomados de los valores del
    /// documento: [3] precio preferente, [4] vendedor, [5] ruta, [8] acumular, [11]
    /// observaciones y [12] a [16] los adicionales. Las casillas sin valor en el documento siguen
    /// su configuración (Acumular y InventarioArticulos de Venta, CapturarPreferido de Compra).
    /// Mostrado como diálogo, lista los clientes de la empresa, uno por sucursal; con ACEPTAR deja
    /// en App.SessionValoresDocumento el cliente [1], su sucursal [2], la fecha prometida [17] y la
    /// validación [18] con los demás valores, y en App.SessionCodigoCliente el cliente.
    /// </summary>
    public partial class ucSeleccionaCliente : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read at indexes up to 18, so it needs at least 19 entries; it is never written, and
        /// btnAceptar_Click works on a clone.
        /// </summary>
        private readonly string[] _ValoresDocumento;

        public ucSeleccionaCliente(string[] ValoresDocumento)
        {
            InitializeComponent();
            _ValoresDocumento = ValoresDocumento;
            // A failure to load the routes is only logged: the route list stays empty and the
            // dialog still opens.
            try
            {
                cmbRuta.ItemsSource = new clsRutas().obtenerRutas();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucSeleccionaCliente.Rutas");
            }
            cmbPrecioPreferente.ItemsSource = new[] { "PrecioVentaPieza", "Precio1", "Precio2", "Precio3", "Precio4", "Precio5" };

            cmbPrecioPreferente.Text = ValoresDocumento[3] ?? "";
            txtVendedor.Text = ValoresDocumento[4] ?? "";
            cmbRuta.SelectedValue = ValoresDocumento[5];
            TxtObservaciones.Text = ValoresDocumento[11] ?? "";
            TextBox[] Adicionales = { txtAdicional1, txtAdicional2, txtAdicional3, txtAdicional4, txtAdicional5 };
            for (int i = 0; i < Adicionales.Length; i++)
                Adicionales[i].Text = ValoresDocumento[12 + i] ?? "";

            ConfiguracionModel Configuracion = new ConfiguracionModel();
            // A stored value wins over the configuration, and only the exact text "true" checks
            // the box, so "True" leaves it unchecked; null falls back to the configuration.
            Acumular__Venta__Checkbox.IsChecked = ValoresDocumento[8] != null ? ValoresDocumento[8] == "true" : Configuracion.obtenerConfiguracionCheckbox("Acumular", "Venta");
            // These two boxes always come from configuration and are not written back by
            // btnAceptar_Click.
            CapturarPreferido___Compra__Checkbox.IsChecked = Configuracion.obtenerConfiguracionCheckbox("CapturarPreferido", "Compra");
            InventarioArticulos__Invetario__Checkbox.IsChecked = Configuracion.obtenerConfiguracionCheckbox("InventarioArticulos", "Venta");
        }

        /// <summary>Como diálogo: la fecha prometida, las validaciones y la lista de clientes.</summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set to Cancelar first so that any close other than ACEPTAR reads as a cancel to the
            // caller.
            App.SessionNombreDialogo = "SeleccionaCliente";
            App.SessionBotonDialogo = "Cancelar";
            try
            {
                // A null or unparseable [17] shows today; the format written by btnAceptar_Click
                // parses back here.
                dpFechaPrometido.SelectedDate = DateTime.TryParse(_ValoresDocumento[17], out DateTime Prometida) ? Prometida : DateTime.Today;
                cmbValidacion.ItemsSource = new clsDocumentoVenta().obtenerValidaciones();
                cmbValidacion.SelectedItem = _ValoresDocumento[18];
                // If the stored validation is not among the items, the first item is chosen.
                if (cmbValidacion.SelectedIndex < 0 && cmbValidacion.Items.Count > 0) cmbValidacion.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ucSeleccionaCliente.Validaciones");
            }
            Listar();
            txtBuscarCliente.Focus();
        }

        private void Listar()
        {
            DataTable Clientes = new ModeloOpravy.clsOpravy.clsClientes().Listar(out string Error, "C.Codigo NOT LIKE 'x_x%'", 0, "C.NombreEmpresa, D.Sucursal",
                "ASC", "C.Codigo,C.NombreEmpresa", txtBuscarCliente.Text, "", App.SessionCodigo, App.SessionCurrentUser);
            // Error is empty on success; a null table leaves the list empty and skips the
            // reselection.
            if (Error != "") logger.Error(Error, "ucSeleccionaCliente.Listar");
            lstClientes.ItemsSource = Clientes?.DefaultView;
            if (Clientes == null) return;
            // Code and branch must both match because each client appears once per branch. This
            // selection raises SelectionChanged, which returns early because the code equals the
            // document's client, so the stored price, seller and route are kept.
            foreach (DataRowView Fila in Clientes.DefaultView)
                if (Fila["Codigo"].ToString() == _ValoresDocumento[1] && Fila["Sucursal"].ToString() == _ValoresDocumento[2])
                    lstClientes.SelectedItem = Fila;
        }

        private void btnBuscarCliente_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        private void txtBuscarCliente_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) Listar();
        }

        /// <summary>Al elegir otro cliente se toman su precio preferente, su vendedor y su ruta.</summary>
        private void lstClientes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when there is no row, before the control is loaded, or for the document's
            // own client, so changing only the branch keeps the current values.
            if (!(lstClientes.SelectedItem is DataRowView Fila) || !IsLoaded || Fila["Codigo"].ToString() == _ValoresDocumento[1]) return;
            DataTable Cliente = new clsCliente().ObtenerCliente(Fila["Codigo"].ToString());
            if (Cliente == null || Cliente.Rows.Count == 0) return;
            cmbPrecioPreferente.Text = Cliente.Rows[0]["PrecioPreferente"].ToString();
            txtVendedor.Text = Cliente.Rows[0]["CodigoVendedor"].ToString();
            cmbRuta.SelectedValue = Cliente.Rows[0]["CodigoRuta"].ToString();
        }

        private void lstClientes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lstClientes.SelectedItem == null) return;
            // The Click handler runs first so the session values are set before the button's
            // Command runs; that Command must be set.
            btnAceptar_Click(sender, e);
            btnAceptar.Command.Execute(null);
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            App.SessionBotonDialogo = "Cancelar";
        }

        /// <summary>Sin cliente elegido la venta queda como estaba.</summary>
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the session values stay as they were and the dialog reports
            // Cancelar.
            if (!(lstClientes.SelectedItem is DataRowView Fila))
            {
                App.SessionBotonDialogo = "Cancelar";
                return;
            }
            // The clone copies the array, so slots not written below, such as 0, 6, 7, 9 and 10,
            // keep the caller's values.
            string[] Valores = (string[])_ValoresDocumento.Clone();
            Valores[1] = Fila["Codigo"].ToString();
            Valores[2] = Fila["Sucursal"].ToString();
            Valores[3] = cmbPrecioPreferente.Text;
            Valores[4] = txtVendedor.Text;
            Valores[5] = cmbRuta.Text;
            Valores[8] = Acumular__Venta__Checkbox.IsChecked == true ? "true" : "false";
            Valores[11] = TxtObservaciones.Text;
            TextBox[] Adicionales = { txtAdicional1, txtAdicional2, txtAdicional3, txtAdicional4, txtAdicional5 };
            for (int i = 0; i < Adicionales.Length; i++)
                Valores[12 + i] = Adicionales[i].Text;
            // A date picked in the calendar has a midnight time, so it is stored as that date
            // followed by 00:00:00.
            Valores[17] = (dpFechaPrometido.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd HH:mm:ss");
            // Falls back to the stored validation, and then to an empty string, when the combo has
            // no selection.
            Valores[18] = cmbValidacion.SelectedItem?.ToString() ?? _ValoresDocumento[18] ?? "";
            App.SessionValoresDocumento = Valores;
            App.SessionCodigoCliente = Valores[1];
            App.SessionNombreDialogo = "SeleccionaCliente";
            App.SessionBotonDialogo = "Aceptar";
        }
    }
}
