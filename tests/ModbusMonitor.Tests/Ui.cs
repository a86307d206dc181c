using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModbusMonitor.Tests
{
    /// <summary>
    /// One UI thread with a message loop for every test: forms are made and used on it, so that
    /// Invoke from the program's worker threads and modal dialogs work as in the program.
    /// </summary>
    static class Ui
    {
        static Control invoker = Start();

        static Control Start()
        {
            Control made = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread th = new Thread(delegate ()
            {
                made = new Control();
                made.CreateControl();
                ready.Set();
                Application.Run();
            });
            th.IsBackground = true;
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
            ready.WaitOne();
            return made;
        }

        public static T Do<T>(Func<T> work)
        {
            return (T)invoker.Invoke(work);
        }

        public static void Do(Action work)
        {
            invoker.Invoke(work);
        }

        /// <summary>
        /// Starts work without waiting, for a click that opens a modal dialog.
        /// </summary>
        public static void Begin(Action work)
        {
            invoker.BeginInvoke(work);
        }

        /// <summary>
        /// Asks found on the UI thread until it gives a value other than null, for ten seconds.
        /// </summary>
        public static T WaitFor<T>(Func<T> found) where T : class
        {
            for (int i = 0; i < 200; i++)
            {
                T value = Do(found);
                if (value != null)
                {
                    return value;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true)[0];
        }

        public static Form OpenForm(string text)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.Text == text && form.Visible)
                {
                    return form;
                }
            }
            return null;
        }

        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Points Configuration at a new settings folder (XDG_DATA_HOME), holding a copy of
        /// settingsFile when one is given, and makes it load anew.
        /// </summary>
        public static string UseSettings(string settingsFile)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ModbusMonitor.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "SelreTra"));
            if (settingsFile != null)
            {
                File.Copy(settingsFile, Path.Combine(dir, "SelreTra", "ModbusMonitor.conf"));
            }
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            typeof(Configuration).GetField("Doc", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return Path.Combine(dir, "SelreTra", "ModbusMonitor.conf");
        }
    }
}
