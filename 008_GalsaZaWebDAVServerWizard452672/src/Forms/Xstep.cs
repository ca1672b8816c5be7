using System;
using System.Windows.Forms;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2672.Forms
{
    /// <summary>
    /// Base class for wizard pages. Derived pages override only the hooks they need.
    /// </summary>
    public class Xstep : UserControl
    {
        /// <summary>
        /// Contains all needed for processing information.
        /// </summary>
        protected GalsaZa.WebDav.Server.SampleGenerator4_5_2806.ProcessingParams pParams;

        /// <summary>
        /// Help URI for current step.
        /// </summary>
        public Uri HelpUri { get; private set; }

        /// <summary>
        /// Private so that every derived page has to go through the public constructor and supply a
        /// help URI.
        /// </summary>
        private Xstep()
        {
        }

        /// <param name="helpUrl">
        /// URI that points to help page for the current step.
        /// </param>
        public Xstep(Uri helpUrl)
        {
            // HelpUri is set only here, so it stays fixed for the page's lifetime. A null argument
            // is stored as is.
            HelpUri = helpUrl;
        }

        /// <summary>
        /// Transfer data from GUI to pParams
        /// </summary>
        /// <returns>
        /// Returns true if condition for leaving the current step is TRUE 
        /// </returns>
        public virtual Boolean SetSettings()
        {
            // A page that has no input to check never blocks leaving it.
            return true;
        }

        /// <summary>
        /// Transfer data to GUI, or
        /// other action to do when user enters the current step 
        /// </summary>
        public virtual void Entering()
        {
        }

        /// <summary>
        /// Initialize back/next/cancel buttons for the step if needed.
        /// By default back/next/cancel buttons are Ok.
        /// </summary>
        /// <param name="btnBack">Back button</param>
        /// <param name="btnNext">Next button</param>
        /// <param name="btnCancel">Cancel button</param>
        public virtual void SetButtons (
            Button btnBack, 
            Button btnNext,
            Button btnCancel
        )
        {
        }
    }
}
