/*
 * Wraps a COM diagnostic client and adds the caller's source file and line to every message. Each
 * logging method reads that location from a stack trace, then passes it with the text to the
 * client as an event, an exception or a trace at an integer level. The seven Trl constants 0 to 6
 * are the real levels, and every other constant and nested class here only aliases one of them.
 * Start names all seven levels, starts the client, and then switches the FWU API level off.
 * Exception(Exception) sends the stack lines as Protocol traces when that level is enabled, and as
 * events when it is not.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Timers;
using System.Text.RegularExpressions;

namespace FENVAVEL
{
    public class Diag
    {
        /// <summary>
        /// The level numbers registered by name in Start. The constants after TrlFwuApiCalls reuse
        /// these values; for example TC_CALLMESSAGE and INFO are both 1.
        /// </summary>
        public const int TrlPerformance = 4;
        public const int TrlProtocol = 2;
        public const int TrlRadio = 0;
        public const int TrlSubscription = 1;
        public const int TrlRefresh = 3;
        public const int TrlFwuManager = 5;
        public const int TrlFwuApiCalls = 6;
        public const int TC_DCMESSAGE = TrlRadio;
        public const int TC_CALLMESSAGE = TrlSubscription;
        public const int TC_PROTOCOL = TrlProtocol;
        public const int TRACE_BASIC = TrlPerformance;
        public const int INFO = TrlSubscription;

        /// <summary>Trace levels of the performance data retrieval.</summary>
        public static class Levels
        {
            public const int Entry = TrlPerformance;
        }

        /// <summary>Trace levels by how much is traced: Max is the lengthy FWU API tracing.</summary>
        public static class TraceLevel
        {
            public const int Normal = TrlRefresh;
            public const int High = TrlProtocol;
            public const int Max = TrlFwuApiCalls;
        }

        /// <summary>Trace levels by the part of the system traced.</summary>
        public static class TraceCategory
        {
            public const int Info = TrlSubscription;
            public const int Blade = TrlFwuManager;
        }

        /// <summary>
        /// Declared as uint so it can be passed to the Trace(uint, string) overload, which casts it
        /// back to int.
        /// </summary>
        public static class DiagnoseLevel
        {
            public const uint ALL_FUNCTION_INOUT = TrlSubscription;
        }

        /// <summary>
        /// Each Diag instance owns its own client object, created in the constructor; nothing else
        /// assigns it.
        /// </summary>
        private SOPHO.Library.DIAGCLIENTCOMLib.DiagClientXClass diag;

        public Diag()
        {
            this.diag = new SOPHO.Library.DIAGCLIENTCOMLib.DiagClientXClass();
        }

        /// <summary>
        /// To be used for turing on/off trace levels based on 
        /// different modules used.
        /// </summary>
        /// <param name="traceLevel"></param>
        /// <param name="traceName"></param>
        public void AddTraceLevel(int traceLevel, string traceName)
        {
            this.diag.AddTraceLevel(traceLevel, traceName);
        }

        public void DisableTraceLevel(int traceLevel)
        {
            diag.EnableTraceLevel(traceLevel, false);
        }
        public void EnableTraceLevel(int traceLevel)
        {
            diag.EnableTraceLevel(traceLevel, true);
        }
        /// <summary>
        /// informative message
        /// </summary>
        public void Event(string message)
        {
            string fileName;
            int lineNumber;
            // GetFileAndLineNumber reads stack frame 2, so it must be called directly from the
            // public method. Frame 0 is GetFileAndLineNumber, frame 1 is this method, and frame 2
            // is its caller.
            GetFileAndLineNumber(out fileName, out lineNumber);
            diag.HandleDiagEvent(fileName, lineNumber, message);
        }
        /// <summary>
        /// Exceptions not expected to be handled by the application
        /// </summary>
        public void Exception(Exception ex)
        {
            string stackStrTemp;

            string[] stackStr;
            string fileName;
            int lineNumber;
            int i;
            char[] seperateChar = { '\n' };
            string traceString;
            stackStrTemp = ex.StackTrace;
            // Gives one entry per stack line. Empty entries, such as one after a trailing newline,
            // are skipped in the loops below.
            stackStr = stackStrTemp.Split(seperateChar);
            GetFileAndLineNumber(out fileName, out lineNumber);
            // The message is always reported as an exception first. The type name and the stack
            // lines follow as Protocol-level traces, or as events when that level is off, so the
            // stack is recorded either way.
            this.diag.HandleDiagException(fileName, lineNumber, ex.Message);

            if (this.diag.TraceLevelEnabled(Diag.TrlProtocol))
            {
                this.diag.HandleDiagTrace(Diag.TrlProtocol, fileName, lineNumber, ex.GetType().ToString());               

                for (i = 0; i <= stackStr.GetUpperBound(0); i++)
                {
                    if (stackStr[i].Length > 0)
                    {
                        // clear any space, so that colors dont mess up!
                        traceString = Regex.Replace(stackStr[i], "[\t\f\r]", " ");
                        this.diag.HandleDiagTrace(Diag.TrlProtocol, fileName, lineNumber, traceString);
                    }
                }
            }
            else
            {
                this.diag.HandleDiagEvent(fileName, lineNumber, ex.GetType().ToString());

                for (i = 0; i <= stackStr.GetUpperBound(0); i++)
                {
                    if (stackStr[i].Length > 0)
                    {
                        // clear any space, so that colors dont mess up!
                        traceString = Regex.Replace(stackStr[i], "[\t\f\r]", " ");
                        this.diag.HandleDiagEvent(fileName, lineNumber, traceString);
                    }
                }
            }
        }
        /// <summary>
        /// Exceptions not expected to be handled by the application
        /// </summary>
        public void Exception(string message)
        {
            string fileName;
            int lineNumber;
            GetFileAndLineNumber(out fileName, out lineNumber);
            diag.HandleDiagException(fileName, lineNumber, message);
        }
        /// <summary>
        /// If condition is false, reports an exception corresponding to 'mesage'
        /// </summary>
        public void ExceptionIf(bool condition, string message)
        {
            // Assert-style: it reports only when the condition is false, and does nothing when it
            // holds.
            if (!condition)
            {
                string fileName;
                int lineNumber;
                GetFileAndLineNumber(out fileName, out lineNumber);
                this.diag.HandleDiagException(fileName, lineNumber, message);
            }
        }
        /// <summary>
        /// Adds the radio, subscription, protocol, refresh, performance and
        /// firmware update trace levels and starts tracing.
        /// </summary>
        public void Start(string moduleName, string groupName, string fileSet, string traceLevelRegLocation)
        {
          

            AddTraceLevel(Diag.TrlRadio, "Radio");
            AddTraceLevel(Diag.TrlSubscription, "Subscription");
            AddTraceLevel(Diag.TrlProtocol, "Protocol");
            AddTraceLevel(Diag.TrlRefresh, "Refresh");
            AddTraceLevel(Diag.TrlPerformance, "Performance");
            AddTraceLevel(Diag.TrlFwuManager, "FWU Manager");
            AddTraceLevel(Diag.TrlFwuApiCalls, "FWU API");

            // The names are added before the client starts. The FWU API level is disabled after
            // Start, so that level begins switched off whatever Start itself set.
            this.diag.Start(moduleName, groupName, fileSet, traceLevelRegLocation);

            // per default disable alot of api/driver traces, since they are so lengthy
            this.diag.EnableTraceLevel(Diag.TrlFwuApiCalls, false);

        }
        public void Trace(int traceLevel, string message)
        {
            string fileName;
            int lineNumber;
            GetFileAndLineNumber(out fileName, out lineNumber);
            this.diag.HandleDiagTrace(traceLevel, fileName, lineNumber, message);
        }
        /// <summary>
        /// Lets uint constants such as DiagnoseLevel.ALL_FUNCTION_INOUT be passed. The value is
        /// cast to int for the client.
        /// </summary>
        public void Trace(uint traceLevel, string message)
        {
            string fileName;
            int lineNumber;
            GetFileAndLineNumber(out fileName, out lineNumber);
            this.diag.HandleDiagTrace((int)traceLevel, fileName, lineNumber, message);
        }
        /// <summary>
        /// string.Format throws FormatException if the format refers to more arguments than args
        /// holds.
        /// </summary>
        public void Trace(int traceLevel, string format, params object[] args)
        {
            string fileName;
            int lineNumber;
            GetFileAndLineNumber(out fileName, out lineNumber);
            this.diag.HandleDiagTrace(traceLevel, fileName, lineNumber, string.Format(format, args));
        }
        public bool TraceLevelEnabled(int traceLevel)
        {
            return (this.diag.TraceLevelEnabled(traceLevel));
        }

        /// <summary>
        /// StackTrace(true) collects file information. Without debug symbols the file name comes
        /// back null and the line number as 0, and these are passed on unchanged.
        /// </summary>
        private static void GetFileAndLineNumber(out string fileName, out int lineNumber)
        {            
            StackTrace frames = new StackTrace(true);
            StackFrame previousFrame = frames.GetFrame(2);
            fileName = previousFrame.GetFileName();
            lineNumber = previousFrame.GetFileLineNumber();  
        }

    }

    /// <summary>Trace level of the performance debug trace.</summary>
    public static class DiagLevel
    {
        /// <summary>
        /// Alias outside Diag for performance tracing, equal to 4.
        /// </summary>
        public const int FUNCTIONS = Diag.TrlPerformance;
    }
}
