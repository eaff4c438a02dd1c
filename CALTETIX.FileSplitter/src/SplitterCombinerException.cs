/*
 * Carries the context of a failed split or merge so callers can see which operation failed and on
 * what. SplitterCombiner uses the six-argument constructor for split failures and the
 * five-argument constructor for merge failures; the shorter constructors leave every context
 * property at its default.
 */
using System;

namespace CALTETIX.FileSplitter	//namespace CALTETIX.FileSplitter
{
    /// <summary>
    /// The exception thrown when the splitting or the merging operations fail.
    /// </summary>
    public class SplitterCombinerException : ApplicationException
    {
        #region ** Properties **

        //Parameters
        private string[] _files;
        /// <summary>
        /// Stays null unless the merge constructor set it.
        /// </summary>
        public string[] PartFiles { get { return _files; } }

        private string _file = string.Empty;
        public string CompactFile { get { return _file; } }

        private string _path = string.Empty;
        public string PartsPath { get { return _path; } }

        /// <summary>
        /// Byte count widened from the splitter's uint limit, not the megabyte value its Size
        /// property returns.
        /// </summary>
        private long _size;
        public long Size { get { return _size; } }  //Size in bytes

        private SplitMode _mode;
        public SplitMode Mode { get { return _mode; } }

        #endregion // ** Properties **

        #region ** Constructors **

        public SplitterCombinerException()
        {
		}
        public SplitterCombinerException(string message) : base(message)
        {
		}
        public SplitterCombinerException(string message, Exception e) : base(message, e)
        {
		}

		public SplitterCombinerException(string message, Exception e, string file, string path, long size, SplitMode mode) : base(message, e)
        {
            this._file = file;
            this._path = path;
            this._size = size;
            this._mode = mode;
        }
        
        /// <summary>
        /// Merge failures leave PartsPath empty and Size zero.
        /// </summary>
        public SplitterCombinerException(string message, Exception e, string file, string[] files, SplitMode mode) : base(message, e)
        {
            this._file = file;
            this._files = files;
            this._mode = mode;
        }

		#endregion // ** Constructors **

	}
}
