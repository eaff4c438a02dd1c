/*
 * Keeps the service's persistent state: configuration values in a settings file under a data
 * directory, handset rows, update periods and handset-type firmware associations in an XML data
 * file beside it, and firmware images in a separate system folder. The constructor reads both
 * directories from HKLM registry values, creates them if they are missing and seeds the settings
 * file from the copy next to the executable. Each save reloads the XML file into the one shared
 * dataset, replaces its own tables, copies the old file to a .backup sibling and writes the whole
 * dataset back. Reads fall back to that backup when the XML is malformed. The public load and save
 * methods serialize dataset access with lock(this), and each configuration load rebuilds the
 * firmware handler table that GetFileHandler reads.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Xml;
using System.Configuration;
using Microsoft.Win32;
using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Service {

    /// <summary>
    /// Derives from MarshalByRefObject so remote callers use an instance by reference rather than a
    /// copy.
    /// </summary>
    public class DataHandler : MarshalByRefObject {

        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE; its "DataDir" and "SystemFolder" values give the two
        /// working directories.
        /// </summary>
        private const string registryDataDir = @"SOFTWARE\Zentevik\DECT FWU Service";
        private const string configurationFileName = "FWUSettings.config";

        /// <summary>
        /// Combined with dataDir; a .backup file with the same base name is written next to it
        /// before each save.
        /// </summary>
        private readonly string dataFileName = "FWUData.xml";
        /// <summary>
        /// Used both as the search pattern in GetFirmwareList and as the suffix WithExtension
        /// appends.
        /// </summary>
        private readonly string firmwareFileExtension = ".bin";

        /// <summary>
        /// Maps a firmware name exactly as stored in an association (with or without .bin) to its
        /// handler; the Synchronized wrapper makes single operations thread-safe.
        /// </summary>
        private Hashtable firmwareHandlers;
        /// <summary>
        /// Shared by every load and save path; each one clears and refills it, so it must only be
        /// touched while lock(this) is held.
        /// </summary>
        private FWUDataSet dataSet;
        private Diag diag;

        private string dataDir = string.Empty;
        private string systemFolder = string.Empty;


        /// <summary>
        /// Any failure in the try block is logged and swallowed, so the later setup steps are
        /// skipped; the handler table and dataset are still created below.
        /// </summary>
        public DataHandler() {
            diag = Diag.Instance();

            try {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(registryDataDir);
                // A missing key leaves dataDir empty, and a value that is not a string yields
                // null; for either, CreateDirectory throws and the catch logs it.
                dataDir = regKey != null ? regKey.GetValue("DataDir") as string : string.Empty;
                diag.Event("Data Dir used: " + dataDir);

                   if(!Directory.Exists(dataDir))
                    Directory.CreateDirectory(dataDir);
            
                string configFile = Path.Combine(dataDir, configurationFileName);
                if(!File.Exists(configFile)) {
                    // Directory of the executing assembly's first module, where the default
                    // settings file is expected.
                    string appDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                    string originalFile = Path.Combine(appDir, configurationFileName);
                    // Throws if the default file is missing, which ends setup through the catch
                    // below.
                    File.Copy(originalFile, configFile);
                }

                // Runs before anything parses the settings, so GetConfigurationParametes finds
                // AutomaticHandsetFirmwareUpdate in older settings files.
                CheckAndInsertAutomaticHandsetFirmwareUpdateParameter(configFile);

                // Same fallback as DataDir: no registry key means an empty folder, and
                // CreateDirectory then throws into the catch.
                systemFolder = regKey != null ? regKey.GetValue("SystemFolder") as string : "";
                diag.Event("Used system folder: " + systemFolder);

                   if(!Directory.Exists(systemFolder))
                    Directory.CreateDirectory(systemFolder);

            }
            catch(Exception ex) {
                diag.Exception(ex);
            }

            // Created outside the try so later methods always have a table and a dataset, even
            // when directory setup failed.
            firmwareHandlers = Hashtable.Synchronized(new Hashtable());
            dataSet = new FWUDataSet();
        }

        /// <summary>
        /// Returns 0 when the setting is absent or not a decimal number in 0..65535; for example
        /// "70000" overflows ToUInt16, and the catch turns that into 0.
        /// </summary>
        public ushort FwuApiPort {
            get {
                ushort portNr = 0;

                string port = System.Configuration.ConfigurationManager.AppSettings.Get("FwuApiPort");
                if (port != null) {
                    try
                    {
                        portNr = Convert.ToUInt16(port, 10);
                    }
                    catch
                    {
                        portNr = 0;
                    }
                }

                return portNr;
            }
        }

        /// <summary>
        /// updatePeriods and associations must already be non-null, because ReadDataParameters
        /// clears and refills them in place.
        /// </summary>
        public void LoadConfigurationData(ref ConfigurationParameters parameters, ref ArrayList updatePeriods, ref Hashtable associations) {
            lock(this) {
                parameters = GetConfigurationParametes();
                ReadDataParameters(ref updatePeriods, ref associations);
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so the update periods and associations are not written
        /// when saving the configuration keys failed.
        /// </summary>
        public bool SaveConfigurationData(ConfigurationParameters parameters, ArrayList updatePeriods, Hashtable associations) {
            bool result;
            lock(this) {
                result = SaveConfigurationParameters(parameters);
                result = result && SaveDataParameters(updatePeriods, associations);
            }
            return result;
        }

        /// <summary>
        /// Returns an empty list when the data file is missing or cannot be read even from its
        /// backup.
        /// </summary>
        public ArrayList LoadHandsetData() {
            diag.Trace(Diag.TraceLevels.DataHandling, "Loading handset data");

            string fullPath = Path.Combine(dataDir, dataFileName);
            ArrayList list = new ArrayList();

            lock(this) {
                // Clearing first stops rows from an earlier read being merged with the file's
                // rows.
                dataSet.Clear();

                if(!File.Exists(fullPath))
                    return new ArrayList();

                if(!ReadFwuDataFile(fullPath))
                    return new ArrayList();

                foreach(FWUDataSet.HandsetRow row in dataSet.Handset.Rows) {
                    Handset h = new Handset();
                    h.dnr = row.Dnr;
                    h.location = row.IPAddress;
                    h.port = row.Port;
                    h.board = row.Board;
                    // State and type are stored as plain numbers and cast back to their enums; a
                    // number outside the enum is still cast without complaint.
                    h.state = (HandsetState)row.State;
                    h.uploadedBytes = row.UploadedBytes;
                    h.handsetType = (HandsetTypes)row.Type;
                    h.usedFirmware = row.UsedFirmware;
                    h.nrOfRetries = row.NrOfRetries;
                    h.pari = row.PARI;
                    h.lastCommunicationTime = row.LastCommTime;
                    h.lastRetryTime = row.LastRetryTime;
                    list.Add(h);
                }
            }
            return list;
        }

        /// <summary>
        /// Re-reads the file first so that the UpdatePeriod and HandsetType tables are written back
        /// unchanged; only the Handset table is replaced by the given list.
        /// </summary>
        public bool SaveHandsetData(ArrayList handsets) {
            diag.Trace(Diag.TraceLevels.DataHandling, "Saving handset data");

            string fullPath = Path.Combine(dataDir, dataFileName);

            lock(this) {
                dataSet.Clear();

                // The read result is not checked; the write below goes ahead with whatever the
                // dataset holds.
                if(File.Exists(fullPath))
                    ReadFwuDataFile(fullPath);

                try {
                    dataSet.Handset.Clear();
                    // The handset state goes through int to byte to fit the row's column type.
                    foreach(Handset handset in handsets)
                        dataSet.Handset.AddHandsetRow(handset.dnr, handset.location, handset.port, handset.board, (byte)(int)handset.state, handset.uploadedBytes, (int)handset.handsetType, handset.usedFirmware, handset.nrOfRetries, handset.pari, handset.lastCommunicationTime, handset.lastRetryTime);

                    if (File.Exists(fullPath)) {
                        // Overwritten on each save, so the backup holds the file as it was before
                        // this write.
                        File.Copy(fullPath, Path.ChangeExtension(fullPath, ".backup"), true);
                    }
                    dataSet.WriteXml(fullPath);
                }
                catch(IOException e) {
                    diag.Exception(e.Message);
                    return false;
                }
                catch(Exception ex) {
                    diag.Exception(ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null when no handler is registered under the name; the key is the association's
        /// name as stored, without .bin added.
        /// </summary>
        public FirmwareFileHandler GetFileHandler(string firmwareVersion)
        {
             return (FirmwareFileHandler)firmwareHandlers[firmwareVersion];   
        }

        /// <summary>
        /// Tries up to four times when the file is locked (IOException), pausing 100 ms between
        /// tries. Malformed XML ends the loop at once, after one attempt to read the .backup
        /// sibling into the same dataset.
        /// </summary>
        private bool ReadFwuDataFile(string fullPath) {
            bool succes = false;
            int retries = 4;
            while (!succes && retries > 0) {
                try {
                    dataSet.ReadXml(fullPath);
                    succes = true;
                }
                catch (XmlException ex) {
                    diag.Exception(ex.Message);
                    // The extension test stops a broken backup file from leading to another backup
                    // attempt.
                    if (!Path.GetExtension(fullPath).Equals(".backup", StringComparison.InvariantCultureIgnoreCase)) {
                        fullPath = Path.ChangeExtension(fullPath, ".backup");
                        if (File.Exists(fullPath)) {
                            succes = ReadFwuDataFile(fullPath);
                        }
                    }
                    // Ends the loop whether or not the backup read worked; succes then reflects
                    // the backup's result.
                    retries = 0;
                }
                catch (IOException) {
                    // Trace: 4→3 sleep, 3→2 sleep, 2→1 sleep, 1→0 log and leave, so four reads
                    // with three pauses.
                    retries--;
                    if (retries > 0) {
                        System.Threading.Thread.Sleep(100);
                    } else {
                        diag.Exception(string.Format("Can not access file {0}", Path.GetFileName(fullPath)));
                    }
                }
            }
            return succes;
        }

        /// <summary>
        /// Failures are logged, not thrown, so the caller gets no sign of whether the file was
        /// deleted.
        /// </summary>
        public void RemoveFirmwareFile(string fileName)
        {
            // Path.Combine returns fileName itself when it is rooted, which is why the containment
            // check follows.
            string fullPath = Path.Combine(systemFolder ,fileName);

            // Rejects names such as "..\other\fw.bin" or absolute paths that resolve outside the
            // system folder.
            if(!IsInSystemFolder(fullPath))
            {
                diag.Exception("Invalid firmware file name");
                return;
            }

            if(File.Exists(fullPath))
            {
                try
                {
                    File.Delete(fullPath);
                }
                catch(IOException ex)
                {
                    diag.Exception(ex.Message);
                }
            }
            else
                diag.Exception("File doesn't exists in the system folder");
        }

        /// <summary>
        /// Refuses to overwrite an existing file, so replacing firmware requires RemoveFirmwareFile
        /// first.
        /// </summary>
        public void SaveFirmwareFile(byte[] fileData, string fileName)
        {
            string fullPath = Path.Combine(systemFolder, fileName);

            if(!IsInSystemFolder(fullPath))
            {
                diag.Exception("Invalid firmware file name");
                return;
            }

            if(!File.Exists(fullPath))
            {
                try
                {
                    // File.OpenWrite creates the file because the existence check above found
                    // none.
                    FileStream fileStream = File.OpenWrite(fullPath);
                    fileStream.Write(fileData, 0, fileData.Length);
                    fileStream.Close();
                }
                catch(IOException ex)
                {
                    diag.Exception(ex.Message);
                }
            }
            else
                diag.Exception("File already exists in the system folder");
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath, which resolves ".." segments. The base gets
        /// a trailing separator so a sibling folder sharing a prefix does not match. Example: base
        /// "C:\fw" becomes "C:\fw\", and "C:\fw2\a.bin" fails the test. An empty systemFolder means
        /// the current directory.
        /// </summary>
        private bool IsInSystemFolder(string fullPath)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(systemFolder) ? "." : systemFolder);
            if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            return Path.GetFullPath(fullPath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns bare file names with the .bin extension; any exception, such as a missing
        /// folder, reaches the caller.
        /// </summary>
        public ArrayList GetFirmwareList()
        {
            DirectoryInfo systemDir = new DirectoryInfo(systemFolder);
            FileInfo[] files = systemDir.GetFiles("*" + firmwareFileExtension);
            ArrayList fileNameList = new ArrayList(files.Length);

            foreach(FileInfo fileInfo in files)
                fileNameList.Add(fileInfo.Name);

            return fileNameList;
        }

        /// <summary>
        /// A missing or non-numeric setting is logged, and Stopped is returned.
        /// </summary>
        public FWUProcessState GetFwuProcessState() {
            diag.Trace(Diag.TraceLevels.DataHandling, "Reading FWU process state");
            try {
                string val = System.Configuration.ConfigurationManager.AppSettings.Get("FwuProcessState");
                return (FWUProcessState)int.Parse(val);
            } catch (Exception ex) {
                diag.Exception(ex);
            }

            return FWUProcessState.Stopped;
        }

        public bool SaveFwuProcessState(FWUProcessState state) {
            diag.Trace(Diag.TraceLevels.DataHandling, "Saving FWU process state");
            try {
                // The "D" format writes the enum's numeric value, which is what int.Parse in
                // GetFwuProcessState reads back.
                UpdateConfigKey("FwuProcessState", string.Format("{0:D}", state));
            } catch (Exception ex) {
                diag.Exception(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parsing stops at the first bad or missing value; fields parsed before it keep their
        /// values and later ones keep the struct's defaults.
        /// </summary>
        private ConfigurationParameters GetConfigurationParametes() {
            ConfigurationParameters parameters = new ConfigurationParameters();
            try {
                parameters.numberOfRetries = (short) Int16.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("NumberOfRetries"));
                parameters.retryInterval = (byte) Byte.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("RetryInterval"));
                parameters.defaultMaxNoOfUpdates = (short) Int16.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("DefaultMaxNumberOfUpdates"));
                parameters.automaticHandsetFirmwareUpdate = (int) Int32.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("AutomaticHandsetFirmwareUpdate"));
            }
            catch (Exception ex) {
                diag.Exception(ex);
            }

            return parameters;
        }

        /// <summary>
        /// Called with lock(this) held. Loads the file, makes the HandsetType table hold a row for
        /// each HandsetTypes member, writes that back, then fills the caller's collections and
        /// rebuilds the firmware handlers.
        /// </summary>
        private void ReadDataParameters(ref ArrayList updatePeriods, ref Hashtable associations) {
            dataSet.Clear();
            string fullPath = Path.Combine(dataDir, dataFileName);
            if(File.Exists(fullPath))
                ReadFwuDataFile(fullPath);

            // An empty table, for example on first run, is seeded with one row per enum member and
            // no firmware.
            if(dataSet.HandsetType.Count <= 0) {
                foreach(int i in Enum.GetValues(typeof(HandsetTypes))) {
                    FWUDataSet.HandsetTypeRow htRow = dataSet.HandsetType.NewHandsetTypeRow();
                    htRow.HandsetID = i;
                    htRow.Name = Enum.GetName(typeof(HandsetTypes), i);
                    htRow.LastFirmware = string.Empty;
                    dataSet.HandsetType.AddHandsetTypeRow(htRow);
                }
            } else {
                foreach(int i in Enum.GetValues(typeof(HandsetTypes))) {
                    if(null == dataSet.HandsetType.FindByHandsetID(i)) {
                        FWUDataSet.HandsetTypeRow htRow = dataSet.HandsetType.NewHandsetTypeRow();
                        htRow.HandsetID = i;
                        htRow.Name = Enum.GetName(typeof(HandsetTypes), i);
                        htRow.LastFirmware = string.Empty;
                        dataSet.HandsetType.AddHandsetTypeRow(htRow);
                    }
                }
                // remove handset types which are stored but not reqired (i.e. they are not defined anymore)
                if (dataSet.HandsetType.Count != Enum.GetValues(typeof(HandsetTypes)).Length) {
                    // Pruning only runs when the row count differs from the member count; a row is
                    // removed unless both its ID and its name match a member.
                    ArrayList removableHandsets = new ArrayList();
                    foreach (FWUDataSet.HandsetTypeRow htRow in dataSet.HandsetType.Rows) {
                        if (!IsHansetTypeDefined(htRow.HandsetID, htRow.Name)) {
                            removableHandsets.Add(htRow);
                        }
                    }
                    // Rows are removed in a second pass because changing the Rows collection
                    // inside the foreach above would throw.
                    foreach (FWUDataSet.HandsetTypeRow htRow in removableHandsets) {
                        dataSet.HandsetType.RemoveHandsetTypeRow(htRow);
                    }
                }
            }

            try {
                if (File.Exists(fullPath)) {
                    // Writes back even when nothing changed, so seeded or pruned handset types are
                    // stored.
                    File.Copy(fullPath, Path.ChangeExtension(fullPath, ".backup"), true);
                }
                dataSet.WriteXml(fullPath);
            }
            catch(IOException e) {
                // A failed write is only logged; the collections are still filled from the
                // in-memory data.
                diag.Exception(e.Message);
            }

            updatePeriods.Clear();
            for(int i = 0; i < dataSet.UpdatePeriod.Count; i++) {
                UpdatePeriod updatePeriod;
                // UpdatePeriod is filled field by field without new, so every field must be
                // assigned before it is added.
                updatePeriod.startDay   = dataSet.UpdatePeriod[i].StartDay;
                updatePeriod.startHour   = dataSet.UpdatePeriod[i].StartHour;
                updatePeriod.endDay     = dataSet.UpdatePeriod[i].EndDay;
                updatePeriod.endHour     = dataSet.UpdatePeriod[i].EndHour;
                updatePeriod.nrOfUpdates  = (short)dataSet.UpdatePeriod[i].NrOfUpdates;
                updatePeriods.Add(updatePeriod);
            }

            associations.Clear();
            for(int i = 0; i < dataSet.HandsetType.Count; i++) {
                FirmwareHandsetAssociation association;
                association.handsetType = (HandsetTypes)dataSet.HandsetType[i].HandsetID;
                association.firmwareFile = dataSet.HandsetType[i].LastFirmware;
                // Keyed by handset type; HandsetID is looked up with FindByHandsetID, so each type
                // gives one entry.
                associations.Add(association.handsetType, association);
            }

            // The handlers are rebuilt from the stored names, adding the .bin extension as
            // SaveDataParameters does.
            firmwareHandlers.Clear();
            foreach(FirmwareHandsetAssociation association in associations.Values)
            {
                // An empty firmware name means no firmware is assigned to the type, so no handler
                // is made.
                if(association.firmwareFile.Length > 0)
                {
                    FirmwareFileHandler fileHandler = new FirmwareFileHandler(systemFolder, WithExtension(association.firmwareFile));
                    // Two handset types that share one firmware name share one handler.
                    firmwareHandlers[association.firmwareFile] = fileHandler;
                }
            }
        }

        /// <summary>
        /// The first failing key stops the rest and returns false; keys written before it stay
        /// changed in the file.
        /// </summary>
        private bool SaveConfigurationParameters(ConfigurationParameters parameters) {
            diag.Trace(Diag.TraceLevels.DataHandling, "Saving configuration settings");
            try {
                UpdateConfigKey("NumberOfRetries", parameters.numberOfRetries.ToString());
                UpdateConfigKey("RetryInterval", parameters.retryInterval.ToString());
                UpdateConfigKey("DefaultMaxNumberOfUpdates", parameters.defaultMaxNoOfUpdates.ToString());
                UpdateConfigKey("AutomaticHandsetFirmwareUpdate", parameters.automaticHandsetFirmwareUpdate.ToString());
            }
            catch (Exception ex) {
                diag.Exception(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the ID and name both match one member; for example, a row with a member's
        /// ID but an empty Name, as SaveDataParameters can write, is not defined.
        /// </summary>
        private bool IsHansetTypeDefined(int HandsetTypeID, string HandsetTypeName) {
            bool isHandsetType = false;

            foreach(int i in Enum.GetValues(typeof(HandsetTypes))) {
                if (HandsetTypeID == i) {
                    if (HandsetTypeName == Enum.GetName(typeof(HandsetTypes), i)) {
                        isHandsetType = true;
                        break;
                    }
                }
            }

            return isHandsetType;
        }

        /// <summary>
        /// Called with lock(this) held. Keeps the Handset table read from the file, replaces all
        /// update periods, and sets LastFirmware for each associated type before writing the file
        /// with a backup.
        /// </summary>
        private bool SaveDataParameters(ArrayList updatePeriods, Hashtable associations) {
            dataSet.Clear();
            string fullPath = Path.Combine(dataDir, dataFileName);
            if(File.Exists(fullPath))
                ReadFwuDataFile(fullPath);

            // Seeds an empty table as ReadDataParameters does; unlike that method, no rows are
            // pruned here.
            if(dataSet.HandsetType.Count <= 0) {
                foreach(int i in Enum.GetValues(typeof(HandsetTypes))) {
                    FWUDataSet.HandsetTypeRow htRow = dataSet.HandsetType.NewHandsetTypeRow();
                    htRow.HandsetID = i;
                    htRow.Name = Enum.GetName(typeof(HandsetTypes), i);
                    htRow.LastFirmware = string.Empty;
                    dataSet.HandsetType.AddHandsetTypeRow(htRow);
                }
            }

            dataSet.UpdatePeriod.Clear();
            foreach(UpdatePeriod updatePeriod in updatePeriods) {
                FWUDataSet.UpdatePeriodRow upRow = dataSet.UpdatePeriod.NewUpdatePeriodRow();
                upRow.StartDay = updatePeriod.startDay;
                upRow.StartHour = updatePeriod.startHour;
                upRow.EndDay = updatePeriod.endDay;
                upRow.EndHour = updatePeriod.endHour;
                upRow.NrOfUpdates = updatePeriod.nrOfUpdates;
                dataSet.UpdatePeriod.AddUpdatePeriodRow(upRow);
            }

            foreach(FirmwareHandsetAssociation association in associations.Values) {
                // A type with no row gets a new one with an empty Name below.
                FWUDataSet.HandsetTypeRow htRow = dataSet.HandsetType.FindByHandsetID((int)association.handsetType);
                if(null != htRow) {
                        htRow.LastFirmware = association.firmwareFile;
                }
                else {
                    // The empty Name makes IsHansetTypeDefined reject this row the next time
                    // ReadDataParameters prunes.
                    htRow = dataSet.HandsetType.NewHandsetTypeRow();
                    htRow.HandsetID = (int)association.handsetType;
                    htRow.Name = string.Empty;
                    htRow.LastFirmware = association.firmwareFile;
                    dataSet.HandsetType.AddHandsetTypeRow(htRow);
                }
            }
                                              
            // A handler already registered under the name is reused. Reassigning FileName drops
            // its cached buffer, so the next GetData reloads the file from disk.
            foreach(FirmwareHandsetAssociation association in associations.Values)
            {
                if(association.firmwareFile.Length > 0)
                {
                    FirmwareFileHandler fileHandler = (FirmwareFileHandler)firmwareHandlers[association.firmwareFile];
                    if(null != fileHandler)
                    {
                        fileHandler.FileName = WithExtension(association.firmwareFile);
                    }
                    else
                    {
                        fileHandler = new FirmwareFileHandler(systemFolder, WithExtension(association.firmwareFile));
                        firmwareHandlers.Add(association.firmwareFile, fileHandler);
                    }
                }
            }

            try {
                if (File.Exists(fullPath)) {
                    File.Copy(fullPath, Path.ChangeExtension(fullPath, ".backup"), true);
                }
                dataSet.WriteXml(fullPath);
            }
            catch(IOException e) {
                diag.Exception(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The suffix test is case-sensitive: "fw" becomes "fw.bin", "fw.bin" is kept, and "fw.BIN"
        /// becomes "fw.BIN.bin".
        /// </summary>
        private string WithExtension(string firmwareFile)
        {
            if(!firmwareFile.EndsWith(firmwareFileExtension))
                return firmwareFile + firmwareFileExtension;
            else
                return firmwareFile;
        }
        /// <summary>
        /// Rewrites the settings file in the data directory, setting the value attribute of each
        /// add node whose key matches. A missing key is only logged, so the file is saved without
        /// it. XmlResolver is null, so no external resources are loaded.
        /// </summary>
        private void UpdateConfigKey(string key, string newValue) {
            string configFile = Path.Combine(dataDir, configurationFileName);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(configFile);
            XmlNode appSettingNode;

            if(!this.KeyExists(key)) {
                diag.Exception("Key <" + key + "> does not exist in the configuration file " + configFile + ".");
            }

            // The path is taken from the document node, so appSettings must be the settings file's
            // root element.
            appSettingNode = xmlDoc.SelectSingleNode("appSettings");
            // Comment nodes are skipped because they have no key attribute to read.
            foreach(XmlNode node in appSettingNode)
                if(node.NodeType != XmlNodeType.Comment && node.Attributes["key"].Value == key) {
                    node.Attributes["value"].Value = newValue;
                }
            xmlDoc.Save(configFile);
        }

        /// <summary>
        /// Loads the settings file again on its own; it is used by UpdateConfigKey only to log a
        /// missing key.
        /// </summary>
        private bool KeyExists(string key) {
            string configFile = Path.Combine(dataDir, configurationFileName);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(configFile);
            XmlNode appSettingNode = xmlDoc.SelectSingleNode("appSettings");
            foreach(XmlNode node in appSettingNode)
                if(node.NodeType != XmlNodeType.Comment && node.Attributes["key"].Value == key) {
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Scanning stops at the first line that mentions the key. If none does, every line has
        /// been read, and the file is rewritten with a comment and a default entry of 0 inserted
        /// after the first line, where the opening appSettings element is assumed to be.
        /// </summary>
        private void CheckAndInsertAutomaticHandsetFirmwareUpdateParameter(string configFile) {
            try {
                ArrayList cfgFileLines = new ArrayList();

                StreamReader settingsFile = new StreamReader(configFile);
                string strLine;
                bool containsParameter = false;
                while ((strLine = settingsFile.ReadLine())!= null && !containsParameter) {
                    cfgFileLines.Add(strLine);
                    if (strLine.Contains("AutomaticHandsetFirmwareUpdate")) {
                        containsParameter = true;
                    }
                }
                settingsFile.Close();

                if (!containsParameter) {
                    cfgFileLines.Insert(1, "<!-- Default Automatic Handset Firmware Update value. -->");
                    cfgFileLines.Insert(2, "<add key=\"AutomaticHandsetFirmwareUpdate\" value=\"0\" />");

                    StreamWriter confFile = new StreamWriter(configFile);

                    foreach(string configLine in cfgFileLines) {
                        confFile.WriteLine(configLine);
                    }

                    confFile.Close();
                }
            }
            catch (IOException ex) {
                diag.Exception(ex.Message);
            }
        }
    }
}
