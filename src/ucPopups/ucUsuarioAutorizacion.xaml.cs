/*
 * Asks for an authorizing user and password before an action guarded by a named permission, and
 * also accepts a fingerprint as a shortcut. The control implements the fingerprint SDK's capture
 * EventHandler. Init creates the capturer and verifier, and Start begins listening. Reader and
 * finger events set EstadoIcono and call llamarIcono, which runs CambioIcono on a new thread that
 * updates the UI through the Dispatcher. A matched fingerprint fills in the user name and the
 * stored password and then calls btnAceptar_Click. The normal check then validates the permission,
 * saves the last administrator, sets SessionBotonDialogo to "Aceptar" and closes the dialog. Stop
 * must run before every close so that capture ends.
 */
using System;

using System.Data;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DPFP.Capture;
using MaterialDesignThemes.Wpf;
using PelviVan.clsSelvenix;

namespace PelviVan.ucPopups
{
    public partial class ucUsuarioAutorizacion : UserControl, DPFP.Capture.EventHandler
    {
        NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Init and Start run before InitializeComponent, while the WM field initializer has
        /// already run. Permitido and NoPermitido are passed unchanged to WM.usuarioPermitido
        /// together with the permission name. With AutenticacionObligatoria true the cancel button
        /// is disabled, so the dialog can only close through a successful check.
        /// </summary>
        public ucUsuarioAutorizacion(String Mensaje, String Permiso, bool AutenticacionObligatoria = false, String Permitido = "1", String NoPermitido = "")
        {
            Init();
            Start();
            InitializeComponent();
            NombrePermiso = Permiso;
            ValorPermitido = Permitido;
            ValorNoPermitido = NoPermitido;
            btnCancelar.IsEnabled = !AutenticacionObligatoria;           
            txtMensaje.Text = Mensaje;
            txtUsuario.Text = WM.UltimoAdministrador();
            txtContraseña.Focus();
            // The result starts as "Cancelar", and only a successful check in btnAceptar_Click
            // replaces it with "Aceptar".
            App.SessionBotonDialogo = "Cancelar";
            SystemSounds.Exclamation.Play();
        }
        /// <summary>
        /// Empty user or password only moves focus. A rejected check shows WM's Error text and
        /// clears the password, and an exception shows its message. Every path except success falls
        /// through to the Hand sound, because success returns early.
        /// </summary>
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            if (txtUsuario.Text != "")
            {
                if (txtContraseña.Password != "")
                {
                    try
                    {
                        Boolean r = false;
                        r = WM.usuarioPermitido(out Error, txtUsuario.Text, txtContraseña.Password, NombrePermiso, ValorPermitido, ValorNoPermitido);
                        if (r)
                        {
                            SystemSounds.Beep.Play();
                            WM.GuardarUltimoAdministrador(txtUsuario.Text);
                            App.SessionBotonDialogo = "Aceptar";
                            // Capture is stopped before closing so the reader no longer raises
                            // events for this dialog.
                            Stop();
                            DialogHost.CloseDialogCommand.Execute(this, this);                            
                            return;
                        }
                        else
                        {
                            txtMensaje.Text = Error;
                            txtContraseña.Password = "";
                            txtUsuario.Focus();
                        }
                    }
                    catch(Exception ex) { 
                        txtMensaje.Text = ex.Message;
                    }
                }
                else txtContraseña.Focus();
            }
            else txtUsuario.Focus();
            SystemSounds.Hand.Play();
        }


        // estos con lo que se conecta con el lector de huella
        private clsSelvenix.clsWpfModelo WM = new clsSelvenix.clsWpfModelo();
        private String NombrePermiso;
        private String ValorPermitido;
        private String ValorNoPermitido;
        private String Error = "";
        private DPFP.Capture.Capture Capturer;
        private DataTable tabla;
        private byte[] ByteAHuella = null;
        private DPFP.Verification.Verification ver;
        private String user = "";
        private String pass = "";
        /// <summary>
        /// Icon state read by CambioIcono: 0 reader disconnected, 1 reader ready or finger
        /// touching, 3 no match, 4 match found. CambioIcono reads this shared field when its thread
        /// runs, not when llamarIcono is called.
        /// </summary>
        int EstadoIcono = 0;
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Stop();
            DialogHost.CloseDialogCommand.Execute(this, this);
        }

        /// <summary>
        /// Enter is marked handled and moves focus to the next control, so it steps from user to
        /// password instead of triggering a default action.
        /// </summary>
        private void Tabulador(object sender, KeyEventArgs e)
        {
            var ue = e.OriginalSource as UIElement;
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                ue.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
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

        /// <summary>
        /// Capturer stays null when Init failed, so Start and Stop then do nothing; errors raised
        /// by the SDK are swallowed.
        /// </summary>
        protected void Start()
        {
            if (Capturer != null)
                try
                {
                    Capturer.StartCapture();
                }
                catch { }
        }
        protected void Stop()
        {
            if (Capturer != null)
                try
                {
                    Capturer.StopCapture();
                }
                catch { }
        }
        protected virtual void Init()
        {
            try
            {
                Capturer = new DPFP.Capture.Capture();
                ver = new DPFP.Verification.Verification();
                if (Capturer != null) Capturer.EventHandler = this;
            }
            catch
            {
                MessageBox.Show("Can't initiate capture operation!");
            }
        }

        /// <summary>
        /// Compares the sample with every stored template: column 3 holds the serialized template
        /// and column 1 the user name. The loop stops at the first match with r.Verified still
        /// true, so the no-match state is skipped. A sample whose feedback is not Good gives a null
        /// feature set and leads to the same message as an empty table.
        /// </summary>
        private void Process(DPFP.Sample Sample)
        {
            String c = "";
            tabla = WM.HuellasUsuarios();
            DPFP.Template b = new DPFP.Template();
            DPFP.FeatureSet f = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);
            if ((f != null) && (tabla.Rows.Count > 0))
            {
                DPFP.Verification.Verification.Result r = new DPFP.Verification.Verification.Result();
                for (int i = 0; i < tabla.Rows.Count; i++)
                {
                    c = "";
                    c = tabla.Rows[i][3].ToString();
                    ByteAHuella = WM.DeserializarByte(c);
                    b.DeSerialize(ByteAHuella);
                    ver.Verify(f, b, ref r);
                    if (r.Verified)
                    {                        
                        user = tabla.Rows[i][1].ToString();
                        EstadoIcono = 4;
                        llamarIcono();
                        break;
                    }
                }
                if (!r.Verified)
                {
                    EstadoIcono = 3;
                    llamarIcono();
                }
            }
            else
            {
                MessageBox.Show("No hay huellas de usuario registradas");
            }
        }

        /// <summary>
        /// Only a sample the extractor rates CaptureFeedback.Good yields features; any other
        /// feedback returns null.
        /// </summary>
        protected DPFP.FeatureSet ExtractFeatures(DPFP.Sample Sample, DPFP.Processing.DataPurpose Purpose)
        {
            DPFP.Processing.FeatureExtraction Extractor = new DPFP.Processing.FeatureExtraction();
            DPFP.Capture.CaptureFeedback feedback = DPFP.Capture.CaptureFeedback.None;
            DPFP.FeatureSet features = new DPFP.FeatureSet();

            Extractor.CreateFeatureSet(Sample, Purpose, ref feedback, ref features);

            if (feedback == DPFP.Capture.CaptureFeedback.Good) return features;
            else return null;
        }

        /// <summary>
        /// The SDK calls these methods as the capture EventHandler once Capturer.EventHandler is
        /// set to this instance in Init.
        /// </summary>
        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            Process(Sample);
        }


        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {
        }

        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
            EstadoIcono = 1;
            llamarIcono();
        }



        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {
            EstadoIcono = 1;
            llamarIcono();
        }

        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {
            EstadoIcono = 0;
            llamarIcono();
        }

        public void OnSampleQuality(object Capture, string ReaderSerialNumber, DPFP.Capture.CaptureFeedback CaptureFeedback)
        {
        }

        /// <summary>
        /// Each icon change starts its own thread, so CambioIcono must use Dispatcher.Invoke for
        /// every UI access.
        /// </summary>
        private void llamarIcono()
        {
            Thread hilo = new Thread(CambioIcono);
            hilo.Start();
        }

        private void CambioIcono()
        {
            switch (EstadoIcono)
            {
                // Lector desconectado
                case 0:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        IconFinger.Visibility = Visibility.Hidden;
                    }));
                    break;

                // Lector conectado y esperando huella
                case 1:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        IconFinger.Kind = PackIconKind.FingerprintScan;
                        IconFinger.Visibility = Visibility.Visible;
                        IconFinger.ToolTip = "Verificación por huella";
                    }));
                    break;

                // Usuario verificado correctamente
                case 2:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        IconFinger.Kind = PackIconKind.CheckCircle;
                        IconFinger.ToolTip = "Usuario Verificado";
                    }));
                    break;
                // Verificacion incorrecta por falta de usuarios con huella o huella no reconocida
                case 3:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        IconFinger.Kind = PackIconKind.CancelCircleOutline;
                        IconFinger.ToolTip = "La huella no se reconoce, intente de nuevo";
                        SystemSounds.Hand.Play();
                    }));
                    break;
                // ok verificacion
                case 4:
                    // The password is fetched on the worker thread before switching to the UI
                    // thread. btnAceptar_Click is then called with null arguments, which it does
                    // not read, and it runs the same permission check as a typed login.
                    pass = WM.returnPass(user);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        IconFinger.Kind = PackIconKind.CheckCircle;
                        txtUsuario.Text = user;
                        txtContraseña.Password = pass;
                        btnAceptar_Click(null, null); 
                    }));
                    break;
                // Estado Default
                default:
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        IconFinger.Visibility = Visibility.Hidden;
                    }));
                    break;
            }
        }
    }
}
