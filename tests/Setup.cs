using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalsaZa.Tests
{
    /// <summary>
    /// The built programs, an engine installed by the installer stand-in, and a window driver.
    /// </summary>
    internal static class Setup
    {
        public const string EngineKey = @"SOFTWARE\IT Hit\WebDAV Server Engine .NET";
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        public static readonly string Root = Path.GetDirectoryName(Bin);
        public static readonly string Temp = Path.Combine(Path.GetTempPath(), "galsaza-tests");
        public static readonly string InstallPath = Path.Combine(Temp, "install");

        static Setup()
        {
            // The runsettings point both registry stores here; each run starts them empty.
            foreach (string folder in new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"), Temp })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// Runs the installer stand-in: InstallPath and both versions' flags, wizard and engine files.
        /// </summary>
        public static void Install()
        {
            Assert.Equal(0, Main("EngineInstaller/EngineInstaller.exe", InstallPath));
        }

        /// <summary>
        /// Runs a program's Main; a path not rooted is taken under the build's bin folder.
        /// </summary>
        public static int Main(string program, params string[] args)
        {
            return (int)Assembly.LoadFrom(Path.Combine(Bin, program)).EntryPoint.Invoke(null, new object[] { args });
        }

        public static string WizardBin(string version)
        {
            return Path.Combine(InstallPath, "v" + version, "VSWizard14", "bin");
        }

        /// <summary>
        /// Runs action on a UI thread while a timer answers the windows it opens: a message box is
        /// read and closed; any other window gets the next step, or is closed when none is left.
        /// </summary>
        public static List<string> Ui(Action action, params Action<Form>[] steps)
        {
            List<string> boxes = new List<string>();
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                Queue<Action<Form>> queue = new Queue<Action<Form>>(steps);
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 })
                {
                    timer.Tick += delegate
                    {
                        Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                        FieldInfo text = form == null ? null : form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text != null)
                        {
                            boxes.Add((string)text.GetValue(form));
                            form.Close();
                        }
                        else if (form != null)
                        {
                            // Invoked after this tick, so that a box the step opens gets ticks too.
                            form.BeginInvoke(queue.Count > 0 ? queue.Dequeue() : f => f.Close(), form);
                        }
                    };
                    timer.Start();
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
            return boxes;
        }

        public static IEnumerable<Control> All(Control root)
        {
            return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static void Click(Form form, string button)
        {
            All(form).OfType<Button>().Single(b => b.Text == button).PerformClick();
        }
    }
}
