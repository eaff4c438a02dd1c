using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DapSyncAnalyzer;
using IPDect.CommonLibrary;
using Xunit;

// The forms share one message loop and the tracking test puts a file beside the test host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DapSyncAnalyzer.Tests
{
    /// <summary>
    /// The program's start, the files the jobs read, and a user's hand on its forms and dialogs.
    /// </summary>
    internal static class Program
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "dsa-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// RPN 1 and 10 are cluster masters. 5 hears its master with phase difference 300, 6 hears
        /// nobody, 7 is locked on 1 three levels down.
        /// </summary>
        internal static readonly string Visibility;

        static Program()
        {
            General.SetApplicationTitle("DAP Sync Analyzer", "DapSyncAnalyzer.exe");
            Diag.Start();
            Directory.CreateDirectory(Folder);
            Visibility = File("visadm.txt",
                "VISIBILITY INFORMATION:",
                "RPN = 1, locked on 1 at distance 000 from root 1: 2/50/10 3/45/20 4/30/5 7/25/4",
                "RPN = 2, locked on 1 at distance 001 from root 1: 1/52/10 3/40/8 5/35/12",
                "RPN = 3, locked on 1 at distance 001 from root 1: 1/44/20 2/41/8 4/38/6",
                "RPN = 4, locked on 3 at distance 002 from root 1: 3/37/6 1/28/5",
                "RPN = 5, locked on 2 at distance 002 from root 1: 2/33/300",
                "RPN = 6, locked on 4 at distance 003 from root 1:",
                "RPN = 7, locked on 1 at distance 003 from root 1: 1/25/4",
                "RPN = 10, locked on 10 at distance 000 from root 10: 11/60",
                "RPN = 11, locked on 10 at distance 001 from root 10: 10/58");
        }

        internal static string File(string name, params string[] lines)
        {
            string path = Path.Combine(Folder, name);
            System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Runs the handler on every form that opens until it returns true.
        /// </summary>
        internal static IDisposable Answer(Func<Form, bool> handler)
        {
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Visible && handler(form))
                    {
                        timer.Stop();
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        internal static bool Close(Form form)
        {
            form.Close();
            return true;
        }

        /// <summary>
        /// Types the path into the next file dialog and presses its Open (or Save) button.
        /// </summary>
        internal static IDisposable ChooseFile(string path)
        {
            return Answer(form =>
            {
                ComboBox name = Controls<ComboBox>(form).FirstOrDefault(box => box.DropDownStyle == ComboBoxStyle.DropDown);
                Button open = Controls<Button>(form).FirstOrDefault(button => button.Text == "Open");
                if (name == null || open == null)
                {
                    return false;
                }
                name.Text = path;
                open.PerformClick();
                return true;
            });
        }

        /// <summary>
        /// Clicks the button of that text on the next form that has one.
        /// </summary>
        internal static IDisposable Click(string buttonText)
        {
            return Answer(form =>
            {
                Button button = Controls<Button>(form).FirstOrDefault(control => control.Text == buttonText);
                if (button != null)
                {
                    button.PerformClick();
                }
                return button != null;
            });
        }

        internal static IEnumerable<T> Controls<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T)
                {
                    yield return (T)control;
                }
                foreach (T child in Controls<T>(control))
                {
                    yield return child;
                }
            }
        }

        internal static MenuItem Menu(Form form, string menu, string item)
        {
            return form.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == menu).MenuItems.Cast<MenuItem>().Single(m => m.Text == item);
        }

        internal static TreeNode Node(TreeViewDSA tree, int rpn)
        {
            return tree.RpnToNode(rpn);
        }
    }
}
