using System;
using System.Windows.Forms;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Forms
{
    /// <summary>
    /// Base user wizard step.
    /// </summary>
    public class Xstep : UserControl
    {
        /// <summary>
        /// Parameters to be passed to the wizard steps
        /// </summary>
        protected GalsaZa.WebDav.Server.SampleGenerator4_5_2806.ProcessingParams pParams;

        /// <summary>
        /// Helpfile URL
        /// </summary>
        public Uri HelpUri { get; private set; }

        /// <summary>
        /// Private, so every derived step has to go through the public constructor and supply a
        /// help URL.
        /// </summary>
        private Xstep()
        {
        }

        /// <summary>
        /// Initializes step
        /// </summary>
        /// <param name="helpUrl">URL of the help file</param>
        public Xstep(Uri helpUrl)
        {
            // Stored as given with no null check, so HelpUri is null when null is passed; only
            // this constructor sets it.
            this.HelpUri = helpUrl;
        }

        /// <summary>
        /// Sets step specific settings.
        /// </summary>
        /// <returns>
        /// Returns <b>True</b> if settings provided by user are valid 
        /// and can be accepted,
        /// otherwise returns <b>False</b>.
        /// </returns>
        public virtual bool SetSettings()
        {
            // The base step accepts any settings, so a step that does not override this never
            // rejects user input.
            return true;
        }
        
        /// <summary>
        /// Notifies the step, that it has become active.
        /// </summary>
        public virtual void Entering()
        {
        }

        /// <summary>
        /// Instructs the step to set the buttons corresponding to the current step state.
        /// </summary>
        /// <remarks>
        /// The step should enable, disable,  show and hide the wizard buttons in accordance with the current 
        /// step settings.
        /// </remarks>
        /// <param name="btnBack">Back button.</param>
        /// <param name="btnNext">Next button.</param>
        /// <param name="btnCancel">Cancel button.</param>
        public virtual void SetButtons(Button btnBack, Button btnNext, Button btnCancel)
        {
        }
    }
}
