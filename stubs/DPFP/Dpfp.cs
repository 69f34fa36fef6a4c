// Plain stand-in for the fingerprint reader's SDK (namespaces DPFP, DPFP.Capture,
// DPFP.Processing, DPFP.Verification, DPFP.Gui, DPFP.Gui.Enrollment), a device library that no
// registry serves. It reads no real finger: it is one reader, whose window, shown while a capture
// runs and without taking the focus, says whose hand is on it (one of a few persons) and offers
// the ten fingers; choosing one delivers a sample of that person's finger to the capture started
// last, if it still runs. A template made from a finger holds the person and the finger, so it
// matches a sample of the same person's same finger and no other, and keeps its bytes through
// Serialize and DeSerialize. The enrollment control enrolls or deletes the chosen person's finger.
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace DPFP
{
    /// <summary>Lo que leyó el lector: la persona (desde 1) y su dedo, del 1 al 10.</summary>
    public class Sample
    {
        internal int Persona, Dedo;
    }

    public class FeatureSet
    {
        internal int Persona, Dedo;
    }

    public class Template
    {
        byte[] datos = new byte[0];

        /// <summary>La plantilla del dedo de la persona, como la guarda el programa.</summary>
        internal static Template DelDedo(int Persona, int Dedo)
        {
            Template Plantilla = new Template();
            Plantilla.DeSerialize(Encoding.ASCII.GetBytes("Persona " + Persona + " Dedo " + Dedo));
            return Plantilla;
        }

        /// <summary>Si la plantilla es del mismo dedo de la misma persona que las características.</summary>
        internal bool Coincide(FeatureSet Caracteristicas)
        {
            return Caracteristicas.Dedo > 0 && Encoding.ASCII.GetString(datos) == "Persona " + Caracteristicas.Persona + " Dedo " + Caracteristicas.Dedo;
        }

        public void Serialize(ref byte[] data)
        {
            data = (byte[])datos.Clone();
        }

        public void DeSerialize(byte[] data)
        {
            datos = (byte[])(data ?? throw new ArgumentNullException(nameof(data))).Clone();
        }
    }

    /// <summary>Los nombres de los dedos, del 1 al 10, y las personas que pueden poner la mano.</summary>
    static class Dedos
    {
        public static readonly string[] Nombres = { "Pulgar derecho", "Índice derecho", "Medio derecho", "Anular derecho", "Meñique derecho",
            "Pulgar izquierdo", "Índice izquierdo", "Medio izquierdo", "Anular izquierdo", "Meñique izquierdo" };

        public static readonly string[] Personas = { "Persona 1", "Persona 2", "Persona 3", "Persona 4" };
    }
}

namespace DPFP.Capture
{
    public enum CaptureFeedback { Good, None, TooLight, TooDark, TooNoisy, LowContrast, NotEnoughFeatures, NoCentralRegion }

    public interface EventHandler
    {
        void OnComplete(object Capture, string ReaderSerialNumber, Sample Sample);
        void OnFingerGone(object Capture, string ReaderSerialNumber);
        void OnFingerTouch(object Capture, string ReaderSerialNumber);
        void OnReaderConnect(object Capture, string ReaderSerialNumber);
        void OnReaderDisconnect(object Capture, string ReaderSerialNumber);
        void OnSampleQuality(object Capture, string ReaderSerialNumber, CaptureFeedback CaptureFeedback);
    }

    /// <summary>
    /// El lector es uno solo: mientras haya una captura muestra su ventana, sin quitar el foco al
    /// programa. Elegir un dedo avisa a la captura iniciada al último, si aún captura, que se tocó
    /// el lector, le entrega la muestra del dedo de la persona elegida y avisa que se retiró.
    /// </summary>
    public class Capture : IDisposable
    {
        const string NumeroSerie = "LECTOR-SIMULADO";
        static VentanaLector Ventana;
        static Capture Ultima;
        static int Persona = 1;

        public EventHandler EventHandler { get; set; }
        public bool Capturando { get; private set; }

        public void StartCapture()
        {
            Capturando = true;
            Ultima = this;
            if (Ventana == null)
            {
                Ventana = new VentanaLector();
                Ventana.FormClosed += (s, e) => Ventana = null;
                Ventana.Show();
            }
            EventHandler?.OnReaderConnect(this, NumeroSerie);
        }

        /// <summary>La ventana del lector: la persona que pone la mano y sus diez dedos.</summary>
        class VentanaLector : Form
        {
            const int WS_EX_NOACTIVATE = 0x08000000, WM_MOUSEACTIVATE = 0x21, MA_NOACTIVATE = 3;
            readonly Label[] Manos = new Label[Dedos.Personas.Length];

            public VentanaLector()
            {
                Text = "Lector de huellas (simulado)";
                FormBorderStyle = FormBorderStyle.FixedToolWindow;
                TopMost = true;
                ShowInTaskbar = false;
                AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;
                StartPosition = FormStartPosition.Manual;
                Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - 360, Screen.PrimaryScreen.WorkingArea.Bottom - 300);
                FlowLayoutPanel Botones = new FlowLayoutPanel { AutoSize = true, Width = 340, Padding = new Padding(4) };
                // Etiquetas y no botones: una etiqueta no toma el foco al elegirla.
                for (int i = 0; i < Manos.Length; i++)
                {
                    Manos[i] = Tecla(Dedos.Personas[i], 78, i + 1, p => { Persona = p; Marcar(); });
                    Botones.Controls.Add(Manos[i]);
                }
                Botones.SetFlowBreak(Manos[Manos.Length - 1], true);
                for (int Dedo = 1; Dedo <= 10; Dedo++)
                    Botones.Controls.Add(Tecla(Dedos.Nombres[Dedo - 1], 160, Dedo, Leer));
                Controls.Add(Botones);
                Marcar();
            }

            static Label Tecla(string Texto, int Ancho, int Valor, Action<int> Elegir)
            {
                Label Etiqueta = new Label { Text = Texto, Width = Ancho, Height = 30, BorderStyle = BorderStyle.FixedSingle,
                    TextAlign = ContentAlignment.MiddleCenter, BackColor = SystemColors.Control, Cursor = Cursors.Hand };
                Etiqueta.Click += (s, e) => Elegir(Valor);
                return Etiqueta;
            }

            void Marcar()
            {
                for (int i = 0; i < Manos.Length; i++) Manos[i].BackColor = i + 1 == Persona ? SystemColors.Highlight : SystemColors.Control;
            }

            protected override bool ShowWithoutActivation => true;

            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams Parametros = base.CreateParams;
                    Parametros.ExStyle |= WS_EX_NOACTIVATE;
                    return Parametros;
                }
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_MOUSEACTIVATE)
                    m.Result = (IntPtr)MA_NOACTIVATE;
                else
                    base.WndProc(ref m);
            }
        }

        static void Leer(int Dedo)
        {
            Capture Captura = Ultima;
            if (Captura == null || !Captura.Capturando || Captura.EventHandler == null) return;
            Captura.EventHandler.OnFingerTouch(Captura, NumeroSerie);
            Captura.EventHandler.OnComplete(Captura, NumeroSerie, new Sample { Persona = Persona, Dedo = Dedo });
            Captura.EventHandler.OnFingerGone(Captura, NumeroSerie);
        }

        public void StopCapture()
        {
            Capturando = false;
            if (Ultima != this) return;
            Ultima = null;
            Form Abierta = Ventana;
            if (Abierta == null) return;
            if (Abierta.InvokeRequired)
                Abierta.BeginInvoke(new Action(Abierta.Close));
            else
                Abierta.Close();
        }

        public void Dispose()
        {
            StopCapture();
        }
    }
}

namespace DPFP.Processing
{
    public enum DataPurpose { Unknown, Enrollment, Verification }

    public class FeatureExtraction
    {
        /// <summary>Las características de la muestra: la persona y su dedo, con calidad buena.</summary>
        public void CreateFeatureSet(Sample Sample, DataPurpose Purpose, ref Capture.CaptureFeedback Feedback, ref FeatureSet Features)
        {
            Features = new FeatureSet { Persona = Sample?.Persona ?? 0, Dedo = Sample?.Dedo ?? 0 };
            Feedback = Features.Dedo > 0 ? Capture.CaptureFeedback.Good : Capture.CaptureFeedback.None;
        }
    }
}

namespace DPFP.Verification
{
    public class Verification
    {
        public class Result
        {
            public bool Verified;
        }

        /// <summary>Coincide la plantilla hecha con el mismo dedo de la misma persona de las características.</summary>
        public void Verify(FeatureSet Features, Template Template, ref Result Result)
        {
            Result.Verified = Features != null && Template != null && Template.Coincide(Features);
        }
    }
}

namespace DPFP.Gui
{
    public enum EventHandlerStatus { Success, Failure }
}

namespace DPFP.Gui.Enrollment
{
    public delegate void FingerHandler(object Control, string ReaderSerialNumber, int Finger);
    public delegate void OnEnrollHandler(object Control, int Finger, Template Template, ref EventHandlerStatus Status);
    public delegate void OnDeleteHandler(object Control, int Finger, ref EventHandlerStatus Status);
    public delegate void OnSampleQualityHandler(object Control, string ReaderSerialNumber, int Finger, Capture.CaptureFeedback CaptureFeedback);

    /// <summary>
    /// El panel de registro: la persona que pone la mano y un botón por dedo, marcado si está
    /// registrado. Elegir un dedo sin registrar lo registra con la plantilla de ese dedo de la
    /// persona (OnEnroll); elegir uno registrado lo quita (OnDelete). La máscara ya incluye el
    /// cambio cuando se avisa, y vuelve a su valor si quien atiende el aviso responde Failure.
    /// </summary>
    public class EnrollmentControl : UserControl
    {
        const string NumeroSerie = "LECTOR-SIMULADO";
        readonly CheckBox[] Botones = new CheckBox[10];
        int mascara, persona = 1;

        public EnrollmentControl()
        {
            FlowLayoutPanel Panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            Panel.Controls.Add(new Label { Text = "Elija la persona y el dedo que va a registrar o a quitar (lector simulado):", AutoSize = true });
            Panel.SetFlowBreak(Panel.Controls[0], true);
            for (int i = 0; i < Dedos.Personas.Length; i++)
            {
                RadioButton Mano = new RadioButton { Text = Dedos.Personas[i], Checked = i == 0, AutoSize = true, Tag = i + 1 };
                Mano.CheckedChanged += (s, e) => { if (((RadioButton)s).Checked) persona = (int)((RadioButton)s).Tag; };
                Panel.Controls.Add(Mano);
            }
            Panel.SetFlowBreak(Panel.Controls[Panel.Controls.Count - 1], true);
            for (int Dedo = 1; Dedo <= 10; Dedo++)
            {
                CheckBox Boton = new CheckBox { Text = Dedos.Nombres[Dedo - 1], Appearance = Appearance.Button, AutoCheck = false, Width = 150, Tag = Dedo };
                Boton.Click += (s, e) => Elegir((int)((CheckBox)s).Tag);
                Botones[Dedo - 1] = Boton;
                Panel.Controls.Add(Boton);
            }
            Controls.Add(Panel);
        }

        /// <summary>Un bit por dedo registrado: el dedo 1 es el bit 1, el dedo 2 el bit 2, el 3 el bit 4...</summary>
        public int EnrolledFingerMask
        {
            get { return mascara; }
            set
            {
                mascara = value;
                for (int i = 0; i < Botones.Length; i++) Botones[i].Checked = (mascara & (1 << i)) != 0;
            }
        }

        public int MaxEnrollFingerCount { get; set; } = 10;

        void Elegir(int Dedo)
        {
            int Bit = 1 << (Dedo - 1), Anterior = mascara;
            EventHandlerStatus Estado = EventHandlerStatus.Success;
            if ((mascara & Bit) != 0)
            {
                EnrolledFingerMask = mascara & ~Bit;
                OnDelete?.Invoke(this, Dedo, ref Estado);
            }
            else
            {
                int Registrados = 0;
                for (int i = 0; i < Botones.Length; i++) if ((mascara & (1 << i)) != 0) Registrados++;
                if (Registrados >= MaxEnrollFingerCount) return;
                OnStartEnroll?.Invoke(this, NumeroSerie, Dedo);
                OnFingerTouch?.Invoke(this, NumeroSerie, Dedo);
                OnSampleQuality?.Invoke(this, NumeroSerie, Dedo, DPFP.Capture.CaptureFeedback.Good);
                OnFingerRemove?.Invoke(this, NumeroSerie, Dedo);
                EnrolledFingerMask = mascara | Bit;
                OnEnroll?.Invoke(this, Dedo, Template.DelDedo(persona, Dedo), ref Estado);
                if (Estado == EventHandlerStatus.Success) OnComplete?.Invoke(this, NumeroSerie, Dedo);
            }
            if (Estado == EventHandlerStatus.Failure) EnrolledFingerMask = Anterior;
        }

        public event OnEnrollHandler OnEnroll;
        public event OnDeleteHandler OnDelete;
        public event FingerHandler OnComplete;
        public event FingerHandler OnCancelEnroll;
        public event FingerHandler OnReaderConnect;
        public event FingerHandler OnReaderDisconnect;
        public event FingerHandler OnStartEnroll;
        public event FingerHandler OnFingerRemove;
        public event FingerHandler OnFingerTouch;
        public event OnSampleQualityHandler OnSampleQuality;
    }
}
