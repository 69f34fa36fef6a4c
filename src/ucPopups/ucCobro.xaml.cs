/*
 * Runs the payment dialog for a sale or, when the movement type is "Pagos", for a payment. The
 * amount due is split into cash and two more tenders whose kinds come from combo boxes, and the
 * remaining balance (saldo) is recomputed on every edit. When money is left on credit or points
 * are used, the client's credit state is checked against per-user permission codes, and a
 * fingerprint match or a typed user and password may be required. On Aceptar it writes the new
 * CreditoEjercido and any loyalty points to the client row, then stores the results in static
 * fields that the caller reads through the static getters after the dialog closes. The caller must
 * set CodigoCliente through ObtenerCodigoCliente before constructing the control, because the
 * constructor loads client data for that code. DPFP capture events go to OnComplete and then
 * Process, and procesoBoton runs on a worker thread and updates the icon and labels through the
 * Dispatcher.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DPFP.Capture;
using DPFP;
using PelviVan.controllers;
using ModeloSelvenix.clsSelvenix;



namespace PelviVan.ucPopups
{
    /// <summary>
    /// Interaction logic for ucCobro.xaml
    /// </summary>
    public partial class ucCobro : System.Windows.Controls.UserControl, DPFP.Capture.EventHandler
    {
        /// <summary>
        /// Gives the folio number shown in the header when the control is constructed.
        /// </summary>
        private ModeloSelvenix.clsSelvenix.clsFolios Folios;
        //huellas
        byte[] ByteAHuella;
        /// <summary>
        /// For each stored row in Process, the template text is deserialized into ByteAHuella and
        /// HuellaAuxiliar, and that template is then verified against the captured sample.
        /// </summary>
        Template HuellaAuxiliar;

        private clsSelvenix.clsAccesoDatos ad;
        private clsSelvenix.clsAccesoDatosGeneral Ad;
        private clsSelvenix.clsWpfModelo modelo;
        /// <summary>
        /// tabla holds the client's active fingerprint templates in column 0. tabla2 holds user
        /// templates in column 0, the user name in column 1 and the encrypted password in column 2.
        /// Process reads these columns by index.
        /// </summary>
        private System.Data.DataTable tabla;
        private System.Data.DataTable tabla2;
        /// <summary>
        /// Static. It is true only after CaptarHuellas has loaded both template tables without an
        /// exception, and Process refuses to verify while it is false.
        /// </summary>
        private static bool huellas;
        

        /// <summary>
        /// Cliente is the client's row used by the credit checks. PermisoUsuario holds the current
        /// user's permission codes and is replaced by the approving user's row after a successful
        /// password check.
        /// </summary>
        private DataTable Cliente;
        private DataTable PermisoUsuario;
        /// <summary>
        /// Set to true by Aceptar only when a positive balance is left on the client's credit.
        /// </summary>
        public bool SaldoSync = false;
        /// <summary>
        /// Static. True from construction until Aceptar or Cancelar finishes.
        /// </summary>
        public static bool cobrando = false;
        /// <summary>
        /// Default tender codes. Each is replaced by the selected ComboBoxItem's Tag when its combo
        /// box changes.
        /// </summary>
        private static string _tipoCobro = "01";
        private static string _tipoCobro2 = "08";
        private static string _tipoCobro3 = "28";
        /// <summary>
        /// Copies of the field texts taken when Aceptar succeeds. They stay readable through the
        /// static getters after the control is gone.
        /// </summary>
        private static string _total = "";
        private static string _total2 = "";
        private static string _total3 = "";
        private static string _saldo = "";
        private static string _referencia = "";
        private static string _observaciones = "";
        private static string _dateTime = "";
        private static string _folio = "";
        /// <summary>
        /// Reset to false by loadValores and set to true only after Aceptar passes every
        /// validation. SePresionoAceptar returns it.
        /// </summary>
        private static bool _continuar = false;
        /// <summary>
        /// Static, set by ObtenerCodigoCliente. The value "cobranza" skips the client data load,
        /// the credit checks and the approval logic.
        /// </summary>
        private static string CodigoCliente = "";
        private static string cambio = "";

        /// <summary>
        /// The amount to collect. For "Pagos" it is instead recomputed as the sum of the entered
        /// fields.
        /// </summary>
        double totalRecibido = 0;
        private string _TipoMovimiento;

        private DataTable DatosCliente;
        private DPFP.Capture.Capture Capturer;
        private DPFP.Verification.Verification ver;
        /// <summary>
        /// The last balance computed by CalcularSaldo. A positive value means part of the sale goes
        /// on credit, and procesarIcono uses this to decide whether approval is needed.
        /// </summary>
        private double cambioSaldo = 0;
        /// <summary>
        /// Becomes true once a digit key is typed in txtTotal. After that, CalcularSaldo stops
        /// filling cash with the remainder.
        /// </summary>
        private bool EfectivoModificado = false;
        private bool lectorConectado = false;
        /// <summary>
        /// While true, Aceptar does not commit the sale and only re-runs procesarIcono.
        /// </summary>
        private bool estaVerificando = false;
        /// <summary>
        /// Suppresses txtTotal_TextChanged while code writes to the fields. It starts true so the
        /// constructor's own writes do not trigger a recalculation.
        /// </summary>
        private bool CalculandoTotales = true;
        private double CreditoEjercido = 0;
        private double LimiteCredito = 0;
        /// <summary>
        /// True while the third tender is set to client points.
        /// </summary>
        private bool UsarPuntos = false;
        /// <summary>
        /// Set when Aceptar receives focus, so that TabuladorArribaAbajo ignores the next key event
        /// once.
        /// </summary>
        private bool FocoEnAceptar = false;
        /// <summary>
        /// Cleared when a field gains focus, so the first keypad digit replaces the selected value
        /// instead of appending to it.
        /// </summary>
        private bool MontoModificado = false;
        private string MontoSeleccionado = "";
        /// <summary>
        /// Static. Points granted by the last successful Aceptar, or 0 if none were granted.
        /// </summary>
        private static decimal puntos = 0;
        /// <summary>
        /// True after the captured fingerprint matches one of the client's templates.
        /// </summary>
        bool verificado = false;
        /// <summary>
        /// Selects the branch of procesoBoton. It is always set before the worker thread is
        /// started.
        /// </summary>
        private int procesoIcono = 0;
        private string mensajeIcono = "";
        /// <summary>
        /// Filled from a matching user fingerprint and copied into the User and Pass boxes by
        /// procesoBoton case 7.
        /// </summary>
        private string user = "";
        private string pass = "";


        /// <summary>
        /// The es-MX culture is set first so that every Convert and ToString call on numbers and
        /// dates in this control uses it.
        /// </summary>
        public ucCobro(double saldo, string TipoMovimiento = "Cobros")
        {
            cobrando = true;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");
            InitializeComponent();
            totalRecibido = saldo;
            _TipoMovimiento = TipoMovimiento;
            Folios = new ModeloSelvenix.clsSelvenix.clsFolios();
            // In a WPF session the folio gets the "TMP" prefix.
            _folio = Folios.Consecutivo(_TipoMovimiento, "Folio", "FechaCreacion", "", "", "", "", "");
            if (App.SessionAplicacion == "WPF")
            {
                _folio = "TMP" + _folio;
            }
            ad = new clsSelvenix.clsAccesoDatos();
            Ad = new clsSelvenix.clsAccesoDatosGeneral();
            // For "Pagos", no fingerprints, client data or permissions are loaded. The later code
            // that reads those fields is guarded by the same "Pagos" test.
            if (TipoMovimiento != "Pagos")
            {
                HuellaAuxiliar = new Template();
                ByteAHuella = new byte[0];
                modelo = new clsSelvenix.clsWpfModelo();
                huellas = false;
                // Reads the static CodigoCliente, so it must already be set at this point.
                CaptarHuellas(CodigoCliente);
                Cliente = LlenarTablaCliente(CodigoCliente);
                PermisoUsuario = PermisosUsuario();
            }

            
            // Runs while CalculandoTotales is still true, so writing txtTotal here does not call
            // CalcularSaldo.
            loadValores();

            string mensajeError = "";
            if (CodigoCliente != "cobranza" && TipoMovimiento != "Pagos")
            {
                DatosCliente = new DataTable();
                // Assumes the client exists (row 0). An empty Puntos value is set to "0" so that
                // the later Convert.ToDecimal calls on it succeed.
                DatosCliente = ad.RegistroConsultado(out mensajeError, @"SELECT * FROM [Tabla]clientes WHERE codigo = '" + TextoSql(CodigoCliente) + "'");
                if (DatosCliente.Rows[0]["Puntos"].ToString() == "") DatosCliente.Rows[0]["Puntos"] = "0";
            }
            // From here on, edits to the amount fields recalculate the balance.
            CalculandoTotales = false;
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a quoted SQL literal, for example O'Neil
        /// becomes O''Neil. A null value gives an empty string.
        /// </summary>
        private static string TextoSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        /// <summary>
        /// The date picker gets the device date: formatting with dd-MM-yyyy and reparsing drops the
        /// time. The time picker gets the device time; btnAceptar_Click later uses only its hour,
        /// minute and second.
        /// </summary>
        private void loadValores()
        {
            clsSelvenix.clsAccesoDatos conexion = new clsSelvenix.clsAccesoDatos();
            DateTime HoraDispositivo = conexion.Fecha();
            fechaCobroDatepicker.SelectedDate = Convert.ToDateTime(HoraDispositivo.ToString("dd-MM-yyyy"));
            horaTimePicker.SelectedTime = Convert.ToDateTime(HoraDispositivo.ToString("HH:mm:ss"));
            txtTotal.Text = totalRecibido.ToString();
            // Restores the toggle from configuration, using its current state as the default.
            tglMostrarBotonesBilletes.IsChecked = Convert.ToBoolean(conexion.DatoConfiguracion("MostrarBotonesBilletes", tglMostrarBotonesBilletes.IsChecked.ToString(), ""));
            string stringTipo = "Cobro";
            // A payment accepts only the first field, and it also shows the reference box.
            if (_TipoMovimiento == "Pagos")
            {
                txtTotal2.IsEnabled = false;
                txtTotal3.IsEnabled = false;
                txtReferencia.Visibility = Visibility.Visible;
                stringTipo = "Pago";
            }

            labelFolio.Content = "Folio del " + stringTipo + ": " + _folio;
            txtTotal.Focus();
            // The dialog result defaults to "Cancelar" and changes only on the successful Aceptar
            // path.
            App.SessionBotonDialogo = "Cancelar";
            _continuar = false;
        }

        /// <summary>
        /// Recalculates with "txtTotal" as the source so cash is not auto-filled, validates the
        /// tenders, cash limit and credit rules, updates the client's credit and points, and then
        /// closes the dialog.
        /// </summary>
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            CalcularSaldo("txtTotal");
            // The predefined client cannot leave any balance.
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0)
            {
                System.Windows.MessageBox.Show("No se puede generar la venta, el cobro para este cliente se debe pagar en su totalidad.");
                txtTotal.Focus();
            }
            else
            {
                // While approval is pending, Aceptar only re-evaluates the approval state. Capture
                // is still stopped afterwards.
                if (!estaVerificando)
                {
                    decimal efectivo = txtTotal.Text == "" ? 0 : controllers.Helper.stringToDecimal(txtTotal.Text);
                    decimal vale = txtTotal2.Text == "" ? 0 : controllers.Helper.stringToDecimal(txtTotal2.Text);
                    decimal tarjeta = txtTotal3.Text == "" ? 0 : controllers.Helper.stringToDecimal(txtTotal3.Text);
                    decimal recibido = Convert.ToDecimal(totalRecibido);
                    // The part of the amount due left after the non-cash tenders. With recibido
                    // 100, vale 60 and tarjeta 50, restante is -10 and the sale is rejected.
                    decimal restante = recibido - vale - tarjeta;

                    if (efectivo < 0 || restante < 0 || (vale < 0 || tarjeta < 0))
                    {
                        System.Windows.MessageBox.Show("La cantidad de vale o tarjeta es mayor al saldo, corrigela");
                        txtTotal3.Focus();
                        return;
                    }

                    //Validar efectivo en caja
                    if (efectivo > 0 && _TipoMovimiento != "Pagos")
                    {
                        // The result is split on "|". The first part is the status and the second
                        // is the amount quoted in the warning. "Maximo" stops here. "Aviso" shows
                        // the message, runs the cancel command and then continues.
                        string efectivo_maximo = Helper.control_Efectivo();
                        string[] data = efectivo_maximo.Split('|');
                        if (data[0] == "Maximo")
                        {
                            System.Windows.MessageBox.Show("Se ha alcanzado el maximo de efectivo en caja, realice un retiro para poder continuar");
                            return;
                        }
                        else if (data[0] == "Aviso")
                        {
                            System.Windows.MessageBox.Show("Se ha superado la cantidad de " + data[1] + " en caja, realice un retiro para continuar");
                            btnCancelar.Command.Execute(null);
                        }
                    }

                    // The sum of the tenders, capped at the amount due, because any excess is
                    // change. With 100 due and 150 cash, the value is 100. It is published through
                    // SessionValor01Dialogo.
                    decimal by = efectivo + vale + tarjeta;
                    by = by > Convert.ToDecimal(totalRecibido) ? Convert.ToDecimal(totalRecibido) : by;
                    DateTime fecha = Convert.ToDateTime(this.fechaCobroDatepicker.SelectedDate.ToString());
                    DateTime hora = Convert.ToDateTime(this.horaTimePicker.SelectedTime.ToString());
                    // Combines the picker date with the picker time. _dateTime is also written as
                    // FechaModificacionCredito.
                    DateTime fechaHora = fecha.AddHours(hora.Hour).AddMinutes(hora.Minute).AddSeconds(hora.Second);
                    _dateTime = fechaHora.ToString("yyyy-MM-dd HH:mm:ss");
                    //finalmente se actualiza el valor del credito del cliente si no es el cliente de cobranza
                    if (CodigoCliente != "cobranza" && _TipoMovimiento != "Pagos")
                    {
                        // The first folio with an open balance for this client, quoted in the
                        // messages below.
                        string consultaNota = "SELECT TOP 1 Folio FROM [Tabla]documentoventa WHERE ReceptorFacturacion = '" + TextoSql(CodigoCliente) + "' AND Saldo > 0";
                        string nota = ad.DatoTablas(consultaNota, "");

                        // Permission code "0" or "4" blocks the sale; code "2" or "3" only warns,
                        // in the else branch. Checks run in order: credit limit, overdue notes,
                        // pending notes, and only when a positive balance remains. For example,
                        // with CreditoEjercido 800, saldo 300 and LimiteCredito 1000, 1100 exceeds
                        // the limit and the sale is blocked under code "0".
                        if ((((CreditoEjercido + Convert.ToDouble(txtSaldo.Text)) > LimiteCredito)) && (PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "0" || PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "4") && Convert.ToDecimal(txtSaldo.Text) > 0)
                        {
                            MessageBox.Show("No se puede generar la venta al cliente por las siguientes razones:\n- Excede el limite de crédito. \n Nota relacionada: " + nota);
                            return;
                        }
                        else if (Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0 && (PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "0" || PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "4") && Convert.ToDecimal(txtSaldo.Text) > 0)
                        {
                            MessageBox.Show("No se puede generar la venta al cliente por las siguientes razones:\n- Tiene una Nota vencida.\n Nota relacionada: " + nota);
                            return;
                        }
                        else if ((PermisoUsuario.Rows[0]["NotaPendiente"].ToString() == "0" || PermisoUsuario.Rows[0]["NotaPendiente"].ToString() == "4") && CreditoEjercido > 0 && Convert.ToDecimal(txtSaldo.Text) > 0)
                        {
                            MessageBox.Show("No se puede generar la venta al cliente por las siguientes razones:\n- Tiene una Nota pendiente.\n Nota relacionada: " + nota);
                            return;
                        }
                        else
                        {
                            // Collects every warning-level condition into one message box.
                            string pendientes = "";
                            if (((PermisoUsuario.Rows[0]["NotaPendiente"].ToString() == "2") || (PermisoUsuario.Rows[0]["NotaPendiente"].ToString() == "3")) && CreditoEjercido > 0)
                                pendientes = pendientes + "\n - Nota Pendiente";
                            if (((PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "2") || (PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "3")) && ((CreditoEjercido + Convert.ToDouble(txtSaldo.Text)) > LimiteCredito))
                                pendientes = pendientes + "\n - Limite Credito";
                            if (((PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "2") || (PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "3")) && Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0)
                                pendientes = pendientes + "\n - Nota Vencida";
                            if (pendientes != "")
                            {
                                MessageBox.Show("El Cliente tiene:" + pendientes);
                            }
                        }

                        // A negative balance is change given back, not credit.
                        NuevoCreditoEjercido((CreditoEjercido + Math.Max(0, Convert.ToDouble(txtSaldo.Text))), CodigoCliente);
                        // Signals that a positive balance was added to the client's credit.
                        if (Convert.ToDouble(txtSaldo.Text) > 0) SaldoSync = true;
                    }

                    //Se calculan puntos si existen promociones para ello
                    _total = txtTotal.Text; _total2 = txtTotal2.Text; _total3 = txtTotal3.Text;
                    // Snapshot of the fields for the static getters. _continuar is set only after
                    // every blocking check has passed.
                    _saldo = txtSaldo.Text; _observaciones = txtObservaciones.Text; _referencia = txtReferencia.Text;
                    _continuar = true;
                    // A negative value here means change is due to the customer.
                    double saldoCalcular = Convert.ToDouble(_saldo);

                    #region Puntos
                    DataTable promociones = new DataTable();
                    string mensajeError = "";
                    // Only the first row, the one with the highest prioridad, is used by
                    // AgregarPuntos.
                    promociones = ad.RegistroConsultado(out mensajeError, @"SELECT * FROM [Tabla]promociones WHERE TipoPromocion = 'Puntos' ORDER BY prioridad DESC");
                    puntos = 0;
                    UsarPuntos = false;
                    // Points are granted only when the sale is fully paid (saldo 0 or less) and
                    // the client is not the predefined one.
                    if (promociones.Rows.Count > 0 && Convert.ToDecimal(_saldo) <= 0 && App.SessionClientePredefinido != CodigoCliente)
                    {
                        string vueltoCobro = "";
                        // The cash actually kept is cash plus the negative balance. With 150 cash
                        // and saldo -50, points are based on 100. Only the cash field counts here.
                        if (Convert.ToDecimal(_saldo) < 0) vueltoCobro = Convert.ToString(Convert.ToDecimal(_total) + Convert.ToDecimal(_saldo));
                        else vueltoCobro = _total;
                        AgregarPuntos(vueltoCobro, promociones);
                    }
                    #endregion

                    // Publishes the accepted amount and the "Aceptar" result, then closes the
                    // dialog host.
                    App.SessionValor01Dialogo = by.ToString();
                    App.SessionBotonDialogo = "Aceptar";
                    btnCancelar.Focus();
                    MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(this, this);
                    controllers.clsConfiguracion conf = new controllers.clsConfiguracion();
                    // Change is the negated balance. With saldo -50 and MostrarCambio on, the text
                    // is "Cambio: 50"; otherwise it is the bare number.
                    if ((saldoCalcular < 1) && conf.obtenerConfiguracionCheckbox("MostrarCambio", "", ""))
                    {
                        cambio = "Cambio: " + Convert.ToString(saldoCalcular * -1);
                    }
                    else
                        cambio = Convert.ToString(saldoCalcular * -1);
                }
                else
                {
                    procesarIcono();
                }
                // Fingerprint capture is stopped and released on both branches.
                Stop();
                End();
                cobrando = false;
            }
        }

        /// <summary>
        /// Focus on Aceptar verifies any typed credentials, or re-evaluates the approval state if
        /// no fingerprint match has happened yet. The predefined client with a balance is left
        /// untouched.
        /// </summary>
        private void btnAceptar_GotFocus(object sender, RoutedEventArgs e)
        {
            FocoEnAceptar = true;
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0)
            {
            }
            else if (User.Text != "" && Pass.Password != "")
            {
                verificacionUsuario();
                Pass.Focus();
            }
            else if (!verificado)
            {
                procesarIcono();
            }
        }

        /// <summary>
        /// Points expire 365 days after the current date, formatted with the FormatoFecha setting.
        /// The amount is added to the client's stored points through a subquery, and the result is
        /// kept in the static puntos.
        /// </summary>
        private void AgregarPuntos(string efectivo, DataTable promociones)
        {
            string fecha = ad.FechaActual();
            DateTime caducidad1 = Convert.ToDateTime(fecha);
            caducidad1 = caducidad1.AddDays(365);
            fecha = caducidad1.ToString(ad.DatoConfiguracion("FormatoFecha", "", ""));
            string montoOtorgado = promociones.Rows[0]["MontoOtorgado"].ToString();
            string tipoMontoOtorgado = promociones.Rows[0]["TipoAplicacion"].ToString();
            string multiplicador = promociones.Rows[0]["FactorAumento"].ToString();
            decimal cantidadPuntos = 0;
            if (tipoMontoOtorgado == "Porcentaje")
            {
                // "Porcentaje" means percent of the cash amount. With 5% and 200 cash the result
                // is 10, and a FactorAumento of 2 raises it to 20. Any other type grants
                // MontoOtorgado as a fixed amount.
                cantidadPuntos = Convert.ToDecimal(montoOtorgado) / 100;
                cantidadPuntos *= Convert.ToDecimal(efectivo);
            }
            else cantidadPuntos = Convert.ToDecimal(montoOtorgado);

            // A factor of 0 or less leaves the amount unchanged.
            if (Convert.ToDecimal(multiplicador) > 0) cantidadPuntos *= Convert.ToDecimal(multiplicador);

            ad.RegistroModificado("UPDATE [Tabla]clientes SET Puntos = ((SELECT Puntos FROM [Tabla]clientes WHERE Codigo = '" + TextoSql(CodigoCliente) + "') + " + cantidadPuntos.ToString() + "), FechaCaducidadPuntos = '" + fecha + "' WHERE Codigo = '" + TextoSql(CodigoCliente) + "'", "", "");
            puntos = cantidadPuntos;
        }

        /// <summary>
        /// Loads the client's templates into tabla and the users' templates into tabla2. huellas
        /// becomes true only if both steps complete; any exception is shown and leaves huellas
        /// false.
        /// </summary>
        private void CaptarHuellas(string Codigo)
        {
            try
            {
                string mensaje = "";
                string sentencia = "SELECT Huella FROM [Tabla]ClientesHuellas WHERE CodigoCliente = '" + TextoSql(Codigo) + "' AND Estado = 'Activo';";
                tabla = ad.RegistroConsultado(out mensaje, sentencia);
                verificacionUsuariosHuellas();
                huellas = true;
            }
            catch (Exception error)
            {
                huellas = false;
                MessageBox.Show(error.ToString());
            }
        }

        /// <summary>
        /// Joins user fingerprints to users of the current company. The column order (template,
        /// user, encrypted password) is what Process reads by index.
        /// </summary>
        private void verificacionUsuariosHuellas()
        {
            string mensaje = "";
            string sentencia = "SELECT usuarioshuellas.Huella, usuarios.Usuario, usuarios.Contrasena FROM usuarioshuellas INNER JOIN usuarios ON usuarioshuellas.NombreUsuario = usuarios.Usuario AND usuarios.CodigoEmpresa = '" + TextoSql(App.SessionCodigo) + "'";
            Ad.Aplicacion = "WPF";
            Ad.DireccionBD = "C:\\Selvenix\\PelviVan";
            tabla2 = Ad.RegistroConsultado(out mensaje, sentencia);
        }

        /// <summary>
        /// Empty credit fields become 0 so the conversions succeed. Also sets the CreditoEjercido
        /// and LimiteCredito fields. Any exception, such as a missing row, returns null.
        /// </summary>
        private DataTable LlenarTablaCliente(string codigo)
        {
            DataTable dt;

            try
            {
                string mensaje = "";
                string sql = "SELECT * FROM [Tabla]Clientes WHERE Codigo = '" + TextoSql(codigo) + "';";
                dt = ad.RegistroConsultado(out mensaje, sql);
                // An empty credit value counts as 0.
                foreach (string Campo in new[] { "CreditoEjercido", "LimiteCredito", "CreditoVencido" })
                    if (dt.Rows[0][Campo].ToString() == "") dt.Rows[0][Campo] = 0;
                CreditoEjercido = Convert.ToDouble(dt.Rows[0]["CreditoEjercido"].ToString());
                LimiteCredito = Convert.ToDouble(dt.Rows[0]["LimiteCredito"].ToString());

                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Defaults to the session user. The five permission columns are read by name by the credit
        /// checks and by verificarpermisosUsuarios.
        /// </summary>
        private DataTable PermisosUsuario(string user = "")
        {
            if (user == "") user = App.SessionCurrentUser;
            string msgError;
            string consulta = @"SELECT NotaPendiente, NotaVencida, LimiteCredito, EstatusSuspendido, AprobacionCreditos FROM usuarios WHERE Usuario  = '" + TextoSql(user) + "' AND CodigoEmpresa = '[Tabla]';";
            DataTable dt = ad.RegistroConsultado(out msgError, consulta);
            return dt;
        }

        /// <summary>
        /// Returns true when the session user has AprobacionCreditos "1" and no warning-level
        /// condition applies. Otherwise it stores the first matching reason in mensajeIcono, shown
        /// later by procesoBoton, and returns false.
        /// </summary>
        private bool verificarpermisosUsuarios()
        {
            DataTable dt = PermisosUsuario();
            string consultaNota = "SELECT TOP 1 Folio FROM [Tabla]documentoventa WHERE ReceptorFacturacion = '" + TextoSql(CodigoCliente) + "' AND Saldo > 0";
            string nota = ad.DatoTablas(consultaNota, "");

            if (dt.Rows[0]["AprobacionCreditos"].ToString() != "1")
                mensajeIcono = "Sin Permiso 'AprobacionCreditos'";
            else if ((dt.Rows[0]["NotaPendiente"].ToString() == "0" || dt.Rows[0]["NotaPendiente"].ToString() == "4") && CreditoEjercido > 0 && Convert.ToDecimal(txtSaldo.Text) > 0)
                mensajeIcono = "Nota Pendiente " + nota;
            else if (((PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "2") || (PermisoUsuario.Rows[0]["LimiteCredito"].ToString() == "3")) && ((CreditoEjercido + Convert.ToDouble(txtSaldo.Text)) > LimiteCredito))
                mensajeIcono = "Excede limite credito: $ " + (CreditoEjercido + Convert.ToDouble(txtSaldo.Text));
            else if (((PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "2") || (PermisoUsuario.Rows[0]["NotaVencida"].ToString() == "3")) && Convert.ToDouble(Cliente.Rows[0]["CreditoVencido"].ToString()) > 0)
                mensajeIcono = "Notas Vencidas por: $ " + Cliente.Rows[0]["CreditoVencido"].ToString();
            else
                return true;
            return false;
        }


        /// <summary>
        /// Writes an absolute value rather than an increment, so the caller passes the old credit
        /// plus any positive balance. With 800 and saldo 300 it writes 1100; with saldo -50 it
        /// writes 800. A failure is reported in a message box.
        /// </summary>
        private void NuevoCreditoEjercido(double credito, string codigo)
        {
            try//despues de capturar todo el credito se actualiza en la tabla de clientes
            {
                string consulta = "UPDATE [Tabla]clientes SET CreditoEjercido = " + Convert.ToString(credito) +
                    ", FechaModificacionCredito = '" + _dateTime + "' WHERE Codigo = '" + TextoSql(codigo) + "'";
                ad.RegistroModificado(consulta, "", "");
            }
            catch
            {
                MessageBox.Show("No se pudo actualizar CreditoEjercido");
            }
        }

        //Metodos estaticos para obtener los valores de la clase
        public static void ObtenerCodigoCliente(string codigo)
        {
            // Must be called before the constructor, which reads this code.
            CodigoCliente = codigo;
        }

        public static bool ObtenerStatusCobro()
        {
            return cobrando;
        }

        public static string obtenerTipoCobro()
        {
            return _tipoCobro;
        }

        public static decimal obtenerPuntos()
        {
            return puntos;
        }

        public static string obtenerTipoCobro2()
        {
            return _tipoCobro2;
        }

        public static string obtenerTipoCobro3()
        {
            return _tipoCobro3;
        }

        public static string obtenerTotal()
        {
            return _total;
        }

        public static string obtenerTotal2()
        {
            return _total2;
        }

        public static string obtenerTotal3()
        {
            return _total3;
        }

        public static string obtenerSaldo()
        {
            return _saldo;
        }

        public static string obtenerObservaciones()
        {
            return _observaciones;
        }

        public static string obtenerReferencia()
        {
            return _referencia;
        }

        public static string obtenerDateTime()
        {
            return _dateTime;
        }

        public static string obtenerCambio()
        {
            return cambio;
        }

        /// <summary>
        /// Recomputes the folio over the temporary ("TMP%") folios, overwrites the stored _folio
        /// and returns it.
        /// </summary>
        public static string obtenerFolio(string TipoMovimiento = "Cobros")
        {
            ModeloSelvenix.clsSelvenix.clsFolios Folios = new ModeloSelvenix.clsSelvenix.clsFolios();
            // Numbered over the temporary folios, as clsFinanzas numbers each abono, so the
            // receipt's first abono carries the group's folio.
            _folio = Folios.Consecutivo(TipoMovimiento, "Folio", "FechaCreacion", "", "", "Folio LIKE 'TMP%'", "", "");
            if (App.SessionAplicacion == "WPF")
            {
                _folio = "TMP" + _folio;
            }
            return _folio;
        }

        /// <summary>
        /// True only if the last dialog closed through a successful Aceptar.
        /// </summary>
        public static bool SePresionoAceptar()
        {
            return _continuar;
        }

        /// <summary>
        /// Selects the whole text so the next typed value replaces it. Also records which field the
        /// on-screen keypad writes to.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = (sender as TextBox);
            txt.SelectAll();
            MontoModificado = false;
            MontoSeleccionado = txt.Name;
        }

        /// <summary>
        /// Up moves cash to the second tender and then the third; Down moves back and from cash to
        /// Aceptar. Return behaves like Tab.
        /// </summary>
        private void TabuladorArribaAbajo(object sender, KeyEventArgs e)
        {
            if (FocoEnAceptar)
            {
                FocoEnAceptar = false;
                return;
            }
            TextBox txt = (sender as TextBox);
            if (e.Key == Key.Up)
            {
                if (txt.Name == "txtTotal") txtTotal2.Focus();
                else if (txt.Name == "txtTotal2") txtTotal3.Focus();
            }
            else if (e.Key == Key.Down)
            {
                if (txt.Name == "txtTotal3") txtTotal2.Focus();
                else if (txt.Name == "txtTotal2") txtTotal.Focus();
                else if (txt.Name == "txtTotal") btnAceptar.Focus();
            }
            else if(e.Key == Key.Return) Tabulador(sender, e);
        }

        /// <summary>
        /// Only digit keys typed in txtTotal mark cash as user-entered. A null sender or event does
        /// nothing.
        /// </summary>
        private void txtTotal_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox txt = (sender as TextBox);
            if (txt != null && e != null && txt.Name == "txtTotal" && esTeclaNumerica(e.Key)) EfectivoModificado = true;
        }

        /// <summary>
        /// Handles Return so the text box does not process it, and moves focus to the next element.
        /// </summary>
        private void Tabulador(object sender, KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new System.Windows.Input.TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Example: 500 due, 200 in the second tender, 100 in the third, cash not typed. Cash is
        /// auto-filled to 200 and saldo is 0. If cash was typed as 150, saldo is 50 left on credit.
        /// For "Pagos" the amount due equals the sum, so saldo is 0.
        /// </summary>
        private void CalcularSaldo(string txtName)
        {
            CalculandoTotales = true;
            decimal totalE = Convert.ToDecimal((txtTotal.Text == "" ? 0.0 : controllers.Helper.stringToDouble(txtTotal.Text)));
            decimal total2 = Convert.ToDecimal((txtTotal2.Text == "" ? 0.0 : controllers.Helper.stringToDouble(txtTotal2.Text)));
            decimal total3 = Convert.ToDecimal((txtTotal3.Text == "" ? 0.0 : controllers.Helper.stringToDouble(txtTotal3.Text)));
            if (_TipoMovimiento == "Pagos") totalRecibido = Convert.ToDouble(totalE + total2 + total3);
            // Cash is auto-filled with the remainder, never below 0, unless the user typed it or
            // the edit came from txtTotal.
            if (!EfectivoModificado && txtName != "txtTotal" && _TipoMovimiento != "Pagos")
            {
                decimal efectivoTmp = Convert.ToDecimal(totalRecibido) - total2 - total3;
                if (efectivoTmp < 0) efectivoTmp = 0;
                txtTotal.Text = efectivoTmp.ToString();
                totalE = efectivoTmp;
            }
                // A negative saldo is change owed to the customer.
                decimal saldo = Convert.ToDecimal(totalRecibido) - totalE - total2 - total3;
                txtSaldo.Text = saldo.ToString();
                cambioSaldo = Convert.ToDouble(saldo);
                // The approval state is re-evaluated only while the icon is shown and no
                // fingerprint match has happened.
                if (!verificado && Icon.IsVisible)
                {
                    procesarIcono();
                }

            CalculandoTotales = false;
        }

        /// <summary>
        /// Accepts top-row digits, keypad digits and the keypad decimal key.
        /// </summary>
        public static bool esTeclaNumerica(Key Tecla)
        {
            if (((Tecla >= Key.D0) && (Tecla <= Key.D9)) || ((Tecla >= Key.NumPad0) && (Tecla <= Key.NumPad9)) || (Tecla == Key.Decimal)) return true;
            return false;
        }

        /// <summary>
        /// With points selected, the third amount is clamped to the client's points and then to the
        /// amount due. This runs on KeyDown, before the pressed key changes the text.
        /// </summary>
        private void txtTotal3_KeyDown(object sender, KeyEventArgs e)
        {
            if (UsarPuntos)
            {
                if (this.txtTotal3 == null || txtTotal3.Text == "") txtTotal3.Text = "0";
                if (Convert.ToDecimal(txtTotal3.Text) > Convert.ToDecimal(DatosCliente.Rows[0]["Puntos"].ToString())) txtTotal3.Text = Convert.ToDecimal(DatosCliente.Rows[0]["Puntos"].ToString()).ToString("0.00");
                if (this.txtTotal3.Text != null && Convert.ToDecimal(txtTotal3.Text) > Convert.ToDecimal(totalRecibido)) txtTotal3.Text = Convert.ToString(totalRecibido);
                txtTotal_KeyDown(sender, e);
            }
            else txtTotal_KeyDown(sender, e);
        }

        /// <summary>
        /// Skipped while code writes the fields, otherwise CalcularSaldo would call itself through
        /// its own writes.
        /// </summary>
        private void txtTotal_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CalculandoTotales) return;
            TextBox txt = (sender as TextBox);
            CalcularSaldo(txt.Name);
            MontoModificado = true;
        }

        /// <summary>
        /// The selected item's Tag becomes the tender code returned by the matching getter.
        /// </summary>
        private void tipoCobroComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbo = (sender as ComboBox);
            _tipoCobro = ((ComboBoxItem)cbo.SelectedItem).Tag.ToString();
        }

        /// <summary>
        /// Points are chosen when the Tag is "100" and the Content is "Puntos". The third amount is
        /// then set to the client's available points.
        /// </summary>
        private void tipoCobro3ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbo = (sender as ComboBox);
            _tipoCobro3 = ((ComboBoxItem)cbo.SelectedItem).Tag.ToString();

            if (_tipoCobro3 == "100" && ((ComboBoxItem)cbo.SelectedItem).Content.ToString() == "Puntos")
            {
                txtTotal3.Text = Convert.ToDecimal(DatosCliente.Rows[0]["Puntos"].ToString()).ToString("0.00");

                // The predefined client cannot use points, so cash is reset to the amount due
                // minus the other two tenders.
                if (App.SessionClientePredefinido == CodigoCliente)
                {
                    MessageBox.Show("No se pueden usar puntos con el cliente Predefinido");
                    UsarPuntos = false;
                    if (txtTotal != null) txtTotal.Text = Convert.ToString((totalRecibido - (Helper.stringToDouble(txtTotal2.Text) + Helper.stringToDouble(txtTotal3.Text))));
                }
                else
                {
                    // Caps the points at the amount due and then re-evaluates whether approval is
                    // required.
                    UsarPuntos = true;
                    if (this.txtTotal3.Text != null && Convert.ToDecimal(txtTotal3.Text) > Convert.ToDecimal(totalRecibido)) txtTotal3.Text = Convert.ToString(totalRecibido);
                    string result = Convert.ToString(Convert.ToDecimal(totalRecibido) - (Convert.ToDecimal(txtTotal3.Text) + Helper.stringToDecimal(txtTotal2.Text)));
                    if (Convert.ToDecimal(result) <= 0) result = "0";
                    txtTotal.Text = txtTotal.Text;
                    txtTotal_KeyDown(null, null);
                    procesarIcono();
                }
            }
            else
            {
                // For any other tender, cash becomes the amount due minus the other two tenders.
                UsarPuntos = false;
                if (txtTotal != null) txtTotal.Text = Convert.ToString((totalRecibido - (Helper.stringToDouble(txtTotal2.Text) + Helper.stringToDouble(txtTotal3.Text))));
            }
        }

        private void tipoCobro2ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbo = (sender as ComboBox);
            _tipoCobro2 = ((ComboBoxItem)cbo.SelectedItem).Tag.ToString();
        }

        /// <summary>
        /// DPFP callback for a completed sample.
        /// </summary>
        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            Process(Sample);
        }

        /// <summary>
        /// Stops and releases capture. _continuar stays false, so the caller sees a cancel.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Stop();
            End();
            cobrando = false;
        }

        /// <summary>
        /// Start, Stop and End ignore a null Capturer and swallow reader exceptions.
        /// </summary>
        protected void Start()
        {
            if (Capturer != null)
                try
                {
                    Capturer.StartCapture();
                }
                catch
                {
                }
        }
        protected void Stop()
        {
            if (Capturer != null)
                try
                {
                    Capturer.StopCapture();
                }
                catch
                {
                }
        }

        protected void End()
        {
            if (Capturer != null)
                try
                {
                    Capturer.Dispose();
                }
                catch
                {
                }
        }
        /// <summary>
        /// Creates the capture and verifier and registers this control for capture events.
        /// procesarIcono calls this again after End.
        /// </summary>
        protected virtual void Init()
        {
            try
            {
                Capturer = new DPFP.Capture.Capture();	// Create a capture operation.
                ver = new DPFP.Verification.Verification();
                if (Capturer != null)
                    Capturer.EventHandler = this;	// Subscribe for capturing events.
            }
            catch
            {
                System.Windows.MessageBox.Show("Can't initiate capture operation!");
            }
        }

        /// <summary>
        /// Client templates are tried first; a match sets verificado and shows the check icon.
        /// Otherwise user templates are tried; a match stores that user's name and decrypted
        /// password and runs case 7, which fills the boxes and focuses Aceptar so
        /// btnAceptar_GotFocus checks them. With no match, case 4 is shown.
        /// </summary>
        private void Process(DPFP.Sample Sample)
        {
            string aux = "";
            DPFP.FeatureSet Features = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);
            if (Features != null && huellas == true)
            {
                System.Threading.Thread proceso = new System.Threading.Thread(procesoBoton);
                // One result object is reused for every comparison, so after each loop it reflects
                // the last template tried.
                DPFP.Verification.Verification.Result result = new DPFP.Verification.Verification.Result();
                for (int i = 0; i < tabla.Rows.Count; i++)
                {
                    aux = "";
                    aux = tabla.Rows[i][0].ToString();

                    ByteAHuella = modelo.DeserializarByte(aux);
                    HuellaAuxiliar.DeSerialize(ByteAHuella);
                    ver.Verify(Features, HuellaAuxiliar, ref result);
                    if (result.Verified)
                    {
                        estaVerificando = false;
                        procesoIcono = 3;
                        proceso.Start();
                        verificado = true;
                        break;
                    }
                }
                if (!result.Verified)
                {
                    for (int i = 0; i < tabla2.Rows.Count; i++)
                    {
                        aux = "";
                        aux = tabla2.Rows[i][0].ToString();
                        ByteAHuella = modelo.DeserializarByte(aux);
                        HuellaAuxiliar.DeSerialize(ByteAHuella);
                        ver.Verify(Features, HuellaAuxiliar, ref result);
                        if (result.Verified)
                        {
                            user = tabla2.Rows[i][1].ToString();
                            pass = (string)ad.DesEncriptar(tabla2.Rows[i][2].ToString());
                            estaVerificando = false;
                            procesoIcono = 7;
                            proceso.Start();
                            break;
                        }
                    }
                    if (!result.Verified)
                    {
                        procesoIcono = 4;
                        proceso.Start();
                    }
                }
            }
            else
            {
                // Also shown when the sample gave no usable feature set.
                System.Windows.MessageBox.Show("No hay huellas de cliente registradas");
            }
        }

        /// <summary>
        /// Returns null unless the extractor reports Good quality feedback.
        /// </summary>
        protected DPFP.FeatureSet ExtractFeatures(DPFP.Sample Sample, DPFP.Processing.DataPurpose Purpose)
        {
            DPFP.Processing.FeatureExtraction Extractor = new DPFP.Processing.FeatureExtraction();	// Create a feature extractor
            DPFP.Capture.CaptureFeedback feedback = DPFP.Capture.CaptureFeedback.None;
            DPFP.FeatureSet features = new DPFP.FeatureSet();
            Extractor.CreateFeatureSet(Sample, Purpose, ref feedback, ref features);
            if (feedback == DPFP.Capture.CaptureFeedback.Good)
                return features;
            else
                return null;
        }



        /// <summary>
        /// Approves when the typed password equals the decrypted stored one and the user has
        /// AprobacionCreditos "1". That user's permissions then replace PermisoUsuario. A failed
        /// match or an exception, such as no row, shows case 4. If either query returns an error
        /// message, nothing changes.
        /// </summary>
        private void verificacionUsuario()
        {
            string mensaje = "";
            string mensaje1 = "";
            string u = User.Text;
            string p = Pass.Password;
            DataTable usuarioContrasena = new DataTable();
            DataTable administracion = new DataTable();
            Ad.Aplicacion = "WPF";
            Ad.DireccionBD = "C:\\Selvenix\\PelviVan";
            usuarioContrasena = Ad.RegistroConsultado(out mensaje, "SELECT Usuario, Contrasena FROM usuarios WHERE Usuario = '" + TextoSql(u) + "';");
            administracion = ad.RegistroConsultado(out mensaje1, "SELECT AprobacionCreditos FROM usuarios WHERE Usuario = '" + TextoSql(u) + "' AND CodigoEmpresa = '[Tabla]';");
            if (mensaje1 == "" && mensaje == "")
            {
                System.Threading.Thread proceso = new System.Threading.Thread(procesoBoton);
                try
                {
                    if (p == ad.DesEncriptar(usuarioContrasena.Rows[0][1].ToString()) && administracion.Rows[0][0].ToString() == "1")
                    {

                        estaVerificando = false;
                        procesoIcono = 3;
                        PermisoUsuario = PermisosUsuario(u);
                        proceso.Start();
                    }
                    else {
                        procesoIcono = 4;mensajeIcono = "Sin Permiso 'AprobacionCreditos'";
                        proceso.Start();
                    }
                }
                catch
                {
                    procesoIcono = 4;
                    mensajeIcono = "Sin Permiso 'AprobacionCreditos'";
                    proceso.Start();
                }
            }
        }

        /// <summary>
        /// Restarts capture, then picks the icon state. With a positive balance: if the client has
        /// fingerprints and a reader is connected, case 2 when permitted or case 6 when not.
        /// Without that, an unpermitted balance gives case 5 plus a check of any typed credentials.
        /// Points with AprobarCreditoHuella "1" give case 2, 6 or 5 depending on permission and
        /// reader. Everything else gives case 0 and no pending approval.
        /// </summary>
        private void procesarIcono()
        {
            if (CodigoCliente != "cobranza")
            {
                // The capture started by an earlier call is stopped and released first.
                Stop();
                // End disposes the capture, so Init must create a new one before Start.
                End();
                Init();
                Start();
                string mensaje = "";
                string sentencia = "SELECT AprobarCreditoHuella FROM [Tabla]Clientes WHERE Codigo = '" + TextoSql(CodigoCliente) + "';";

                DataTable dt = ad.RegistroConsultado(out mensaje, sentencia);
                System.Threading.Thread proceso = new System.Threading.Thread(procesoBoton);

                // verificarpermisosUsuarios runs again in each condition that reaches it,
                // repeating its queries and overwriting mensajeIcono.
                if (cambioSaldo > 0 && tabla.Rows.Count > 0 && lectorConectado==true && verificarpermisosUsuarios()==true)
                {
                    estaVerificando = true;
                    procesoIcono = 2;
                    proceso.Start();
                }
                else if (cambioSaldo > 0 && tabla.Rows.Count > 0 && lectorConectado == true && verificarpermisosUsuarios() == false)
                {
                    estaVerificando = true;
                    procesoIcono = 6;
                    proceso.Start();
                }
                else if (cambioSaldo > 0 && verificarpermisosUsuarios() == false)
                {
                    estaVerificando = true;
                    procesoIcono = 5;
                    proceso.Start();
                    if (User.Text != "" && Pass.Password != "")
                        verificacionUsuario();
                    
                } 
                else if (UsarPuntos && verificarpermisosUsuarios() == true && lectorConectado == true && dt.Rows[0]["AprobarCreditoHuella"].ToString() == "1")
                {
                    estaVerificando = true;
                    procesoIcono = 2;
                    proceso.Start();
                }
                else if (UsarPuntos && verificarpermisosUsuarios() == false && lectorConectado == true && dt.Rows[0]["AprobarCreditoHuella"].ToString() == "1")
                {
                    estaVerificando = true;
                    procesoIcono = 6;
                    proceso.Start();
                }
                else if (UsarPuntos && verificarpermisosUsuarios() == false && lectorConectado == false && dt.Rows[0]["AprobarCreditoHuella"].ToString() == "1")
                {
                    estaVerificando = true;
                    procesoIcono = 5;
                    proceso.Start();
                }
                else if (UsarPuntos && verificarpermisosUsuarios() == true && lectorConectado == false && dt.Rows[0]["AprobarCreditoHuella"].ToString() == "1")
                {
                    estaVerificando = true;
                    procesoIcono = 5;proceso.Start();
                }
                else
                {
                    estaVerificando = false;
                    procesoIcono = 0;
                    proceso.Start();
                }
            }
        }

        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {
        }

        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
        }

        /// <summary>
        /// Reader state is read by procesarIcono to choose between fingerprint and password
        /// approval.
        /// </summary>
        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {
            lectorConectado = true;
        }

        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {
            lectorConectado = false;
        }

        public void OnSampleQuality(object Capture, string ReaderSerialNumber, DPFP.Capture.CaptureFeedback CaptureFeedback)
        {
        }

        #region HuellaKeyboard
        /// <summary>
        /// Runs on a worker thread, so every UI change goes through Dispatcher.Invoke. Case 0 hides
        /// the icon, enables Aceptar and collapses the credential boxes to 2 pixels. Case 4 shows
        /// the denial reason held in mensajeIcono. Cases 5 and 6 show the credential boxes, with
        /// case 6 also showing the reader icon. Case 7 fills the boxes and focuses Aceptar.
        /// </summary>
        private void procesoBoton()
        {

            switch (procesoIcono)
            {
                case 0://ICONO HUELLA
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Visibility = Visibility.Hidden;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "";
                        User.Visibility = Visibility.Hidden;
                        Pass.Height = 2;
                        User.Height = 2;
                    }));

                    break;
                case 1://Icono Verificación requerida
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.Usb;
                        Icon.Visibility = Visibility.Visible;
                        btnAceptar.IsEnabled = false;
                        labelMsg.Content = "Verificación Requerida";
                        Icon.ToolTip = "Verificación Requerida";
                    }));
                    break;
                case 2://Icono Verificación requerida
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Visibility = Visibility.Visible;
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.Usb;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "Verificación Requerida";
                        Icon.ToolTip = "Verificación Requerida";
                    }));
                    break;
                case 3:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CheckboxMarkedCircle;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "Verificación Correcta";
                        Icon.ToolTip = "Usuario Verificado";
                    }));
                    break;
                case 4:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Visibility = Visibility.Visible;
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.CloseCircle;
                        labelMsg.Content = mensajeIcono;
                        Icon.ToolTip = "Verificación Denegada";
                    }));
                    break;
                case 5://Coloca usuario y contraseña
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        User.Visibility = Visibility.Visible;
                        Pass.Visibility = Visibility.Visible;
                        User.Height = 40;
                        Pass.Height = 40;
                        labelMsg.Content = mensajeIcono;
                        if (User.Text == "") User.Text = user;
                        User.Focus();
                    }));
                    break;
                case 6:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Kind = MaterialDesignThemes.Wpf.PackIconKind.Usb;
                        Icon.Visibility = Visibility.Visible;
                        User.Visibility = Visibility.Visible;
                        Pass.Visibility = Visibility.Visible;
                        User.Height = 40;
                        Pass.Height = 40;
                        labelMsg.Content = mensajeIcono;
                        Icon.ToolTip = mensajeIcono;
                        User.Focus();
                    }));
                    break;
                case 7:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        User.Text = user;
                        Pass.Password = pass;
                        // Focusing Aceptar raises btnAceptar_GotFocus, which verifies the filled
                        // credentials.
                        btnAceptar.Focus();
                    }));
                    break;
                default:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Visibility = Visibility.Hidden;
                        btnAceptar.IsEnabled = true;
                        labelMsg.Content = "";
                    }));
                    break;
            }
        }

        #endregion
        /// <summary>
        /// Leaving the cash field re-evaluates approval, except for the predefined client with a
        /// balance.
        /// </summary>
        private void txtTotal_LostFocus(object sender, RoutedEventArgs e)
        {
            if (App.SessionClientePredefinido == CodigoCliente && Convert.ToDecimal(txtSaldo.Text) > 0)
            {
            }
            else
            {
                procesarIcono();
            }
        }

        /// <summary>
        /// A numeric Tag is added to the focused field's value once that value has been edited, so
        /// 50 plus the 100 button gives 150. Right after focus, the button value replaces it.
        /// Convert.ToInt16 limits Tag values to the Int16 range, and a non-numeric Tag writes the
        /// text back unchanged.
        /// </summary>
        private void gridOperadores_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                Button btn = (Button)e.OriginalSource;
                int tmp = 0;
                bool result = false;
                string txtMonto = "";
                result = int.TryParse(btn.Tag.ToString(), out tmp);
                if (MontoSeleccionado == "txtTotal") txtMonto = txtTotal.Text;
                else if (MontoSeleccionado == "txtTotal2") txtMonto = txtTotal2.Text;
                else if (MontoSeleccionado == "txtTotal3") txtMonto = txtTotal3.Text;
                if (result)
                {
                    decimal mas = 0;
                    if (MontoModificado && txtMonto != "") mas = Helper.stringToDecimal(txtMonto);
                    mas += Convert.ToInt16(btn.Tag.ToString());
                    txtMonto = mas.ToString();
                }
                if (MontoSeleccionado == "txtTotal") txtTotal.Text = txtMonto;
                else if (MontoSeleccionado == "txtTotal2") txtTotal2.Text = txtMonto;
                else if (MontoSeleccionado == "txtTotal3") txtTotal3.Text = txtMonto;
            }
        }

        /// <summary>
        /// Right after focus, the first digit replaces the text. The write then raises TextChanged,
        /// which sets MontoModificado, so later digits append. "." is added only once, and "C"
        /// clears the field.
        /// </summary>
        private void gridDigitos_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                Button btn = (Button)e.OriginalSource;
                int tmp = 0;
                bool result = false;
                string txtMonto = "";
                result = int.TryParse(btn.Tag.ToString(), out tmp);
                if (MontoSeleccionado == "txtTotal") txtMonto = txtTotal.Text;
                else if (MontoSeleccionado == "txtTotal2") txtMonto = txtTotal2.Text;
                else if (MontoSeleccionado == "txtTotal3") txtMonto = txtTotal3.Text;
                if (result)
                {
                    if (!MontoModificado) txtMonto = "";
                    txtMonto += btn.Tag.ToString();
                }
                else if (btn.Tag.ToString() == ".")
                {
                    if (txtMonto.IndexOf(".") >= 0) return;
                    txtMonto += ".";
                }
                else if (btn.Tag.ToString() == "C")
                {
                    txtMonto = "";
                }
                if (MontoSeleccionado == "txtTotal") txtTotal.Text = txtMonto;
                else if (MontoSeleccionado == "txtTotal2") txtTotal2.Text = txtMonto;
                else if (MontoSeleccionado == "txtTotal3") txtTotal3.Text = txtMonto;
            }
        }

        /// <summary>
        /// Saves the toggle state so loadValores restores it next time.
        /// </summary>
        private void tglMostrarBotonesBilletes_Checked(object sender, RoutedEventArgs e)
        {
            ad.GuardarenConfiguraciones("MostrarBotonesBilletes", tglMostrarBotonesBilletes.IsChecked.ToString(), "", "", "");
        }
    }
}
