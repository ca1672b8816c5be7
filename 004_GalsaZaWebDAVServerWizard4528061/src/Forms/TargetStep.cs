/*
 * Shows which project gets which server implementation; Connect.RunVsix makes this the wizard's
 * only step, and it takes no input.
 */
using System;
using System.Windows.Forms;
using GalsaZa.WebDav.Server.SampleGenerator4_5_2806;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Forms
{
    /// <summary>
    /// Shows the target project and the implementation that Finish adds to it.
    /// </summary>
    public class TargetStep : Xstep
    {
        private readonly Label lblTarget = new Label();

        public TargetStep(ProcessingParams prms)
            : base(null)
        {
            pParams = prms;
            lblTarget.SetBounds(10, 10, 500, 60);
            Controls.Add(lblTarget);
        }

        public override void Entering()
        {
            // Built from the shared Params each time the step is entered; any Implementation other
            // than "WebDAV" is shown as CalDAV/CardDAV.
            lblTarget.Text = "Project: " + pParams.Project.Name + Environment.NewLine
                + "Adds the " + (pParams.Implementation == "WebDAV" ? "WebDAV" : "CalDAV/CardDAV") + " server implementation.";
        }
    }
}
