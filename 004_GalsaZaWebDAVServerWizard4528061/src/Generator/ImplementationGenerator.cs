/*
 * Adds a server implementation to the project chosen in Visual Studio when the wizard finishes. It
 * first checks that the engine DLL and the implementation's Samples subfolder exist beside this
 * assembly. It then adds the engine, as a bin copy for a web site and as an assembly reference
 * otherwise, and copies every sample file into the project folder under its relative path. Last,
 * it writes any license found under the engine's HKLM key as License.lic. Progress and the reason
 * for a failure go to the status label that the wizard passes as view.
 */
using System.IO;
using EnvDTE;
using Microsoft.Win32;
using VSLangProj;
using Label = System.Windows.Forms.Label;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Generator
{
    /// <summary>
    /// Adds the engine, the implementation's sample files and the stored license to the project.
    /// </summary>
    public class ImplementationGenerator : GeneratorBase
    {
        public override bool Generate(object view)
        {
            Label status = (Label)view;
            string folder = Path.GetDirectoryName(GetType().Assembly.Location);
            string engine = Path.Combine(folder, "GalsaZa.WebDAV.Server.dll");
            // Implementation names the subfolder, so "WebDAV" gives Samples\WebDAV next to this
            // assembly.
            string samples = Path.Combine(folder, "Samples", Params.Implementation);
            // Everything needed is looked for first, so that nothing is half added.
            foreach (string needed in new[] { engine, samples })
            {
                // A path passes if it exists either as a file or as a folder.
                if (!File.Exists(needed) && !Directory.Exists(needed))
                {
                    status.Text = "Cannot find " + needed;
                    return false;
                }
            }

            Project project = Params.Project;
            // FullPath is the project's folder on disk; every copied file goes under it.
            string target = project.Properties.Item("FullPath").Value.ToString();
            status.Text = "Adding the engine...";
            if (Params.ProjectType == EnvDTEProjectType.WebSite)
            {
                // A web site has no reference list, so the engine goes into its bin folder, which
                // is created if missing; an existing copy is overwritten.
                Directory.CreateDirectory(Path.Combine(target, "bin"));
                File.Copy(engine, Path.Combine(target, "bin", "GalsaZa.WebDAV.Server.dll"), true);
            }
            else
            {
                ((VSProject)project.Object).References.Add(engine);
            }

            status.Text = "Adding the implementation...";
            foreach (string file in Directory.GetFiles(samples, "*", SearchOption.AllDirectories))
            {
                // Cutting the samples path and its separator keeps the relative path:
                // Samples\WebDAV\DavHandler.cs becomes target\DavHandler.cs, and a file in a
                // subfolder keeps that subfolder.
                string copy = Path.Combine(target, file.Substring(samples.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
                AddToProject(copy);
            }

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LicenseGenerator.EngineKey))
            {
                // If the key or its License string is missing, the implementation is still added,
                // just without a license file.
                string license = key == null ? null : key.GetValue("License") as string;
                if (license != null)
                {
                    string licenseFile = Path.Combine(target, "License.lic");
                    File.WriteAllText(licenseFile, license);
                    AddToProject(licenseFile);
                }
            }
            status.Text = "The server implementation is added.";
            return true;
        }

        /// <summary>
        /// A web application lists its files in its project; a web site holds whatever its folder does.
        /// </summary>
        private void AddToProject(string file)
        {
            // Called only after the file is on disk, since AddFromFile adds an existing file.
            if (Params.ProjectType != EnvDTEProjectType.WebSite)
            {
                Params.Project.ProjectItems.AddFromFile(file);
            }
        }
    }
}
