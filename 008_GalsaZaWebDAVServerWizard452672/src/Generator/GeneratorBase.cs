/*
 * An abstract base for generators: subclasses implement Generate on a view object, and each
 * instance owns one ProcessingParams returned by Params.
 */
using GalsaZa.WebDav.Server.SampleGenerator4_5_2806;
using EnvDTE;
using VSLangProj;
using System.Windows.Forms;
using System.Security.Principal;
using System.Management;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2672.Generator
{
    public abstract class GeneratorBase
    {
        public abstract bool Generate(object view);

        /// <summary>
        /// Readonly and created once per generator, so every caller of Params gets this same
        /// object.
        /// </summary>
        private readonly ProcessingParams prms = new ProcessingParams();
        public ProcessingParams Params
        {
            get { return prms; }
        }
    }    
}
