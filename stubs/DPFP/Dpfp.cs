// Plain stand-in for the fingerprint reader's SDK (namespaces DPFP, DPFP.Capture,
// DPFP.Processing, DPFP.Verification, DPFP.Gui, DPFP.Gui.Enrollment), a device library that no
// registry serves. It reads no real finger: while a capture runs, a small window offers the ten
// fingers, and choosing one delivers a sample of that finger. A template made from a finger holds
// its number, so it matches a sample of the same finger and no other, and keeps its bytes through
// Serialize and DeSerialize. The enrollment control enrolls or deletes the finger that is chosen.
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace DPFP
{
    /// <summary>Lo que leyó el lector: el dedo elegido, del 1 al 10.</summary>
    public class Sample
    {
        internal int Dedo;
    }

    public class FeatureSet
    {
        internal int Dedo;
    }

    public class Template
    {
        byte[] datos = new byte[0];

        /// <summary>La plantilla del dedo, como la guarda el programa.</summary>
        internal static Template DelDedo(int Dedo)
        {
            Template Plantilla = new Template();
            Plantilla.DeSerialize(Encoding.ASCII.GetBytes("Dedo " + Dedo));
            return Plantilla;
        }

        /// <summary>El dedo de la plantilla; 0 si no es de un dedo.</summary>
        internal int Dedo => Encoding.ASCII.GetString(datos).StartsWith("Dedo ") && int.TryParse(Encoding.ASCII.GetString(datos).Substring(5), out int Dedo) ? Dedo : 0;

        public void Serialize(ref byte[] data)
        {
            data = (byte[])datos.Clone();
        }

        public void DeSerialize(byte[] data)
        {
            datos = (byte[])(data ?? throw new ArgumentNullException(nameof(data))).Clone();
        }
    }

    /// <summary>Los nombres de los dedos, del 1 al 10.</summary>
    static class Dedos
    {
        public static readonly string[] Nombres = { "Pulgar derecho", "Índice derecho", "Medio derecho", "Anular derecho", "Meñique derecho",
            "Pulgar izquierdo", "Índice izquierdo", "Medio izquierdo", "Anular izquierdo", "Meñique izquierdo" };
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
    /// Mientras captura muestra la ventana del lector; elegir un dedo avisa que se tocó el
    /// lector, entrega la muestra de ese dedo y avisa que se retiró.
    /// </summary>
    public class Capture : IDisposable
    {
        const string NumeroSerie = "LECTOR-SIMULADO";
        Form Ventana;

        public EventHandler EventHandler { get; set; }
        public bool Capturando { get; private set; }

        public void StartCapture()
        {
            Capturando = true;
            if (Ventana != null) return;
            Ventana = new Form { Text = "Lector de huellas (simulado)", FormBorderStyle = FormBorderStyle.FixedToolWindow, TopMost = true,
                ShowInTaskbar = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, StartPosition = FormStartPosition.Manual,
                Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - 360, Screen.PrimaryScreen.WorkingArea.Bottom - 260) };
            FlowLayoutPanel Botones = new FlowLayoutPanel { AutoSize = true, Width = 340, Padding = new Padding(4) };
            for (int Dedo = 1; Dedo <= 10; Dedo++)
            {
                Button Boton = new Button { Text = Dedos.Nombres[Dedo - 1], Width = 160, Height = 30, Tag = Dedo };
                Boton.Click += (s, e) => Leer((int)((Button)s).Tag);
                Botones.Controls.Add(Boton);
            }
            Ventana.Controls.Add(Botones);
            Ventana.FormClosed += (s, e) => Ventana = null;
            Ventana.Show();
            EventHandler?.OnReaderConnect(this, NumeroSerie);
        }

        void Leer(int Dedo)
        {
            if (!Capturando || EventHandler == null) return;
            EventHandler.OnFingerTouch(this, NumeroSerie);
            EventHandler.OnComplete(this, NumeroSerie, new Sample { Dedo = Dedo });
            EventHandler.OnFingerGone(this, NumeroSerie);
        }

        public void StopCapture()
        {
            Capturando = false;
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
        /// <summary>Las características de la muestra: su dedo, con calidad buena.</summary>
        public void CreateFeatureSet(Sample Sample, DataPurpose Purpose, ref Capture.CaptureFeedback Feedback, ref FeatureSet Features)
        {
            Features = new FeatureSet { Dedo = Sample?.Dedo ?? 0 };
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

        /// <summary>Coincide la plantilla hecha con el mismo dedo de las características.</summary>
        public void Verify(FeatureSet Features, Template Template, ref Result Result)
        {
            Result.Verified = Features != null && Template != null && Features.Dedo > 0 && Template.Dedo == Features.Dedo;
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
    /// El panel de registro: un botón por dedo, marcado si está registrado. Elegir un dedo sin
    /// registrar lo registra con su plantilla (OnEnroll); elegir uno registrado lo quita
    /// (OnDelete). La máscara ya incluye el cambio cuando se avisa, y vuelve a su valor si quien
    /// atiende el aviso responde Failure.
    /// </summary>
    public class EnrollmentControl : UserControl
    {
        const string NumeroSerie = "LECTOR-SIMULADO";
        readonly CheckBox[] Botones = new CheckBox[10];
        int mascara;

        public EnrollmentControl()
        {
            FlowLayoutPanel Panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            Panel.Controls.Add(new Label { Text = "Elija el dedo que va a registrar o a quitar (lector simulado):", AutoSize = true });
            Panel.SetFlowBreak(Panel.Controls[0], true);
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
                OnEnroll?.Invoke(this, Dedo, Template.DelDedo(Dedo), ref Estado);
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
