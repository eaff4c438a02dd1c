using System.Windows.Forms;
using LegacyDAP;


namespace DapSyncTree
{
	/// <summary>
	/// Class model for a Dap-unit to be shown on screen.
	/// </summary>
	public class Dap : MDAP
	{
		#region Private Data
		/// <summary>
		/// Empty string rather than null from construction on, so callers can read Mac without a
		/// null check.
		/// </summary>
		string mac;
		/// <summary>
		/// Picture-relative coordinates are kept apart from the integer screen coordinates below;
		/// neither is derived from the other here.
		/// </summary>
		float relativePositionX;
		float relativePositionY;
		/// <summary>
		/// Screen positions are whole pixels and must be set by the caller whenever the view
		/// changes.
		/// </summary>
		int screenPositionX;
		int screenPositionY;
		#endregion Private Data


		#region Public Methods


		/// <summary>
		/// Constructor
		/// </summary>
		public Dap()
		{			
			mac = string.Empty;
		}

	                

		#endregion Public Methods



		#region Public Properties

		/// <summary>
		/// MAC of the DAP
		/// </summary>
		public string Mac
		{
			get
			{
				return mac;
			}
			set
			{
				mac = value;
			}
		}

		/// <summary>
		/// X-position in the picture
		/// </summary>		
		public float RelativePositionX
		{
			get
			{
				return relativePositionX;
			}
			set
			{
				relativePositionX = value;
			}
		}

		/// <summary>
		/// Y-position in the picture
		/// </summary>		
		public float RelativePositionY
		{
			get
			{
				return relativePositionY;
			}
			set
			{
				relativePositionY = value;
			}
		}

		/// <summary>
		/// X-position on screen
		/// </summary>
		public int ScreenPositionX
		{
			get
			{
				return screenPositionX;
			}
			set
			{
				screenPositionX = value;
			}
		}

		/// <summary>
		/// Y-position on screen
		/// </summary>
		public int ScreenPositionY
		{
			get
			{
				return screenPositionY;
			}
			set
			{
				screenPositionY = value;
			}
		}

		#endregion Public Properties
	}
}
