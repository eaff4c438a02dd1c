/*
 * Writes the known configuration files from the data directory into one zip archive at the given
 * path. It holds the lock on the Data type while doing so, which makes AddHandset's checkbox build
 * and any other holder of that lock wait. Files whose names are not in the list are left out.
 */
using System;


namespace FENVAVEL
{
	/// <summary>
	/// Copies files into and out from zip-file
	/// </summary>
	public class Backup
	{
		private Backup()
		{
		}

		public static void Create(string fileName)
		{
			lock(typeof(Data))
			{
				String[] files = System.IO.Directory.GetFiles(Data.Instance().GetDataDir());

				using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(System.IO.File.Create(fileName)))
				{
					// Level 9 is the strongest compression, and turning Zip64 off keeps the
					// archive in the classic zip format.
					s.SetLevel(9);
					s.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Off;

					ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();

					foreach (string file in files)
					{
						switch (System.IO.Path.GetFileName(file))
						{
							case "bo_adm.txt":
							case "FENVAVELData.xml":
							case "customer.xml":
							case "dapcfg.txt":
							case "dhcpsrv.ini":
							case "ds.txt":
							case "FWUSettings.config":
							case "FWU.Service.exe.config":
							case "rpnadm.txt":
							case "settings.xml":
							case "sm.xml":
							case "3CTftpSvc.ini":
							case "web.config":
							{
								using (System.IO.FileStream fs = System.IO.File.OpenRead(file))
								{
									byte[] buffer = new byte[fs.Length - 1 > 0 ? fs.Length : 0];
									ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(System.IO.Path.GetFileName(file));

									fs.Read(buffer, 0, buffer.Length);
									entry.DateTime = System.IO.File.GetLastWriteTime(file);

									if (fs.Length == 0)
									{
										entry.Size = 0;
									}
									// The CRC is computed over the buffer and set on the entry
									// before PutNextEntry writes the entry header.
									crc32.Reset();
									crc32.Update(buffer);
									entry.Crc = crc32.Value;

									s.PutNextEntry(entry);
									s.Write(buffer, 0, buffer.Length);
								}
								break;
							}
						}
					}
					s.Finish();
					s.Close();
				}
			}
		}
	}
}
