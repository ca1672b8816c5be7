// Part of the Visual Studio stand-in (see Program.cs): the opened solution, its projects and DTE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;
using static VsHost.Members;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VsHost
{
    /// <summary>
    /// A project of the solution, as read from the .sln and its project file.
    /// </summary>
    internal class HostProject
    {
        public string Kind;
        public string Name;
        public string UniqueName;
        public string FullName;
        public string Folder;
        public string ProjectFile;
        public string TypeGuids;
        public string Language;
        public List<Reference> References = new List<Reference>();
        public Project Proxy;
    }

    /// <summary>
    /// Opens a .sln and gives its projects through DTE, as Visual Studio does.
    /// </summary>
    internal class HostSolution
    {
        public const string WebSiteKind = "{E24C65DC-7377-472b-9ABA-BC803B73C61A}";
        public const string CSharpKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        private const string UnloadedKind = "{67294A52-A4F0-11D2-AA88-00C04F688DDE}";
        private const string CSharpLanguage = "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}";
        private const string VBLanguage = "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}";
        private static readonly Regex projectLine = new Regex("^Project\\(\"(\\{[^}]+\\})\"\\) = \"([^\"]*)\", \"([^\"]*)\"");
        private static readonly Regex propertyLine = new Regex("^\\s*(\\S+) = \"([^\"]*)\"");

        public readonly List<HostProject> Projects = new List<HostProject>();
        public readonly DTE2 Dte;

        public HostSolution(string slnPath, string version, string selected, object commandBars)
        {
            string sln = Path.GetFullPath(Local(slnPath));
            string slnFolder = Path.GetDirectoryName(sln);
            HostProject project = null;
            Dictionary<string, string> properties = null;
            foreach (string line in File.ReadAllLines(sln))
            {
                Match match = projectLine.Match(line);
                if (match.Success)
                {
                    project = new HostProject { Kind = match.Groups[1].Value, Name = match.Groups[2].Value, UniqueName = match.Groups[3].Value };
                    properties = new Dictionary<string, string>();
                }
                else if (project != null && line.StartsWith("EndProject"))
                {
                    Read(project, properties, slnFolder);
                    Projects.Add(project);
                    project = null;
                }
                else if (project != null && (match = propertyLine.Match(line)).Success)
                {
                    properties[match.Groups[1].Value] = match.Groups[2].Value;
                }
            }
            HostProject active = Projects.FirstOrDefault(p => p.Name == selected);
            List<Project> proxies = Projects.Select(p => p.Proxy).ToList();
            // StartupProjects is always an empty array in this stub, unlike Visual Studio, where
            // it lists the unique names of the solution's startup projects.
            Solution solution = Make<Solution>(
                "FullName", sln,
                "Projects", Make<Projects>(
                    "Count", Projects.Count,
                    "Item", F(a => Item(proxies, a[0])),
                    "GetEnumerator", F(a => proxies.GetEnumerator())),
                "SolutionBuild", Make<SolutionBuild>("StartupProjects", new object[0]));
            IVsSolution vsSolution = Make<IVsSolution>("GetProjectOfUniqueName", F(GetProjectOfUniqueName));
            ILocalRegistry2 localRegistry = Make<ILocalRegistry2>("GetLocalRegistryRoot", F(a =>
            {
                a[0] = @"Software\Microsoft\VisualStudio\" + version + "_Config";
                return 0;
            }));
            Dictionary<Guid, object> services = null;
            Dte = (DTE2)Make(typeof(DTE2), new[] { typeof(IOleServiceProvider) },
                "Version", version,
                "ActiveSolutionProjects", active == null ? new object[0] : new object[] { active.Proxy },
                "Solution", solution,
                "CommandBars", commandBars,
                "QueryService", F(a =>
                {
                    object service;
                    if (!services.TryGetValue((Guid)a[0], out service))
                    {
                        a[2] = IntPtr.Zero;
                        return unchecked((int)0x80004002);
                    }
                    a[2] = Marshal.GetIUnknownForObject(service);
                    return 0;
                }));
            services = new Dictionary<Guid, object>
            {
                { typeof(DTE).GUID, Dte },
                { typeof(IVsSolution).GUID, vsSolution },
                { typeof(SLocalRegistry).GUID, localRegistry }
            };
        }

        /// <summary>
        /// A path as the solution writes it, with this machine's separator.
        /// </summary>
        public static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private void Read(HostProject project, Dictionary<string, string> properties, string slnFolder)
        {
            string path = project.UniqueName;
            if (string.Equals(project.Kind, WebSiteKind, StringComparison.OrdinalIgnoreCase))
            {
                // A web site has no project file: a folder is given with a trailing separator, and a
                // site on a server keeps its URL, its files lying where SlnRelativePath says.
                project.Kind = WebSiteKind;
                project.TypeGuids = WebSiteKind;
                string language;
                properties.TryGetValue("DefaultWebSiteLanguage", out language);
                project.Language = language == "Visual C#" ? CSharpLanguage : VBLanguage;
                string relative;
                bool url = path.Contains("://");
                project.FullName = url ? path : Folder(slnFolder, path);
                project.Folder = url && properties.TryGetValue("SlnRelativePath", out relative) ? Folder(slnFolder, relative) : project.FullName;
            }
            else if (!File.Exists(Path.Combine(slnFolder, Local(path))))
            {
                // A project whose file is missing stays unloaded: it has no hierarchy to be had by
                // its unique name.
                project.Kind = UnloadedKind;
                project.FullName = "";
            }
            else
            {
                if (string.Equals(project.Kind, CSharpKind, StringComparison.OrdinalIgnoreCase))
                {
                    project.Kind = CSharpKind;
                }
                project.Language = project.Kind == CSharpKind ? CSharpLanguage : VBLanguage;
                project.FullName = Path.GetFullPath(Path.Combine(slnFolder, Local(path)));
                project.Folder = Path.GetDirectoryName(project.FullName) + Path.DirectorySeparatorChar;
                project.ProjectFile = project.FullName;
                XDocument doc = XDocument.Load(project.FullName);
                XElement typeGuids = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "ProjectTypeGuids");
                project.TypeGuids = typeGuids != null ? typeGuids.Value : project.Kind;
                foreach (XElement reference in doc.Descendants().Where(e => e.Name.LocalName == "Reference"))
                {
                    project.References.Add(MakeReference(((string)reference.Attribute("Include")).Split(',')[0]));
                }
            }
            MakeProject(project);
        }

        private static string Folder(string slnFolder, string path)
        {
            return Path.GetFullPath(Path.Combine(slnFolder, Local(path))).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        private void MakeProject(HostProject project)
        {
            Property fullPath = Make<Property>("Value", project.Folder);
            VSProject vsProject = Make<VSProject>("References", Make<References>(
                "Count", F(a => project.References.Count),
                "GetEnumerator", F(a => project.References.GetEnumerator()),
                "Add", F(a =>
                {
                    string file = (string)a[0];
                    Reference reference = MakeReference(Path.GetFileNameWithoutExtension(file));
                    AddToProjectFile(project, "Reference", reference.Name, Relative(project.Folder, file));
                    project.References.Add(reference);
                    return reference;
                })));
            project.Proxy = Make<Project>(
                "Kind", project.Kind,
                "Name", project.Name,
                "UniqueName", project.UniqueName,
                "FullName", project.FullName,
                "DTE", F(a => Dte),
                "CodeModel", Make<CodeModel>("Language", project.Language),
                "Object", vsProject,
                "Properties", Make<Properties>("Item", F(a => (string)a[0] == "FullPath" ? fullPath : null)),
                "ProjectItems", Make<ProjectItems>("AddFromFile", F(a =>
                {
                    // AddFromFile returns null in this stub, unlike DTE, which returns the
                    // ProjectItem it added. Here the file is only written into the project file,
                    // as Compile for .cs files and Content otherwise, and nothing is written for a
                    // web site, which has no ProjectFile.
                    string file = (string)a[0];
                    AddToProjectFile(project, file.EndsWith(".cs") ? "Compile" : "Content", Relative(project.Folder, file), null);
                    return null;
                })));
        }

        private static Reference MakeReference(string name)
        {
            return Make<Reference>("Name", name);
        }

        private object GetProjectOfUniqueName(object[] args)
        {
            HostProject project = Projects.FirstOrDefault(p => p.UniqueName == (string)args[0]);
            if (project == null || project.Kind == UnloadedKind)
            {
                return unchecked((int)0x80004005);
            }
            args[1] = Make(typeof(IVsHierarchy), new[] { typeof(IVsAggregatableProject) },
                "GetAggregateProjectTypeGuids", F(a =>
                {
                    a[0] = project.TypeGuids;
                    return 0;
                }));
            return 0;
        }

        /// <summary>
        /// Writes a new item into the project file, as Visual Studio does when it saves.
        /// </summary>
        private static void AddToProjectFile(HostProject project, string element, string include, string hintPath)
        {
            if (project.ProjectFile == null)
            {
                return;
            }
            XDocument doc = XDocument.Load(project.ProjectFile);
            XNamespace ns = doc.Root.Name.Namespace;
            XElement item = new XElement(ns + element, new XAttribute("Include", include));
            if (hintPath != null)
            {
                item.Add(new XElement(ns + "HintPath", hintPath));
            }
            doc.Root.Add(new XElement(ns + "ItemGroup", item));
            doc.Save(project.ProjectFile);
        }

        private static string Relative(string folder, string file)
        {
            return Uri.UnescapeDataString(new Uri(folder).MakeRelativeUri(new Uri(file)).ToString()).Replace('/', '\\');
        }
    }
}
