/*
 * Holds three string settings behind plain get/set properties with no validation, and the debugger
 * attribute on each accessor makes the debugger step over it.
 */
namespace IPDect.DataLibrary {
	using System.Windows.Forms;

	using IPDect.CommonLibrary;

	public class DefaultXdsData {
		/// <summary>
		/// All three fields start empty rather than null, so callers can read Length without a null
		/// check until a setter assigns null.
		/// </summary>
		private string handsetSharingCloseSign = string.Empty;
		private string handsetSharingPrefix = string.Empty;
		private string threePartyConferenceDigit = string.Empty;

		public string HandsetSharingCloseSign
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return handsetSharingCloseSign;
			}

			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				handsetSharingCloseSign = value;
			}
		}

		public string HandsetSharingPrefix
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return handsetSharingPrefix;
			}

			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				handsetSharingPrefix = value;
			}
		}

		public string ThreePartyConferenceDigit
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return threePartyConferenceDigit;
			}

			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				threePartyConferenceDigit = value;
			}
		}
	}
}
