/*
 * Authorizes a user in a dialog, either by typed name and password or by fingerprint. The
 * constructor loads the enrolled prints and starts the capture device only if some exist. Each
 * captured sample is compared with every enrolled template, and a match fills the text boxes and
 * runs the same check as the Accept button. VerificaUsuario checks the password and permission
 * flags, records the outcome in verificado and App.SessionBotonDialogo, then stops the reader and
 * closes the dialog. Every status change sets procesoIcono and runs procesoBoton to update the
 * icon.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using NLog;

namespace PelviVan.clsSelvenix
{
    /// <summary>
    /// Interaction logic for ucPermisosHuella.xaml
    /// </summary>
    public partial class clsPermisosHuella : UserControl, DPFP.Capture.EventHandler
    {
        static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// ad reads the stored user name and encrypted password, while Ad reads the per-user
        /// permission columns and the client credit data.
        /// </summary>
        private clsAccesoDatosGeneral ad;
        private clsAccesoDatos Ad;
        private DataTable Tablageneral;
        private DataTable Tablalocal;
        /// <summary>
        /// Becomes true on a fingerprint match or a passed password check and false on a denial;
        /// the catch path in VerificaUsuario leaves it unchanged.
        /// </summary>
        public bool verificado = false;
        private DPFP.Verification.Verification ver;
        /// <summary>
        /// Enrolled prints: column 1 holds the user name and column 3 the serialized template, both
        /// read by Process.
        /// </summary>
        private DataTable tabla;
        private byte[] ByteAHuella;
        private DPFP.Capture.Capture Capturer;

        clsWpfModelo modeloWPF = new clsWpfModelo();

        bool cobranza = false;
        string CodigoCliente = "";
        /// <summary>
        /// One template object is reused for every row, and each DeSerialize replaces its content
        /// before the comparison.
        /// </summary>
        DPFP.Template HuellaAuxiliar = new DPFP.Template();
        /// <summary>
        /// Selects what procesoBoton shows: 0 hidden, 1 verification required, 2 reader lost, 3
        /// fingerprint match, 4 denied, 5 accepted. It must be assigned before the thread running
        /// procesoBoton starts, because the value is read only when that thread runs.
        /// </summary>
        int procesoIcono = 0;
        /// <summary>
        /// Filled by Process on a match and copied into the text boxes by procesoBoton case 3.
        /// </summary>
        string user = "";
        string pass = "";


        // CLASE
        public clsPermisosHuella(bool cob = false, string Cliente = "")
        {
            InitializeComponent();
            // Starts as Cancelar so a dialog closed without verifying reports a cancel; only a
            // successful VerificaUsuario sets OK.
            App.SessionBotonDialogo = "Cancelar";
            ad = new clsAccesoDatosGeneral();
            Ad = new clsAccesoDatos();
            cobranza = cob;
            CodigoCliente = Cliente;
            tabla = modeloWPF.HuellasUsuarios();
            Init();
            // Capture starts only when at least one print is enrolled; otherwise the icon is
            // hidden and only typed credentials can be used.
            if (tabla.Rows.Count != 0) Start();
            else procesoIcono = 0; // icono Fingerprint
            // Here procesoBoton runs on the UI thread itself, so its Dispatcher.Invoke executes
            // the update immediately.
            procesoBoton();
        }

        /// <summary>
        /// Both boxes must be non-empty, and the first empty one gets focus instead of a check.
        /// procesoBoton also calls this with null arguments after a fingerprint match.
        /// </summary>
        private void BtnAceptar(object sender, RoutedEventArgs e)
        {
            if (User.Text != "")
            {

                if (Pass.Password != "")
                {
                    VerificaUsuario();
                }
                else { Pass.Focus(); }
            }
            else { User.Focus(); }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside the quoted SQL literal, for example a'b
        /// becomes a''b; null stays null.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        // procesos de verificación
        private void VerificaUsuario()
        {
            string error1 = "";
            string error2 = "";
            string usuario = User.Text;
            string contraseña = Pass.Password;
            string limCred = "0";
            bool denegado = false;

            Tablageneral = new DataTable();
            Tablalocal = new DataTable();

            ad.Aplicacion = "WPF";
            ad.DireccionBD = App.SessionDireccionBD;

            // Each query reports failure through its out string. If either string is non-empty the
            // whole check is skipped, with no message shown and the dialog left open.
            Tablageneral = ad.RegistroConsultado(out error1, "SELECT Usuario, Contrasena FROM usuarios WHERE Usuario = '" + EscaparSql(usuario) + "';");
            Tablalocal = Ad.RegistroConsultado(out error2, "SELECT ClientesModificar FROM usuarios WHERE Usuario = '" + EscaparSql(usuario) + "' AND CodigoEmpresa = '[Tabla]';");
            // A Thread can be started only once, and every path below starts this instance at most
            // once.
            Thread HiloIcono = new Thread(procesoBoton);
            if (error2 == "" && error1 == "")
            {

                try
                {


                    // An unknown user returns no rows, so Rows[0] throws and the catch shows
                    // Usuario no verificado.
                    limCred = Tablalocal.Rows[0][0].ToString();

                    // Needs both a match between the typed password and the decrypted stored one
                    // and ClientesModificar equal to 1. For example, a correct password with
                    // ClientesModificar 0 is still denied.
                    if (contraseña == ad.DesEncriptar(Tablageneral.Rows[0][1].ToString()) && limCred == "1")
                    {
                        // si es tabla cobranza, deberá tener los límites de crédito correspondientes tambien y ejercido
                        if (cobranza)
                        {
                            if ( permisosCobranza(usuario))
                            {
                                DataTable tablaLimites = Ad.RegistroConsultado(out error2, "SELECT LimiteCredito, CreditoEjercido, CreditoVencido FROM [Tabla]clientes WHERE codigo = '" + EscaparSql(CodigoCliente) + "'");
                                DataTable tablaPermisos = PermisosUsuario(usuario);
                                // Nivel de permisos, 1, 2 y 4 = Modificar
                                if ((tablaPermisos.Rows[0]["NotaPendiente"].ToString() == "0" || tablaPermisos.Rows[0]["NotaPendiente"].ToString() == "4"
                                    || tablaPermisos.Rows[0]["NotaVencida"].ToString() == "0" || tablaPermisos.Rows[0]["NotaVencida"].ToString() == "4")
                                    || tablaPermisos.Rows[0]["LimiteCredito"].ToString() == "0" || tablaPermisos.Rows[0]["LimiteCredito"].ToString() == "4")
                                {
                                    MessageBox.Show("Verificación incorrecta, permisos no válidos");
                                    verificado = false;
                                    procesoIcono = 4; // icono DENEGADO
                                    HiloIcono.Start();
                                    denegado = true;
                                }
                            }
                        }

                        if (!denegado)
                        {
                            verificado = true;
                            App.SessionBotonDialogo = "OK";
                            procesoIcono = 5; // icono agregado
                            Stop();
                            HiloIcono.Start();
                        }
                    }
                    else
                    {
                        MessageBox.Show("Verificación incorrecta, Contraseña o permisos no válidos");
                        verificado = false;
                        procesoIcono = 4; // icono DENEGADO
                        HiloIcono.Start();
                    }
                }
                catch
                {
                    MessageBox.Show("Verificación incorrecta, Usuario no verificado");
                }
                // The dialog closes whatever the outcome, so the reader stops with it.
                Stop();
                // Runs the Cancel button's bound command without raising its Click event, so
                // btnCancelar_Click does not reset SessionBotonDialogo here.
                btnCancelar.Command.Execute(null);


            }

        }

        private bool permisosCobranza(string usuario)
        {
            return true;
        }

        /// <summary>
        /// An empty user falls back to App.SessionCurrentUser. The error string is dropped, so a
        /// failed query just yields an empty or null table to the caller.
        /// </summary>
        private DataTable PermisosUsuario(string user = "")
        {

            if (user == "") user = App.SessionCurrentUser;
            string error1;
            string sentencia = "SELECT NotaPendiente, NotaVencida, LimiteCredito, EstatusSuspendido FROM usuarios WHERE Usuario  = '" + EscaparSql(user) + "' AND CodigoEmpresa = '[Tabla]';";
            DataTable tabla = Ad.RegistroConsultado(out error1, sentencia);
            return tabla;
        }

        // Manejadore del lector
        protected void Start()
        {

            // Capturer stays null if Init failed, and then Start and Stop do nothing; errors from
            // the device are ignored.
            if (Capturer != null)
            {
                try
                {
                    Capturer.StartCapture();
                }
                catch { }
            }
        }

        protected void Stop()
        {
            if (Capturer != null)
            {
                try
                {
                    Capturer.StopCapture();
                }
                catch { }
            }
        }

        /// <summary>
        /// Registers this control as the capture event handler, so OnComplete and the reader events
        /// arrive here once capture starts.
        /// </summary>
        protected virtual void Init()
        {
            try
            {
                Capturer = new DPFP.Capture.Capture();         // Create a capture operation.
                ver = new DPFP.Verification.Verification();    // Create a process operation.

                if (Capturer != null)
                    Capturer.EventHandler = this;              // Subscribe for capturing events.
            }
            catch
            {
                MessageBox.Show("Can't initiate capture operation!");
            }
        }

        /// <summary>
        /// Returns null unless the extractor reports Good feedback, so a low-quality sample is
        /// treated the same as no finger.
        /// </summary>
        protected DPFP.FeatureSet ExtractFeatures(DPFP.Sample Sample, DPFP.Processing.DataPurpose Purpose)
        { // Process the sample and create a feature set for the given purpose.
            DPFP.Processing.FeatureExtraction Extractor = new DPFP.Processing.FeatureExtraction();	// Create a feature extractor
            DPFP.Capture.CaptureFeedback CaptureFeedback = DPFP.Capture.CaptureFeedback.None;
            DPFP.FeatureSet features = new DPFP.FeatureSet();
            Extractor.CreateFeatureSet(Sample, Purpose, ref CaptureFeedback, ref features);
            if (CaptureFeedback == DPFP.Capture.CaptureFeedback.Good)
                return features;
            else
                return null;
        }

        /// <summary>
        /// Tries each enrolled template in order and stops at the first match. That match's user
        /// name and stored password are then sent into the Accept path. result is shared across
        /// rows, so after the loop it holds only the last comparison, which is true exactly when
        /// the break was taken.
        /// </summary>
        private void Process(DPFP.Sample Sample)
        {
            string sNot = "";

            // Process the sample and create a feature set for the verification purpose.
            DPFP.FeatureSet features = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);
            Thread HiloIcono = new Thread(procesoBoton);
            // With no enrolled prints or an unusable sample, the icon is hidden again rather than
            // shown as denied.
            if (features != null && tabla.Rows.Count != 0)
            {
                DPFP.Verification.Verification.Result result = new DPFP.Verification.Verification.Result();
                for (int i = 0; i < tabla.Rows.Count; i++)
                {
                    sNot = "";
                    sNot = tabla.Rows[i][3].ToString();
                    ByteAHuella = modeloWPF.DeserializarByte(sNot);
                    HuellaAuxiliar.DeSerialize(ByteAHuella);
                    // iterates through enrolled fingerprints and compares them to the sample
                    ver.Verify(features, HuellaAuxiliar, ref result);
                    // if a match was found, shows the information of the fingerprint
                    if (result.Verified){
                        user = tabla.Rows[i][1].ToString();
                        // This password is placed in the Pass box, and VerificaUsuario then checks
                        // it exactly like a typed one.
                        pass = modeloWPF.returnPass(user);
                        procesoIcono = 3; // icono si verificado
                        HiloIcono.Start();
                        verificado = true;
                        break;
                    }
                }
                if (!result.Verified)
                {
                    procesoIcono = 4; // icono DENEGADO
                    HiloIcono.Start();
                }
            }
            else //NO hay huella, posiblement por mala calidad o lectura
            {
                procesoIcono = 0; // icono Fingerprint
                HiloIcono.Start();
            }
        }

        // Eventos de manejo del lector
        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            Process(Sample);
        }

        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {
        }

        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
        }

        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {
            Thread HiloIcono = new Thread(procesoBoton);
            // With no enrolled prints, procesoIcono keeps its previous value, so the thread just
            // shows the last state again.
            if (tabla.Rows.Count != 0) procesoIcono = 1; //Icono verificación requerida
            HiloIcono.Start(); // Iniciar hilo
        }

        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {
            Thread HiloIcono = new Thread(procesoBoton);
            // Only the icon kind changes in case 2, so an icon that is hidden stays hidden.
            procesoIcono = 2; // icono de error de lector
            HiloIcono.Start(); // Iniciar Hilo
        }

        public void OnSampleQuality(object Capture, string ReaderSerialNumber, DPFP.Capture.CaptureFeedback CaptureFeedback)
        {
        }

        /// <summary>
        /// Usually runs on the worker threads started by the reader events and VerificaUsuario, so
        /// each control change is sent to the UI thread with Dispatcher.Invoke, which waits until
        /// the change is done.
        /// </summary>
        private void procesoBoton()
        {
            switch (procesoIcono)
            {
                case 0: //Icono Fingerprint
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Visibility = Visibility.Hidden;
                    }));
                    break;
                case 1://Icono reader
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Visibility = Visibility.Visible;
                        Icon.ToolTip = "Verificación Requerida";
                    }));
                    break;
                case 2:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Kind = PackIconKind.FingerprintOff;
                        Icon.ToolTip = "Verificación Requerida";
                    }));
                    break;
                case 3:
                    //Agrega Usuario y contraseña, simula presionar el boton de agregar
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        User.Text = user;
                        Pass.Password = pass;
                        Icon.ToolTip = "Usuario Verificado";
                        // Reuses the typed-credential path, so a fingerprint match still has to
                        // pass the password check and the ClientesModificar flag.
                        BtnAceptar(null, null);
                    }));
                    break;
                case 4:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Visibility = Visibility.Visible;
                        Icon.Kind = PackIconKind.AccessDeniedVariant;
                        Icon.ToolTip = "Verificación Denegada";
                    }));
                    break;
                case 5:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                       Icon.Kind = PackIconKind.UserCheck;
                    }));
                    break;
                // Any value outside 0 to 5 hides the icon, the same as case 0.
                default:
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Icon.Visibility = Visibility.Hidden;
                    }));
                    break;
            }

        }


        /// <summary>
        /// A real click clears SessionBotonDialogo from Cancelar to empty and stops the reader. The
        /// Command.Execute call made after verification does not reach this handler.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Stop();
            App.SessionBotonDialogo = "";
        }
    }
}
