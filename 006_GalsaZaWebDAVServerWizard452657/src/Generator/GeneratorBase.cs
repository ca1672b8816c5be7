/*
 * Abstract generator base that gives each instance one ProcessingParams object; subclasses
 * implement Generate, which receives its view as an untyped object.
 */
using GalsaZa.WebDav.Server.SampleGenerator4_5_2806;
using System.Windows.Forms;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2657.Generator
{
    public abstract class GeneratorBase
    {
        /// <summary>
        /// Because this field is readonly, Params returns this same instance for the generator's
        /// whole lifetime.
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
