using System;
using IPDect.CommonLibrary;
using Diag=IPDect.CommonLibrary.Diag;

namespace IPDect.DataLibrary {
	/// <summary>
	/// Common helpers for the configuration file classes.
	/// </summary>
	public class FileHelper {
		#region Constants
		/// <summary>
		/// Zero-based indexes for the parts of a split line, from the first part at 0 up to the
		/// seventh at 6.
		/// </summary>
		internal const int Par1= 0;
		internal const int Par2= 1;
		internal const int Par3= 2;
		internal const int Par4= 3;
		internal const int Par5= 4;
		internal const int Par6= 5;
		internal const int Par7= 6;
		/// <summary>
		/// Minimum width of a section header before the comment
		/// </summary>
		private const int SectionDataSize= 45;
		#endregion
		#region Constructors
		[System.Diagnostics.DebuggerStepThrough]
		internal FileHelper() {
		}
		#endregion
		#region FormatSection
		/// <summary>
		/// Format a section header without comment
		/// </summary>
		/// <param name="section">Section name</param>
		/// <returns>Formatted section header</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static string FormatSection(string section) {
			return FormatSection(section, string.Empty);
		}
		/// <summary>
		/// Format a section header, padded and followed by an optional comment
		/// </summary>
		/// <param name="section">Section name</param>
		/// <param name="comment">Comment to append</param>
		/// <returns>Formatted section header</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static string FormatSection(string section, string comment) {
			Diag.TraceProgramFlow();
			if(!string.IsNullOrEmpty(section)) {
				int width= section.Length;
				// Names shorter than the minimum are padded to 45 characters so the comments line
				// up; longer names get one extra column so a space always separates the name from
				// the comment.
				if(width < SectionDataSize) {
					width= SectionDataSize;
				} else {
					width++;
				}
				// The width is never below the length here, so Substring only trims the padding
				// back to the chosen width.
				section= section.PadRight(width, ' ').Substring(0, width);
				if(!string.IsNullOrEmpty(comment)) {
					section= General.Format("{0}; {1}", section, comment);
				}
				return section;
			}
			// A null or empty section name cannot form a header and is rejected.
			throw new ArgumentNullException("section");
		}
		#endregion
	}
}
