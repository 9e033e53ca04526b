using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CanonHDRCaptureGui;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CanonHDRCaptureTests
{
    /// <summary>
    /// Drives the program's windows on the test's thread: pumps their messages, finds their
    /// controls and answers the modal dialogs they open. Also the stand-in's test functions.
    /// </summary>
    static class Gui
    {
        [DllImport("CameraSdk")]
        public static extern void CameraStandInTurnModeDial(ushort mode);

        [DllImport("CameraSdk")]
        public static extern void CameraStandInUnplug();

        public static void Pump(Func<bool> done, int timeoutMs = 30000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("the program did not get there");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>
        /// Calls a private handler the way a user's action would raise it.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>
        /// Runs open, which shows a modal dialog, and answers that dialog with answer as soon as it
        /// is shown. Returns the dialog's text.
        /// </summary>
        public static string AnswerDialog(Action open, Action<Form> answer)
        {
            string text = null;
            Form before = Form.ActiveForm;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal && form.Visible)
                    {
                        timer.Stop();
                        // A message box draws its text, which Mono keeps in msgbox_text.
                        FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        text = form.Text + "|" + (message != null ? message.GetValue(form) : "") + "|" + string.Join("|", Texts(form));
                        answer(form);
                        return;
                    }
                }
            };
            timer.Start();
            open();
            timer.Stop();
            timer.Dispose();
            return text;
        }

        static string[] Texts(Control control)
        {
            System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
            foreach (Control child in control.Controls)
            {
                texts.Add(child.Text);
                texts.AddRange(Texts(child));
            }
            return texts.ToArray();
        }

        public static void CloseAll()
        {
            foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
            {
                ((Form)form).Close();
                ((Form)form).Dispose();
            }
            Application.DoEvents();
        }
    }

    /// <summary>
    /// The program as AppMain starts it: MainForm shown, which shows the HDRSequence window; the
    /// image path is a new temporary folder.
    /// </summary>
    class Program : IDisposable
    {
        public readonly MainForm Main;
        public readonly string ImageFolder;

        public Program()
        {
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            // Each run starts from the default settings, whatever an earlier run saved.
            CanonHDRCaptureGui.Properties.Settings.Default.Reset();
            ImageFolder = Path.Combine(Path.GetTempPath(), "hdr-" + Guid.NewGuid().ToString("N"));
            Main = new MainForm();
            Main.Show();
            Gui.Find<TextBox>(Main, "pathTextBox").Text = ImageFolder;
            Gui.Pump(() => Main.Visible);
        }

        public HDRSequenceForm SequenceWindow
        {
            get { return (HDRSequenceForm)Gui.Field(Main, "sequenceWindow"); }
        }

        public HDRSequenceController SequenceController
        {
            get { return (HDRSequenceController)Gui.Field(Main, "sequenceController"); }
        }

        public CameraControl CamControl
        {
            get { return (CameraControl)Gui.Field(Main, "camControl"); }
        }

        public string Status
        {
            get { return Gui.Find<Label>(Main, "statusBar").Text; }
        }

        public void Click(Control parent, string button)
        {
            Gui.Find<Button>(parent, button).PerformClick();
            Application.DoEvents();
        }

        public void Connect()
        {
            Click(Main, "connectButton");
            Gui.Pump(() => Status == "camera connected");
        }

        /// <summary>
        /// Connects, adds a timer entry and selects it, so the HDRSequence window edits it.
        /// </summary>
        public HDRIntervalSettings AddAndSelect()
        {
            Connect();
            Click(Main, "addButton");
            Gui.Find<ListBox>(Main, "timerListBox").SelectedIndex = 0;
            return SequenceWindow.Settings;
        }

        public void Dispose()
        {
            // A sequence that an interval started may still run; the program closes after it.
            HDRSequenceController sequences = SequenceController;
            Gui.Pump(() => !sequences.SequenceRunning);
            Gui.CloseAll();
        }
    }
}
