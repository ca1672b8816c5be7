/*
 * Abstract base for generators: each instance creates and owns one parameters object, which
 * subclasses reach through a getter.
 */
namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_11.Generator
{
    public abstract class GeneratorBase
    {
        private readonly GalsaZa.WebDav.Server.SampleGenerator4_5_2806.ProcessingParams prms =
            new GalsaZa.WebDav.Server.SampleGenerator4_5_2806.ProcessingParams();
        public GalsaZa.WebDav.Server.SampleGenerator4_5_2806.ProcessingParams Params
        {
            get { return prms; }
        }

        /// <summary>
        /// The view arrives untyped, so each subclass casts it and decides what the returned bool
        /// means.
        /// </summary>
        public abstract bool Generate(object view);
    }
}
