using System;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using WELDATIA.Library.DIAGCLIENTCOMLib;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Diagnostic object of the IPDect programs; it hands events, exceptions and traces to the
    /// Diag@Net client once Start has been called, and does nothing before that.
    /// </summary>
    public sealed class Diag
    {
        /// <summary>
        /// Trace levels. The libraries and programs name the same five levels in several ways.
        /// </summary>
        public enum TraceLevels : int
        {
            /// <summary>Regular information messages</summary>
            Info = 0,

            /// <summary>Development messages</summary>
            Debug = 1,

            /// <summary>Indicates program flow by calling methods</summary>
            ProgramFlow = 2,

            /// <summary>Unexpected but handled situations</summary>
            Warning = 3,

            /// <summary>Errors</summary>
            Error = 4,

            Informational = Info,
            Normal = Info,
            Level0 = Info,
            TidDebug = Debug,
            Level1 = Debug,
            Lowest = Debug,
            WARNING = Warning,
            ERROR = Error,
            Exception = Error
        }

        #region Private Member Variables
        private const string TraceGroupName = "Dap Controller";

        private static string debugDescription = string.Empty;
        private static string debugModule = string.Empty;
        private static DiagClientX diagClient;
        private static bool diagPresent;
        private static bool diagStarted;
        private static string progFlowDescription = string.Empty;
        private static bool progFlowEnabled;
        private static string progFlowModule = string.Empty;
        #endregion

        private Diag()
        {
        }

        [DebuggerStepThrough]
        public static void Event(string message)
        {
            StackFrame caller = new StackFrame(1, true);
            if (diagPresent && !string.IsNullOrEmpty(message))
            {
                diagClient.HandleDiagEvent(caller.GetFileName(), caller.GetFileLineNumber(), OneLine(message));
            }
        }

        [DebuggerStepThrough]
        public static void Except(Exception ex)
        {
            if (ex != null)
            {
                HandleException(new StackFrame(1, true), ex.Message);
                TraceStack(ex);
            }
        }

        [DebuggerStepThrough]
        public static void Except(string message)
        {
            HandleException(new StackFrame(1, true), message);
        }

        /// <summary>
        /// Reports the message as an exception and throws it as a DiagException.
        /// </summary>
        [DebuggerStepThrough]
        public static void ExceptAndThrow(string message)
        {
            HandleException(new StackFrame(1, true), message);
            throw new DiagException(message);
        }

        /// <summary>
        /// Starts the diagnostic client once, for the running program, and registers the trace
        /// levels. If the client cannot be started, diagnostics stay off.
        /// </summary>
        /// <returns>True if diagnostics had not been started before this call, otherwise false.</returns>
        public static bool Start()
        {
            bool result = !diagStarted;
            try
            {
                if (!diagStarted)
                {
                    string program = (Assembly.GetEntryAssembly() ?? typeof(Diag).Assembly).GetName().Name;

                    diagStarted = true;
                    diagClient = new DiagClientXClass();
                    diagPresent = true;
                    // The level names in the order of their values.
                    string[] levelNames = new string[] { "Info", "Debug", "ProgramFlow", "Warning", "Error" };
                    for (int level = 0; level < levelNames.Length; level++)
                    {
                        diagClient.AddTraceLevel(level, levelNames[level]);
                    }

                    diagClient.Start(program, TraceGroupName, program, program);
                    progFlowEnabled = diagClient.TraceLevelEnabled((int)TraceLevels.ProgramFlow);
                }
            }
            catch
            {
                diagPresent = false;
            }

            return result;
        }

        [DebuggerStepThrough]
        public static void Trace(TraceLevels traceLevel, Exception ex)
        {
            if (diagPresent && ex != null)
            {
                Trace(traceLevel, new StackFrame(1, true), ex.Message);
                TraceStack(ex);
            }
        }

        /// <summary>
        /// The exception's type and stack, a Debug trace a line.
        /// </summary>
        private static void TraceStack(Exception ex)
        {
            Trace(TraceLevels.Debug, ex.GetType().ToString());
            foreach (string line in (ex.StackTrace ?? string.Empty).Split('\n'))
            {
                Trace(TraceLevels.Debug, line);
            }
        }

        [DebuggerStepThrough]
        public static void Trace(TraceLevels traceLevel, string message)
        {
            if (diagPresent)
            {
                Trace(traceLevel, new StackFrame(1, true), message);
            }
        }

        [DebuggerStepThrough]
        public static void Trace(TraceLevels traceLevel, params string[] diagText)
        {
            if (diagPresent && diagText != null)
            {
                Trace(traceLevel, new StackFrame(1, true), string.Concat(diagText));
            }
        }

        [DebuggerStepThrough]
        public static void TraceProgramFlow()
        {
            if (diagPresent && progFlowEnabled)
            {
                StackFrame caller = new StackFrame(1, true);
                Trace(TraceLevels.ProgramFlow, caller, caller.GetMethod().Name);
            }
        }

        [DebuggerStepThrough]
        public static void TraceProgramFlow(string text)
        {
            if (diagPresent && progFlowEnabled)
            {
                StackFrame caller = new StackFrame(1, true);
                Trace(TraceLevels.ProgramFlow, caller, string.IsNullOrEmpty(text) ? caller.GetMethod().Name : General.Format("{0} : \"{1}\"", caller.GetMethod().Name, text));
            }
        }

        private static void HandleException(StackFrame caller, string message)
        {
            if (diagPresent && !string.IsNullOrEmpty(message))
            {
                diagClient.HandleDiagException(caller.GetFileName(), caller.GetFileLineNumber(), OneLine(message));
            }
        }

        private static string OneLine(string message)
        {
            return Regex.Replace(message, "[\t\f\n\r]", " ");
        }

        /// <summary>
        /// A Debug or ProgramFlow trace that repeats the previous one of its level from the same
        /// module is dropped.
        /// </summary>
        private static void Trace(TraceLevels traceLevel, StackFrame caller, string message)
        {
            if (string.IsNullOrEmpty(message) || message.Trim().Length == 0)
            {
                return;
            }

            string module = caller.GetFileName() ?? string.Empty;
            message = OneLine(message);
            switch (traceLevel)
            {
                case TraceLevels.Debug:
                    if (module == debugModule && message == debugDescription)
                    {
                        return;
                    }

                    debugModule = module;
                    debugDescription = message;
                    break;

                case TraceLevels.ProgramFlow:
                    if (module == progFlowModule && message == progFlowDescription)
                    {
                        return;
                    }

                    progFlowModule = module;
                    progFlowDescription = message;
                    break;
            }

            diagClient.HandleDiagTrace((int)traceLevel, module, caller.GetFileLineNumber(), message);
        }
    }

    /// <summary>
    /// The error that Diag.ExceptAndThrow reports and throws.
    /// </summary>
    [Serializable]
    public class DiagException : Exception
    {
        public DiagException(string message) : base(message)
        {
        }
    }
}
