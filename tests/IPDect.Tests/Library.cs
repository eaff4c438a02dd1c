using System;
using System.IO;
using System.Windows.Forms;
using AlneTra.CommonLibrary;
using IPDect.CommonLibrary;
using IPDect.DataLibrary;
using IPDect.EncryptionLibrary;
using Xunit;

// EncryptionHandler keeps its position in the number table in a static field.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPDect.Tests
{
    /// <summary>
    /// Does what the host program of the libraries does at its start, once.
    /// </summary>
    internal static class Library
    {
        static Library()
        {
            General.SetApplicationTitle("IPDect Tests", "/opt/dap/dapconf.exe");
            Diag.Start();
            EncryptionHandler.Initialize(false);
            DataFiles.Initialize();
        }

        /// <summary>
        /// Runs the start above (once).
        /// </summary>
        internal static void Start()
        {
        }

        internal static Defaults Defaults()
        {
            Defaults defaults = new Defaults("Zentevik");
            Assert.True(defaults.ReadFile(3));
            return defaults;
        }

        internal static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ipdect-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string File(string name, string text)
        {
            string path = Path.Combine(Folder(), name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }
    }

    /// <summary>
    /// Answers the next FormMsgBox that opens by clicking the button with the given text, and
    /// keeps its prompt.
    /// </summary>
    internal sealed class DialogAnswer : IDisposable
    {
        private readonly Timer timer = new Timer();

        internal DialogAnswer(string buttonText)
        {
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    FormMsgBox box = form as FormMsgBox;
                    if (box != null && box.Visible)
                    {
                        timer.Stop();
                        Prompt = box.Prompt;
                        foreach (Control control in box.Controls)
                        {
                            if (control is Button && control.Visible && control.Text == buttonText)
                            {
                                ((Button)control).PerformClick();
                            }
                        }

                        box.Close();
                        return;
                    }
                }
            };
            timer.Start();
        }

        internal string Prompt { get; private set; }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
