/*
 * Abstract base for generators: each instance creates one ProcessingParams object, exposes it
 * through Params, and leaves Generate to subclasses.
 */
using EnvDTE;
using EnvDTE80;
using VSLangProj;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Forms;
using GalsaZa.WebDav.Server.SampleGenerator4_5_2806;
using System.CodeDom.Compiler;
using System.CodeDom;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_12.Generator
{
    public abstract class GeneratorBase
    {
        /// <summary>
        /// Readonly, so Params always returns this same object; callers can change its contents but
        /// never replace it.
        /// </summary>
        readonly ProcessingParams prms = new ProcessingParams();
        public ProcessingParams Params
        {
            get
            {
                return prms;
            }
        }

        public abstract bool Generate(object view);
    }
}
