using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Specialized;

namespace CALTETIX.FileSplitter	//namespace CALTETIX.FileSplitter
{
	#region ** Enumerations **

	/// <summary>
	/// Represents a split mode.
	/// </summary>
	public enum SplitMode : byte
	{
		Normal = 0,
		Checked = 1
    }

	#endregion // ** Enumerations **


	#region ** Delegates **

	/// <summary>
	/// Represents the method that will handle the file part processed event.
	/// </summary>
	public delegate void SplitEventHandler(object sender, SplitEventArgs e);

	#endregion // ** Delegates **


	/// <summary>
	/// Splits or joins any file.
	/// </summary>
	public class SplitterCombiner
	{
		#region ** Constants **

		//Block size (512KB) [default]
		private const int BlockSize = 524288;

		//Direct conversion rate (2^10=1024) from MB.
		private const uint ConversionRate = 1048576;

		//Floppy capacity in byte
		private const uint FloppySize = 1457664; // = (1.39MB * 1024(1024)) = (1.39MB * 1048576)

		#endregion // ** Constants **


		#region ** Events **

		//File part processed event
		public event SplitEventHandler PartProcessed;

		#endregion // ** Events **


		#region ** Variables **

		//Compact file path to split from/ join into
		private string _file = string.Empty;
		public string CompactFile { get { return _file; } }

		//Parts path
		private string _path = string.Empty;
		public string PartsPath { get { return _path; } }

		//Parts files
		private string[] _files;
		
		//Size in bytes
		private uint _size;
		public double Size { get { return ((double)_size / ConversionRate); } }

		//Merge or split mode
		private SplitMode _mode;
		public SplitMode Mode { get { return _mode; } }

		#endregion // ** Variables **		


		#region ** Public Methods **

		/// <summary>
		/// Splits a compact file into parts with MD5 hashing, if specified.
		/// </summary>
		/// <param name="compactFile">Compact file to split</param>
		/// <param name="sizeLimit">Size limit in MB (where 1 floppy = 1.39MB)</param>
		/// <param name="outputPath">Output folder for file parts</param>
		/// <param name="splitMode">Split mode</param>
		/// <returns>Generated parts names.</returns>
		public string[] Split(string compactFile, double sizeLimit, string outputPath, SplitMode splitMode)
		{
			#region Check Parameters

			if (compactFile == null)	//"This method does not accept null."
				throw new ArgumentNullException("compactFile", "The compact file to split is not specified.");

			//Compact file full path
			this._file = compactFile;

			try	//Convert size from MB into bytes
			{
				this._size = (uint)Convert.ToUInt32(sizeLimit * ConversionRate);
			}
			catch (Exception exce)	//Sometimes an overflow exception is thrown
			{
				throw new ArgumentException("Specified split size is invalid.", "sizeLimit", exce);
			}

			if (outputPath == null)	//"This method does not accept null."
				throw new ArgumentNullException("outputPath", "The output folder for parts is not specified.");

			//Part files location
			this._path = outputPath;

			//Split mode
			this._mode = splitMode;

			#endregion // *** CHECK PARAMETERS ***

			//Return generated part files
			this.GenerateFiles();
			return this._files;
		}

		/// <summary>
		/// Splits a compact file into parts with MD5 hashing, if specified, using the default split mode.
		/// </summary>
		/// <param name="compactFile">Compact file to split</param>
		/// <param name="sizeLimit">Size limit in MB (where 1 floppy = 1.39MB)</param>
		/// <param name="outputPath">Output folder for file parts</param>
		/// <returns>Generated parts names.</returns>
		public string[] Split(string compactFile, double sizeLimit, string outputPath)
		{
			//Use normal split mode
			return this.Split(compactFile, sizeLimit, outputPath, SplitMode.Normal);
		}

		/// <summary>
		/// Splits a compact file into parts in the same file directory with the specified name.
		/// </summary>
		/// <param name="compactFile">Compact file to split</param>
		/// <param name="sizeLimit">Size limit in MB (where 1 floppy = 1.39MB)</param>
		/// <returns>Generated parts names.</returns>
		public string[] Split(string compactFile, double sizeLimit)
		{
			//Use normal mode, parts output in source file path
			return this.Split(compactFile, sizeLimit, Path.GetDirectoryName(compactFile), SplitMode.Normal);
		}

		/// <summary>
		/// Splits a compact file into parts in the specified files output file path with the specified name, using the default file size.
		/// </summary>
		/// <param name="compactFile">Compact file to split</param>
		/// <param name="outputPath">Output folder for file parts</param>
		/// <returns>Generated parts names.</returns>
		public string[] Split(string compactFile, string outputPath)
		{
			//Use normal mode and floppy as default size limit
			return this.Split(compactFile, (double)FloppySize / ConversionRate, outputPath, SplitMode.Normal);
		}

		/// <summary>
		/// Splits a compact file into with the specified file path and name, using the default file size.
		/// </summary>
		/// <param name="compactFile">Compact file to split</param>
		/// <returns>Generated parts names.</returns>
		public string[] Split(string compactFile)
		{
			//Use normal mode, parts output in source file path and floppy as default size limit
			return this.Split(compactFile, (double)FloppySize / ConversionRate, Path.GetDirectoryName(compactFile), SplitMode.Normal);
		}

		/// <summary>
		/// Merges part files into original compact file with MD5 veryfication, if specified.
		/// </summary>
		/// <param name="fileParts">Part files to merge</param>
		/// <param name="compactFile">Original compact file path with name</param>
		/// <param name="mergeMode">Merge mode</param>
		public void Merge(string[] fileParts, string compactFile, SplitMode mergeMode)
		{
			#region Check Parameters

			if (fileParts == null)	//"This method does not accept null."
				throw new ArgumentNullException("fileParts", "The file parts to combine are not specified.");

			if (fileParts.Length == 0)	//"This method does not accept empty.
				throw new ArgumentOutOfRangeException("fileParts", "No valid file parts to combine.");

			//Part files
			this._files = fileParts;

			if (compactFile == null)	//"This method does not accept null."
				throw new ArgumentNullException("compactFile", "The full path to the compact file is not specified.");

			//Compact file to merge into, full path
			this._file = compactFile;

			//Merge mode
			this._mode = mergeMode;

			#endregion // *** CHECK PARAMETERS ***

			//Compact files into original
			this.CompactFiles();
		}

		/// <summary>
		/// Merges all parts of any part file with MD5 veryfication, if exists.
		/// </summary>
		/// <param name="filePart">Any part file to merge</param>
		/// <param name="compactFile">Original compact file path with name</param>
		/// <param name="mergeMode">Merge mode</param>
		public void Merge (string filePart, string compactFile, SplitMode mergeMode)
		{
			#region Check Parameters

			if (filePart == null)	//"This method does not accept null."
				throw new ArgumentNullException("filePart", "Part to detect all parts from or the parts path is not specified.");

			string FilePartsPath = filePart;

			//Part file or path with part files
			if (Path.GetExtension(filePart) != String.Empty)
				FilePartsPath = Path.GetDirectoryName(filePart);

			#endregion // *** CHECK PARAMETERS ***

			#region Detect part files

			ArrayList AL = new ArrayList();		//To sort ascending
			
			foreach (string FilePart in Directory.GetFiles(FilePartsPath))
			{
				bool Valid = true;

				if (Path.GetFileNameWithoutExtension(FilePart) != Path.GetFileName(compactFile))
					Valid = false;

				try
				{
					Convert.ToUInt32(Path.GetExtension(FilePart).TrimStart('.'));
				}
				catch { Valid = false; }
				
				//Store valid file parts
				if (Valid)
					AL.Add(FilePart);
			}

			//Check for valid parts files
			if (AL.Count == 0)
				throw new ArgumentOutOfRangeException("filePart", "There are no valid file parts to combine.");

			//Sort ascending
			AL.Sort(new PartNumberComparer());

			#endregion

			#region Check for completeness

			//Report error
			uint OfcPn = 0;

			foreach (string FilePart in AL)
			{
				//Current ofc part number
				uint PrtN = Convert.ToUInt32(Path.GetExtension(FilePart).TrimStart('.'));

				if (OfcPn == (PrtN - 1))	//Sequence continues
					OfcPn = PrtN;
				else	//Part file missing, report error
					throw new SplitterCombinerException("Missing part number '" + (OfcPn + 1) + "'");
			}	//end foreach(2)

		#endregion

			//Compact files into original
			this.Merge((string[])AL.ToArray(typeof(string)),
				compactFile, mergeMode);
		}

		public void Merge(string filePart, string compactFile)
		{
			//Compact files into original using the normal merge mode.
			this.Merge(filePart, compactFile, SplitMode.Normal);
		}

		/// <summary>
		/// Evaluates if a file is a split archive.
		/// </summary>
		/// <param name="filePath">File to evaluate</param>
		/// <returns>Split of normal archive</returns>
		public static bool IsSplitArchive(string filePath)
		{
			//Regular expression to match three digits [000-999]
			Regex RXExt = new Regex(@"^\d{3}$");

			//Evaluate extension for a three digit number
			return RXExt.IsMatch(Path.GetExtension(filePath).TrimStart('.'));
		}

		#endregion // ** Public Methods **


		#region ** Private Methods **

		/// <summary>
		/// Notifies the listeners that a part was generated.
		/// </summary>
		/// <param name="partName">Generated part file name</param>
		private void FireProcessed(string partName)
		{
			if (this.PartProcessed != null)	//Notify listener that a file part was processed
			{
				SplitEventArgs e = new SplitEventArgs(partName);
				this.PartProcessed(this, e);
			}	//a file part was processed
		}

		private void GenerateFiles()
		{
			try	//to generate file parts
			{
				//Source file to split
				using (FileStream BaseFile = new FileStream(this._file, FileMode.Open))
				{
				//Current file part to generate
				FileStream CurrentFs = null;

				//Generated file parts
				StringCollection SC = new StringCollection();

				//Data handling
				try
				{
					ushort PartNo = 0;
					int ByteFromFile = 0;
					ulong PartSize = 0;
					string PartName, FullPathPart;

					//Generate file parts data
					while ((ByteFromFile = BaseFile.ReadByte()) > -1)
					{
						if ((PartNo == 0 && PartSize == 0) || (PartSize + 1) > this._size)
						{
							if (PartNo != 0 || PartSize != 0)
								CurrentFs.Close();

							//Generate new file part name
							PartName = Path.GetFileName(this._file) + "." + (PartNo + 1).ToString("000");
							FullPathPart = Path.Combine(this._path, PartName);

							CurrentFs = new FileStream(FullPathPart, FileMode.Create);	//Create new part

							SC.Add(FullPathPart);	//Save generated part

							FireProcessed(FullPathPart);

							PartSize = 0;	//Reset current part size
							PartNo++;	//Move to next part
						}	//Current part file > Size limit

						CurrentFs.WriteByte((byte)ByteFromFile);
						PartSize++;
					}	//for all bytes

					//Save parts in output array
					this._files = new string[SC.Count];
					SC.CopyTo(this._files, 0);
				}
				finally
				{
					if (CurrentFs != null)
						CurrentFs.Close();
				}

			#region Generate MD5 hash

				if (this._mode == SplitMode.Checked)
				{
					//Hashing service provider
					MD5CryptoServiceProvider MCSP = new MD5CryptoServiceProvider();

					//Reset base file cursor
					BaseFile.Position = 0;

					//MD5 full file name
					string MD5FullPath = Path.Combine(this._path, Path.GetFileName(this._file) + ".md5");
					FileStream Fs = new FileStream(MD5FullPath, FileMode.Create);
					
					try
					{
						//Update for each read
						byte[] Buffer = null;
						int ByteCount = SplitterCombiner.BlockSize;
						int BytesRead = -1;

						//Read from file in blocks
						while (BytesRead != 0)
						{
							//Protect initial value
							if (BytesRead != -1)
							{
								//Compute and write hash
								byte[] TextMD5 = MCSP.ComputeHash(Buffer);
								Fs.Write(TextMD5, 0, TextMD5.Length);
							}	//Protect first value

							//Read from source file
							if (BaseFile.Length - BaseFile.Position > SplitterCombiner.BlockSize)
								ByteCount = SplitterCombiner.BlockSize;
							else
								ByteCount = (int)(BaseFile.Length - BaseFile.Position);

							//Read from stream and store buffered data
							Buffer = new byte[ByteCount];
							BytesRead = BaseFile.Read(Buffer, 0, ByteCount);
						}	//read until 0
					}
					finally
					{
						if (Fs != null)
							Fs.Close();
					}
				}	//Only when CHECKED

			#endregion // ***	MD5 HASH ***
				}	//Source file to split
			}
			catch (Exception exce)
			{
				//Throw error via exception
				throw new SplitterCombinerException("Splitting failed.", exce,
					this._file, this._path, this._size, this._mode);
			}
		}

		private void CompactFiles()
		{
			try	//to merge/ join file parts
			{
				using (FileStream FsOut = new FileStream(this._file, FileMode.Create))
				{
					//Merge parts in given order
					for (int i = 0; i < this._files.Length; i++)
					{
						using (FileStream FsIn = new FileStream(this._files[i], FileMode.Open))	//Open part file
						{
							//Buffer byte size
							int ByteCount = SplitterCombiner.BlockSize;

							//Set to no data
							int BytesRead = -1;

							while (BytesRead != 0)
							{
							#region Read from one and write to other

								//Read ot limit
								if (FsIn.Length - FsIn.Position > SplitterCombiner.BlockSize)
									ByteCount = SplitterCombiner.BlockSize;
								else
									ByteCount = (int)(FsIn.Length - FsIn.Position);

								//Read buffer and store data
								byte[] Buffer = new byte[ByteCount];
								BytesRead = FsIn.Read(Buffer, 0, ByteCount);

								//Write buffer data
								FsOut.Write(Buffer, 0, ByteCount);

							#endregion

							}	//read until empty
							
							this.FireProcessed(this._files[i]);
						}	//Open file part
					}	//All file parts

				#region Validate generated compact file with hash

					//Proceed only when validation is needed
					if (this._files.Length > 0 && this._mode == SplitMode.Checked)
					{
						//Hashing service
						MD5CryptoServiceProvider MCSP = new MD5CryptoServiceProvider();

						//Reset cursor
						FsOut.Position = 0;

						//Hash file name
						string MD5FullPath = Path.Combine(Path.GetDirectoryName(this._files[this._files.Length - 1]),
							Path.GetFileName(this._file) + ".md5");

						using (FileStream MD5Fs = new FileStream(MD5FullPath, FileMode.Open))
						{
							//MD5 hash file size limit
							if (MD5Fs.Length > SplitterCombiner.ConversionRate)
								throw new SplitterCombinerException("The MD5 file is too big. " + SplitterCombiner.ConversionRate + "MB limit reached.");

							//Read MD5 file
							byte[] OrgByte = new byte[(int)MD5Fs.Length];

							//Load data from MD5 file, only as much as read
							MD5Fs.Read(OrgByte, 0, OrgByte.Length);

							//Generate new md5 of loaded compact file
							ArrayList AL = new ArrayList();

							//Update for each read
							byte[] Buffer = null;
							int ByteCount = SplitterCombiner.BlockSize;
							int BytesRead = -1;

							while (BytesRead != 0)
							{
								//Protect initial value
								if (BytesRead != -1)
								{
									//Compute and write hash
									byte[] TextMD5 = MCSP.ComputeHash(Buffer);
									AL.AddRange(TextMD5);
								}

								//Read from source file
								if (FsOut.Length - FsOut.Position > SplitterCombiner.BlockSize)
									ByteCount = SplitterCombiner.BlockSize;
								else
									ByteCount = (int)(FsOut.Length - FsOut.Position);

								Buffer = new byte[ByteCount];
								BytesRead = FsOut.Read(Buffer, 0, ByteCount);
							}	//read until empty

							//Set generated to compare setup
							byte[] GenByte = new byte[AL.Count];
							AL.CopyTo(GenByte);

							//Compare, report wrong parts/ file
							bool Corrupt = OrgByte.Length != GenByte.Length;

							for (int i = 0; !Corrupt && i < OrgByte.Length; i++)
							{
								if (OrgByte[i] != GenByte[i])	//Difference found
								{
									Corrupt = true;
									break;
								}
							}

							if (Corrupt)
								throw new SplitterCombinerException("The resulting compact file is corrupt.");
							/*
							 * Since it is not possible to find which part is wrong,
							 * because file parts were merged - read access denied for old files,
							 * and each of them does not contain complete dataset for md5 hash authentication!
							 */

						}	//Open stream
					}	//Validate with MD5 hash

				#endregion

				}	//Compact file to merge into
			}	//try {}
			catch (Exception exce)
			{
				//Throw error via exception
				throw new SplitterCombinerException("Merge failed.", exce,
					this._file, this._files, this._mode);
			}
		}	//private void CompactFiles()

		/// <summary>
		/// Orders part files by their numeric extension.
		/// </summary>
		private class PartNumberComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				uint X = Convert.ToUInt32(Path.GetExtension((string)x).TrimStart('.'));
				uint Y = Convert.ToUInt32(Path.GetExtension((string)y).TrimStart('.'));
				return X.CompareTo(Y);
			}
		}

		#endregion // ** Private Methods **

	}	//end public class SplitterCombiner
}	// end namespace CALTETIX.FileSplitter
