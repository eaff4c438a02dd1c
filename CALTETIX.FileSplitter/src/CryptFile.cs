using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace CALTETIX.FileSplitter	//namespace CALTETIX.FileSplitter
{
	/// <summary>
	/// Encrypts and decrypts files with a built-in DES key and IV.
	/// </summary>
	public class CryptFile
	{
		//Key (56-bits in Binary => 7-bytes in Decimal) [default]
		//Exported using BitConverter.ToUInt64(DES_KEY)
		private const ulong DES_KEY = 9418786562512717469;

		//Initialization Vector (64-bits in Binary => 8-bytes in Decimal) [default]
		//Exported using BitConverter.ToUInt64(DES_IV)
		private const ulong DES_IV = 4483739417305336868;
		
		//Encryption file extension
		private static string encryptFileExtension = ".enc"; 
		public static string EncryptFileExtension { get { return CryptFile.encryptFileExtension; } }

		#region ** Public Methods **

		/// <summary>
		/// Encrypt a file with the default DES key and IV.
		/// </summary>
		/// <param name="fileToEncrypt">File to encrypt</param>
		/// <param name="fileEncrypted">File after encryption</param>
		public static void EncryptFile(string fileToEncrypt, string fileEncrypted)
		{
			// Null or empty paths are ignored silently: no exception is thrown and no file is
			// written.
			if (fileToEncrypt != null && fileToEncrypt.Length > 0 &&
				fileEncrypted != null && fileEncrypted.Length > 0)
			{
				// GetBytes on a ulong yields the 8 bytes DES needs for both key and IV, so
				// DecryptFile must build them the same way.
				CryptFile.EncryptFileData(fileToEncrypt, fileEncrypted, BitConverter.GetBytes(DES_KEY), BitConverter.GetBytes(DES_IV));
			}
		}

		/// <summary>
		/// Decrypt a file with the default DES key and IV.
		/// </summary>
		/// <param name="fileToDecrypt">File to decrypt</param>
		/// <param name="fileDecrypted">File after decryption</param>
		public static void DecryptFile(string fileToDecrypt, string fileDecrypted)
		{
			if (fileToDecrypt != null && fileToDecrypt.Length > 0 &&
				fileDecrypted != null && fileDecrypted.Length > 0)
			{
				CryptFile.DecryptFileData(fileToDecrypt, fileDecrypted, BitConverter.GetBytes(DES_KEY), BitConverter.GetBytes(DES_IV));
			}
		}

		#endregion // ** Public Methods **


		#region ** Private Methods **

		private static void EncryptFileData(string inFileName, string outFileName, byte[] desKey, byte[] desIV)
		{
			// Any failure, including opening either file, surfaces as one
			// SplitterCombinerException with the cause as inner exception.
			try
			{
				FileStream input = new FileStream(inFileName, FileMode.Open, FileAccess.Read);
				FileStream output = new FileStream(outFileName, FileMode.OpenOrCreate, FileAccess.Write);
				// OpenOrCreate keeps old contents, so truncate first or a shorter result would
				// leave stale trailing bytes.
				output.SetLength(0);

				byte [] inBytes = new byte[100];
				long bytesRead = 0;
				long fileLength =input.Length;
				int bytesInCurrentRead;

				DES des = new DESCryptoServiceProvider();
				CryptoStream encryptStream = new CryptoStream(output, des.CreateEncryptor(desKey, desIV), CryptoStreamMode.Write);
				
				while (bytesRead < fileLength)
				{
					// Read may return fewer than 100 bytes, so only the count actually read is
					// written and added.
					bytesInCurrentRead = input.Read(inBytes, 0, inBytes.Length);
					encryptStream.Write(inBytes, 0, bytesInCurrentRead);
					bytesRead += bytesInCurrentRead;
				}

				// Closing the CryptoStream writes the final padded block; with default PKCS7
				// padding a 100-byte file becomes 104 bytes, and a 96-byte one also 104.
				encryptStream.Close();
				output.Close();
				input.Close();
			}
			catch (Exception ex)
			{
				//Throw single exception for file encryption
				throw new SplitterCombinerException("File encryption failed.", ex);
			}
		}

		private static void DecryptFileData(string inFileName, string outFileName, byte[] desKey, byte[] desIV)
		{
			try
			{
				FileStream input = new FileStream(inFileName, FileMode.Open, FileAccess.Read);
				FileStream output = new FileStream(outFileName, FileMode.OpenOrCreate, FileAccess.Write);
				output.SetLength(0);

				byte [] inBytes = new byte[100];
				long bytesRead = 0;
				long fileLength =input.Length;
				int bytesInCurrentRead;

				DES des = new DESCryptoServiceProvider();
				CryptoStream encryptStream = new CryptoStream(output, des.CreateDecryptor(desKey, desIV), CryptoStreamMode.Write);
				
				while (bytesRead < fileLength)
				{
					bytesInCurrentRead = input.Read(inBytes, 0, inBytes.Length);
					encryptStream.Write(inBytes, 0, bytesInCurrentRead);
					bytesRead += bytesInCurrentRead;
				}

				// Padding is checked and stripped here, so a wrong key or corrupted input
				// typically fails at this close.
				encryptStream.Close();
				output.Close();
				input.Close();
			}
			catch (Exception ex)
			{
				//Throw single exception for file decryption
				throw new SplitterCombinerException("File decryption failed.", ex);
			}
		}

		#endregion // ** Private Methods **

	}
}
