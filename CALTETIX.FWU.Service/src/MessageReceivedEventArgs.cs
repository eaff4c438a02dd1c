using System;
using System.IO;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Arguments for the messageReceived event that are returned to 
	/// the event handler.
	/// </summary>
	public class MessageReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// A message that was received.
		/// </summary>
		MemoryStream message;

		/// <summary>
		/// A message that was received.
		/// </summary>
		public MemoryStream Message
		{
			get 
			{
				return message;
			}
		}

		/// <summary>
		/// MessageReceivedEventStructure constructor.
		/// </summary>
		/// <param name="message">A message that was received from a client.</param>
		public MessageReceivedEventArgs(MemoryStream message)
		{
			// Only the reference is kept, so every reader of Message shares one stream and its
			// position.
			this.message = message;
		}
	}
}
