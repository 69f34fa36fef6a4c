/*
 * Collects the customer and document data for stamping one invoice, ticket or return, and hands it
 * to clsTimbradoArcos.generacfdi. The constructor fills the state and currency lists, then reads
 * the document row through ADE and copies it into the form. For invoices and returns it also reads
 * the customer and a contact with an e-mail. A customer can instead be searched for and picked,
 * which refills the same fields and records CodigoCliente and RFCCliente. btnAceptar_Click
 * validates the required fields and sends every form value to generacfdi.
 */
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;
using PelviVan.wsopravycfdi;
using PelviVan.wsoravycfdipro;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace PelviVan.ucPopups
{
    /// <summary>
    /// Lógica de interacción para ucDatosFacturacion.xaml
    /// </summary>
    public partial class ucDatosFacturacion : UserControl
    {
        ucConfiguracionExterno connectServer;
        clsAccesoDatosExterno ADE;
        clsAccesoDatos AD;
        /// <summary>
        /// One instance serves the whole dialog: the state and municipality code lookups, the
        /// related-UUID lookup and generacfdi.
        /// </summary>
        clsTimbradoArcos TA = new clsTimbradoArcos();
        ModeloSelvenix.clsSelvenix.clsCatalogos catalogo = new ModeloSelvenix.clsSelvenix.clsCatalogos();
        wsopravycfdi.opravycfdi WScfdi = new wsopravycfdi.opravycfdi();
        wsoravycfdipro.opravycfdi WScfdipro = new wsoravycfdipro.opravycfdi();

        string IdFactura = "";
        string SerieDocumento = "";
        string TipoDocumento = "";
        /// <summary>
        /// UUIDRelacionado stays "" unless the document is a return, and is passed unchanged to
        /// generacfdi.
        /// </summary>
        string UUIDRelacionado = "";
        string Error = "";
        /// <summary>
        /// CodigoCliente and RFCCliente are set only when a customer is picked from the search
        /// list. verificardatos clears CodigoCliente when the RFC box no longer matches RFCCliente.
        /// </summary>
        string CodigoCliente = "";
        string RFCCliente = "";

        public ucDatosFacturacion(string Serie, string Id, string tipo)
        {
            InitializeComponent();
            TipoDocumento = tipo;
            connectServer = new ucConfiguracionExterno();
            AD = new clsAccesoDatos();
            ADE = new clsAccesoDatosExterno();
            string id = Id;
            IdFactura = id;
            SerieDocumento = Serie;
            string Error = "";
            // The lists are filled before any document data. llenarDatosDocumento and
            // llenarDatosCliente select items in them by value, and a value not yet in a list
            // would not be selected.
            llenarComboEstado();
            llenarComboMoneda();
            if (tipo == "Factura")
            {
                // Rows[0] of this result supplies the ClienteID for the next two queries, so the
                // invoice row must exist.
                DataTable datosFactura = ADE.RegistroConsultado(out Error, "SELECT * FROM Facturas WHERE Serie = '" + EscaparSql(Serie) + "' AND FacturaID = '" + EscaparSql(id) + "'");
                DataTable datosCliente = ADE.RegistroConsultado(out Error, "SELECT * FROM Clientes WHERE ClienteID = '" + EscaparSql(datosFactura.Rows[0]["ClienteID"].ToString()) + "'");
                DataTable datosClienteContacto = ADE.RegistroConsultado(out Error, "SELECT * FROM ClienteContactos WHERE CorreoElectronico LIKE '%@%' AND ClienteID = '" + EscaparSql(datosFactura.Rows[0]["ClienteID"].ToString()) + "'");
                llenarDatosDocumento(id, datosFactura);
                llenarDatosCliente(datosCliente, datosClienteContacto);
            }
            else if (tipo == "Ticket")
            {
                // Tickets load only the document part. The customer fields stay empty, and
                // BusquedaCliente stays visible because only llenarDatosCliente hides it.
                DataTable datosTickets = ADE.RegistroConsultado(out Error, "SELECT * FROM tickets WHERE Serie = '" + EscaparSql(Serie) + "' AND FacturaID = '" + EscaparSql(id) + "'");
                llenarDatosDocumento(id, datosTickets);
            }
            else if (tipo == "Devolucion")
            {
                // A return is looked up by series and folio joined without a separator, e.g. Serie
                // "A" and id "15" give DevolucionID 'A15'. Its customer column is named ClientID,
                // not ClienteID.
                DataTable datosDevolucion = ADE.RegistroConsultado(out Error, "SELECT * FROM Devoluciones WHERE DevolucionID = '" + EscaparSql(Serie + id) + "'");
                DataTable datosCliente = ADE.RegistroConsultado(out Error, "SELECT * FROM Clientes WHERE ClienteID = '" + EscaparSql(datosDevolucion.Rows[0]["ClientID"].ToString()) + "'");
                DataTable datosClienteContacto = ADE.RegistroConsultado(out Error, "SELECT * FROM ClienteContactos WHERE CorreoElectronico LIKE '%@%' AND ClienteID = '" + EscaparSql(datosDevolucion.Rows[0]["ClientID"].ToString()) + "'");
                llenarDatosDocumento(id, datosDevolucion);
                llenarDatosCliente(datosCliente, datosClienteContacto);
                cmbTipoRelacion.Visibility = Visibility.Visible;
                // The return row's Serie and FacturaID go to TA.UUIDRelacionado. The result is
                // later sent to generacfdi together with the relation type from cmbTipoRelacion,
                // which only this branch makes visible.
                UUIDRelacionado = TA.UUIDRelacionado(datosDevolucion.Rows[0]["Serie"].ToString(), datosDevolucion.Rows[0]["FacturaID"].ToString());
            }
        }

        /// <summary>
        /// Doubles every single quote so that the value stays inside a quoted SQL literal, e.g.
        /// ab'c becomes ab''c; null becomes "".
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        private void llenarDatosDocumento(string ID, DataTable Documento)
        {
            // The code must already be in the list loaded by llenarComboMoneda for this selection
            // to take. A change of selection is what cmbCodigoMoneda_SelectionChanged reacts to by
            // filling txtTipoCambio.
            cmbCodigoMoneda.SelectedItem = "MXN";
            // Only the first space-separated part of Fecha and the second part of Hora are used.
            // Hora must therefore render with a space before its time, as a full date-time value
            // does, or hora[1] throws.
            string[] fecha = Documento.Rows[0]["Fecha"].ToString().Split(' ');
            string[] hora = Documento.Rows[0]["Hora"].ToString().Split(' ');
            txtSerie.Text = Documento.Rows[0]["Serie"].ToString();
            txtFolioFactura.Text = ID;
            dpFechaDocumento.Text = fecha[0];
            tpHoraDocumento.Text = hora[1];
        }

        private void llenarDatosCliente(DataTable cliente, DataTable clientecontacto)
        {
            BusquedaCliente.Visibility = Visibility.Hidden;
            txtRazonSocial.Text = cliente.Rows[0]["Nombre"].ToString();
            txtRFC.Text = cliente.Rows[0]["Rfc"].ToString().Trim();
            txtDomicilio.Text = cliente.Rows[0]["Direccion"].ToString();
            txtCP.Text = cliente.Rows[0]["CodigoPostal"].ToString().Trim();
            // The row stores a state code. getNombreEstado turns it into the name the list holds,
            // or returns "" (no selection) when no code matches.
            cmbEntidadFederativa.SelectedItem = getNombreEstado(cliente.Rows[0]["EstadoID"].ToString());
            // Upper-cased because cmbEntidadFederativa_Selected fills the municipality list in
            // upper case.
            cmbMunicipio.SelectedItem = cliente.Rows[0]["Municipio"].ToString().ToUpper();
            cmbLocalidad.SelectedItem = cliente.Rows[0]["Poblacion"].ToString();
            txtLocalidad.Text = cliente.Rows[0]["Poblacion"].ToString();
            // Correo and telefono first take the customer row's Pagina and Telefono. The try block
            // then replaces them with the first contact whose address contains '@', and the empty
            // catch keeps the customer values when there is no such contact.
            txtCorreo.Text = cliente.Rows[0]["Pagina"].ToString();
            txtTelefono.Text = cliente.Rows[0]["Telefono"].ToString();
            try
            {
                txtCorreo.Text = clientecontacto.Rows[0]["CorreoElectronico"].ToString();
                txtTelefono.Text = clientecontacto.Rows[0]["Telefono"].ToString();
            }
            catch { }
        }

        private void llenarComboEstado()
        {
            // Column 0 of each state row holds the code and column 1 the name. Only the names go
            // into the list; getNombreEstado maps codes back to them.
            DataTable dsEstados = catalogo.SeleccionarEstados("MEX");
            List<string> Estados = new List<string>();
            foreach (DataRow Item in dsEstados.Rows)
            {
                Estados.Add(Item[1].ToString());
            }
            cmbEntidadFederativa.ItemsSource = Estados;
        }

        private void llenarComboMoneda()
        {
            string Error = "";
            // The first column of each row becomes one list item. cmbCodigoMoneda_SelectionChanged
            // later reads the matching TipoCambio by that code.
            DataTable dtMonedas = AD.RegistroConsultado(out Error, "SELECT Codigo FROM [Tabla]Moneda");
            List<string> Monedas = new List<string>();
            foreach (DataRow row in dtMonedas.Rows)
            {
                Monedas.Add(row[0].ToString());
            }
            cmbCodigoMoneda.ItemsSource = Monedas;
        }

        private void cmbCodigoMoneda_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string codigo = "", Error = "";
            // The rate comes from the first column of the first row returned for the selected
            // code. A null selection is sent as an empty code.
            codigo = (string)cmbCodigoMoneda.SelectedItem;
            DataTable dTipoCambio = AD.RegistroConsultado(out Error, "SELECT TipoCambio FROM [Tabla]Moneda WHERE Codigo = '" + EscaparSql(codigo) + "'");
            txtTipoCambio.Text = dTipoCambio.Rows[0][0].ToString();
        }

        private string getNombreEstado(string codigo)
        {
            string Estado = "";
            DataTable dsEstados = catalogo.SeleccionarEstados("MEX");
            foreach (DataRow Item in dsEstados.Rows)
            {
                // The argument is upper-cased before comparing, e.g. 'ab' matches a row whose
                // first column is 'AB'. The first match wins, and "" is returned when none
                // matches.
                if (Item[0].ToString() == codigo.ToUpper())
                {
                    Estado = Item[1].ToString();
                    break;
                }
            }
            return Estado;
        }

        private void cmbEntidadFederativa_Selected(object sender, RoutedEventArgs e)
        {
            string estado = (string)cmbEntidadFederativa.SelectedItem;
            // The displayed state name is turned back into its code with TA.getCodigoEstado, and
            // both catalogs are loaded for that code. Names are upper-cased so that
            // llenarDatosCliente and ClienteSeleccionado, which upper-case the stored
            // municipality, can select it.
            DataTable dsMunicipios = catalogo.SeleccionarMunicipios(TA.getCodigoEstado(estado));
            DataTable dsLocalidades = catalogo.SeleccionarLocalidades(TA.getCodigoEstado(estado));
            List<string> Municipios = new List<string>();
            List<string> Localidades = new List<string>();
            foreach (DataRow Item in dsMunicipios.Rows)
            {
                Municipios.Add(Item[1].ToString().ToUpper());
            }
            foreach (DataRow Item in dsLocalidades.Rows)
            {
                Localidades.Add(Item[1].ToString().ToUpper());
            }
            cmbMunicipio.ItemsSource = Municipios;
            cmbLocalidad.ItemsSource = Localidades;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            string datos = "";
            // Validation runs first. When it fails, nothing is sent and the missing fields are
            // listed.
            if (verificardatos(out datos))
            {
                // The button stays disabled while stamping, so a second click cannot start a
                // second request. It is re-enabled when generacfdi reports an error; a stamped
                // document closes the dialog.
                btnAceptar.IsEnabled = false;
                // The arguments are positional, so their order must match generacfdi's parameters.
                // Error here is the class field, and an empty string after the call is taken as
                // success.
                TA.generacfdi(out Error, SerieDocumento, txtFolioFactura.Text, txtFormaPago.Text, txtMetodoPago.Text, cmbUsoCFDI.Text, dpFechaDocumento.Text, tpHoraDocumento.Text, 
                    txtLocalidad.Text, cmbMunicipio.Text, cmbEntidadFederativa.Text, TipoDocumento, txtTipoCambio.Text, cmbCodigoMoneda.Text, txtCorreo.Text, CodigoCliente, txtRazonSocial.Text, 
                    txtRFC.Text, txtDomicilio.Text, txtCP.Text, txtTelefono.Text, UUIDRelacionado, cmbTipoRelacion.Text);
                if (Error != "")
                {
                    MessageBox.Show(Error);
                    btnAceptar.IsEnabled = true;
                }
                else
                    DialogHost.CloseDialogCommand.Execute(null, btnAceptar);
            }
            else
            {
                // datos already carries its parentheses, e.g. a missing RFC and Domicilio give
                // '(RFC,Domicilio,)'.
                MessageBox.Show("Los siguientes datos no pueden estar vacios " + datos);
            }
        }

        /// <summary>
        /// Each check runs on its own, so every missing field is collected rather than only the
        /// first; estatus ends false if any check failed.
        /// </summary>
        private bool verificardatos(out string datos)
        {
            bool estatus = true;
            datos = "(";
            string localidad = (string)cmbLocalidad.SelectedItem;
            string municipio = (string)cmbMunicipio.SelectedItem;
            if (txtRazonSocial.Text == "")
            {
                datos = datos + "Razón Social,";
                estatus = false;
            }
            if (txtRFC.Text.Trim() == "")
            {
                datos = datos + "RFC,";
                estatus = false;
            }
            if (txtDomicilio.Text == "")
            {
                datos = datos + "Domicilio,";
                estatus = false;
            }
            // A state counts as present only if one is selected and TA.getCodigoEstado finds a
            // code for its name.
            if (cmbEntidadFederativa.SelectedItem == null || TA.getCodigoEstado((string)cmbEntidadFederativa.SelectedItem) == "")
            {
                datos = datos + "Entidad Federativa,";
                estatus = false;
            }
            // The municipality is checked against the state's text through TA.getCodigoMunicipio.
            // No selection and no code both count as missing.
            if (municipio == null || (TA.getCodigoMunicipio(municipio.ToUpper(), cmbEntidadFederativa.Text) == ""))
            {
                datos = datos + "Municipio,";
                estatus = false;
            }
            datos = datos + ")";
            // This runs whether or not validation passed. If the trimmed RFC box differs from the
            // picked customer's RFC, CodigoCliente is cleared, so generacfdi gets no code for a
            // customer whose RFC was edited. When no customer was picked, both values are already
            // "".
            if (txtRFC.Text.Trim() != RFCCliente.Trim())
                CodigoCliente = "";
            return estatus;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnBuscarElemento_Click(object sender, RoutedEventArgs e)
        {
            BuscarElemento();
        }

        private void txtBuscarElemento_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement UIE = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
                BuscarElemento();
        }

        private void BuscarElemento()
        {
            DataTable ClientesDT = new DataTable();
            string Error = "";
            // The typed text is escaped once and matched as a substring of the ID, name or RFC. At
            // most 15 rows come back, with the ID column aliased as ID, which ClienteSeleccionado
            // reads.
            string buscar = EscaparSql(txtBuscarElemento.Text);

            ClientesDT = ADE.RegistroConsultado(out Error, "SELECT TOP 15 ClienteID AS ID, Nombre, Rfc FROM Clientes WHERE ClienteID LIKE '%" + buscar + "%' OR Nombre LIKE '%" + buscar + "%' OR Rfc LIKE '%" + buscar + "%'");

            // On a query error the list is left as it was. Otherwise the results are shown with
            // the first row selected and focused, so Return or a double click can pick it at once.
            if (Error == "")
            {
                try
                {
                    lstListaClientes.ItemsSource = ClientesDT.DefaultView;
                    lstListaClientes.SelectedIndex = 0;
                    App.SessionBotonDialogo = "Cancelar";
                    lstListaClientes.Visibility = Visibility.Visible;
                    lstListaClientes.Focus();
                }
                catch { }
            }
        }

        private void lstListaClientes_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement UIE = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
                ClienteSeleccionado();
        }

        private void lstListaClientes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ClienteSeleccionado();
        }

        private void ClienteSeleccionado()
        {
            // Nothing is selected when the search returned no rows; the method then returns
            // without touching the form.
            DataRowView ClienteRow = (DataRowView)lstListaClientes.SelectedItem;
            if (ClienteRow == null)
                return;
            CodigoCliente = ClienteRow["ID"].ToString();
            string Error = "";
            // The list is cleared and hidden before the customer is reloaded in full by its ID.
            lstListaClientes.ItemsSource = null;
            lstListaClientes.Visibility = Visibility.Hidden;
            DataTable datosCliente = ADE.RegistroConsultado(out Error, "SELECT * FROM Clientes WHERE ClienteID = '" + EscaparSql(CodigoCliente) + "'");
            DataTable datosClienteContacto = ADE.RegistroConsultado(out Error, "SELECT * FROM ClienteContactos WHERE CorreoElectronico LIKE '%@%' AND ClienteID = '" + EscaparSql(CodigoCliente) + "'");
            txtRazonSocial.Text = datosCliente.Rows[0]["Nombre"].ToString();
            txtRFC.Text = datosCliente.Rows[0]["Rfc"].ToString();
            // RFCCliente keeps the RFC as loaded, so verificardatos can tell whether the user
            // edited it afterwards. Unlike llenarDatosCliente, RFC and CP are not trimmed here.
            RFCCliente = datosCliente.Rows[0]["Rfc"].ToString();
            txtDomicilio.Text = datosCliente.Rows[0]["Direccion"].ToString();
            txtCP.Text = datosCliente.Rows[0]["CodigoPostal"].ToString();
            cmbEntidadFederativa.SelectedItem = getNombreEstado(datosCliente.Rows[0]["EstadoID"].ToString());
            cmbMunicipio.SelectedItem = datosCliente.Rows[0]["Municipio"].ToString().ToUpper();
            cmbLocalidad.SelectedItem = datosCliente.Rows[0]["Poblacion"].ToString();
            txtLocalidad.Text = datosCliente.Rows[0]["Poblacion"].ToString();
            txtCorreo.Text = datosCliente.Rows[0]["Pagina"].ToString();
            txtTelefono.Text = datosCliente.Rows[0]["Telefono"].ToString();
            try
            {
                // Same fallback as llenarDatosCliente: when a contact with an '@' address exists,
                // it overrides the Pagina and Telefono values.
                txtCorreo.Text = datosClienteContacto.Rows[0]["CorreoElectronico"].ToString();
                txtTelefono.Text = datosClienteContacto.Rows[0]["Telefono"].ToString();
            }
            catch { }
        }
    }
}
