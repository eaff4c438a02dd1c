using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IPDect.DrawingObjectsLibrary;
using Xunit;

// The program's forms share static state (file handling, settings, the test host's dc_config.ini).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LocationBuilder.Tests
{
    /// <summary>
    /// FormMain started as the program starts it, with the shipped dc_config.ini beside the test
    /// host; its handlers are called as its menus and buttons call them, and the dialogs they open
    /// are answered in turn.
    /// </summary>
    internal sealed class Ui : IDisposable
    {
        internal static readonly string Data = Path.Combine(Path.GetTempPath(), "lb-" + Guid.NewGuid().ToString("N"));
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly string config = Path.Combine(Application.StartupPath, "dc_config.ini");
        private readonly Queue<Func<Form, bool>> answers = new Queue<Func<Form, bool>>();
        private readonly Timer timer = new Timer();

        internal Ui()
        {
            System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dc_config.ini"), config, true);
            Directory.CreateDirectory(Data);
            Form = new FormMain();
            Form.Show();
            timer.Interval = 100;
            DateTime answered = DateTime.Now;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form == Form || !form.Visible)
                        continue;
                    if (answers.Count > 0 && answers.Peek()(form))
                    {
                        answers.Dequeue();
                        answered = DateTime.Now;
                        return;
                    }
                    // A dialog no answer fits is closed after a while, so the test ends and fails.
                    if (DateTime.Now - answered > TimeSpan.FromSeconds(20))
                    {
                        form.Close();
                        answered = DateTime.Now;
                        return;
                    }
                }
            };
            timer.Start();
        }

        internal FormMain Form { get; private set; }

        /// <summary>
        /// A new Ui with the sample site opened from the File menu.
        /// </summary>
        internal static Ui Open()
        {
            Ui ui = new Ui();
            ui.AnswerFile(File("site.xml", FileJobTests.Site));
            ui.Call("MenuItemFileOpen_Click");
            return ui;
        }

        internal Area Area
        {
            get { return Get<Area>("area"); }
        }

        internal MapPanel Map
        {
            get { return Get<MapPanel>("PanelMap"); }
        }

        /// <summary>
        /// The prompts of the message boxes answered.
        /// </summary>
        internal List<string> Prompts { get; } = new List<string>();

        internal static string File(string name, string text)
        {
            Directory.CreateDirectory(Data);
            string path = Path.Combine(Data, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A plan image, 400 x 300.
        /// </summary>
        internal static string Image(string name)
        {
            Directory.CreateDirectory(Data);
            string path = Path.Combine(Data, name);
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(400, 300))
            {
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        internal T Get<T>(string field)
        {
            return (T)typeof(FormMain).GetField(field, Private).GetValue(Form);
        }

        /// <summary>
        /// Calls an event handler of FormMain; sender names a field (a menu item) or is null.
        /// </summary>
        internal void Call(string handler, string sender = null)
        {
            Call(handler, sender == null ? null : Get<object>(sender), EventArgs.Empty);
        }

        internal void Call(string handler, object sender, EventArgs e)
        {
            typeof(FormMain).GetMethod(handler, Private).Invoke(Form, new object[] { sender, e });
        }

        /// <summary>
        /// The next dialog of type T is filled in and closed with the button of that text.
        /// </summary>
        internal void Answer<T>(Action<T> fill, string button) where T : Form
        {
            answers.Enqueue(form =>
            {
                if (!(form is T))
                    return false;
                fill((T)form);
                Click(form, button);
                return true;
            });
        }

        /// <summary>
        /// The next message box is closed with the button of that text; its prompt is kept.
        /// </summary>
        internal void Answer(string button)
        {
            Answer<AlneTra.CommonLibrary.FormMsgBox>(box => Prompts.Add(box.Prompt), button);
        }

        /// <summary>
        /// The next file dialog (Mono's) takes the path and is closed with Open or Save.
        /// </summary>
        internal void AnswerFile(string path)
        {
            answers.Enqueue(form =>
            {
                if (form.GetType().Name != "DialogForm")
                    return false;
                foreach (ComboBox box in All<ComboBox>(form))
                {
                    if (box.DropDownStyle == ComboBoxStyle.DropDown)
                        box.Text = path;
                }
                Click(form, form.Text.StartsWith("Save") || form.Text.StartsWith("Export") ? "Save" : "Open");
                return true;
            });
        }

        internal static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T)
                    yield return (T)control;
                foreach (T inner in All<T>(control))
                    yield return inner;
            }
        }

        /// <summary>
        /// Clicks after the timer's tick: a dialog the click opens must not block the timer.
        /// </summary>
        private static void Click(Form form, string text)
        {
            foreach (Button button in All<Button>(form))
            {
                if (button.Visible && button.Text == text)
                {
                    form.BeginInvoke((MethodInvoker)button.PerformClick);
                    return;
                }
            }
            throw new InvalidOperationException(form.Text + " has no button " + text);
        }

        public void Dispose()
        {
            timer.Dispose();
            Form.Dispose();
            System.IO.File.Delete(config);
        }
    }
}
