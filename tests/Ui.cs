using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace UartIAPtool.Tests
{
    /// <summary>
    /// Drives the real Form1 in this thread's message loop: its controls and handlers are reached
    /// by reflection, as a user's click would reach them.
    /// </summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>A new folder to serve as ProgramData, where the settings file goes.</summary>
        public static string NewProgramData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "iaptest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("ProgramData", dir);
            return dir;
        }

        /// <summary>Starts the main window as Program.Main does and lets it show.</summary>
        public static Form1 Start()
        {
            Form1.gData.iapBaudrate = "";
            Form1.gData.apBaudrate = "";
            Form1.gData.versionOffset = "";
            Form1 form = new Form1();
            form.Show();
            Pump(100);
            return form;
        }

        public static T Get<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, Any).GetValue(form);
        }

        public static string Text(Form form, string name)
        {
            return Get<Control>(form, name).Text;
        }

        /// <summary>Calls an event handler of the form as the control's event would.</summary>
        public static void Raise(Form form, string handler, EventArgs e)
        {
            form.GetType().GetMethod(handler, Any).Invoke(form, new object[] { form, e });
            Pump(20);
        }

        public static void Click(Form form, string handler)
        {
            Raise(form, handler, EventArgs.Empty);
        }

        public static void Drop(Form form, string file)
        {
            DataObject data = new DataObject(DataFormats.FileDrop, new string[] { file });
            Raise(form, "Form1_DragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
        }

        public static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            } while (DateTime.Now < end);
        }

        /// <summary>Pumps messages until the condition holds or the time runs out.</summary>
        public static bool WaitFor(Func<bool> condition, int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Pump(20);
            }
            return true;
        }

        /// <summary>
        /// Runs an action that opens a modal window (a message box or dialog) and hands that window
        /// to answer, which must close it. Returns the window's title, or null when none opened.
        /// </summary>
        public static string WithModal(Action action, Action<Form> answer)
        {
            List<Form> before = new List<Form>();
            foreach (Form f in Application.OpenForms)
            {
                before.Add(f);
            }
            string title = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (!before.Contains(f) && f.Visible)
                    {
                        timer.Stop();
                        title = f.Text;
                        answer(f);
                        return;
                    }
                }
            };
            timer.Start();
            action();
            timer.Stop();
            timer.Dispose();
            return title;
        }

        /// <summary>Sets the advanced settings dialog's fields and closes it with OK or Cancel.</summary>
        public static void Advanced(Form1 form, string iap, string ap, string offset, bool ok)
        {
            WithModal(() => Click(form, "btnAdvance_Click"), dialog =>
            {
                Get<ComboBox>(dialog, "cmbIAPBaudrate").Text = iap;
                Get<ComboBox>(dialog, "cmbAPBaudrate").Text = ap;
                Get<TextBox>(dialog, "txtVerOffset").Text = offset;
                Get<Button>(dialog, ok ? "btnOK" : "btnCancel").PerformClick();
            });
        }

        /// <summary>
        /// Runs an action that may show a message box, closes the box as its OK button would and
        /// returns its text, or null when none showed.
        /// </summary>
        public static string Message(Action action)
        {
            string text = null;
            WithModal(action, box =>
            {
                text = Get<string>(box, "msgbox_text");
                box.DialogResult = DialogResult.OK;
            });
            return text;
        }

        public static string Fixture(string dir, string name, byte[] content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// A firmware image of the given length with a version block at the offset: 0x5AA5,
        /// 0xFFFFA55A, the text's length and the text, as Form1.readFileData reads it.
        /// </summary>
        public static byte[] Firmware(int length, uint offset, string version)
        {
            byte[] bin = new byte[length];
            for (int i = 0; i < length; i++)
            {
                bin[i] = (byte)(i * 7 + 3);
            }
            BitConverter.GetBytes(0x5AA5u).CopyTo(bin, offset);
            BitConverter.GetBytes(0xFFFFA55Au).CopyTo(bin, offset + 4);
            BitConverter.GetBytes((uint)version.Length).CopyTo(bin, offset + 8);
            System.Text.Encoding.ASCII.GetBytes(version).CopyTo(bin, offset + 12);
            return bin;
        }
    }
}
