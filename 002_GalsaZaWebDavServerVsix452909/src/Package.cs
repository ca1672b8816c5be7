/*
 * Registers two menu commands that share one click handler and one status handler, and tells them
 * apart by command ID. At load, it can reorder both commands inside two command bars so that they
 * sit in caption order among neighbours with the same caption prefix, clearing redundant group
 * separators. This reordering runs only while a per-user registry value named after the shell
 * version exists, and that value is deleted afterwards. A click rechecks the active project and
 * locates a wizard assembly through a machine-wide registry install path. It then loads that
 * assembly and invokes a RunVsix method on matching types. The status handler runs the same
 * project check to enable or disable each command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;

using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using EnvDTE80;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using System.Diagnostics;
using VSLangProj;

namespace GalsaZa.WebDav.Server.Vsix4_5_2909
{
    /// <summary>
    /// Auto-loading on SolutionExists makes Initialize, and with it any pending menu reordering,
    /// run when a solution opens rather than on first command use.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "4.5.2909", IconResourceID = 400)] 
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    public sealed class VSixPackage4_5_2909 : Package
    {
        /// <summary>
        /// Shared prefix set by SortCurrentItem and read by IsGalsaZaControl, so it must be
        /// assigned before either that method or RemoveExtraSeparators runs; it holds whichever
        /// command was sorted last.
        /// </summary>
        private static string startOfCaption;

        /// <summary>
        /// Per-user key whose values, named by shell version string, mark that the menus still need
        /// sorting; its last path segment is the key name deleted once no values remain.
        /// </summary>
        private const string regVersionKey = @"SOFTWARE\IT Hit\WebDAV Server Engine .NET\4.5.2909";

        public VSixPackage4_5_2909()
        {
            Debug.WriteLine("Entering constructor for: {0}", this.ToString());
        }

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine("Entering Initialize() of: {0}", this);
            // The base initialization runs before any services are requested below.
            base.Initialize();
            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // Without the menu command service, neither command is registered and the menu
            // reordering is skipped as well.
            if (null != mcs)
            {
                // Create the command for the menu item.
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                // Both commands use the same callback, which forwards CommandID.ID so RunMethod
                // can pick the wizard mode.
                OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);
                CommandID menuCommandID2010 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuItem2010 = new OleMenuCommand(MenuItemCallback, menuCommandID2010);
                menuItem2010.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem2010);

                try 
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // A true result means no pending marker for this version, so the reordering
                    // happens at most once per marker.
                    if (IsConfiguredDuringFirstRun(dte.Version))
                    {
                        return;
                    }
                    // The marker check happens once above, so all four calls run even though each
                    // one deletes the marker.
                    SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 4.5.2909...");
                    SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 4.5.2909...");
                    SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 4.5.2909...");
                    SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 4.5.2909...");
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Moves command Add WebDAV/Caldav Implementation to be put after the certain command (command, that is in
        /// the list alphabetically right before command Add WebDAV/Caldav).
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBar cBar = ((CommandBars)dte.CommandBars)[commandBarName];
            // Keeps the first 15 characters, e.g. "Add WebDAV Serv" or "Add CalDAV/Card", so each
            // command only treats siblings of its own kind as neighbours.
            startOfCaption = commandText.Remove(15);

            int commandIndex = 0;
            CommandBarControl command = null;
            // If no caption matches exactly, command stays null and commandIndex stays 0, so no
            // move is made below.
            foreach (CommandBarControl control in cBar.Controls)
            {
                if (control.Caption.Equals(commandText))
                {
                    commandIndex = control.Index;
                    command = control;
                    // Controls are indexed from 1, hence the commandIndex > 1 guard before the
                    // preceding control is read; a separator directly after a same-prefix sibling
                    // is dropped so both stay in one group.
                    if (command.BeginGroup && commandIndex > 1 && IsGalsaZaControl(cBar.Controls[commandIndex - 1]))
                    {
                        command.BeginGroup = false;
                    }
                    break;
                }
            }
            // The search starts at the command's own position, so the command can only move
            // forward; e.g. at 4 with same-prefix captions at 5 and 6 that sort before it,
            // targetIndex ends at 6.
            int targetIndex = commandIndex;
            // Walks forward over adjacent controls with the shared caption prefix while this
            // caption sorts after them, keeping these commands in ordinal caption order, up to the
            // last control.
            while (targetIndex < cBar.Controls.Count && IsGalsaZaControl(cBar.Controls[targetIndex + 1])
                && commandText.CompareTo(cBar.Controls[targetIndex + 1].Caption) > 0)
            {
                ++targetIndex;
            }
            // A move happens only when the command was found and its position actually changes.
            if (commandIndex != targetIndex && command != null)
            {
                command.Move(cBar, targetIndex);
            }

            // The marker is cleared even when nothing moved.
            SetMenuWasCustomized(dte.Version);

            // Moving can leave a separator on a prefixed control right after another prefixed one;
            // this pass clears such separators.
            RemoveExtraSeparators(cBar);
        }

        /// <summary>
        /// Only the first control of each run of prefixed captions keeps its group separator; the
        /// result depends on startOfCaption from the latest SortCurrentItem call.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // Controls are 1-based; the first control has none before it.
            for (int i = 1; i <= projectMenu.Controls.Count; ++i)
            {
                CommandBarControl control = projectMenu.Controls[i];
                if (control.BeginGroup && IsGalsaZaControl(control) && i > 1 && IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    control.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Returns true when the key or this version's value is absent, and Initialize treats true
        /// as nothing to sort.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                if (key == null)
                {
                    return true;
                }
                // A value of any type or content counts as pending.
                return key.GetValue(dteversion) == null;
            }
        }

        private static void SetMenuWasCustomized(string dteversion)
        {
            // Splits the key path at its last backslash into the parent path and the leaf name
            // "4.5.2909".
            int slash = regVersionKey.LastIndexOf('\\');
            string versionKeyName = regVersionKey.Substring(slash + 1);
            bool removeVersionKey = false;
            // CreateSubKey opens or creates the key; a freshly created key has no values and is
            // deleted again below.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (key != null)
                {
                    if (key.GetValue(dteversion) != null)
                    {
                        key.DeleteValue(dteversion);
                    }
                    removeVersionKey = key.GetValueNames().Length == 0;
                }
            }
            if (removeVersionKey)
            {
                string parentKeyName = regVersionKey.Remove(slash);
                // The parent is opened writable, because deleting a subkey needs write access.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(parentKeyName, true))
                {
                    if (key != null)
                    {
                        key.DeleteSubKey(versionKeyName);
                    }
                }
            }
        }

        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            // Plain StartsWith uses the current culture for comparison.
            return control.Caption.StartsWith(startOfCaption);
        }

        /// <summary>
        /// Event handler that calls method that opens Add Server Implementation Wizard.
        /// </summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            // Any failure, including assembly loading or reflection errors, ends in the message
            // box below.
            try
            {
                // Status is recomputed at click time with the same check the status handler uses.
                ProjectStatus projectStatus = WebDavCanBeAdded();
                if (projectStatus != ProjectStatus.WebDavCanBeAdded)
                {
                    switch (projectStatus)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "IT Hit WebDAV Server Engine v4.5.2909");
                            break;
                        // WrongLanguage and WrongProjectType show the same text.
                        case ProjectStatus.WrongLanguage:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "IT Hit WebDAV Server Engine v4.5.2909");
                            break;
                        case ProjectStatus.WrongProjectType:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "IT Hit WebDAV Server Engine v4.5.2909");
                            break;
                    }
                    return;
                }
                string targetLocation = null;
                
                // The wizard folder is chosen by searching the shell's registry root name for
                // "14.0", then "12.0", then "11.0"; otherwise a value named "4.5.2909" must hold
                // the full folder.
                using (RegistryKey galsaZaKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IT Hit\WebDAV Server Engine .NET"))
                {
                    if (galsaZaKey != null)
                    {
                        if (ApplicationRegistryRoot.Name.IndexOf("14.0") != -1)
                        {
                            // InstallPath is joined by plain concatenation, so it must end with a
                            // separator; a missing value concatenates as empty, leaving a bare
                            // relative folder rather than null.
                            targetLocation = (string)galsaZaKey.GetValue("InstallPath") + @"v4.5.2909\VSWizard14";
                        }
                        else if (ApplicationRegistryRoot.Name.IndexOf("12.0") != -1)
                        {
                            targetLocation = (string)galsaZaKey.GetValue("InstallPath") + @"v4.5.2909\VSWizard12";
                        }
                        else if (ApplicationRegistryRoot.Name.IndexOf("11.0") != -1)
                        {
                            targetLocation = (string)galsaZaKey.GetValue("InstallPath") + @"v4.5.2909\VSWizard11";
                        }
                        else
                        {
                            targetLocation = (string)galsaZaKey.GetValue("4.5.2909");
                        }
                    }
                }
                // Null arises only when the key is missing or the final branch finds no value.
                if (targetLocation == null)
                {
                    System.Windows.Forms.MessageBox.Show(@"Registry record cannot be found: HKLM\SOFTWARE\IT Hit\WebDAV Server Engine .NET key: 4.5.2909" + Environment.NewLine + "Please reinstall.",
                        "IT Hit WebDAV Wizard");
                    return;
                }
                string wizardLocation = Path.Combine(targetLocation, @"bin\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(wizardLocation))
                {
                    System.Windows.Forms.MessageBox.Show("Probably IT Hit WebDAV Server Engine v4.5.2909 was uninstalled." +
                        " Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.",
                        "IT Hit WebDAV Server Engine v4.5.2909");
                    return;
                }

                // GetTypes can throw when some types fail to load; that exception reaches the
                // catch below.
                Assembly sourceAssembly = Assembly.LoadFrom(wizardLocation);

                Type[] types = sourceAssembly.GetTypes();

                foreach (Type type in types)
                {
                    // Every type matching both name tests is run, in GetTypes order.
                    if (type.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && type.FullName.EndsWith("Connect"))
                    {
                        RunMethod(type, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Creates the type through its parameterless constructor and calls its public method with
        /// the DTE2 and a mode name; any ID other than 0x100 maps to the CalDAV/CardDAV name, e.g.
        /// 0x101.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo methodInfo = t.GetMethod(methodName);
            object instance = Activator.CreateInstance(t);
            methodInfo.Invoke(instance, new object[] { GetGlobalService(typeof(EnvDTE.DTE)) as EnvDTE80.DTE2,
                commandId == (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl" });
        }

        /// <summary>
        /// Handler, that disables command, when it cannot be added to the project.
        /// </summary>
        private void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;
            if (null != menuCommand)
            {
                // Only Enabled changes; the command's visibility is left as is.
                menuCommand.Enabled = (WebDavCanBeAdded() == ProjectStatus.WebDavCanBeAdded);
            }
        }

        /// <summary>
        /// A solution with no resolvable project reports WrongProjectType.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            Project activeProject = getActiveProject(dte);
            if (activeProject == null)
            {
                return ProjectStatus.WrongProjectType;
            }
            return GetProjectStatus(activeProject, dte);
        }

        /// <summary>
        /// Falls back from the projects selected in the solution explorer, to the startup projects,
        /// to the first project in the solution; from each array only the first element is used.
        /// </summary>
        private Project getActiveProject(DTE2 dte)
        {
            Array activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
            {
                activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (activeSolutionProjects == null || activeSolutionProjects.Length == 0)
                {
                    Projects proj = dte.Solution.Projects;
                    if (proj == null || proj.Count == 0)
                    {
                        return null;
                    }
                    // DTE collections are indexed from 1.
                    return proj.Item(1);
                }
            }
            return activeSolutionProjects.GetValue(0) as Project;
        }

        /// <summary>
        /// The aggregate project type GUIDs must include the web site or web application GUID; the
        /// result then depends on Kind, and any other Kind reports WrongProjectType.
        /// </summary>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            List<Guid> types = GetProjectTypeGuids(project);
            if (!types.Contains(EnvDTEProjectType.WebSite) && !types.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
            // Kind is compared as an exact, case-sensitive string, so its letter case must match
            // this literal.
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}")
            {
                // A null code model skips the language test.
                if (project.CodeModel != null
                    && project.CodeModel.Language != CodeModelLanguageConstants.vsCMLanguageCSharp)
                {
                    return ProjectStatus.WrongLanguage;
                }
                if (Directory.Exists(project.FullName))
                {
                    // GetDirectoryName drops the last segment, so a FullName of "C:\Sites\App\"
                    // checks "C:\Sites\App\bin".
                    string dir = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(dir, "GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else
                {
                    // Every SlnRelativePath line in the solution file is checked, not only this
                    // project's; for SlnRelativePath = "Site1\", splitting on quotes gives
                    // "Site1\" at index 1, which is searched recursively under the solution
                    // folder.
                    string[] lines = File.ReadAllLines(dte.Solution.FullName);
                    foreach (string line in lines)
                    {
                        if (line.Contains("SlnRelativePath"))
                        {
                            string[] quotedParts = line.Split('\"');
                            string path = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), quotedParts[1]);
                            if (Directory.EnumerateFiles(path, "GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                            {
                                return ProjectStatus.WebDavAlreadyAdded;
                            }
                        }
                    }
                }
                return ProjectStatus.WebDavCanBeAdded;
            }

            if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}")
            {
                bool referencesWebOrWebMvc = false;

                // A GalsaZa.WebDAV.Server reference returns immediately, even when a web reference
                // has already been seen.
                VSProject vsProject = (VSProject)project.Object;
                foreach (VSLangProj.Reference assemblyReference in vsProject.References)
                {
                    if (assemblyReference.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    if (assemblyReference.Name == "System.Web" || assemblyReference.Name == "System.Web.Mvc")
                    {
                        referencesWebOrWebMvc = true;
                    }
                }
                if (referencesWebOrWebMvc)
                {
                    return ProjectStatus.WebDavCanBeAdded;
                }
            }
            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Resolves the project's hierarchy by unique name and splits its semicolon-separated
        /// aggregate type GUID string; "a;b;" yields two entries with the trailing empty one
        /// dropped, and the list stays empty when the hierarchy is not aggregatable.
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(Project proj)
        {
            if (proj == null)
            {
                return null;
            }

            string projectTypeGuidsSinglestring = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);

            // Zero is the success HRESULT.
            if (result == 0 && (hierarchy is IVsAggregatableProject))
            {
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidsSinglestring);
            }
            string[] projectTypeGuidsArray = projectTypeGuidsSinglestring.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> projectTypeGuids = new List<Guid>(projectTypeGuidsArray.Length);
            foreach (string typeGuidString in projectTypeGuidsArray)
            {
                // Each entry must parse as a GUID, or the Guid constructor throws FormatException.
                projectTypeGuids.Add(new Guid(typeGuidString));
            }
            return projectTypeGuids;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            // The type's GUID serves as both the service ID and the interface ID.
            return GetService(serviceProvider, type.GUID);
        }

        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object objService = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr ptrService;
            int objResult = 0;
            // ref arguments need variables, so the GUID is copied into locals.
            Guid SIDDummy = guid;
            Guid IIDDummy = SIDDummy;
            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            objResult = serviceProvider.QueryService(ref SIDDummy, ref IIDDummy, out ptrService);
            if (objResult != 0)
            {
                // A failing HRESULT becomes a managed exception rather than a null result.
                Marshal.ThrowExceptionForHR(objResult);
            }
            else if (!ptrService.Equals(IntPtr.Zero))
            {
                objService = Marshal.GetObjectForIUnknown(ptrService);
                // The runtime wrapper holds its own reference, so the one returned by QueryService
                // is released here.
                System.Runtime.InteropServices.Marshal.Release(ptrService);
            }
            return objService;
        }

        /// <summary>
        /// For a .csproj this returns the project file path under FullPath; otherwise it returns
        /// the folder with exactly one trailing backslash, e.g. "C:\Web\App\\" becomes
        /// "C:\Web\App\".
        /// </summary>
        public static string GetFullPath(Project project)
        {
            string path = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase))
            {
                path = Path.Combine(path, Path.GetFileName(project.FullName));
            }
            else
            {
                path = path.TrimEnd('\\') + "\\";
            }
            return path;
        }
    }

    /// <summary>
    /// Guid equality ignores the letter case of the source text, unlike the Kind string comparison
    /// in GetProjectStatus.
    /// </summary>
    static class EnvDTEProjectType
    {
        /// <summary>
        /// Visual Studio project type GUID for Web Site project
        /// </summary>
        internal static Guid WebSite = new Guid("{E24C65DC-7377-472b-9ABA-BC803B73C61A}");

        /// <summary>
        /// Visual Studio project type GUID for Web Application project
        /// </summary>
        internal static Guid WebApplication = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
    }

    /// <summary>
    /// Only WebDavCanBeAdded enables the commands and lets the callback continue; the other values
    /// select the message shown.
    /// </summary>
    public enum ProjectStatus
    {
        WebDavAlreadyAdded = 0,
        WebDavCanBeAdded = 1,
        WrongProjectType = 2,
        WrongLanguage = 3
    }
}
