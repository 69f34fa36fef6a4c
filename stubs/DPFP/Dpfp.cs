// Plain stand-in for the fingerprint reader's SDK (namespaces DPFP, DPFP.Capture,
// DPFP.Processing, DPFP.Verification, DPFP.Gui, DPFP.Gui.Enrollment), a device library that no
// registry serves. No reader is attached here: a capture raises no sample, so nothing is ever
// enrolled or verified. Templates keep their bytes, so stored fingerprints load and save as-is.
using System;
using System.Windows.Forms;

namespace DPFP
{
    public class Sample
    {
    }

    public class FeatureSet
    {
    }

    public class Template
    {
        byte[] datos = new byte[0];

        public void Serialize(ref byte[] data)
        {
            data = (byte[])datos.Clone();
        }

        public void DeSerialize(byte[] data)
        {
            datos = (byte[])(data ?? throw new ArgumentNullException(nameof(data))).Clone();
        }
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

    /// <summary>With no reader attached, starting a capture raises no event.</summary>
    public class Capture : IDisposable
    {
        public EventHandler EventHandler { get; set; }
        public bool Capturando { get; private set; }

        public void StartCapture() { Capturando = true; }
        public void StopCapture() { Capturando = false; }
        public void Dispose() { Capturando = false; }
    }
}

namespace DPFP.Processing
{
    public enum DataPurpose { Unknown, Enrollment, Verification }

    public class FeatureExtraction
    {
        /// <summary>A sample never comes from a reader here, so there are no features to extract.</summary>
        public void CreateFeatureSet(Sample Sample, DataPurpose Purpose, ref Capture.CaptureFeedback Feedback, ref FeatureSet Features)
        {
            Feedback = Capture.CaptureFeedback.None;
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

        /// <summary>Without a reader no feature set holds a finger, so none matches.</summary>
        public void Verify(FeatureSet Features, Template Template, ref Result Result)
        {
            Result.Verified = false;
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

    /// <summary>The enrollment panel: with no reader it only says so.</summary>
    public class EnrollmentControl : UserControl
    {
        public EnrollmentControl()
        {
            Controls.Add(new Label { Text = "No hay lector de huellas conectado.", Dock = DockStyle.Fill });
        }

        public int EnrolledFingerMask { get; set; }
        public int MaxEnrollFingerCount { get; set; } = 10;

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
