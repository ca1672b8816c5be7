// Stand-in for the WebDAV server engine's installer, which can't be had here. It writes the
// registry values that the Visual Studio packages read and lays out the wizard folders of both
// package versions with what this program's folder holds: the built wizard, the license tool, the
// stand-in engine (stubs/Engine) and its Samples.
using System;
using System.IO;
using Microsoft.Win32;

namespace EngineInstaller
{
    public static class Program
    {
        private const string EngineKey = @"SOFTWARE\IT Hit\WebDAV Server Engine .NET";

        /// <summary>
        /// EngineInstaller install-folder [Visual Studio version, 14.0 when not given]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: EngineInstaller <install folder> [Visual Studio version]");
                return 1;
            }
            string installPath = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string vsVersion = args.Length > 1 ? args[1] : "14.0";
            string source = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EngineKey))
            {
                key.SetValue("InstallPath", installPath);
            }
            foreach (string version in new[] { "4.5.2909", "4.5.2806" })
            {
                // The flag that asks the package of this version to sort its menu items once.
                using (RegistryKey flag = Registry.CurrentUser.CreateSubKey(EngineKey + "\\" + version))
                {
                    flag.SetValue(vsVersion, 1);
                }
                string bin = Path.Combine(installPath, "v" + version, "VSWizard" + vsVersion.Split('.')[0], "bin");
                Copy(source, bin);
                Console.WriteLine("Installed " + bin);
            }
            return 0;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                if (!Path.GetFileName(file).StartsWith("EngineInstaller."))
                {
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
                }
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }
}
