using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// The class used for keeping track of a transmitted message and the timeout of its response.
	/// </summary>
	public class ProtocolMessage
	{
		/// <summary>
		/// Timeout timer.
		/// </summary>
		private System.Timers.Timer timeoutTimer; 

		/// <summary>
		/// Serialized message in a memory stream.
		/// </summary>
		private MemoryStream message;

		/// <summary>
		/// The DNR of the handset to which the message is sent or from which it was received.
		/// </summary>
		private string dnr = "";

		/// <summary>
		/// The serialized message.
		/// </summary>
		public MemoryStream Message
		{
			get 
			{
				return message;
			}
		}

		/// <summary>
		/// The DNR of the handset to which the message is sent or from which it was received.
		/// </summary>
		public string Dnr
		{
			get 
			{
				return dnr;
			}
		}

		/// <summary>
		/// Immutable string that identifies the destination.
		/// </summary>
		private string destinationIdentificator = "";

		/// <summary>
		/// Immutable string that identifies the destination.
		/// </summary>
		public string Destination
		{
			get 
			{
				return destinationIdentificator;
			}
		}

		/// <summary>
		/// The timeout period.
		/// </summary>
		private int timeoutPeriod = 130;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ProtocolMessage(string dnr, MemoryStream message, string destination, int timeoutPeriod, int maxRetries)
		{
			this.dnr = dnr;
			this.message = message;
			destinationIdentificator = destination;
			this.timeoutPeriod = timeoutPeriod;
			// The period is in seconds and the timer takes milliseconds, so 130 becomes 130000. A
			// period of zero or less makes the timer constructor throw.
			timeoutTimer = new System.Timers.Timer(timeoutPeriod * 1000);
			timeoutTimer.Elapsed += new ElapsedEventHandler(OnTimeout);	    // Add an event handler
			// Fires once per StartTimer instead of repeating.
			timeoutTimer.AutoReset = false;
		}

		#region Events

		/// <summary>
		/// Event definition for the event that is triggered when a sending fails and all attempts to resend 
		/// it have timed out.
		/// </summary>
		public event System.EventHandler timeoutOccured;

		#endregion

		/// <summary>
		/// Start the timer for timeout of this message's respose. This timer will
		/// be triggered timeoutPeriod seconds after it is started.
		/// </summary>
		public void StartTimer()
		{
			// Enabling a stopped timer starts a full new period.
			timeoutTimer.Enabled = true;
		}

		/// <summary>
		/// Stops the timer for timeout of this message's respose.
		/// </summary>
		public void StopTimer()
		{	
			timeoutTimer.Enabled = false;
		}

		/// <summary>
		/// Event handler for expiration of the timeout.
		/// </summary>
		private void OnTimeout(Object sender, ElapsedEventArgs e)
		{
			StopTimer();
			// Raised on a thread-pool thread with this message as sender and null arguments.
			timeoutOccured(this, null);
		}
	}
}
