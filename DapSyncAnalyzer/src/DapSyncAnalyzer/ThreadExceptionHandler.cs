/*
 * Handles unhandled UI-thread exceptions. A SecurityException gets a full-trust message and the
 * application keeps running. Any other exception gets a generic error dialog. If showing that
 * dialog throws, a fatal message is attempted and the application exits.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace DapSyncAnalyzer
{
    internal class ThreadExceptionHandler  
    {
        /// <summary>
        /// Handles the thread exceptions.
        /// </summary>
        public static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            
            // Exact type comparison, so classes derived from SecurityException take the generic
            // path.
            if (e.Exception.GetType() == typeof(System.Security.SecurityException))
            {
                string str = "This application requires full-trust security permissions to execute." ;
                MessageBox.Show(str,"Security Failure",MessageBoxButtons.OK);
                return;
            }

            try
            {
                ShowThreadExceptionDialog(e.Exception) ;
            }
            catch
            {
                // The finally block makes sure Application.Exit runs even if the fatal message box
                // itself throws.
                try
                {
                    MessageBox.Show("Fatal Error","Fatal Error",MessageBoxButtons.OK,
                        MessageBoxIcon.Stop);
                }
                finally
                {
                    Application.Exit();
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Shows fixed text only; nothing from ex appears in the dialog.
        /// </summary>
        private static DialogResult ShowThreadExceptionDialog(Exception ex)
        {
            string content = "Unhandled Exception" ;
            return MessageBox.Show(content, "Application Error", MessageBoxButtons.OK,MessageBoxIcon.Stop) ;
        }
        #endregion
    }
}
