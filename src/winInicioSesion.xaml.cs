/*
 * Drives the sign-in window. A typed user and password, or a fingerprint matched against every
 * enrolled template, is checked through clsWpfModelo, and success opens winMaster and closes this
 * window. The constructor attaches this window to the fingerprint reader, starts capture, copies
 * print formats and recreates a LocalDB instance; loading fills in the last user and checks for
 * updates in the background. Reader events only set EstadoIcono and start a thread that applies it
 * through the Dispatcher, and state 4 reuses the typed login path. Credential checks run on a
 * worker task.
 */
using DPFP;
using DPFP.Capture;
using DPFP.Processing;
using DPFP.Verification;
using MaterialDesignThemes.Wpf;
using NLog;
using PelviVan.clsSelvenix;
using PelviVan.winDialogos;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PelviVan
{
    /// <summary>
    /// Lógica de interacción para winInicioSesion.xaml
    /// </summary>
    public partial class winInicioSesion : Window, DPFP.Capture.EventHandler
    {
        #region Variables
        /// <summary>
        /// Shared message slot. The status-file helpers and the update download, which runs on a
        /// worker thread, write it through out parameters, and BuscarActualizacion reads it only
        /// after awaiting that download. ValidarUsuario declares its own local Error, so login
        /// failures never touch this field.
        /// </summary>
        string Error;
        /// <summary>
        /// Passed unchanged as the last argument of InicioSesion on every login attempt. Ctrl+Q and
        /// Ctrl+W replace it at run time, and the value set last stays in effect while the window
        /// is open.
        /// </summary>
        string PassM = "PASSM_PLACEHOLDER";
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so it keeps the snackbar of whichever window instance last showed a message.
        /// </summary>
        static Snackbar Snackbar;
        /// <summary>
        /// One instance shared by the fingerprint path for loading templates, decoding them and
        /// fetching the stored password. The other methods each create a fresh clsWpfModelo per
        /// call instead.
        /// </summary>
        clsWpfModelo modeloWPF = new clsWpfModelo();
        #region Huella digital
        private Capture Capturer;
        DataTable tabla;
        /// <summary>
        /// Bindable flag for the progress indicator. It is set true when a typed login starts and
        /// set back to false only on failure, since success closes the window.
        /// </summary>
        public bool verProgreso
        {
            get { return (bool)GetValue(PropiedadverProgreso); }
            set { SetValue(PropiedadverProgreso, value); }
        }
        /// <summary>
        /// The registered name must match the CLR property name for XAML bindings to resolve. The
        /// default is false.
        /// </summary>
        public static readonly DependencyProperty PropiedadverProgreso = DependencyProperty.Register("verProgreso", typeof(bool), typeof(winInicioSesion), new UIPropertyMetadata(false));

        /// <summary>
        /// Bindable progress value, reset to 0 when a login starts and set to 100 after a failed
        /// attempt.
        /// </summary>
        public int valorProgreso
        {
            get { return (int)GetValue(PropiedadvalorProgreso); }
            set { SetValue(PropiedadvalorProgreso, value); }
        }
        public static readonly DependencyProperty PropiedadvalorProgreso = DependencyProperty.Register("valorProgreso", typeof(int), typeof(winInicioSesion), new UIPropertyMetadata(0));

        /// <summary>
        /// Holds the decoded bytes of the enrolled template being compared, overwritten for every
        /// row in Process.
        /// </summary>
        private byte[] ByteAHuella;
        /// <summary>
        /// Created once in Init and reused for every fingerprint comparison.
        /// </summary>
        private DPFP.Verification.Verification ver;
        /// <summary>
        /// Filled in Process with the user name from the matching template row, then read by
        /// CambioIcono in state 4 to fetch the password and fill the form.
        /// </summary>
        string user = "";
        string pass = "";
        /// <summary>
        /// Icon state read by CambioIcono. 0 hides the icon, 1 shows the reader as ready, 2 marks a
        /// successful login, 3 shows a rejected attempt, and 4 means a fingerprint matched and
        /// triggers login; any other value hides the icon.
        /// </summary>
        int EstadoIcono = 0;
        #endregion
        #endregion
        #region Eventos
        /// <summary>
        /// All steps share one try block, so an exception in one skips the steps after it.
        /// InitializeComponent must run first, because the snackbar used in the catch and the
        /// controls used later exist only after it. Init must precede Start so that there is a
        /// capture object to start.
        /// </summary>
        public winInicioSesion()
        {
            try
            {
                InitializeComponent();
                Init();
                Start();
                rutaRecursos();
                IniciarDB();
            }
            catch (Exception err)
            {
                MostrarSnackBar(err.Message);
            }
        }
        #region Archivo de estatus de conexion
        /// <summary>
        /// Abre el archivo y verifica el estatus de conexion de la sincronizacion
        /// </summary>
        private void AbrirArchivoEstatus()
        {
            // Each status helper creates its own clsWpfModelo, stores the returned message in the
            // shared Error field, and shows it in a message box when it is not empty.
            var Fun = new clsWpfModelo();
            Fun.LeerArchivoEstatus(out Error);
            if (Error != "") MessageBox.Show(Error);
        }
        /// <summary>
        /// Escribe en el archivo el estatus de conexion de la sincronizacion
        /// </summary>
        private void EscribirArchivoEstatus()
        {
            var Fun = new clsWpfModelo();
            Fun.EscribirArchivoEstatus(out Error);
            if (Error != "") MessageBox.Show(Error);
        }
        /// <summary>
        /// Compara el Valor en memoria de la variable "Conectado" vs el valor al momento de verificar el estatus
        /// </summary>
        private void CompararArchivoEstatus()
        {
            var Fun = new clsWpfModelo();
            Fun.CompararArchivoEstatus(out Error);
            if (Error != "") MessageBox.Show(Error);
        }
        #endregion
        private async void BuscarActualizacion()
        {
            // The version number and change log appear at once. The date replaces the downloading
            // text only after the update check returns.
            lblNombreVersion.Text = App.VersionActual;
            lblNombreVersion.ToolTip = App.VersionMejoras;
            lblFechaVersion.Text = "Descargando mejoras...";
            // This is an async void method started without await from Window_Loaded, so exceptions
            // thrown from this point on are not caught by that caller's try block.
            await VerificarActualizacion();
            lblFechaVersion.Text = " - " + App.VersionFecha;
            // The download message is searched for the next version number as text: a message
            // containing "2.4.4" reveals the install button. The message goes to the snackbar
            // either way.
            if (Error.Contains(App.VersionSiguiente))
            {
                btnInstalaVersion.Visibility = Visibility.Visible;
                btnInstalaVersion.ToolTip = App.VersionMejoras + App.VersionSiguiente;
            }
            MostrarSnackBar(Error);
        }
        private async Task VerificarActualizacion()
        {
            // Runs the download on a thread-pool thread so the window stays responsive. The result
            // arrives through the Error field, not as a return value.
            await Task.Run(() =>
            {
                var fun = new clsWpfModelo();
                fun.DescargarActualizaciones(out Error);
            });
        }
        private void btnInstalaVersion_Click(object sender, RoutedEventArgs e)
        {
            InstalaVersion();
        }
        /// <summary>
        /// EsBeta is false when called from the install button and true from the Ctrl+Q shortcut. A
        /// snackbar appears only for a non-empty message.
        /// </summary>
        private void InstalaVersion(bool EsBeta = false)
        {
            string Mensaje;
            clsWpfModelo fun = new clsWpfModelo();
            fun.InstalarActualizaciones(out Mensaje, EsBeta);
            if (Mensaje != "") MostrarSnackBar(Mensaje);
        }
        private void IniciarDB()
        {
            // ExecuteCommand waits for each command's output to end, so delete, create and start
            // run strictly in that order. Only a failure to launch cmd reaches the catch; a
            // command that reports an error just has its output discarded, because neither output
            // nor exit code is inspected.
            try
            {
                // Delete and create new instance for the local db every login
                ExecuteCommand("SQLLocalDB delete opravy");
                ExecuteCommand("SQLLocalDB create opravy");
                ExecuteCommand("SQLLocalDB start opravy");
            }
            catch
            {
                MessageBox.Show("Error al crear la instancia");
            }
        }
        private void Comando_KeyPress(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The Control test masks the modifier flags, so combinations such as Ctrl+Shift+Q also
            // match. Ctrl+Q changes PassM and then starts the beta installation, while Ctrl+W
            // changes PassM only.
            if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Q:
                        PassM = "PASSM_PLACEHOLDER";
                        InstalaVersion(true);
                    break;
                    case System.Windows.Input.Key.W:
                        PassM = "PASSM_ALT_PLACEHOLDER";
                    break;
                }
            }
        }
        private static string ExecuteCommand(string _Command)
        {
            // Runs the text through cmd /c with standard output redirected and no console window.
            // UseShellExecute must be false for the redirection to work.
            var _ProcessInfo = new ProcessStartInfo("cmd", "/c " + _Command)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            var _Process = new Process { StartInfo = _ProcessInfo };
            _Process.Start();
            // ReadToEnd blocks until the process closes its output, which is what makes each call
            // wait for its command to finish before returning the captured text.
            return _Process.StandardOutput.ReadToEnd();
        }
        private void rutaRecursos()
        {
            // Creates the fixed local formats folder when absent. It then copies each format
            // shipped in the application's impresiones folder only if no file of that name exists
            // locally, so edited local copies are never overwritten and new formats are added on
            // later runs. Any error, such as a missing source folder, is swallowed and stops the
            // remaining copies.
            try
            {
                string path = @"C:\Selvenix\PelviVan\impresiones";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Los formatos que trae el programa y aún no están en la carpeta.
                foreach (string Formato in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "impresiones")))
                    if (!File.Exists(Path.Combine(path, Path.GetFileName(Formato))))
                        File.Copy(Formato, Path.Combine(path, Path.GetFileName(Formato)));
            }
            catch
            {
            }
        }
        private async void btnEntrar_Click(object sender, RoutedEventArgs e)
        {
            // An empty field only moves focus to the first one missing, the user name before the
            // password. The password is never trimmed; the user name is trimmed later inside
            // ValidarUsuario.
            if (txtUsuario.Text != "")
            {
                if (txtContraseña.Password != "")
                {
                    // Moves focus off the text boxes before progress is shown. This handler is
                    // also reached from CambioIcono with null sender and arguments, which it never
                    // reads.
                    btnEntrar.Focus();
                    verProgreso = true;
                    valorProgreso = 0;
                    await ValidarUsuario(txtUsuario.Text, txtContraseña.Password);
                }
                else
                    txtContraseña.Focus();
            }
            else
                txtUsuario.Focus();
        }
        private async Task ValidarUsuario(string Usuario, string Contrasena)
        {
            await Task.Run(() =>
            {
                bool verificar = false;
                var Fun = new clsWpfModelo();
                string Error = "";
                // Normalizes the login name: "  ADMIN " becomes "admin". The session and the
                // logging variable receive this normalized form.
                Usuario = Usuario.Trim().ToLower();
                try
                {
                    // A local Error shadows the field, so only this attempt's message is used
                    // below. An empty message on failure produces the generic invalid-credentials
                    // text.
                    verificar = Fun.InicioSesion(out Error, Usuario, Contrasena, PassM);
                }
                catch (Exception err)
                {
                    // A missing users table also triggers CerrarProcesoSQL before the message box.
                    // verificar stays false, so the failure branch still runs.
                    if (err.Message.Contains("La tabla usuarios no existe"))
                        Fun.CerrarProcesoSQL();
                    MessageBox.Show(err.Message);
                }
                if (verificar)
                {
                    App.SessionCurrentUser = Usuario;
                    // Sets an NLog configuration variable that layouts can reference, stamping
                    // later log entries with the signed-in user.
                    LogManager.Configuration.Variables["authenticateUser"] = Usuario;
                    EstadoIcono = 2;
                    llamarIcono();
                    // Capture stops before this window closes, so the reader raises no more events
                    // into it.
                    Stop();
                    Modelo_Selvenix.App.SessionCurrentUser = Usuario;
                    // Creating the next window and closing this one must happen on the UI thread,
                    // hence the Dispatcher. Invoke blocks the worker until both finish.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        winMaster master = new winMaster();
                        master.Show();
                        this.Close();
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        EstadoIcono = 3;
                        llamarIcono();
                        if (Error == "")
                            MostrarSnackBar("Usuario o contraseña invalidos");
                        else
                            MostrarSnackBar(Error);
                        verProgreso = false;
                        valorProgreso = 100;
                        txtContraseña.Password = "";
                        txtUsuario.Focus();
                    }));
                }
            });
        }
        private void MostrarSnackBar(string Mensaje)
        {
            // Enqueues on the window's snackbar and, on every call, replaces the DataContext with
            // a new clsMostrarSnackBar over the same queue.
            SesionSnackbar.MessageQueue.Enqueue(Mensaje);
            this.DataContext = new clsMostrarSnackBar(SesionSnackbar.MessageQueue);
            Snackbar = SesionSnackbar;
        }
        /// <summary>
        /// Cuando la pantalla carga
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var Fun = new clsWpfModelo();
            try
            {
                // Prefills the last user so usually only the password is needed.
                // BuscarActualizacion then runs without being awaited.
                txtUsuario.Text = Fun.UltimoUsuario();
                txtUsuario.Focus();
                BuscarActualizacion();
            }
            catch (Exception err)
            {
                MostrarSnackBar(err.Message);
            }
        }
        private void txtUsuario_GotFocus(object sender, RoutedEventArgs e)
        {
            txtUsuario.SelectAll();
        }
        private void txtContraseña_GotFocus(object sender, RoutedEventArgs e)
        {
            txtContraseña.SelectAll();
        }
        private void DonateButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the support page through the shell's default handler.
            System.Diagnostics.Process.Start("http://soporte.example/soporte.php");
        }
        #endregion
        #region Metodos
        /// <summary>
        /// Inicia el proceso
        /// </summary>
        protected virtual void Init()
        {
            try
            {
                // The capture object receives this window as its event handler, which routes
                // reader events to the On* methods below. If the constructor fails, Capturer stays
                // null, and Start and Stop then do nothing.
                Capturer = new Capture();				// Create capture operation.
                ver = new DPFP.Verification.Verification();
                if (null != Capturer)
                    Capturer.EventHandler = this;					// Subscribe for capturing events.
            }
            catch
            {
                MessageBox.Show("Can't initiate capture operation!");
            }
        }
        /// <summary>
        /// Inicia la deteccion de hpellas
        /// </summary>
        protected void Start()
        {
            if (null != Capturer)
            {
                try
                {
                    // Exceptions are swallowed, so a missing reader silently disables fingerprint
                    // login.
                    Capturer.StartCapture();						// Start capture operation.
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Detiene la deteccion de hpellas
        /// </summary>
        protected void Stop()
        {
            if (null != Capturer)
            {
                try
                {
                    // Called on success by both login paths, ValidarUsuario and state 4 of
                    // CambioIcono. Exceptions are swallowed.
                    Capturer.StopCapture();                 // Stop capture operation.
                }
                catch
                {
                }
            }
        }
        #endregion
        #region Huellas
        /// <summary>
        /// El proceso para comparar huellas
        /// </summary>
        /// <param name="Sample">Muestra de la huella</param>
        private void Process(DPFP.Sample Sample)
        {
            string codigo = "";
            // Reloads every enrolled template from the model on each completed sample and compares
            // them one by one. Column 3 holds the serialized template text and column 1 the user
            // name.
            tabla = modeloWPF.HuellasUsuarios();
            Template template = new Template();
            FeatureSet featuresinscripcion;
            // Null whenever the sample quality is not Good.
            featuresinscripcion = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);
            // The else branch covers both a rejected sample and an empty table, so a poor-quality
            // touch also shows the no-registered-fingerprints message.
            if (featuresinscripcion != null && tabla.Rows.Count > 0)
            {
                // One result object and one Template are reused across rows. The loop stops at the
                // first match, so when several rows would verify, the earliest row's user wins.
                DPFP.Verification.Verification.Result result = new DPFP.Verification.Verification.Result();
                for (int i = 0; i < tabla.Rows.Count; i++)
                {
                    codigo = "";
                    codigo = tabla.Rows[i][3].ToString();
                    ByteAHuella = modeloWPF.DeserializarByte(codigo);
                    template.DeSerialize(ByteAHuella);
                    ver.Verify(featuresinscripcion, template, ref result);
                    if (result.Verified)
                    {
                        user = tabla.Rows[i][1].ToString();
                        EstadoIcono = 4;
                        llamarIcono();
                        break;
                    }
                }
                // Reaching here unverified means no row matched, and the icon switches to the
                // alert state.
                if (!result.Verified)
                {
                    // No se pudo verificar la huella
                    EstadoIcono = 3;
                    llamarIcono();
                }
            }
            else
            {
                // Debe de poner la huella en la area para escanear
                MessageBox.Show("No hay huellas de usuario registradas");
            }
        }
        /// <summary>
        /// Convierte la muestra de huella para poder ser comparada
        /// </summary>
        /// <param name="Sample">Muestra de la tableta lectora</param>
        /// <param name="Purpose"></param>
        /// <returns>Retorna la muestra para poder ser comparada</returns>
        protected DPFP.FeatureSet ExtractFeatures(DPFP.Sample Sample, DPFP.Processing.DataPurpose Purpose)
        {
            DPFP.Processing.FeatureExtraction Extractor = new DPFP.Processing.FeatureExtraction();	// Create a feature extractor
            DPFP.Capture.CaptureFeedback feedback = DPFP.Capture.CaptureFeedback.None;
            DPFP.FeatureSet features = new DPFP.FeatureSet();
            // Feedback is passed by reference and reports the sample quality; only Good yields
            // features.
            Extractor.CreateFeatureSet(Sample, Purpose, ref feedback, ref features);
            if (feedback == DPFP.Capture.CaptureFeedback.Good)
                return features;
            else
                return null;
        }
        /// <summary>
        /// Cuando se obtiene una muestra de hpella
        /// </summary>
        /// <param name="Capture">Control de hpella</param>
        /// <param name="ReaderSerialNumber"></param>
        /// <param name="Sample">Muestra de hpella</param>
        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            // Called through the handler set in Init when the reader delivers a complete sample.
            Process(Sample);
        }
        /// <summary>
        /// Cuando se quita la hpella de la lectora
        /// </summary>
        /// <param name="Capture">Control de hpella</param>
        /// <param name="ReaderSerialNumber"></param>
        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {
        }
        /// <summary>
        /// Cuando el dedo toca la lectora
        /// </summary>
        /// <param name="Capture">Control de hpella</param>
        /// <param name="ReaderSerialNumber"></param>
        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
            // Touching the reader and connecting it both show the ready icon.
            EstadoIcono = 1;
            llamarIcono();
        }
        /// <summary>
        /// Cuando la lectora se conecta
        /// </summary>
        /// <param name="Capture">Control de hpella</param>
        /// <param name="ReaderSerialNumber"></param>
        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {
            EstadoIcono = 1;
            llamarIcono();
        }
        /// <summary>
        /// Cuando la lectora se desconecta
        /// </summary>
        /// <param name="Capture">Control de hpella</param>
        /// <param name="ReaderSerialNumber"></param>
        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {
            // A disconnected reader hides the icon.
            EstadoIcono = 0;
            llamarIcono();
        }
        /// <summary>
        /// Cuando el control de la hpella obtiene una muestra de baja baja calidad
        /// </summary>
        /// <param name="Capture">Control de hpella</param>
        /// <param name="ReaderSerialNumber"></param>
        public void OnSampleQuality(object Capture, string ReaderSerialNumber, DPFP.Capture.CaptureFeedback CaptureFeedback)
        {
        }
        /// <summary>
        /// Abre un hilo para cambiar el estado del icono del control de la hpella
        /// </summary>
        private void llamarIcono()
        {
            // Starts a new thread for every change. CambioIcono reads EstadoIcono when that thread
            // runs, so it shows whatever state is current then rather than the value at call time.
            Thread hiloIcono = new Thread(new ThreadStart(CambioIcono));
            hiloIcono.Start();
        }
        /// <summary>
        /// Cambia el estado del icono del control de la hpella
        /// </summary>
        private void CambioIcono()
        {
            // Runs on the thread started by llamarIcono, while the controls belong to the UI
            // thread, so every change goes through Dispatcher.Invoke.
            switch (EstadoIcono)
            {
                case 0:
                this.Dispatcher.Invoke(new Action(() =>
                {
                    IconFinger.Visibility = Visibility.Hidden;
                }));
                break;
                case 1:
                this.Dispatcher.Invoke(new Action(() =>
                {
                    IconFinger.Kind = PackIconKind.Fingerprint;
                    IconFinger.Visibility = Visibility.Visible;
                    IconFinger.ToolTip = "Verificación por huella";
                }));
                break;
                case 2:
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Shown after a successful login; visibility is left as it was.
                    IconFinger.Kind = PackIconKind.FingerprintOff;
                    IconFinger.ToolTip = "Usuario Verificado";
                }));
                break;
                case 3:
                this.Dispatcher.Invoke(new Action(() =>
                {
                    IconFinger.Kind = PackIconKind.Alert;
                    IconFinger.ToolTip = "La huella no se reconoce, intente de nuevo";
                }));
                break;
                case 4:
                // Fetches the matched user's stored password on this background thread, stops
                // capture so no more samples arrive, then fills both fields and calls the button
                // handler. Fingerprint login therefore follows the same path as a typed one,
                // including PassM.
                pass = modeloWPF.returnPass(user);
                Stop();
                this.Dispatcher.Invoke(new Action(() =>
                {
                    IconFinger.Kind = PackIconKind.FingerprintOff;
                    txtUsuario.Text = user;
                    txtContraseña.Password = pass;
                    btnEntrar_Click(null, null);
                }));
                break;
                default:
                this.Dispatcher.Invoke(new Action(() =>
                {
                    IconFinger.Visibility = Visibility.Hidden;
                }));
                break;
            }
        }
        #endregion
    }
}
