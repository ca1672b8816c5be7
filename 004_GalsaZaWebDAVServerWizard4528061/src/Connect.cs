using System;
using EnvDTE;
using EnvDTE80;
using GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Forms;
using GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Generator;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_10
{
    /// <summary>
    /// Called by the Visual Studio packages to add a server implementation to a project.
    /// </summary>
    public class Connect
    {
        /// <summary>
        /// Shows the wizard for the selected project; Finish adds the implementation.
        /// </summary>
        /// <param name="dte">Visual Studio.</param>
        /// <param name="command">"AddGalsaZaWebDAVServerImpl" or "AddGalsaZaCalDAVCardDAVServerImpl".</param>
        public void RunVsix(DTE2 dte, string command)
        {
            ImplementationGenerator generator = new ImplementationGenerator();
            Project project = (Project)((Array)dte.ActiveSolutionProjects).GetValue(0);
            generator.Params.Project = project;
            generator.Params.ProjectType = new Guid(project.Kind) == EnvDTEProjectType.WebSite
                ? EnvDTEProjectType.WebSite : EnvDTEProjectType.WebApplication;
            generator.Params.Implementation = command == "AddGalsaZaCalDAVCardDAVServerImpl" ? "CalDAVCardDAV" : "WebDAV";
            using (WebDavWizard wizard = new WebDavWizard(generator, new TargetStep(generator.Params)))
            {
                wizard.ShowDialog();
            }
        }
    }
}
