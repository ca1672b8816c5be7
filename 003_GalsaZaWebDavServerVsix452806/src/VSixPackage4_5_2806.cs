/*
 * Registers two menu commands that share one callback and one status handler, and enables them
 * only when GetProjectStatus rates the active project as WebDavCanBeAdded. Running either command
 * checks the project again, then finds a wizard folder through the local-machine registry. It
 * loads the wizard assembly and calls RunVsix with the DTE and an action name taken from the
 * command ID. On load, a per-user registry value named after the DTE version triggers a one-time
 * re-sort of the menu controls, and sorting deletes that value. The sorting helpers share the
 * static startOfCaption, which each sort sets first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using VSLangProj;

namespace GalsaZa.WebDav.Server.Vsix4_5_2806
{
    /// <summary>
    /// Auto-loads once a solution exists so the menu position can be tidied before either command
    /// is first used.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "4.5.2806", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidVSPackage2012PkgString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    public sealed class VSixPackage4_5_2806 : Package
    {
        /// <summary>
        /// A value in this per-user key, named after the DTE version, requests the menu sort;
        /// SetMenuWasCustomized removes it, and removes the key once no values remain.
        /// </summary>
        private const string regVersionKey = @"SOFTWARE\IT Hit\WebDAV Server Engine .NET\4.5.2806";
        public VSixPackage4_5_2806()
        {
            Debug.WriteLine(string.Format("Entering constructor for: {0}", this.ToString()));
        }

        /// <summary>
        /// Both commands share the group GUID, callback and status handler; only the command ID
        /// tells them apart in RunMethod. Without the menu command service, nothing is registered
        /// and the sort is skipped too.
        /// </summary>
        protected override void Initialize()
        {
            Debug.WriteLine(string.Format("Entering Initialize() of: {0}", this));
            base.Initialize();
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (null != mcs)
            {
                CommandID menuCommandID = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl);
                OleMenuCommand menuItem = new OleMenuCommand(MenuItemCallback, menuCommandID);
                
                // BeforeQueryStatus fires whenever the shell asks for the command state, so the
                // project check runs each time the menu is shown.
                menuItem.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem);


                CommandID menuCommandID2 = new CommandID(GuidList.guidWizardPackage2010Project, (int)PkgCmdIDList.AddGalsaZaCalDAVCardDAVServerImpl);
                OleMenuCommand menuItem2 = new OleMenuCommand(MenuItemCallback, menuCommandID2);

                menuItem2.BeforeQueryStatus += new EventHandler(queryStatusMenuCommand_BeforeQueryStatus);
                mcs.AddCommand(menuItem2);

                // A sorting failure, such as a null DTE, ends in a message box instead of escaping
                // Initialize, and the commands stay registered.
                try
                {
                    DTE2 dte = GetGlobalService(typeof(DTE)) as DTE2;
                    // The condition is read once, so all four sorts run even though the first one
                    // already deletes the trigger value.
                    if (!IsConfiguredDuringFirstRun(dte.Version))
                    {
                        // Each command sits on both the Project and Web Project Folder bars,
                        // giving four sorts; each call resets startOfCaption for its own caption.
                        SortCurrentItem(dte, "Project", "Add WebDAV Server Implementation 4.5.2806...");
                        SortCurrentItem(dte, "Web Project Folder", "Add WebDAV Server Implementation 4.5.2806...");
                        SortCurrentItem(dte, "Project", "Add CalDAV/CardDAV Server Implementation 4.5.2806...");
                        SortCurrentItem(dte, "Web Project Folder", "Add CalDAV/CardDAV Server Implementation 4.5.2806...");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Set by SortCurrentItem and read by IsGalsaZaControl, so IsGalsaZaControl matches
        /// against whichever command was sorted last.
        /// </summary>
        private static string startOfCaption;

        /// <summary>
        /// Finds the control whose caption equals commandText and drops its separator if the
        /// control before it shares the prefix. It then scans forward past neighbouring
        /// prefix-matching controls whose captions sort lower, and moves the control to that index.
        /// The trigger value is cleared and separators are tidied after every call, whether or not
        /// anything moved.
        /// </summary>
        private static void SortCurrentItem(DTE2 dte, string commandBarName, string commandText)
        {
            CommandBars cBars = (CommandBars)dte.CommandBars;
            CommandBar projectMenu = cBars[commandBarName];
            // Remove(15) keeps the first 15 characters: "Add WebDAV Serv" for one command and "Add
            // CalDAV/Card" for the other, so each sort matches only captions sharing its own
            // prefix.
            startOfCaption = commandText.Remove(15);
            // With no exact caption match, position stays 0 and movingControl stays null, so the
            // scan runs but Move is skipped.
            int position = 0;
            CommandBarControl movingControl = null;
            foreach (CommandBarControl control in projectMenu.Controls)
            {
                if (control.Caption.Equals(commandText))
                {
                    position = control.Index;
                    movingControl = control;
                    // Controls are 1-based, so the first control has no control before it.
                    if (movingControl.BeginGroup && position > 1 && IsGalsaZaControl(projectMenu.Controls[position - 1]))
                        movingControl.BeginGroup = false;
                    break;
                }
            }

            int i;
            // Controls are 1-based and the test peeks at Controls[i + 1], so i < Count keeps the
            // peek within range. Example: the control is found at 3, and controls 4 and 5 share
            // the prefix with lower captions while 6 does not; i stops at 5 and Move receives 5.
            // CompareTo is a culture-sensitive comparison.
            for (i = position; i < projectMenu.Controls.Count && IsGalsaZaControl(projectMenu.Controls[i + 1]) && commandText.CompareTo(projectMenu.Controls[i + 1].Caption) > 0; i++) { }

            // Move runs only when at least one following control sorted lower, so a control
            // already in order is left in place.
            if (position != i)
            {
                if (null != movingControl)
                    movingControl.Move(projectMenu, i);
            }
            SetMenuWasCustomized(dte.Version);
            RemoveExtraSeparators(projectMenu);
        }

        /// <summary>
        /// Clears BeginGroup on each prefix-matching control that directly follows another one, so
        /// adjacent controls of one command form a single group with no separator between them.
        /// </summary>
        private static void RemoveExtraSeparators(CommandBar projectMenu)
        {
            // Starts at 1 because controls are 1-based; the first control has none before it.
            for (int i = 1; i <= projectMenu.Controls.Count; ++i)
            {
                CommandBarControl control = projectMenu.Controls[i];
                if (control.BeginGroup && IsGalsaZaControl(control) && i > 1 &&
                    IsGalsaZaControl(projectMenu.Controls[i - 1]))
                {
                    control.BeginGroup = false;
                }
            }
        }

        /// <summary>
        /// Returns false only when the key exists and holds a value for this DTE version; only then
        /// does Initialize sort.
        /// </summary>
        private static bool IsConfiguredDuringFirstRun(string dteversion)
        {
            using (RegistryKey versionKey = Registry.CurrentUser.OpenSubKey(regVersionKey))
            {
                // With no key present, the method reports the menus as already configured, so
                // nothing is sorted.
                if (null == versionKey)
                    return true;
                return null == versionKey.GetValue(dteversion);
            }
        }

        /// <summary>
        /// CreateSubKey opens or creates the key and the version value is deleted if present. The
        /// key is then removed only when no values remain, so values left for other DTE versions
        /// keep their sort pending.
        /// </summary>
        private static void SetMenuWasCustomized(string dteversion)
        {
            bool removeVersionKey = false;
            using (RegistryKey versionKey = Registry.CurrentUser.CreateSubKey(regVersionKey))
            {
                if (null != versionKey)
                {
                    if (null != versionKey.GetValue(dteversion))
                        versionKey.DeleteValue(dteversion);
                    removeVersionKey = versionKey.GetValueNames().Length == 0;
                }
            }
            if (removeVersionKey)
            {
                // Splitting at the last backslash deletes only the final segment, leaving the
                // parent key in place.
                int slash = regVersionKey.LastIndexOf('\\');
                string parentKeyName = regVersionKey.Remove(slash);
                string versionKeyName = regVersionKey.Substring(slash + 1);
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(parentKeyName, true))
                {
                    if (null != parentKey)
                        parentKey.DeleteSubKey(versionKeyName);
                }
            }
        }

        /// <summary>
        /// Relies on SortCurrentItem having set startOfCaption; while it is null, StartsWith throws
        /// ArgumentNullException.
        /// </summary>
        private static bool IsGalsaZaControl(CommandBarControl control)
        {
            return control.Caption.StartsWith(startOfCaption);
        }

        ///<summary>
        /// Wizard is started here.
        ///</summary>
        private void MenuItemCallback(object sender, EventArgs e)
        {
            // Checks the project status again and resolves the wizard folder from the registry. It
            // confirms the assembly exists, then loads it and runs each matching type; any
            // exception, including one from the wizard, ends in a message box.
            try
            {
                ProjectStatus status = WebDavCanBeAdded();
                if (ProjectStatus.WebDavCanBeAdded != status)
                {
                    // WrongLanguage and WrongProjectType show the same text.
                    switch (status)
                    {
                        case ProjectStatus.WebDavAlreadyAdded:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation cannot be added to this project because it was already added.", "IT Hit WebDAV Server Engine v4.5.2806");
                            break;
                        case ProjectStatus.WrongLanguage:
                            System.Windows.Forms.MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "IT Hit WebDAV Server Engine v4.5.2806");
                            break;
                        case ProjectStatus.WrongProjectType:
                            MessageBox.Show("WebDAV server implementation can be added to C# Web applications and Web sites only.", "IT Hit WebDAV Server Engine v4.5.2806");
                            break;
                    }
                    return;
                }
                string galsazaWizardFolder;
                // The registry root is tested for 14.0, then 12.0, then 11.0, and a matching
                // subfolder is appended to InstallPath with no separator, so InstallPath must end
                // with a backslash. Any other root falls back to a value named after the version
                // that holds the folder itself.
                using (RegistryKey versionKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IT Hit\WebDAV Server Engine .NET"))
                {
                    if (null == versionKey)
                        galsazaWizardFolder = null;
                    else if (this.ApplicationRegistryRoot.Name.IndexOf(@"14.0") != -1)
                        galsazaWizardFolder = (string)versionKey.GetValue("InstallPath") + @"v4.5.2806\VSWizard14";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf(@"12.0") != -1)
                        galsazaWizardFolder = (string)versionKey.GetValue("InstallPath") + @"v4.5.2806\VSWizard12";
                    else if (this.ApplicationRegistryRoot.Name.IndexOf(@"11.0") != -1)
                        galsazaWizardFolder = (string)versionKey.GetValue("InstallPath") + @"v4.5.2806\VSWizard11";
                    else
                        galsazaWizardFolder = (string)versionKey.GetValue("4.5.2806");
                }

                // Null here means the HKLM key is missing or the fallback value is absent.
                if (null == galsazaWizardFolder)
                {
                    MessageBox.Show("Registry record cannot be found: HKLM\\SOFTWARE\\IT Hit\\WebDAV Server Engine .NET key: 4.5.2806" + Environment.NewLine + "Please reinstall.",
                        "IT Hit WebDAV Wizard");
                    return;
                }

                string dllPath = Path.Combine(galsazaWizardFolder, "bin\\GalsaZa.WebDAV.Server.Wizard.dll");
                if (!File.Exists(dllPath))
                {
                    MessageBox.Show("Probably IT Hit WebDAV Server Engine v4.5.2806 was uninstalled. Please, uninstall this package from your Visual Studio TOOLS -> Extensions and Updates menu.",
                        "IT Hit WebDAV Server Engine v4.5.2806");
                    return;
                }

                    // Every type whose full name has the wizard namespace prefix and ends with
                    // "Connect" gets RunVsix called, so several matches would each run it. The
                    // sender's command ID tells RunMethod which action to request.
                    Assembly asm = Assembly.LoadFrom(dllPath);
                    Type[] types = asm.GetTypes();
                    foreach (Type t in types)
                    {
                        if (t.FullName.StartsWith("GalsaZa.WebDAV.Server.Wizard") && t.FullName.EndsWith("Connect"))
                            RunMethod(t, "RunVsix", (sender as OleMenuCommand).CommandID.ID);
                    }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString()); }
        }

        /// <summary>
        /// Finds a public method by name, creates the type through its parameterless constructor
        /// and passes the DTE and an action name. ID 0x100 maps to the WebDAV action and any other
        /// ID to the CalDAV/CardDAV one. Errors raised inside the call arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        private void RunMethod(Type t, string methodName, int commandId)
        {
            MethodInfo mi = t.GetMethod(methodName);
            object instance = Activator.CreateInstance(t);
            mi.Invoke(instance, new object[] { GetGlobalService(typeof(DTE)) as DTE2,
                commandId ==(int)PkgCmdIDList.AddGalsaZaWebDAVServerImpl ? "AddGalsaZaWebDAVServerImpl" : "AddGalsaZaCalDAVCardDAVServerImpl"});
        }

        /// <summary>
        /// Both commands share this handler, so for the same project they are enabled or disabled
        /// together.
        /// </summary>
        void queryStatusMenuCommand_BeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand oleMenuCommand = sender as OleMenuCommand;
            if (null != oleMenuCommand)
            {
                oleMenuCommand.Enabled = ProjectStatus.WebDavCanBeAdded == WebDavCanBeAdded();
            }
        }

        /// <summary>
        /// With no project to inspect the result is WrongProjectType, which disables both commands.
        /// </summary>
        private ProjectStatus WebDavCanBeAdded()
        {
            DTE2 dte = (DTE2)GetService(typeof(DTE));
            Project project = getActiveProject(dte);
            if (null != project)
                return GetProjectStatus(project, dte);

            return ProjectStatus.WrongProjectType;
        }

        /// <summary>
        /// Tries the projects selected in Solution Explorer, then the startup projects, then the
        /// first project of the solution, whose Projects collection is 1-based. The first array
        /// element is returned as a Project, or as null when it is not one.
        /// </summary>
        private EnvDTE.Project getActiveProject(DTE2 dte)
        {
            Array _activeSolutionProjects = dte.ActiveSolutionProjects as Array;
            if (_activeSolutionProjects == null ||
                    _activeSolutionProjects.Length == 0)
            {
                _activeSolutionProjects = dte.Solution.SolutionBuild.StartupProjects as Array;
                if (_activeSolutionProjects == null ||
                    _activeSolutionProjects.Length == 0)
                {
                    EnvDTE.Projects solutionProjects = dte.Solution.Projects;
                    if (solutionProjects == null || solutionProjects.Count == 0)
                        return null;
                    return solutionProjects.Item(1);
                }
            }

            return _activeSolutionProjects.GetValue(0) as EnvDTE.Project;
        }

        /// <summary>
        /// returns WebDAV status of current project
        /// </summary>
        /// <param name="project"> current project</param>
        /// <param name="dte">DTE2</param>
        public static ProjectStatus GetProjectStatus(Project project, DTE2 dte)
        {
            // The type GUIDs must include the web site or web application GUID, and then the
            // project Kind picks the web site or C# branch. Any other Kind ends as
            // WrongProjectType, even with a web type GUID.
            List<Guid> projectTypes = GetProjectTypeGuids(project);
            
            if (!projectTypes.Contains(EnvDTEProjectType.WebSite) && !projectTypes.Contains(EnvDTEProjectType.WebApplication))
            {
                return ProjectStatus.WrongProjectType;
            }
                        
            // The same GUID as EnvDTEProjectType.WebSite, compared as an exact, case-sensitive
            // string.
            if (project.Kind == "{E24C65DC-7377-472b-9ABA-BC803B73C61A}") //IISWebSite 
            {
                // A null CodeModel skips the language test, and the site continues as if it were
                // C#.
                if (null != project.CodeModel &&
                    project.CodeModel.Language != CodeModelLanguageConstants.vsCMLanguageCSharp)
                    return ProjectStatus.WrongLanguage;

                if (Directory.Exists(project.FullName))
                {
                    // GetDirectoryName drops only the last path segment, so "site\" yields
                    // "site\bin".
                    string bin = Path.Combine(Path.GetDirectoryName(project.FullName), "bin");
                    if (File.Exists(Path.Combine(bin, @"GalsaZa.WebDAV.Server.dll")))
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                }
                else
                {
                    //web site not found - try to find in solution 
                    string[] solutionLines = File.ReadAllLines(dte.Solution.FullName);
                    // Each solution line containing SlnRelativePath gives the text between its
                    // first pair of quotes, resolved against the solution folder and searched
                    // recursively. A hit in any listed site, not only this project's, returns
                    // WebDavAlreadyAdded.
                    for (int i = 0; i < solutionLines.Length; i++)
                    {
                        string line = solutionLines[i];
                        if (line.Contains("SlnRelativePath"))
                        {
                            string path = line.Split('"')[1];
                            string webSitePath = Path.Combine(Path.GetDirectoryName(dte.Solution.FullName), path);
                            if (Directory.EnumerateFiles(webSitePath, @"GalsaZa.WebDAV.Server.dll", SearchOption.AllDirectories).Any())
                                return ProjectStatus.WebDavAlreadyAdded;
                        }
                    }
                    
                }
               
                return ProjectStatus.WebDavCanBeAdded;
            }

            // The server reference returns WebDavAlreadyAdded at once, even after a web reference
            // was seen. A System.Web or System.Web.Mvc reference allows adding, and a project with
            // neither stays WrongProjectType.
            if (project.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}") //CSharp project
            {
                bool noWebReference = true;
                VSProject vsproj = (VSProject)project.Object;
                foreach (Reference r in vsproj.References )
                {
                    if (r.Name == "GalsaZa.WebDAV.Server")
                    {
                        return ProjectStatus.WebDavAlreadyAdded;
                    }
                    if (r.Name == "System.Web" || r.Name == "System.Web.Mvc")
                    {
                        noWebReference = false;
                    }
                }
                if (!noWebReference)
                    return ProjectStatus.WebDavCanBeAdded;
            }
            
            return ProjectStatus.WrongProjectType;
        }
        
        /// <summary>
        /// Gets list of projects guids from project
        /// </summary>
        public static List<Guid> GetProjectTypeGuids(EnvDTE.Project proj)
        {
            if (proj == null)
            {
                return null;
            }
            string projectTypeGuids = "";
            IVsSolution solution = null;
            IVsHierarchy hierarchy = null;
            IVsAggregatableProject aggregatableProject = null;
            int result = 0;

            // Uses the static GetService overload below, which queries the project's DTE as a COM
            // service provider, not the Package's own GetService.
            solution = (IVsSolution)GetService(proj.DTE, typeof(IVsSolution));
            // When the lookup fails, projectTypeGuids stays empty and the list of GUIDs is empty.
            result = solution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
            if (result == 0)
            {
                // The hierarchy must also implement IVsAggregatableProject, or this cast throws
                // InvalidCastException.
                aggregatableProject = (IVsAggregatableProject)hierarchy;
                result = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
            }

            // Entries are separated by ';' and empty ones are dropped, so a trailing ';' adds
            // nothing; a malformed entry makes new Guid throw FormatException.
            string[] alltypeguids = projectTypeGuids.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<Guid> guidList = new List<Guid>(alltypeguids.Length);
            foreach (string typeGuid in alltypeguids)
            {
                guidList.Add(new Guid(typeGuid));
            }
            return guidList;
        }

        private static object GetService(object serviceProvider, Type type)
        {
            return GetService(serviceProvider, type.GUID);
        }
        /// <summary>
        /// Passes one GUID as both service ID and interface ID, turns a failing HRESULT into an
        /// exception, and returns null for a successful null pointer.
        /// </summary>
        private static object GetService(object serviceProviderObject, Guid guid)
        {
            object service = null;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            IntPtr servicePointer;

            int hr = 0;
            Guid SIDGuid;
            Guid IIDGuid;
            SIDGuid = guid;
            IIDGuid = SIDGuid;

            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)serviceProviderObject;
            hr = serviceProvider.QueryService(ref SIDGuid, ref IIDGuid, out servicePointer);
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            else if (!servicePointer.Equals(IntPtr.Zero))
            {
                service = Marshal.GetObjectForIUnknown(servicePointer);
                // The runtime wrapper holds its own reference, so this Release balances the one
                // QueryService returned.
                Marshal.Release(servicePointer);
            }

            return service;
        }

        /// <summary>
        /// For .csproj projects, FullPath is joined with the project's file name. Any other path
        /// keeps exactly one trailing backslash, so "site\\" becomes "site\".
        /// </summary>
        public static string GetFullPath(EnvDTE.Project project)
        {
            string path = project.Properties.Item("FullPath").Value.ToString();
            if (project.FullName.EndsWith(@".csproj", StringComparison.InvariantCultureIgnoreCase))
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
}
