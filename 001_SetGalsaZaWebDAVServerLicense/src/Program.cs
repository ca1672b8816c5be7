/*
 * Runs a registration wizard when the first argument is exactly "license", after hooking assembly
 * resolution so the wizard library loads from this program's folder. Other arguments do nothing,
 * and the exit code is 0 even if the wizard throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SetGalsaZaWebDAVServerLicense
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // With no arguments the program exits with code 1.
            if (args.Length < 1)
            {
                return 1;
            }

            string sCommand = args[0];
            // The ordinal comparison is case-sensitive, so "License" falls through to return 0.
            if (string.CompareOrdinal(sCommand, "license") == 0)
            {
                try
                {
                    AppDomain.CurrentDomain.AssemblyResolve += currentDomain_AssemblyResolve;

                    //Registration wizard UI
                    Application.EnableVisualStyles();
                    // Must run before any window is created, or WinForms throws.
                    Application.SetCompatibleTextRenderingDefault(false);
                    // Calling through a separate method means the wizard type is resolved only
                    // when that method is compiled, after the handler above is attached.
                    RunRegWizard();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }

                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Loads GalsaZa.WebDAV.Server.Wizard.dll assembly from folder containing current assembly.
        /// </summary>
        static Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("GalsaZa.WebDAV.Server.Wizard", StringComparison.InvariantCultureIgnoreCase))
            {
                string sPath = Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath);
                sPath = Path.Combine(sPath, "GalsaZa.WebDAV.Server.Wizard.dll");

                return Assembly.LoadFrom(sPath);
            }
            // Returning null lets other names resolve normally or fail.
            return null;
        }
        /// <summary>
        /// Registration wizard.
        /// </summary>
        static void RunRegWizard()
        {
            GalsaZa.WebDAV.Server.Wizard4_5_2806_10.WebDavWizard.RegistrationRun();
        }
    }
}
