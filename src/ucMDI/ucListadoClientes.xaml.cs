/*
 * Shows a paged, searchable list of clients and lets the user enroll fingerprints for one selected
 * client through the DPFP enrollment control. LlenarListado counts the matching rows to set the
 * page total in lbDivPag, then loads one page through Cliente.Listar. The paging buttons only
 * change txtNumPag, and its TextChanged handler does the reload. Selecting a single row loads that
 * client's active finger mask from ClientesHuellas and pushes it to the control through
 * ExchangeData. New captures wait in Huellas and Mascaras until saved, while a deleted finger is
 * marked Eliminado in the table at once. App.SessionCargandoDatos holds the capture state, and the
 * selection handler reads it to warn before unsaved captures are dropped.
 */
namespace PelviVan.ucMDI
{
    using PelviVan.clsOpravy;
    using PelviVan.clsSelvenix;
    using PelviVan.ucPopups;
    using System;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ModeloOpravy;
    using System.Globalization;
    using System.Threading;
    using MaterialDesignThemes.Wpf;
    using PelviVan.models;
    using DPFP.Gui;
    using DPFP;
    using DPFP.Capture;

    /// <summary>
    /// Lógica de interacción para ucListadoClientes.xaml
    /// </summary>
    public partial class ucListadoClientes : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        ModeloOpravy.clsOpravy.clsClientes Cliente;
        ConfiguracionModel Configuracion;
        string[] ElementoSeleccionado;
        clsAccesoDatos ad;
        AppData Data;
        /// <summary>
        /// Sum of the finger bits enrolled for the loaded client, kept equal to
        /// Enroll.EnrolledFingerMask after each enroll or delete.
        /// </summary>
        int Mask = 0;
        int MaxCount = AppData.MaxFingers;
        /// <summary>
        /// Set once the fingerprint permission dialog succeeds, so it is not asked again until the
        /// selection changes or the captures are saved.
        /// </summary>
        bool verificadoInicial = false;
        /// <summary>
        /// Bit of the single finger last added or removed, found as the difference between the old
        /// and new masks; EliminarDatosHuella uses it to pick the rows to mark.
        /// </summary>
        int MascaraIndividual = 0;
        /// <summary>
        /// When false, selection changes load no client; it is cleared when the user refuses to
        /// discard captures and set again by accept, save or cancel.
        /// </summary>
        bool CambioCliente = true;
        string nombreCliente = "";
        /// <summary>
        /// Parallel buffers of unsaved captures: entry i pairs a template with its finger bit, and
        /// only the first numElemento entries are valid.
        /// </summary>
        int[] Mascaras = new int[AppData.MaxFingers];
        DPFP.Template[] Huellas = new DPFP.Template[AppData.MaxFingers];
        int numElemento = 0;
        /// <summary>
        /// Grid index of the loaded client, used to put the selection back when a discard is
        /// refused.
        /// </summary>
        int elementoSelect = 0;
        /// <summary>
        /// Paging values are kept as strings; Pagina is 1-based and LimitePagina is the number of
        /// rows per page.
        /// </summary>
        string Pagina = "1";
        string LimitePagina = "25";
        string OffSet = "0";
        /// <summary>
        /// Set only at the end of the constructor, so change events raised while the page box and
        /// size combo are built do not reload the list.
        /// </summary>
        bool inicio = false;

        public ucListadoClientes()
        {
            //Asigna cultura para formateo de precios, a esta ventana
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(("es-MX"));
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(("es-MX"));
            InitializeComponent();
            Cliente = new ModeloOpravy.clsOpravy.clsClientes();
            Configuracion = new PelviVan.models.ConfiguracionModel();
            // LlenarListado assigns ad itself, so the list can load before ad is set below.
            LlenarListado();

            Data = new AppData();
            // When the data model changes, its mask and finger limit are pushed back onto the
            // enrollment control.
            Data.OnChange += () =>
            {
                ExchangeData(false);
            };
            ad = new clsAccesoDatos();

            inicio = true;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; a null value becomes an empty string.
        /// </summary>
        private static string EscaparSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// With read true, copies the mask and finger limit into Data and calls Update; with false,
        /// copies the same two values onto the Enroll control.
        /// </summary>
        private void ExchangeData(bool read)
        {
            if (read)
            {
                // from screen to data model
                Data.EnrolledFingersMask = Mask;
                Data.MaxEnrollFingerCount = MaxCount;
                Data.Update();
            }
            else
            {
                // from data model to screen
                Enroll.EnrolledFingerMask = Mask;
                Enroll.MaxEnrollFingerCount = MaxCount;
            }
        }

        private void CaptarMascara(string CodigoCliente)
        {
            try
            {
                // Reset first, so the sum below starts from zero for the new client.
                Mask = 0;
                string Mensaje = "";
                DataTable Resultado = ad.RegistroConsultado(out Mensaje, "SELECT * FROM [Tabla]ClientesHuellas WHERE CodigoCliente = '"+ EscaparSql(CodigoCliente) + "' AND Estado = 'Activo';");

                // A non-empty message means the query failed, and the branch only tries to create
                // the fingerprint table; Mask stays zero.
                if (Mensaje != "")
                {
                    ad.RegistroModificado(@"CREATE TABLE IF NOT EXISTS '[Tabla]ClientesHuellas'(
                                    'Id' INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                                    'CodigoCliente' NVARCHAR(15) NOT NULL, 
                                    'SucursalCliente' NVARCHAR(15) NOT NULL,
                                    'Mascara' INTEGER NOT NULL,
                                    'Huella' NVARCHAR NOT NULL,
                                    'Estado' NVARCHAR(15) NOT NULL, 
                                    'UsuarioCreacion' NVARCHAR(15) NOT NULL,
                                    'FechaCreacion' DATETIME NOT NULL,
                                    'UsuarioModificacion' NVARCHAR(15) NOT NULL,
                                    'FechaModificacion' DATETIME NOT NULL);", "", "");
                }
                else
                {
                    if (Resultado.Rows.Count > 0)
                    {
                        for(int x =0; x < Resultado.Rows.Count; x++)
                        {
                            // Column 3 is Mascara in the table layout created above; the rows'
                            // bits are added, e.g. rows with 1 and 4 give a mask of 5.
                            Mask += int.Parse(Resultado.Rows[x][3].ToString());
                        }
                        ExchangeData(false);
                    }
                    else if (Resultado.Rows.Count == 0)
                    {
                        Mask = 0;
                        ExchangeData(false);
                    }
                }
                
            }
            catch (Exception e)
            {
                // On an error the mask keeps whatever was summed before it.
                MessageBox.Show("Error al buscar las mascaras:"+e.ToString());
                return;
            }
        }

        private void LlenarListado(string textABuscar = "")
        {           
            string Mensaje = "";           
            //remplaza caracter invalido
            textABuscar = textABuscar.Replace('\'', '-');
            //trae la fila de filtros
            string Filtros = Configuracion.obtenerConfiguracionNoBoleana(
                   "Filtros", "Clientes", "");
            ad = new PelviVan.clsSelvenix.clsAccesoDatos();
            string Datos = ad.DatoTablas("SELECT COUNT(*) FROM [Tabla]clientes AS C LEFT JOIN [Tabla]ClientesDireccion D ON D.CodigoCliente = C.Codigo AND D.Sucursal NOT LIKE 'x_x%' WHERE C.Codigo LIKE '%"+textABuscar+"%' AND C.Codigo NOT LIKE  'x_x%'", "");
            // Page total is floor(rows / page size) + 1, e.g. 60 rows at 25 per page gives
            // floor(2.4) + 1 = 3; no rows give 1.
            lbDivPag.Content = Convert.ToString(Convert.ToInt16(Math.Floor(Convert.ToDouble(Datos) / Convert.ToDouble(LimitePagina)) + 1));
            if (Pagina == "") Pagina = "1";
            // Rows to skip for the current page, e.g. page 3 at 25 per page skips 50.
            OffSet = Convert.ToString((Convert.ToInt32(Pagina) - 1) * Convert.ToInt32(LimitePagina));
            string OffSetLimit = " OFFSET " + OffSet + " ROWS FETCH NEXT " + LimitePagina + " ROWS ONLY";
            // Rows are sorted by code in descending order, and the OFFSET/FETCH clause rides in
            // after the sort direction.
            DataTable Clientes = Cliente.Listar(out Mensaje, " C.Codigo NOT LIKE  'x_x%' ", 0, " C.Codigo",
             "DESC "+OffSetLimit, Filtros
             , textABuscar, "1", App.SessionCodigo, App.SessionCurrentUser);
            // An empty page counts as a failure too: it is logged, a message is shown and the grid
            // keeps its old items.
            if (Mensaje == "" && Clientes != null && Clientes.Rows.Count > 0)
            {
                this.gridClientes.ItemsSource = Clientes.DefaultView;
            }
            else
            {
                logger.Error("Problemas filtrando {0}, filtros {1}", textABuscar, Filtros);
                MessageBox.Show("No se puede cargar la lista, revise las configuraciones. ");
            }
        }

        private async void gridClientes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            verificadoInicial = false;

            // Contains matches both "Capturando Huella", set when a capture starts, and
            // "Capturando Huellas", set when the panel opens. So the prompt appears whenever
            // unsaved work may exist.
            // Re-selecting the previous row after a refused discard asks nothing.
            if (App.SessionCargandoDatos.Contains("Capturando Huella") && gridClientes.SelectedIndex != elementoSelect)
            {
                ucPopupPregunta aviso = new ucPopups.ucPopupPregunta(
                    ("Aún no se ha guardado las huellas, ¿Desea descartalas?"));
                // Waits for the dialog to close before reading the button the user chose from
                // App.SessionBotonDialogo.
                await DialogHost.Show(aviso, ("RootDialog"));
                if (App.SessionBotonDialogo == "Aceptar")
                {
                    CambioCliente = true;
                    numElemento = 0;
                    expHuella.IsExpanded = false;
                    // Simulates a click on BtnHuella; the capture state is cleared after it, so it
                    // ends empty whatever the click set.
                    BtnHuella.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    App.SessionCargandoDatos = "";
                }
                else
                {
                    CambioCliente = false;
                    // Setting the index raises this handler again; since it matches elementoSelect
                    // no prompt is shown, and CambioCliente false stops a reload.
                    gridClientes.SelectedIndex = elementoSelect;
                    return;
                }
            }
            if (CambioCliente)
            {
                // Holds the codes (column 0) of all selected rows; nombreCliente ends with column
                // 3 of the last one.
                ElementoSeleccionado = new string[gridClientes.SelectedItems.Count];

                if (gridClientes.SelectedItems.Count > 0)
                {
                    for (var i = 0; i < gridClientes.SelectedItems.Count; i++)
                    {
                        DataRowView dr = (DataRowView)gridClientes.SelectedItems[i];
                        string codigoCliente = Convert.ToString(dr.Row.ItemArray[0]);
                        nombreCliente = Convert.ToString(dr.Row.ItemArray[3]);
                        this.ElementoSeleccionado[i] = codigoCliente;
                    }
                }
                // A client is loaded only for a single selection while no capture is in progress.
                if (ElementoSeleccionado.Count() == 1 && App.SessionCargandoDatos == "")
                {
                    elementoSelect = gridClientes.SelectedIndex;
                    txtCodigo.Text = ElementoSeleccionado[0];
                    txtCliente.Text = nombreCliente;
                    CaptarMascara(ElementoSeleccionado[0]);
                }
            }
        }

        private void btnBuscarElemento_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LlenarListado(this.txtBuscarElemento.Text);
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            ucConfiguracionListados conf = new ucConfiguracionListados("Clientes");
            await DialogHost.Show(conf, "RootDialog");
            LlenarListado();
        }

        private bool PermisoModificar()//método si tiene permisos para poder crear modificar 
        {
            try
            {
                DataTable Datos = new DataTable();
                string Mensaje = "";
                string ingreso = "";

                // Reads the user's ClientesModificar flag for the current session user.
                Datos = ad.RegistroConsultado(out Mensaje, "SELECT ClientesModificar FROM usuarios WHERE Usuario = '" + EscaparSql(App.SessionUsuario) + "' AND CodigoEmpresa = '[Tabla]'");


                if (Mensaje == "")
                {
                    // Only "0" refuses; any other value grants. With no row, Rows[0] throws and
                    // the catch below returns false.
                    ingreso = Datos.Rows[0][0].ToString();
                    if (ingreso == "0")
                    {
                        return false;
                    }
                    else
                        return true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: no se encontraron permisos para modificar," + e.ToString());
            }
            // Reached on a query error or an exception, so either one denies the permission.
            return false;

        }

        private async void Click_Huella(object sender, RoutedEventArgs e)
        {
            if (ElementoSeleccionado != null)
            {
                if (ElementoSeleccionado.Count() == 1)
                {
                    // Users without the modify permission must pass the fingerprint permission
                    // dialog once; the panel opens only if it reports verified.
                    if (!PermisoModificar() && verificadoInicial == false)
                    {
                        PelviVan.clsSelvenix.clsPermisosHuella Permiso = new PelviVan.clsSelvenix.clsPermisosHuella(false, "");
                        await DialogHost.Show(Permiso, "RootDialog");
                        if (Permiso.verificado == true)
                        {
                            MuestraHuella(); verificadoInicial = true;
                        }
                    }
                    else
                    {
                        MuestraHuella();
                    }
                    // Marks capture as started, so a later selection change asks before dropping
                    // work.
                    App.SessionCargandoDatos = "Capturando Huellas";
                }
                else
                {
                    ucPopupAviso aviso = new ucPopups.ucPopupAviso(
                   ("No se puede seleccionar mas de un Cliente"), "");
                    await DialogHost.Show(aviso, ("RootDialog"));
                    return;
                }
            }
            else
            {
                ucPopupAviso aviso = new ucPopups.ucPopupAviso(
                    ("Debes seleccionar un cliente"), "");
                await DialogHost.Show(aviso, ("RootDialog"));
                return;
            }
        }

        /// <summary>
        /// Enables the enrollment control and opens and enables its expander.
        /// </summary>
        private void MuestraHuella()
        {
            Enroll.Enabled = true;
            expHuella.IsExpanded = true;
            expHuella.IsEnabled = true;
        }

        private void EnrollmentControl_OnEnroll(
    Object Control,
    int Finger,
    DPFP.Template Template,
    ref DPFP.Gui.EventHandlerStatus Status
)
        {      
            // Data.IsEventHandlerSucceeds decides whether the capture is kept; otherwise the
            // control is told the event failed.
            if (Data.IsEventHandlerSucceeds)
            {
                Huellas[numElemento] = Template;
                // Finger is 1-based, so finger 1 goes to slot 0.
                Data.Templates[Finger - 1] = Template; // save the fingerprint template
                // New minus old mask gives the added finger's bit, e.g. 5 becoming 7 gives 2.
                MascaraIndividual = Enroll.EnrolledFingerMask - Mask;
                Mask = Enroll.EnrolledFingerMask; // save the fingerprint mask
                Mascaras[numElemento] = MascaraIndividual;
                numElemento++;
                ExchangeData(true); // from screen to data model
                // A buffered capture enables saving.
                BtnAceptar.IsEnabled = true;
            }
            else Status = DPFP.Gui.EventHandlerStatus.Failure;
        }

        private void EnrollmentControl_OnDelete(
            Object Control,
            int Finger,
            ref DPFP.Gui.EventHandlerStatus Status
        )
        {
            if (Data.IsEventHandlerSucceeds)
            {
                Data.Templates[Finger - 1] = null; // delete the template from the application data store
                // Old minus new mask gives the removed finger's bit, e.g. 7 becoming 5 gives 2.
                MascaraIndividual = Mask - Enroll.EnrolledFingerMask;
                Mask = Enroll.EnrolledFingerMask;
                // A finger captured since the last save leaves the captures to be saved.
                int Indice = Array.IndexOf(Mascaras, MascaraIndividual, 0, numElemento);
                if (Indice >= 0)
                {
                    // Shifts the later entries left one place, e.g. with 3 buffered and the match
                    // at 0, entries 1 and 2 move to 0 and 1.
                    Array.Copy(Huellas, Indice + 1, Huellas, Indice, numElemento - Indice - 1);
                    Array.Copy(Mascaras, Indice + 1, Mascaras, Indice, numElemento - Indice - 1);
                    numElemento--;
                }
                ExchangeData(true); // from screen to data model
                // Runs even when the finger was only buffered, marking any stored active rows with
                // that bit as Eliminado.
                EliminarDatosHuella();  
            }
            else Status = DPFP.Gui.EventHandlerStatus.Failure;
        }

        private void EnrollmentControl_OnCancelEnroll(
            Object Control,
            string ReaderSerialNumber,
            int Finger
        )
        {
            // A cancelled capture clears the state, so a later selection change asks nothing.
            App.SessionCargandoDatos = "";
        }

        private void EnrollmentControl_OnReaderConnect(
            Object Control,
            string ReaderSerialNumber,
            int Finger
        )
        {

        }

        private void EnrollmentControl_OnReaderDisconnect(
            Object Control,
            string ReaderSerialNumber,
            int Finger
        )
        {

        }

        private void EnrollmentControl_OnStartEnroll(
            Object Control,
            string ReaderSerialNumber,
            int Finger
        )
        {
            // Starting a capture sets the state that the selection handler checks before switching
            // clients.
            App.SessionCargandoDatos = "Capturando Huella";
        }

        private void EnrollmentControl_OnFingerRemove(
            Object Control,
            string ReaderSerialNumber,
            int Finger
        )
        {

        }

        private void EnrollmentControl_OnFingerTouch(
            Object Control,
            string ReaderSerialNumber,
            int Finger
        )
        {

        }

        private void EnrollmentControl_OnSampleQuality(
            Object Control,
            string ReaderSerialNumber,
            int Finger,
            CaptureFeedback CaptureFeedback
        )
        {
        }

        private void EnrollmentControl_OnComplete(
            Object Control,
            string ReaderSerialNumber,
            int Finger
        )
        {
           
        }
        /// <summary>
        /// After saving, a new selection may load another client and permission must be verified
        /// again.
        /// </summary>
        private void Btn_Guardar(object sender, RoutedEventArgs e)
        {
            GuardarDatosHuella();
            CambioCliente = true;
            verificadoInicial = false;
        }

        private void GuardarDatosHuella()
        {
            // With nothing buffered nothing is written and the panel stays open.
            if (numElemento > 0)
            {
                for(int x=0; x < numElemento; x++)
                {
                    byte[] Serie = new byte[0];
                    // The template is serialized to bytes and turned into text by
                    // clsWpfModelo.SerializacionB64 for the Huella column.
                    Huellas[x].Serialize(ref Serie);
                    clsWpfModelo Linear = new clsWpfModelo();
                    string B64 = Linear.SerializacionB64(Serie);
                    // Each capture becomes one Activo row with its own finger bit, the session
                    // branch, the current user and the same local timestamp for creation and
                    // change.
                    string consulta = "INSERT INTO [Tabla]ClientesHuellas (CodigoCliente,SucursalCliente,Mascara,Huella,Estado,UsuarioCreacion,FechaCreacion,UsuarioModificacion,FechaModificacion) VALUES ('"+ EscaparSql(ElementoSeleccionado[0]) + "','"+ EscaparSql(App.SessionSucursal) + "',"+ Mascaras[x] + ",'"+EscaparSql(B64)+"','Activo','"+ EscaparSql(App.SessionCurrentUser) + "','"+ DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','"+ EscaparSql(App.SessionCurrentUser) + "','"+ DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'); ";                    
                    ad.RegistroModificado(consulta, "", "");
                }
                // Clears the buffer and closes the panel so the next selection can load a client.
                numElemento = 0;
                BtnAceptar.IsEnabled = false;
                expHuella.IsExpanded = false;
                expHuella.IsEnabled = false;
                App.SessionCargandoDatos = "";
            }
        }

        private void Btn_Cancelar(object sender, RoutedEventArgs e)
        {
            // The captures are discarded, and the next row selection loads its client.
            numElemento = 0;
            CambioCliente = true;
            expHuella.IsExpanded = false;
            expHuella.IsEnabled = false;
            App.SessionCargandoDatos = "";
        }

        private void EliminarDatosHuella()
        {
            //Actualiza el estado de la huella a eliminado
            string consulta = "UPDATE [Tabla]ClientesHuellas SET Estado = 'Eliminado', FechaModificacion = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', UsuarioModificacion = '" + EscaparSql(App.SessionCurrentUser.ToString()) + "' WHERE CodigoCliente = '" + EscaparSql(ElementoSeleccionado[0]) + "' AND Mascara = " + MascaraIndividual + ";";
            ad.RegistroModificado(consulta, "", "");          
        }

        private void cmbLimitePag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inicio == true)
            {
                ComboBoxItem ComboItem = (ComboBoxItem)cmbLimitePag.SelectedItem;
                // The page size is read from the chosen combo item's text.
                LimitePagina = ComboItem.Content.ToString();
                LlenarListado(txtBuscarElemento.Text);
                // If the current page is past the new total, the box is set to the last page, and
                // its TextChanged handler reloads that page.
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void txtNumPag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inicio == true)
            {
                // An empty box, or one that holds no page number, keeps the last page, so the user
                // can clear it while typing.
                if (!short.TryParse(txtNumPag.Text, out short Numero) || Numero < 1) return;
                // Stored as typed, so the offset in LlenarListado uses this page.
                Pagina = txtNumPag.Text;
                LlenarListado(txtBuscarElemento.Text);
                // A number past the last page is reset to the last page.
                if (Convert.ToInt16(Pagina) > Convert.ToInt16(lbDivPag.Content.ToString()))
                {
                    txtNumPag.Text = Convert.ToString(Convert.ToInt16(lbDivPag.Content.ToString()));
                }
            }
        }

        private void btn_Sig_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward only while below the total in lbDivPag; changing the box makes its
            // TextChanged handler reload.
            if (Convert.ToInt16(Pagina) < Convert.ToInt16(lbDivPag.Content.ToString()))
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) + 1);
            }
        }

        private void btn_Ret_Click(object sender, RoutedEventArgs e)
        {
            // Stops at page 1; the box change triggers the reload.
            if (Convert.ToInt16(Pagina) > 1)
            {
                txtNumPag.Text = Convert.ToString(Convert.ToInt16(Pagina) - 1);
            }
        }

        private void btn_Ultima_Pag_Click(object sender, RoutedEventArgs e)
        {
            // Copies the page total shown in lbDivPag into the box, which reloads that page.
            txtNumPag.Text = lbDivPag.Content.ToString();
        }

        private void btn_Primer_Pag_Click(object sender, RoutedEventArgs e)
        {
            // Setting the box to 1 reloads the first page through its TextChanged handler.
            txtNumPag.Text = "1";
        }
    }
}
