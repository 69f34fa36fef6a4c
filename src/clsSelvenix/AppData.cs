using DPFP;

namespace PelviVan.clsSelvenix
{
    
    public class AppData
	{
		public const int MaxFingers = 10; // Max number of different fingers a user can enroll.

		/// <summary>
		/// Update throws if no handler is attached, because OnChange starts as null.
		/// </summary>
		public event OnChangeHandler OnChange = null;
		public void Update()
		{
			OnChange();
		}
		/// <summary>
		/// One bit per finger, up to MaxFingers bits.
		/// </summary>
		public int EnrolledFingersMask = 0; // Bitmask contains enrolled fingerprints.
		public int MaxEnrollFingerCount = MaxFingers; // Default value is max finger count.
		public bool IsEventHandlerSucceeds = true;
		public bool IsFeatureSetMatched = false;
		public int FalseAcceptRate = 0;
		/// <summary>
		/// Indexed by finger, so its size must match MaxFingers.
		/// </summary>
		public Template[] Templates = new Template[MaxFingers];
	}
}
