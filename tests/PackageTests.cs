/*
 * Runs the host's Main in this process against a new copy of the sample solution, with both
 * package builds loaded. It captures what the host prints, which includes each command's enabled
 * or disabled state, and the texts of any message boxes. It then checks the project files and site
 * folders that the commands change. Each test runs Setup.Install first, which lays down the
 * engine's registry record and wizard files. Solution must run before folder is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace GalsaZa.Tests
{
    /// <summary>
    /// Both Visual Studio packages, loaded by the host stand-in on a copy of the sample solution.
    /// </summary>
    public class PackageTests
    {
        private const string OnlyWeb = "WebDAV server implementation can be added to C# Web applications and Web sites only.";
        private const string AlreadyAdded = "WebDAV server implementation cannot be added to this project because it was already added.";
        /// <summary>
        /// Each Solution call sets this to the copy it creates, so a second call points it at the
        /// newer copy.
        /// </summary>
        private string folder;

        /// <summary>
        /// The sample solution with a class library, a Visual Basic site, a site that has the engine,
        /// a site on a server whose files SlnRelativePath gives and a project left unloaded.
        /// </summary>
        private string Solution()
        {
            // A new GUID folder for each call keeps the copies apart, because Setup clears Temp
            // only once, in its static constructor.
            folder = Path.Combine(Setup.Temp, Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Setup.Root, "stubs", "Sample"), folder);
            Directory.CreateDirectory(Path.Combine(folder, "ClassLib"));
            // This project file has no ProjectTypeGuids, so the host gives the project's C# kind
            // as its type guids.
            File.WriteAllText(Path.Combine(folder, "ClassLib", "ClassLib.csproj"), "<Project><ItemGroup><Reference Include=\"System\" /></ItemGroup></Project>");
            Directory.CreateDirectory(Path.Combine(folder, "EngineSite", "bin"));
            // Only the presence of this file matters: the EngineSite case expects the AlreadyAdded
            // refusal because of it.
            File.WriteAllText(Path.Combine(folder, "EngineSite", "bin", "GalsaZa.WebDAV.Server.dll"), "");
            Directory.CreateDirectory(Path.Combine(folder, "VbSite"));
            Directory.CreateDirectory(Path.Combine(folder, "UrlSite"));
            string sln = Path.Combine(folder, "Sample.sln");
            // No Unloaded folder is created, so the host finds no project file and marks that
            // project unloaded. The UrlSite language argument closes the quote after Visual C# and
            // adds a second property line, SlnRelativePath = "UrlSite\", so the site keeps its URL
            // as its name and its files are read from the UrlSite folder.
            File.AppendAllText(sln, "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"ClassLib\", \"ClassLib\\ClassLib.csproj\", \"{1}\"\r\nEndProject\r\n"
                + "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Unloaded\", \"Unloaded\\Unloaded.csproj\", \"{3}\"\r\nEndProject\r\n"
                + Site("VbSite", "VbSite\\", "Visual Basic") + Site("EngineSite", "EngineSite\\", "Visual C#")
                + Site("UrlSite", "http://localhost/UrlSite", "Visual C#\"\r\n\t\tSlnRelativePath = \"UrlSite\\"));
            return sln;
        }

        private static string Site(string name, string path, string language)
        {
            // The kind is written in upper case here, and the host matches it ignoring case. A
            // folder site's path ends with a backslash.
            return "Project(\"{E24C65DC-7377-472B-9ABA-BC803B73C61A}\") = \"" + name + "\", \"" + path + "\", \"{2}\"\r\n"
                + "\tProjectSection(WebsiteProperties) = preProject\r\n\t\tDefaultWebSiteLanguage = \"" + language + "\"\r\n\tEndProjectSection\r\nEndProject\r\n";
        }

        /// <summary>
        /// This is a recursive copy. File.Copy throws if a target file already exists, which the
        /// fresh folder from Solution rules out.
        /// </summary>
        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// Runs the host with both packages; returns what it printed, and the message boxes' texts.
        /// </summary>
        private static string Host(string sln, string select, string click, out List<string> boxes, params Action<Form>[] steps)
        {
            List<string> args = new List<string> { sln };
            // 4.5.2909 is loaded first, so without sorting its command comes ahead of the 4.5.2806
            // one, in separate groups, as the second run of the flag test expects.
            foreach (string version in new[] { "4_5_2909", "4_5_2806" })
            {
                args.Add("--load");
                args.Add(Path.Combine(Setup.Bin, "GalsaZa.WebDav.Server.Vsix" + version, "GalsaZa.WebDav.Server.Vsix" + version + ".dll"));
            }
            if (select != null)
            {
                args.AddRange(new[] { "--select", select });
            }
            if (click != null)
            {
                args.AddRange(new[] { "--click", click });
            }
            StringWriter output = new StringWriter();
            // Console.Out is restored in finally even when Setup.Ui rethrows a failed assertion
            // from its thread, so later tests print to the real console.
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Main runs on Setup.Ui's STA thread. A nonzero exit code fails the Assert there,
                // and Ui rethrows that exception here.
                boxes = Setup.Ui(() => Assert.Equal(0, VsHost.Program.Main(args.ToArray())), steps);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static string Lines(params string[] lines)
        {
            // For example, Lines("----", "X") gives "  ----" and "  X" joined by the platform
            // newline.
            return string.Join(Environment.NewLine, lines.Select(l => "  " + l));
        }

        [Fact]
        public void LoadingWithTheFlagSortsBothFamiliesOnceAndClearsIt()
        {
            Setup.Install();
            List<string> boxes;
            // The first run after Install sees both versions' flags and sorts the commands. The
            // checks below show that it cleared the flags, so the second run leaves the commands
            // in load order.
            string sorted = Host(Solution(), "WebApp", null, out boxes);
            foreach (string family in new[] { "WebDAV", "CalDAV/CardDAV" })
            {
                string items = Lines("----", "Add " + family + " Server Implementation 4.5.2806...", "Add " + family + " Server Implementation 4.5.2909...", "----");
                // Splitting on the block and subtracting one counts how often it occurs. For
                // example, "aXbXc" split on "X" gives three pieces, which is two occurrences.
                Assert.Equal(2, sorted.Split(new[] { items }, StringSplitOptions.None).Length - 1);
            }
            Assert.Null(Registry.CurrentUser.OpenSubKey(Setup.EngineKey + @"\4.5.2909"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(Setup.EngineKey + @"\4.5.2806"));

            string unsorted = Host(Solution(), "WebApp", null, out boxes);
            Assert.Contains(Lines("----", "Add WebDAV Server Implementation 4.5.2909...", "----", "Add WebDAV Server Implementation 4.5.2806..."), unsorted);
            Assert.Empty(boxes);
        }

        /// <summary>
        /// C# web applications and sites, local or on a server, enable both commands of the
        /// version. A class library, a Visual Basic site, an unloaded project and a site that
        /// already has the engine disable them.
        /// </summary>
        [Theory]
        [InlineData("WebApp", "4.5.2909", null)]
        [InlineData("WebSite", "4.5.2806", null)]
        [InlineData("UrlSite", "4.5.2909", null)]
        [InlineData("ClassLib", "4.5.2909", OnlyWeb)]
        [InlineData("VbSite", "4.5.2806", OnlyWeb)]
        [InlineData("EngineSite", "4.5.2806", AlreadyAdded)]
        [InlineData("Unloaded", "4.5.2806", OnlyWeb)]
        public void CommandsAreEnabledOnlyWhereTheEngineCanBeAdded(string project, string version, string refusal)
        {
            Setup.Install();
            List<string> boxes;
            // A command is clicked only in the refusal cases, where the click must raise one
            // message box with the refusal. The enabled cases click nothing, so no wizard opens.
            string output = Host(Solution(), project, refusal == null ? null : "Add WebDAV Server Implementation " + version + "...", out boxes);
            string state = refusal == null ? "enabled" : "disabled";
            Assert.Contains("Add WebDAV Server Implementation " + version + "...: " + state, output);
            Assert.Contains("Add CalDAV/CardDAV Server Implementation " + version + "...: " + state, output);
            Assert.Equal(refusal == null ? new string[0] : new[] { refusal }, boxes);
        }

        [Fact]
        public void WithoutSelectionTheFirstProjectIsAsked()
        {
            Setup.Install();
            List<string> boxes;
            // With no --select argument, ActiveSolutionProjects is empty. Both versions must still
            // report enabled, judged on whichever project the sample lists ahead of the appended
            // ones.
            string output = Host(Solution(), null, null, out boxes);
            Assert.Contains("Add WebDAV Server Implementation 4.5.2909...: enabled", output);
            Assert.Contains("Add WebDAV Server Implementation 4.5.2806...: enabled", output);
        }

        [Fact]
        public void ClickWithoutRegistryRecordOrWizardSaysSo()
        {
            Setup.Install();
            // Without the HKLM engine key the click fails before any wizard runs. Only the start
            // of the box text is checked.
            Registry.LocalMachine.DeleteSubKeyTree(Setup.EngineKey);
            List<string> boxes;
            Host(Solution(), "WebApp", "Add WebDAV Server Implementation 4.5.2806...", out boxes);
            Assert.StartsWith("Registry record cannot be found", boxes.Single());

            // Reinstalling brings the key back. Deleting the 4.5.2909 wizard assembly then
            // triggers the other failure, reached here through that version's CalDAV/CardDAV
            // command.
            Setup.Install();
            File.Delete(Path.Combine(Setup.WizardBin("4.5.2909"), "GalsaZa.WebDAV.Server.Wizard.dll"));
            Host(Solution(), "WebApp", "Add CalDAV/CardDAV Server Implementation 4.5.2909...", out boxes);
            Assert.StartsWith("Probably IT Hit WebDAV Server Engine v4.5.2909 was uninstalled.", boxes.Single());
        }

        [Fact]
        public void WebDavOnWebApplicationAddsEngineSamplesAndLicense()
        {
            Setup.Install();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Setup.EngineKey))
            {
                key.SetValue("License", "LICENSE-5678");
            }
            string sln = Solution();
            List<string> boxes;
            // The wizard window gets a Finish click, and Setup.Ui closes any later window.
            Host(sln, "WebApp", "Add WebDAV Server Implementation 4.5.2909...", out boxes, form => Setup.Click(form, "Finish"));
            Assert.Empty(boxes);
            // Each item is appended to WebApp.csproj in its own ItemGroup. The reference also gets
            // a HintPath child, so it has an open tag, while Compile and Content items are
            // self-closing.
            string project = File.ReadAllText(Path.Combine(folder, "WebApp", "WebApp.csproj"));
            Assert.Contains("<Reference Include=\"GalsaZa.WebDAV.Server\">", project);
            Assert.Contains("<Compile Include=\"DavHandler.cs\" />", project);
            Assert.Contains("<Content Include=\"License.lic\" />", project);
            Assert.Equal("LICENSE-5678", File.ReadAllText(Path.Combine(folder, "WebApp", "License.lic")));

            // The same copy now references the engine, so the other version's command is disabled
            // and the click gives AlreadyAdded.
            string output = Host(sln, "WebApp", "Add WebDAV Server Implementation 4.5.2806...", out boxes);
            Assert.Contains("Add WebDAV Server Implementation 4.5.2806...: disabled", output);
            Assert.Equal(new[] { AlreadyAdded }, boxes);
        }

        [Fact]
        public void CalDavCardDavOnWebSiteCopiesEngineAndSamples()
        {
            Setup.Install();
            List<string> boxes;
            // A web site has no project file, so nothing is written to one. The engine must land
            // in the site's bin folder, and only the CalDAV/CardDAV handler is copied.
            Host(Solution(), "WebSite", "Add CalDAV/CardDAV Server Implementation 4.5.2806...", out boxes, form => Setup.Click(form, "Finish"));
            Assert.Empty(boxes);
            Assert.True(File.Exists(Path.Combine(folder, "WebSite", "bin", "GalsaZa.WebDAV.Server.dll")));
            Assert.True(File.Exists(Path.Combine(folder, "WebSite", "CalDavHandler.cs")));
            Assert.False(File.Exists(Path.Combine(folder, "WebSite", "DavHandler.cs")));
        }

        [Fact]
        public void MissingEngineLeavesTheProjectAsItWas()
        {
            Setup.Install();
            foreach (string version in new[] { "4.5.2909", "4.5.2806" })
            {
                // Removing the engine assembly from both versions' wizard folders leaves the
                // wizard nothing to copy.
                File.Delete(Path.Combine(Setup.WizardBin(version), "GalsaZa.WebDAV.Server.dll"));
            }
            string sln = Solution();
            string project = Path.Combine(folder, "WebApp", "WebApp.csproj");
            string before = File.ReadAllText(project);
            string status = null;
            List<string> boxes;
            // After Finish the wizard window stays open. The second step joins its label texts
            // with "|" and closes it.
            Host(sln, "WebApp", "Add WebDAV Server Implementation 4.5.2909...", out boxes, form => Setup.Click(form, "Finish"), form =>
            {
                status = string.Join("|", Setup.All(form).OfType<Label>().Select(l => l.Text));
                form.Close();
            });
            Assert.Contains("Cannot find ", status);
            Assert.Contains("GalsaZa.WebDAV.Server.dll", status);
            // The unchanged project file and the missing handler show that a failed run adds
            // nothing partway.
            Assert.Equal(before, File.ReadAllText(project));
            Assert.False(File.Exists(Path.Combine(folder, "WebApp", "DavHandler.cs")));
        }
    }
}
