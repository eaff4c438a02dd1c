// Stand-in for the Diag@Net COM trace client (DIAGCLIENTCOMLib), which can't be had here.
// The code uses it under two interop namespaces, SOPHO.Library and WELDATIA.Library; both
// get the same client. It writes the events, exceptions and the trace lines of enabled
// levels it is handed to a log file: <DIAGNET_LOG_DIR or the temp folder>/<fileSet>.log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DiagNet
{
    /// <summary>The trace client behind both interop namespaces.</summary>
    public class DiagClientLog
    {
        private static readonly object fileLock = new object();
        private readonly Dictionary<int, string> levelNames = new Dictionary<int, string>();
        private readonly HashSet<int> disabledLevels = new HashSet<int>();
        private string logFile;
        private string module = string.Empty;

        public void Start(string moduleName, string groupName, string fileSet, string traceLevelRegLocation)
        {
            module = moduleName;
            string dir = Environment.GetEnvironmentVariable("DIAGNET_LOG_DIR");
            logFile = Path.Combine(string.IsNullOrEmpty(dir) ? Path.GetTempPath() : dir, fileSet + ".log");
            Write("START", groupName);
        }

        public void AddTraceLevel(int traceLevel, string traceName)
        {
            levelNames[traceLevel] = traceName;
        }

        public void EnableTraceLevel(int traceLevel, bool enabled)
        {
            if (enabled)
            {
                disabledLevels.Remove(traceLevel);
            }
            else
            {
                disabledLevels.Add(traceLevel);
            }
        }

        public bool TraceLevelEnabled(int traceLevel)
        {
            return !disabledLevels.Contains(traceLevel);
        }

        public void HandleDiagEvent(string fileName, int lineNumber, string message)
        {
            Write("EVENT", Where(fileName, lineNumber) + message);
        }

        public void HandleDiagException(string fileName, int lineNumber, string message)
        {
            Write("EXCEPTION", Where(fileName, lineNumber) + message);
        }

        public void HandleDiagTrace(int traceLevel, string fileName, int lineNumber, string message)
        {
            if (TraceLevelEnabled(traceLevel))
            {
                string name;
                Write(levelNames.TryGetValue(traceLevel, out name) ? name : traceLevel.ToString(CultureInfo.InvariantCulture), Where(fileName, lineNumber) + message);
            }
        }

        private static string Where(string fileName, int lineNumber)
        {
            return string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetFileName(fileName) + "(" + lineNumber + "): ";
        }

        private void Write(string kind, string text)
        {
            if (logFile == null)
            {
                return;
            }

            lock (fileLock)
            {
                File.AppendAllText(logFile, string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}", DateTime.Now, module, kind, text, Environment.NewLine));
            }
        }
    }
}

namespace SOPHO.Library.DIAGCLIENTCOMLib
{
    public interface DiagClientX
    {
        void Start(string moduleName, string groupName, string fileSet, string traceLevelRegLocation);
        void AddTraceLevel(int traceLevel, string traceName);
        void EnableTraceLevel(int traceLevel, bool enabled);
        bool TraceLevelEnabled(int traceLevel);
        void HandleDiagEvent(string fileName, int lineNumber, string message);
        void HandleDiagException(string fileName, int lineNumber, string message);
        void HandleDiagTrace(int traceLevel, string fileName, int lineNumber, string message);
    }

    public class DiagClientXClass : DiagNet.DiagClientLog, DiagClientX
    {
    }
}

namespace WELDATIA.Library.DIAGCLIENTCOMLib
{
    public interface DiagClientX : SOPHO.Library.DIAGCLIENTCOMLib.DiagClientX
    {
    }

    public class DiagClientXClass : DiagNet.DiagClientLog, DiagClientX
    {
    }
}
