using GalsaZa.WebDAV.Server.Wizard4_5_2806_14.Forms;
using GalsaZa.WebDav.Server.SampleGenerator4_5_2806;
using Microsoft.VisualStudio.CommandBars;
using EnvDTE80;
using System.Management;
using Label = System.Windows.Forms.Label;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_14.Generator
{
    /// <summary>
    /// Provides methods for file generation.
    /// </summary>
    public abstract class GeneratorBase
    {
        /// <summary>
        /// Starts generation process.
        /// </summary>
        /// <param name="view">Target control.</param>
        /// <returns>True to continue process, false to terminate.</returns>
        public abstract bool Generate(object view);

        /// <summary>
        /// Gets parameters required for generation.
        /// </summary>
        public ProcessingParams Params
        {
            get
            {
                // Returns the same object on every call, so settings made through Params persist.
                return prms;
            }
        }

        /// <summary>
        /// Created once per generator instance and readonly, so Params is never null and cannot be
        /// replaced; callers change its contents instead.
        /// </summary>
        private readonly ProcessingParams prms = new ProcessingParams();

    }
}
