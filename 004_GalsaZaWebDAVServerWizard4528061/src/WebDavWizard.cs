/*
 * Hosts a fixed list of steps in one dialog and drives them with Back, Next/Finish and Cancel.
 * ShowStep puts one step in the panel and calls its Entering and SetButtons. Next first asks the
 * current step's SetSettings and stays on that step on false. On the last step the button reads
 * Finish and runs the generator with the status label as its view. Connect.RunVsix and
 * RegistrationRun each build a wizard whose steps share the generator's Params.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Forms;
using GalsaZa.WebDAV.Server.Wizard4_5_2806_10.Generator;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_10
{
    /// <summary>
    /// Wizard window: shows its steps one at a time and runs the generator on Finish.
    /// </summary>
    public class WebDavWizard : Form
    {
        private readonly GeneratorBase generator;
        private readonly Xstep[] steps;
        private readonly Panel stepPanel = new Panel();
        private readonly Label lblStatus = new Label();
        private readonly Button btnBack = new Button();
        private readonly Button btnNext = new Button();
        private readonly Button btnCancel = new Button();
        /// <summary>
        /// Index into steps of the step on show; only ShowStep sets it.
        /// </summary>
        private int current;

        /// <summary>
        /// Creates the wizard over steps whose pParams is the generator's Params.
        /// </summary>
        public WebDavWizard(GeneratorBase generator, params Xstep[] steps)
        {
            this.generator = generator;
            this.steps = steps;
            Text = "WebDAV Server Wizard";
            ClientSize = new Size(520, 340);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            stepPanel.SetBounds(0, 0, 520, 265);
            lblStatus.SetBounds(10, 270, 500, 25);
            btnBack.SetBounds(250, 305, 80, 25);
            btnNext.SetBounds(340, 305, 80, 25);
            btnCancel.SetBounds(430, 305, 80, 25);
            btnBack.Text = "< Back";
            btnCancel.Text = "Cancel";
            // Back does not call SetSettings, so edits on the current step are not stored when
            // leaving it this way.
            btnBack.Click += delegate { ShowStep(current - 1); };
            btnNext.Click += btnNext_Click;
            btnCancel.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { stepPanel, lblStatus, btnBack, btnNext, btnCancel });
            ShowStep(0);
        }

        /// <summary>
        /// Shows the registration wizard, which stores the pasted license for the engine.
        /// </summary>
        public static void RegistrationRun()
        {
            LicenseGenerator generator = new LicenseGenerator();
            using (WebDavWizard wizard = new WebDavWizard(generator, new LicenseStep(generator.Params)))
            {
                wizard.ShowDialog();
            }
        }

        private void ShowStep(int index)
        {
            current = index;
            Xstep step = steps[index];
            step.Dock = DockStyle.Fill;
            // The cleared step is not disposed, so its controls keep what the user entered for
            // when it is shown again.
            stepPanel.Controls.Clear();
            stepPanel.Controls.Add(step);
            step.Entering();
            btnBack.Enabled = index > 0;
            btnNext.Text = index == steps.Length - 1 ? "Finish" : "Next >";
            // Runs after the defaults above, so whatever the step sets on the buttons wins.
            step.SetButtons(btnBack, btnNext, btnCancel);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (!steps[current].SetSettings())
            {
                return;
            }
            // On the last step SetSettings has already passed, so Finish runs the generator; if
            // Generate returns false the dialog stays open showing the status it wrote.
            if (current < steps.Length - 1)
            {
                ShowStep(current + 1);
            }
            else if (generator.Generate(lblStatus))
            {
                Close();
            }
        }
    }
}
