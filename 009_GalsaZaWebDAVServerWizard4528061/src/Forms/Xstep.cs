using System;
using System.Windows.Forms;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_12.Forms
{
    /// <summary>
    /// Base class for steps.
    /// </summary>
    public class Xstep : UserControl
    {
        /// <summary>
        /// Referance to parameters.
        /// </summary>
        protected GalsaZa.WebDav.Server.SampleGenerator4_5_2806.ProcessingParams pParams;
        /// <summary>
        /// Help URL.
        /// </summary>
        public Uri HelpUri { get; private set; }

        /// <summary>
        /// Parameter-less constructor. Forbidden.
        /// </summary>
        private Xstep() : base()
        {
            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="helpUrl">URL of help page.</param>
        public Xstep(Uri helpUrl)
            : base()
        {
            // Stored unchecked, so HelpUri may be null.
            HelpUri = helpUrl;
        }

        /// <summary>
        /// Validates and stores this page's input; returning false keeps the wizard on this page.
        /// The base accepts everything.
        /// </summary>
        public virtual bool SetSettings()
        {
            return true;
        }

        public virtual void Entering()
        {
        }

        /// <summary>
        /// Lets a page enable or relabel the navigation buttons; the base leaves them as they are.
        /// </summary>
        public virtual void SetButtons(Button btnBack, Button btnNext, Button btnCancel)
        {
        }
    }
}
