namespace FENVAVEL {
    using System;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Collections;
    using System.Diagnostics;
    using System.Configuration;
    using System.Text.RegularExpressions;
    using System.Collections.Generic;

    using Microsoft.Win32;
    using ICSharpCode.SharpZipLib.Zip;
    using ICSharpCode.SharpZipLib.Checksum;

    using CALTETIX.FileSplitter;

    /// <summary>
    /// Collects diagnostic files and stores them in a single archive file
    /// </summary>
    public class Archivator
    {
        /// <summary>
        /// File extension with configurations
        /// </summary>
        private const string ConfigFiles        = "*.config";

        /// <summary>
        /// Folder from install blob
        /// </summary>
        private const string DmlsFolder         = "DECT Messaging and Location Service";

        /// <summary>
        /// File contains event log information
        /// </summary>
        private const string EventLogFile       = "Events.txt";

        /// <summary>
        /// File extension with initialisation files
        /// </summary>
        private const string IniFiles           = "*.ini";

        /// <summary>
        /// Registry key contains diagnostic information
        /// </summary>
        private const string RegDiagKey         = "SOFTWARE\\Zentevik\\Common\\Diag@Net";

        /// <summary>
        /// Registry value for paying to diagnostics folder
        /// </summary>
        private const string RegDiagPathValue   = "DiagDir";
        
        /// <summary>
        /// Registry key contains installation information
        /// </summary>
        private const string RegFwuDataDir      = "SOFTWARE\\Zentevik\\DECT FWU Service";
        
        /// <summary>
        /// File contains registry keys information
        /// </summary>
        private const string RegKeyFile         = "Regkeys.txt";

        /// <summary>
        /// Registry value to identify subscription module is installed on server
        /// </summary>
        private const string RegMultiBand       = "MultiBand";

        /// <summary>
        /// File contains version information
        /// </summary>
        private const string VersionFile        = "Versions.txt";
        
        /// <summary>
        /// Used to stop, save and restart the debug trace capturing
        /// </summary>
        PerformanceDebugTrace debugTrace;
        
        /// <summary>
        /// Used to dispose any exceptions to trace files
        /// </summary>
        private Diag diag;
        
        /// <summary>
        /// Folder path to diagnostics files
        /// </summary>
        private string diagFolder;
        
        /// <summary>
        /// Folder path to FWU diagnostics folder
        /// </summary>
        private string fwuDiagFolder;
        
        /// <summary>
        /// Folder path where configuration files are located
        /// </summary>
        private string programFolder;
        
        /// <summary>
        /// Only files with one of these extensions get a version line. The comparison ignores case.
        /// </summary>
        private string[] executableExtensions               = new string[] { ".exe", ".dll", ".ocx" };
        
        /// <summary>
        /// Archivator constructor
        /// </summary>
        public Archivator()
        {
            this.diag = Global.GetDiag();
            this.debugTrace = PerformanceDebugTrace.Instance();
            
            // read paths and folders from registry
            this.programFolder = Data.Instance().GetIniFilesDir();
            // When the Diag@Net registry key is absent this is empty. Both folders then become the
            // bare relative names "DAP Controller" and "FWU Manager".
            string pathToDiagFiles = GetPathToDiagFiles();
            
            this.diagFolder = Path.Combine(pathToDiagFiles, "DAP Controller");
            this.fwuDiagFolder = Path.Combine(pathToDiagFiles, "FWU Manager");
        }
        
        /// <summary>
        /// Add all files within directory and its subdirectories for archiving procedure;
        /// bin, pdf, wav and zip files are excluded because they are not any relevant
        /// for tracing purpose.
        /// </summary>
        /// <param name="filesList">Contains all relevant files found in <paramref name="directoryPath"/></param>
        /// <param name="directoryPath">Absolute path to the searched folder</param>
        public void AddDirFilesToList(ArrayList filesList, string directoryPath)
        {
            // Both listings throw when directoryPath does not exist. Only optional folders are
            // checked for existence by the caller.
            string[] directories = Directory.GetDirectories(directoryPath);
            string[] files = Directory.GetFiles(directoryPath);
            
            // Files whose names match either pattern are skipped before the extension check. This
            // pattern matches names such as "archive_1.zip" in any case.
            Regex fwuFilesPattern = new Regex("^archive_.*\\.zip$", RegexOptions.IgnoreCase);
            // This pattern matches "f" followed by seven word characters, a dot and three digits,
            // for example "f1234567.001".
            Regex visFilesPattern = new Regex(@"^f\w{7}\.\d{3}$", RegexOptions.IgnoreCase);
            
            foreach (string file in files)
            {
                if (!fwuFilesPattern.IsMatch(Path.GetFileName(file)) && !visFilesPattern.IsMatch(Path.GetFileName(file)))
                {
                    switch (Path.GetExtension(file).ToLower())
                    {
                        case ".bin":
                        case ".pdf":
                        case ".wav":
                        case ".zip":
                        {
                            // do not archive these files
                        } break;
                        
                         // A .dwl file is kept only when its name equals the configured download
                         // file, ignoring case. Any other .dwl file is dropped.
                         case ".dwl":
                        {
                            if (Path.GetFileName(file).Equals(
                                Data.Instance().GetDownloadFile(), StringComparison.InvariantCultureIgnoreCase) 
                                == true)
                            {
                                filesList.Add(file);
                            }
                        } break;
                        
                        default:
                        {
                            filesList.Add(file);
                        } break;
                    }
                }
            }
                                
            // Recursion comes after this level's files, so a folder's files precede those of its
            // subfolders. Depth is unbounded.
            foreach (string subdir in directories)
            {
                AddDirFilesToList(filesList, subdir);
            }
        }
        
        /// <summary>
        /// Search for directory level by level and add all found files which fit to search pattern
        /// <paramref name="searchPattern"/> to filesList
        /// </summary>
        /// <param name="filesList">Contains all relevant files found in <paramref name="directoryPath"/></param>
        /// <param name="directoryPath">Absolute path to the searched folder</param>
        /// <param name="searchPattern">Search pattern used to filter wanted files</param>
        public void AddDirFilesToList(ArrayList filesList, string directoryPath, string searchPattern)
        {
            // The search pattern applies to the whole tree. With a three-letter extension such as
            // "*.ini", Directory.GetFiles also matches longer extensions that start with it.
            string[] files = Directory.GetFiles(directoryPath, searchPattern, SearchOption.AllDirectories);
            if (files != null)
            {
                filesList.AddRange(files);
            }
        }
        
        /// <summary>
        /// Functions collects all diagnostics files including event log informations and archives them to single archiving file.
        /// </summary>
        /// <param name="archivePath">Filepath where all collected files will be stored</param>
        public void ArchiveFiles(string archivePath)
        {
            // The trace is restarted at the end only if it was running before archiving.
            bool wasStarted = debugTrace.IsRunning();
            if ( wasStarted )
            {
                // Stop capturing debug traces
                debugTrace.Stop();
                // This polls every 500 ms with no upper bound until capture has stopped. Saving
                // must come after the stop so the trace files are complete.
                do
                {
                    Thread.Sleep(500);
                } while (debugTrace.IsRunning());

                debugTrace.SaveTraceFiles();
            }

            // Rename old trace files
            debugTrace.RenameTraceFiles();
            
            // write versions of executable files to file
            DumpVersionInformation();
            
            // write registry values to file
            DumpRegKeysInformation();
            
            // write events log information to file
            DumpEventLogInformation(Global.FenvavelEvenetLogName);
            
            // collected DAP Controller files
            ArrayList archiveFiles = new ArrayList();
            // This runs after the three dump methods, which write Versions.txt, Regkeys.txt and
            // Events.txt into the data directory, so those files are picked up here. The list is
            // not deduplicated.
            AddDirFilesToList(archiveFiles, Data.Instance().GetDataDir());
            if (Directory.Exists(this.diagFolder))
            {
                AddDirFilesToList(archiveFiles, this.diagFolder);
            }
            AddDirFilesToList(archiveFiles, Data.Instance().GetIniFilesDir(), IniFiles);
            AddDirFilesToList(archiveFiles, Data.Instance().GetIniFilesDir(), ConfigFiles);
            AddDirFilesToList(archiveFiles, AppDomain.CurrentDomain.BaseDirectory, ConfigFiles);
            
            // collected visibility files
            string pathToDmlsData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), 
                DmlsFolder);
            // The visibility folder is optional. Its config files are searched recursively, and
            // its Data subfolder is collected in full.
            if (Directory.Exists(pathToDmlsData))
            {
                AddDirFilesToList(archiveFiles, pathToDmlsData, ConfigFiles);
            
                pathToDmlsData = Path.Combine(pathToDmlsData, "Data");
                if (Directory.Exists(pathToDmlsData))
                {
                    AddDirFilesToList(archiveFiles, pathToDmlsData);
                }
            }
            
            // collected dap controller log file
            string logFile = Path.Combine(Path.GetTempPath(),"DAPController.log");
            if (File.Exists(logFile))
            {
                archiveFiles.Add(logFile);
            }
            
            // collect files from FWU Manager
            if (Directory.Exists(this.fwuDiagFolder))
            {
                AddDirFilesToList(archiveFiles, fwuDiagFolder);
            }
            
            // include dapcfg.txt from tftpdroot folder on the system drive (on Mono, where the system
            // directory is empty, the root of the file system)
            string rootDrive = Directory.GetDirectoryRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar);
            string TFTP_ROOT = Path.Combine("tftpdroot", "dapcfg.txt");
            string tftpdroot = Path.Combine(rootDrive, TFTP_ROOT);
            if (File.Exists(tftpdroot))
            {
                archiveFiles.Add(tftpdroot);
            }
            
            // include dapcfg.txt file in tftp folder in the case of backup tftp files are located
            // somewhere else as usually
            string tftpFolder = GetPathToTftpFolder();
            // The folder is skipped when it equals the data directory, which is already collected,
            // or the tftpdroot folder, whose dapcfg.txt is already added. The comparisons are
            // plain string comparisons ignoring case.
            if (!tftpFolder.Equals(Data.Instance().GetDataDir(), StringComparison.InvariantCultureIgnoreCase) 
                && !tftpFolder.Equals(Path.GetDirectoryName(tftpdroot), StringComparison.InvariantCultureIgnoreCase))
            {
                string dapcfgtxt = Path.Combine(tftpFolder, "dapcfg.txt");
                if (File.Exists(dapcfgtxt))
                {
                    archiveFiles.Add(dapcfgtxt);
                }
            }

            // create the archive file
            CreateArchiveFromFileList(archiveFiles, archivePath);
            
            if (wasStarted)
            {
                // start monitoring once again
                DectSystem dectSystem = DectSystemCollection.Instance().GetDectSystem(1);
                // Tracing restarts on DECT system 1. The loop waits up to 11 times 500 ms, about
                // 5.5 s, for a response and then continues either way.
                if (debugTrace.Start(dectSystem.GetIPEndPoint(), Data.Instance().GetDAPMulticastEndPoint()) == true)
                {
                    int count = 0;
                    do
                    {
                        Thread.Sleep(500);
                        if (debugTrace.IsResponseReceived())
                        {
                            break;
                        }
                    } while (count++ < 10);
                }
            }
        }
        
        /// <summary>
        /// Handles the archiving procedure for a specified list of files.
        /// </summary>
        /// <param name="filesList">List of all files which should be contained in archiving file</param>
        /// <param name="strTargetFileName">Full path to new archiving file</param>
        public void CreateArchiveFromFileList(ArrayList filesList, string strTargetFileName)
        {
            try
            {
                // With Zip64 off, entries and archives are limited to the classic zip size limits.
                // Level 6 is a middle compression level.
                ZipOutputStream zipstream = new ZipOutputStream(File.Create(strTargetFileName));
                zipstream.UseZip64 = UseZip64.Off;
                zipstream.SetLevel(6); 
                
                Crc32 crc = new Crc32();
                FileStream fs;
                byte[] buffer;
                ZipEntry entry;
                
                foreach (string strFileName in filesList)
                {
                    try
                    {
                        // FileShare.ReadWrite lets files that services still hold open for writing
                        // be read.
                        fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        // The whole file is loaded into memory, and the buffer is sized to the
                        // current length.
                        buffer = new byte[fs.Length > 0 ? fs.Length : 0];
                        fs.Read(buffer, 0, buffer.Length);
                        
                        // CleanName drops the drive and leading separator and uses forward
                        // slashes. For example, "C:\Data\a.txt" becomes "Data/a.txt".
                        entry = new ZipEntry(ZipEntry.CleanName(strFileName));
                        // The entry time is the time of archiving, not the file's modification
                        // time.
                        entry.DateTime = DateTime.Now;
                        if (fs.Length == 0)
                        {
                            entry.Size = 0;
                        }
                        fs.Close();
                        
                        // The CRC is set before PutNextEntry, so the entry header carries it.
                        crc.Reset();
                        crc.Update(buffer);
                        entry.Crc  = crc.Value;
                        zipstream.PutNextEntry(entry);                      
                        
                        zipstream.Write(buffer, 0, buffer.Length);
                    }
                    catch (Exception exp)
                    {
                        // A file that fails is logged and skipped, and the remaining files are
                        // still archived.
                        diag.Exception(exp);
                    }		
                }
                
                zipstream.Finish();
                zipstream.Close();
            }
            catch (Exception e)
            {
                // Failures are only logged, and the caller gets no exception. The target file may
                // then be missing or incomplete.
                diag.Exception(e);
            }
        }

        /// <summary>
        /// Dumps the event log to a specified file.
        /// </summary>
        /// <param name="ourEventLog">Name of our own event log, could be null or empty if not used</param>
        private void DumpEventLogInformation(string ourEventLog)
        {
            try
            {
                string pathToDataFile = Path.Combine(Data.Instance().GetDataDir(), EventLogFile);
                
                using (StreamWriter sw = new StreamWriter(pathToDataFile))
                {
                    // Only Application entries whose source contains one of the listed names,
                    // ignoring case, are written. The first matching name, padded to 10
                    // characters, prefixes the line.
                    EventLog elApp = new EventLog("Application");
                    sw.WriteLine(General.Format("Started: {0}", DateTime.Now.ToLongTimeString()));
                    sw.WriteLine(string.Empty);
                    sw.WriteLine("Application Events:");
                    if (elApp.Entries.Count > 0)
                    {
                        string[] ourEvents = { "DAP-DDS", "DAP-PCR", "3CTftpSvc", "ASP-NET", "Diag@Net", "FWUService" };
                    
                        foreach (EventLogEntry el in elApp.Entries)
                        {
                            for (int i = 0; i <= ourEvents.GetUpperBound(0); i++)
                            {
                                if (el.Source.IndexOf(ourEvents[i], StringComparison.InvariantCultureIgnoreCase) != -1)
                                {
                                    StringBuilder sbApp = new StringBuilder(ourEvents[i].PadRight(10));
                                    sbApp.AppendFormat(" {0} {1}", el.TimeGenerated, el.Message.Trim());
                                    sw.WriteLine(sbApp.ToString());
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        sw.WriteLine("No entries found!");
                    }
                    elApp.Dispose();
                
                    // dump event log
                    if (EventLog.Exists("Diag@Net"))
                    {
                        // The Diag@Net section is written only when that log exists.
                        EventLog elDiag = new EventLog("Diag@Net");
                        sw.WriteLine(string.Empty);
                        sw.WriteLine("CALTETIX System Status Events:");
                        if (elDiag.Entries.Count > 0)
                        {
                            foreach (EventLogEntry el in elDiag.Entries)
                            {
                                sw.WriteLine(General.Format("{0} {1} {2}", el.Source, el.TimeGenerated, el.Message.Trim()));
                            }
                        }
                        else
                        {
                            sw.WriteLine("No entries found!");
                        }
                        elDiag.Dispose();
                    }
                
                    // dump our own events
                    if (!string.IsNullOrEmpty(ourEventLog) && EventLog.Exists(ourEventLog))
                    {
                        EventLog elDap = new EventLog(ourEventLog);
                        
                        sw.WriteLine(string.Empty);
                        sw.WriteLine(General.Format("{0}:", ourEventLog));
                        
                        if (elDap.Entries.Count > 0)
                        {
                            foreach (EventLogEntry el in elDap.Entries)
                            {
                                sw.WriteLine(General.Format("{0} {1} {2}", el.Source, el.TimeGenerated, el.Message.Trim()));
                            }
                        }
                        else
                        {
                            sw.WriteLine("No entries found!");
                        }
                        elDap.Dispose();
                    }
                    
                    sw.WriteLine(string.Empty);
                    sw.WriteLine(General.Format("Finished: {0}", DateTime.Now.ToLongTimeString()));
                }
            }
            catch (Exception exp)
            {
                diag.Exception(exp);
            }
        }               
        
        /// <summary>
        /// Read the registry keys and write their values to file.
        /// </summary>
        private void DumpRegKeysInformation()
        {
            // write them to the file
            try
            {
                // File.CreateText overwrites the previous dump on each run.
                string regKeyFile = Path.Combine(Data.Instance().GetDataDir(), RegKeyFile);
                TextWriter tw = File.CreateText(regKeyFile);
                tw.WriteLine(@"HKEY_LOCAL_MACHINE\SOFTWARE\Zentevik\Dap Controller");
                tw.WriteLine("--------------------------------------------------");
                tw.WriteLine("DataDir       = " + Data.Instance().GetDataDir());
                tw.WriteLine("IniFilesDir   = " + Data.Instance().GetIniFilesDir());
                tw.WriteLine("Multiband     = " + GetMultiBand());
                tw.WriteLine("System Folder = " + Data.Instance().GetSystemFolder());
                tw.WriteLine("System Type   = " + Data.Instance().GetInstallationType());
                tw.WriteLine("Version       = " + Data.Instance().GetVersion());
                tw.Close();
            }
            catch (Exception exp)
            {
                diag.Exception(exp);
            }
        }
        
        /// <summary>
        /// Write all Version Infos to a file (including the messaging and location service, if it is available)
        /// </summary>
        private void DumpVersionInformation()
        {
            // write them to file
            try
            {
                string executablePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
                
                string pathToDataFile = Path.Combine(Data.Instance().GetDataDir(), VersionFile);
                TextWriter tw = File.CreateText(pathToDataFile);
                tw.WriteLine("DAP Controller executable files versions:");
                ExtractVersionInfos(this.programFolder, tw); 
                ExtractVersionInfos(executablePath, tw); 

                // include messaging and location service files, if available
                string pathToDmlsData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), 
                    DmlsFolder);
                if (Directory.Exists(pathToDmlsData))
                {
                    tw.WriteLine(string.Empty);
                    tw.WriteLine(General.Format("{0} executable files versions:", DmlsFolder));
                    ExtractVersionInfos(pathToDmlsData, tw); 
                }
                
                tw.Close();
            }
            catch (Exception exp)
            {
                diag.Exception(exp);
            }
        }
        
        /// <summary>
        /// Extracts version information of all executable files (*.dll, *.exe, *.ocx) within given folder.
        /// </summary>
        /// <param name="folder">Folder path with executable files</param>
        /// <param name="textWriter">Where version information are written too</param>
        private void ExtractVersionInfos(string folder, TextWriter textWriter)
        {
            string[] files = Directory.GetFiles(folder);
            
            textWriter.WriteLine(string.Empty);
            textWriter.WriteLine("------------------------------");
            textWriter.WriteLine(string.Empty);
            textWriter.WriteLine(General.Format("Within path: {0}", folder));
            textWriter.WriteLine(string.Empty);
            
            DirectoryInfo directoryInfo;
            string fileExtension;
            foreach (string file in files)
            {
                directoryInfo = new DirectoryInfo(file);
                fileExtension = directoryInfo.Extension;
                foreach (string extension in executableExtensions)
                {
                    if (fileExtension.Equals(extension, StringComparison.InvariantCultureIgnoreCase))
                    {
                        textWriter.WriteLine(General.Format("File: {0}, version: {1}", directoryInfo.Name,
                            FileVersionInfo.GetVersionInfo(file).FileVersion));
                        break;
                    }
                }
            }
        }      
        
        /// <summary>
        /// Read value MultiBand from registry key Software\Zentevik\DAP Controller
        /// </summary>
        /// <returns>Registry value, or empty if the key is not available</returns>
        private string GetMultiBand()
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Zentevik\DAP Controller");
            if (registryKey == null)
            {
                return string.Empty;
            }
            
            // A missing value yields an empty string.
            return registryKey.GetValue(RegMultiBand, string.Empty).ToString();
        }
        
        /// <summary>
        /// Read path to diagnostic file directory.
        /// Read registry value from SOFTWARE\Zentevik\Common\Diag@Net
        /// </summary>
        /// <returns>Directory path</returns>
        private string GetPathToDiagFiles()
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(RegDiagKey);
            if (registryKey == null)
            {
                return string.Empty;
            }
            
            // The default folder is used only when the key exists without the value. A missing key
            // yields an empty string.
            return registryKey.GetValue(RegDiagPathValue, @"C:\Zentevik\Diagnostic Files").ToString();
        }

        /// <summary>
        /// Read path to fwu installation directory.
        /// Read registry value from SOFTWARE\Zentevik\DECT FWU Service
        /// </summary>
        /// <returns>Directory path</returns>
        private string GetPathToFwuDataDir()
        {
            string pathToFwuDataDir = string.Empty;
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(RegFwuDataDir);
            if (registryKey != null)
            {
                pathToFwuDataDir = registryKey.GetValue("DataDir", string.Empty).ToString();
            }
            
            return pathToFwuDataDir;
        }

        /// <summary>
        /// Extracts the tftp folder from configuration file.
        /// </summary>
        /// <returns>path to tftp folder or empty if not available</returns>
        private string GetPathToTftpFolder()
        {
            // An empty or missing setting falls back to the data directory. The result is
            // therefore never null when the data directory is set.
            string tftpFolder = ConfigurationManager.AppSettings["tftpFolder"];
            if (string.IsNullOrEmpty(tftpFolder))
            {
                // last chance; take the default settings
                tftpFolder = Data.Instance().GetDataDir();
            }
            
            return tftpFolder;
        }
    }
}
