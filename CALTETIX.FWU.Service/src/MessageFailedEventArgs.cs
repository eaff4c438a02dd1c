using System;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Event arguments to the MessageFailed event.
	/// </summary>
	public class MessageFailedEventArgs : EventArgs
	{
		/// <summary>
		/// The DNR of the device that caused the failure.
		/// </summary>
		private string dnr;

		/// <summary>
		/// The DNR of the device that caused the failure.
		/// </summary>
		public string Dnr
		{
			get 
			{ 
				return dnr;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dnr">The DNR of the device that caused the failure.</param>
		public MessageFailedEventArgs(string dnr)
		{
			// Stored as given without a check, so Dnr can be null or empty.
			this.dnr = dnr;
		}
	}
}
