using System;
using System.Security;
using System.Windows.Forms;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Reports exceptions that no code of a program handled; the exception text itself goes to
    /// the trace only.
    /// </summary>
    public sealed class ExceptionHandler
    {
        private const string Caption = "Application Error";

        private ExceptionHandler()
        {
        }

        /// <summary>
        /// Reports an exception of the user interface thread.
        /// </summary>
        /// <returns>Abort when the program must end.</returns>
        public static DialogResult ApplicationThreadException(Exception ex, string productName)
        {
            Diag.Except(ex);
            if (ex is SecurityException)
            {
                MsgBox.Show("This application requires full-trust security permissions to execute.", Caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return DialogResult.Abort;
            }

            return MsgBox.Show(General.Format("Unhandled exception in {0}.", productName), Caption, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Stop);
        }

        /// <summary>
        /// Reports an exception of another thread; the program ends after it.
        /// </summary>
        public static void CurrentDomainUnhandledException(Exception ex, string productName)
        {
            Diag.Except(ex);
            MsgBox.Show(General.Format("Unhandled exception in {0}; the program ends.", productName), Caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
    }
}
