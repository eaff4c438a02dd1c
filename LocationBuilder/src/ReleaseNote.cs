using System;
using System.Collections.ObjectModel;
using System.Text;

using IPDect.CommonLibrary;

namespace LocationBuilder
{
	/// <summary>
	/// One release of the program: its version, date and changes. Changes are joined by '|', and
	/// each starts with BE: (bug fix), CE: (change) or AE: (addition).
	/// </summary>
	public class ReleaseNote
	{
		private StringBuilder changes = new StringBuilder();
		private DateTime date;
		private string version = string.Empty;

		public StringBuilder Changes
		{
			get { return changes; }
		}

		public DateTime Date
		{
			get { return date; }
			set { date = value; }
		}

		public string Version
		{
			get { return version; }
			set { version = value; }
		}

		/// <summary>
		/// The history as text, one line per '\n': a title first, then for each release a
		/// "Version" header and its changes. Without allVersions only the current version is
		/// listed.
		/// </summary>
		public static StringBuilder MakeReleaseNotes(Collection<ReleaseNote> notes, string currentVersion, bool allVersions)
		{
			StringBuilder text = new StringBuilder();

			text.Append(General.Format("Release notes of {0} {1}", General.AppTitle, currentVersion));
			foreach (ReleaseNote note in notes)
			{
				if (allVersions || note.Version == currentVersion)
				{
					text.Append(General.Format("\n\nVersion {0} ({1:yyyy-MM-dd})", note.Version, note.Date));
					foreach (string change in note.Changes.ToString().Split('|'))
					{
						text.Append("\n  ");
						text.Append(change.Replace("BE:", "Bug fix: ").Replace("CE:", "Change: ").Replace("AE:", "Addition: "));
					}
				}
			}
			return text;
		}
	}
}
