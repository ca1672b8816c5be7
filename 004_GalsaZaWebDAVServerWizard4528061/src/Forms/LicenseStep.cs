/*
 * Collects the license text for the registration wizard. WebDavWizard.RegistrationRun makes this
 * the only step and builds it over LicenseGenerator's Params, so the text stored in License here
 * is what that generator writes to the registry on Finish.
 */
using System.Windows.Forms;
using GalsaZa.WebDav.Server.SampleGenerator4_5_2806;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Forms
{
    /// <summary>
    /// Registration step, where the user pastes the license text.
    /// </summary>
    public class LicenseStep : Xstep
    {
        private readonly TextBox txtLicense = new TextBox();

        public LicenseStep(ProcessingParams prms)
            : base(null)
        {
            pParams = prms;
            Label lblLicense = new Label();
            lblLicense.Text = "Paste your license:";
            lblLicense.SetBounds(10, 10, 500, 20);
            txtLicense.Multiline = true;
            txtLicense.ScrollBars = ScrollBars.Vertical;
            txtLicense.SetBounds(10, 35, 500, 220);
            Controls.Add(lblLicense);
            Controls.Add(txtLicense);
        }

        /// <summary>
        /// The wizard calls this each time the step is shown.
        /// </summary>
        public override void Entering()
        {
            txtLicense.Focus();
        }

        /// <summary>
        /// Refuses an empty license; else hands the text to the generator.
        /// </summary>
        public override bool SetSettings()
        {
            // Text made only of whitespace counts as empty; accepted text is stored untrimmed.
            if (string.IsNullOrWhiteSpace(txtLicense.Text))
            {
                MessageBox.Show("Please paste the license.", "WebDAV Server Wizard");
                // False keeps the wizard on this step and skips the generator.
                return false;
            }
            pParams.License = txtLicense.Text;
            return true;
        }
    }
}
