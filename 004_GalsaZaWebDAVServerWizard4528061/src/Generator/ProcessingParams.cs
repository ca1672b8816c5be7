using System;
using EnvDTE;

namespace GalsaZa.WebDav.Server.SampleGenerator4_5_2806
{
    /// <summary>
    /// Settings that one wizard run collects on its steps and its generator reads.
    /// </summary>
    public class ProcessingParams
    {
        /// <summary>
        /// License text pasted in the registration wizard.
        /// </summary>
        public string License { get; set; }

        /// <summary>
        /// Project the server implementation is added to.
        /// </summary>
        public Project Project { get; set; }

        /// <summary>
        /// Kind of the project: EnvDTEProjectType.WebSite or EnvDTEProjectType.WebApplication.
        /// </summary>
        public Guid ProjectType { get; set; }

        /// <summary>
        /// Implementation to add: the name of its folder under Samples, "WebDAV" or "CalDAVCardDAV".
        /// </summary>
        public string Implementation { get; set; }
    }
}
