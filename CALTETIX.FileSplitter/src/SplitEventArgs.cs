using System;

namespace CALTETIX.FileSplitter	//namespace CALTETIX.FileSplitter
{
    /// <summary>
    /// Represents a processed part file event arguments.
    /// </summary>
    public class SplitEventArgs : EventArgs
    {
        #region ** Properties **

		//Part file name
		private string _partName = String.Empty;
		public string PartName { get { return _partName; } }

        #endregion // ** Properties **

        #region ** Constructors **

		/// <summary>
		/// Only code in this assembly creates these; PartName holds whatever was passed, null
		/// included.
		/// </summary>
		internal SplitEventArgs(string partName)
		{
			_partName = partName;
		}

		#endregion // ** Constructors **
		
	}
}
