/*
 * Wraps a COM diagnostic client so the service can report asserts, events, exceptions and leveled
 * traces to it. Start must run first: it creates the client, registers the three trace levels,
 * starts the client and reads whether ProgramFlow tracing is on. Until then, or after a failed
 * Start, diagPresent is false and calls do not reach the client. The trace overloads replace
 * control characters with spaces, take the caller's file and line from a StackFrame, and pass
 * everything to the private DbTrace. That method drops a Debug or ProgramFlow message when it
 * repeats the previous one, using the last module and message kept in static fields.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using WELDATIA.Library.DIAGCLIENTCOMLib;

namespace Pcr
{
    /// <summary>
    /// Diagnostic object
    /// </summary>
    public sealed class Diag
    {
        /// <summary>
        /// Different trace levels
        /// </summary>
        public enum TraceLevels : int
        {
            /// <summary>Regular information messages</summary>
            TidInfo = 0,

            /// <summary>Development messages</summary>
            TidDebug = 1,

            /// <summary>Indicates program flow by calling methods</summary>
            TidProgramFlow = 2
        }

        #region Private Member Variables
        /// <summary>
        /// The three level names are registered with the client in Start. TraceGroupName is passed
        /// to the client's Start call.
        /// </summary>
        private const string TraceDebug = "Debug";
        private const string TraceGroupName = "Dap Controller";
        private const string TraceInfo = "Info";
        private const string TraceProgramFlow = "ProgramFlow";

        /// <summary>String of event description</summary>
        private static string debugDescription = string.Empty;
        /// <summary>Name of "event" software module</summary>
        private static string debugModule = string.Empty;
        /// <summary>
        /// diagClient is only used while diagPresent is true. diagStarted makes Start run its setup
        /// once, even if that setup failed.
        /// </summary>
        private static DiagClientX diagClient;
        private static bool diagPresent;
        private static bool diagStarted;

        /// <summary>String of progFlow description</summary>
        private static string progFlowDescription = string.Empty;

        /// <summary>Program flow indicator </summary>
        private static bool progFlowEnabled;

        /// <summary>Name of program flow software module</summary>
        private static string progFlowModule = string.Empty;
        /// <summary>
        /// Start fills these in before starting the client.
        /// </summary>
        private static string traceFileSet = string.Empty;
        private static string traceFilename = string.Empty;
        private static string traceRegLoc = string.Empty;

        #endregion

        /// <summary>
        /// Default constructor - set to private to avoid construction of this class.
        /// </summary>
        private Diag()
        {
        }


        /// <summary>
        /// Call AddTraceLevel on the diagnostic client object.
        /// </summary>
        /// <param name="traceLevel">trace level to add</param>
        /// <param name="traceLevelName">name of trace level</param>
        public static void DbAddTraceLevel(Diag.TraceLevels traceLevel, string traceLevelName)
        {
            // Before Start, or after a failed Start, diagClient may be null, so this guard is what
            // keeps the call safe.
            if (diagPresent)
            {
                diagClient.AddTraceLevel((int)traceLevel, traceLevelName);
            }
        }


        /// <summary>
        /// Asserts.
        /// </summary>
        /// <param name="condition">condition to trigger an assert</param>
        [DebuggerStepThrough]
        public static void DbAssert(bool condition)
        {
            // Frame 1 is the code that called DbAssert, so the report names the failing assert's
            // location. Without debug symbols the file name is null and the line number is 0.
            StackFrame caller = new StackFrame(1, true);
            DateTime now = DateTime.Now;
            if (!condition && diagPresent)
            {
                diagClient.HandleDiagException(caller.GetFileName(), caller.GetFileLineNumber(), string.Format(CultureInfo.InvariantCulture, "Assert in {0}", caller.GetMethod()));
            }
        }


        /// <summary>
        /// Enable or disable different trace levels throug a call to the diag service object.
        /// </summary>
        /// <param name="traceLevel">trace level to enable or disable</param>
        /// <param name="enabled">pass true to enable, false to disable</param>
        public static void DbEnableTraceLevel(Diag.TraceLevels traceLevel, bool enabled)
        {
            if (diagPresent)
            {
                diagClient.EnableTraceLevel((int)traceLevel, enabled);
            }
        }


        /// <summary>
        /// Frame 2 skips both DbEvent and its direct caller, so the reported location is one level
        /// further up. Form feeds, newlines and carriage returns become spaces so the event stays
        /// on one line; tabs are kept.
        /// </summary>
        [DebuggerStepThrough]
        public static void DbEvent(string message)
        {
            StackFrame caller = new StackFrame(2, true);
            DateTime now = DateTime.Now;
            message = Regex.Replace(message, "[\f\n\r]", " ");
            if (diagPresent)
            {
                diagClient.HandleDiagEvent(caller.GetFileName(), caller.GetFileLineNumber(), message);
            }
        }


        /// <summary>
        /// The message is sent as an exception, then the type name and each non-empty stack line
        /// are sent as Debug traces. Splitting on '\n' leaves a '\r' at each line end, and the
        /// replace turns it into a space. Those traces record this method's own frame as their
        /// location.
        /// </summary>
        [DebuggerStepThrough]
        public static void DbExcept(Exception ex)
        {
            if (ex != null)
            {
                string[] trace = ex.StackTrace.Split('\n');
                DbExcept(ex.Message);
                DbTrace(Diag.TraceLevels.TidDebug, ex.GetType().ToString());
                for (int i = 0; i <= trace.GetUpperBound(0); i++)
                {
                    if (trace[i].Length > 0)
                    {
                        DbTrace(Diag.TraceLevels.TidDebug, Regex.Replace(trace[i], "[\t\f\r]", " "));
                    }
                }

            }
        }

        /// <summary>
        /// Frame 2 means that, when called from DbExcept(Exception), the location is the code that
        /// called DbExcept(Exception). Null or empty messages are dropped.
        /// </summary>
        [DebuggerStepThrough]
        public static void DbExcept(string message)
        {
            StackFrame caller = new StackFrame(2, true);
            DateTime now = DateTime.Now;
            if (!string.IsNullOrEmpty(message))
            {
                message = Regex.Replace(message, "[\f\n\r]", " ");
                if (diagPresent)
                {
                    diagClient.HandleDiagException(caller.GetFileName(), caller.GetFileLineNumber(), message);
                }
            }
        }


        /// <summary>
        /// Only the message uses the requested level; the type name and stack lines always go out
        /// as Debug. The reported location is this method's own frame.
        /// </summary>
        [DebuggerStepThrough]
        public static void DbTrace(Diag.TraceLevels traceLevel, Exception ex)
        {
            if (diagPresent && (ex != null))
            {
                string[] trace = ex.StackTrace.Split('\n');
                DbTrace(traceLevel, ex.Message);
                DbTrace(Diag.TraceLevels.TidDebug, ex.GetType().ToString());
                for (int i = 0; i <= trace.GetUpperBound(0); i++)
                {
                    if (trace[i].Length > 0)
                    {
                        DbTrace(Diag.TraceLevels.TidDebug, Regex.Replace(trace[i], "[\t\f\r]", " "));
                    }
                }
            }
        }


        /// <summary>
        /// Frame 1 is the direct caller. Tabs are flattened here as well as line breaks.
        /// </summary>
        [DebuggerStepThrough]
        public static void DbTrace(Diag.TraceLevels traceLevel, string message)
        {
            if (diagPresent && !string.IsNullOrEmpty(message))
            {
                StackFrame caller = new StackFrame(1, true);
                message = Regex.Replace(message, "[\t\f\n\r]", " ");
                DbTrace(traceLevel, caller.GetFileName(), message, caller.GetFileLineNumber());
            }
        }


        /// <summary>
        /// The pieces are joined with no separator, so ("Count=", "3") gives "Count=3". A null
        /// array throws only when diagnostics are present. A call with a single string binds to the
        /// string overload, not this one.
        /// </summary>
        [DebuggerStepThrough]
        public static void DbTrace(Diag.TraceLevels traceLevel, params string[] diagText)
        {
            if (!diagPresent)
            {
                return;
            }

            if (diagText != null)
            {
                StackFrame caller = new StackFrame(1, true);
                StringBuilder messageText = new StringBuilder();
                for (int i = 0; i < diagText.GetLength(0); i++)
                {
                    messageText.Append(diagText[i]);
                }

                DbTrace(traceLevel, caller.GetFileName(), Regex.Replace(messageText.ToString(), "[\t\f\n\r]", " "), caller.GetFileLineNumber());
            }
            else
            {
                throw new ArgumentNullException("diagText");
            }
        }


        /// <summary>
        /// The trace text is just the calling method's name. progFlowEnabled is read once in Start,
        /// so later changes to the ProgramFlow level are not seen here.
        /// </summary>
        [DebuggerStepThrough]
        public static void DbTraceProgramFlow()
        {
            if (diagPresent && progFlowEnabled)
            {
                StackFrame caller = new StackFrame(1, true);
                DbTrace(Diag.TraceLevels.TidProgramFlow, caller.GetFileName(), caller.GetMethod().Name, caller.GetFileLineNumber());
            }
        }


        /// <summary>
        /// For a caller named Load with text abc, the message becomes Load : "abc"; with empty text
        /// it is just Load.
        /// </summary>
        [DebuggerStepThrough]
        public static void DbTraceProgramFlow(string text)
        {
            if (diagPresent && progFlowEnabled)
            {
                StackFrame caller = new StackFrame(1, true);
                if (!string.IsNullOrEmpty(text))
                {
                    text = string.Format(CultureInfo.InvariantCulture, "{0} : \"{1}\"", caller.GetMethod().Name, text);
                }
                else
                {
                    text = caller.GetMethod().Name;
                }

                DbTrace(Diag.TraceLevels.TidProgramFlow, caller.GetFileName(), text, caller.GetFileLineNumber());
            }
        }


        /// <summary>
        /// Starts the diagnostic client once and registers the trace levels.
        /// If the client cannot be created or started, diagnostics are disabled.
        /// </summary>
        /// <returns>True if diagnostics had not been started before this call, otherwise false.</returns>
        public static bool Start()
        {
            // The result is computed before any setup, so a second call returns false even if the
            // first call failed.
            bool result = !diagStarted;
            try
            {
                if (!diagStarted)
                {

                    traceFilename = "pcr.exe";
                    traceFileSet = "PCR Service";
                    traceRegLoc = "PCR Service";

                    // diagStarted is set before the client is created, so a failed creation is
                    // never retried. diagPresent must be true before the AddTraceLevel calls,
                    // because DbAddTraceLevel checks it.
                    diagStarted = true;
                    diagClient = new DiagClientXClass();
                    diagPresent = true;
                    Diag.DbAddTraceLevel(Diag.TraceLevels.TidInfo, TraceInfo);
                    Diag.DbAddTraceLevel(Diag.TraceLevels.TidDebug, TraceDebug);
                    Diag.DbAddTraceLevel(Diag.TraceLevels.TidProgramFlow, TraceProgramFlow);
                    diagClient.Start(traceFilename, TraceGroupName, traceFileSet, traceRegLoc);
                    progFlowEnabled = diagClient.TraceLevelEnabled((int)Diag.TraceLevels.TidProgramFlow);
                }
            }
            catch
            {
                // An exception from creating, registering or starting the client turns off all
                // later output. diagClient may stay non-null but is no longer used.
                diagPresent = false;
            }

            return result;
        }


        [DebuggerStepThrough]
        private static void DbTrace(Diag.TraceLevels traceLevel, string module, string message, int soureLine)
        {
            if (!diagPresent)
            {
                return;
            }
            if (module == null)
            {
                module = string.Empty;
                soureLine = 0;
            }

            // Info traces are always passed on. Any value outside the three enum members matches
            // no case and is dropped.
            switch (traceLevel)
            {
                case Diag.TraceLevels.TidInfo:
                    diagClient.HandleDiagTrace((int)traceLevel, module, soureLine, message);
                    break;

                case Diag.TraceLevels.TidDebug:
                {
                    // A Debug trace is skipped when its module and message match the last Debug
                    // trace that was sent. The line number is not compared, so the same text from
                    // two lines of one file in a row is sent once.
                    if (module.Equals(debugModule, StringComparison.InvariantCulture) && message.Equals(debugDescription, StringComparison.InvariantCulture))
                    {
                        break;
                    }

                    diagClient.HandleDiagTrace((int)traceLevel, module, soureLine, message);
                    debugModule = module;
                    debugDescription = message;
                    break;
                }

                case Diag.TraceLevels.TidProgramFlow:
                {
                    // ProgramFlow keeps its own last module and message, separate from Debug. For
                    // example, DbTraceProgramFlow called in a loop logs only the first pass,
                    // unless another ProgramFlow trace comes in between.
                    if (module.Equals(progFlowModule, StringComparison.InvariantCulture) && message.Equals(progFlowDescription, StringComparison.InvariantCulture))
                    {
                        break;
                    }

                    diagClient.HandleDiagTrace((int)traceLevel, module, soureLine, message);
                    progFlowModule = module;
                    progFlowDescription = message;
                    break;
                }
            }
        }

    }
}
