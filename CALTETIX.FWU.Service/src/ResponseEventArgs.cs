using System;
using System.IO;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Event arguments for a received response. Contains the
	/// response details and the stream the response was read from. 
	/// </summary>
	public class ResponseEventArgs : EventArgs
	{
		/// <summary>
		/// Response details.
		/// </summary>
		private object details;

		/// <summary>
		/// Response stream.
		/// </summary>
		private MemoryStream stream;

		/// <summary>
		/// Response details.
		/// </summary>
		public object Details
		{
			get 
			{
				return details;
			}
		}

		/// <summary>
		/// Response stream.
		/// </summary>
		public MemoryStream Stream
		{
			get 
			{
				return stream;
			}
		}

		/// <summary>
		/// Event arguments.
		/// </summary>
		/// <param name="details">Response details.</param>
		/// <param name="stream">Response stream.</param>
		public ResponseEventArgs(object details, MemoryStream stream)
		{
			// Serializer passes the GenericResponse here, typed as object, so handlers cast it.
			this.details = details;
			// This is the stream the response was parsed from, not a copy, positioned after the
			// parsed parts so handlers can read trailing data.
			this.stream = stream;
		}
	}
}
