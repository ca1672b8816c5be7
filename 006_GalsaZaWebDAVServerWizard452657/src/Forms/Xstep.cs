using GalsaZa.WebDav.Server.SampleGenerator4_5_2806;
using System;
using System.Windows.Forms;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2657.Forms
{
	/// <summary>
	/// X step form.
	/// </summary>
	public class Xstep : UserControl
	{
		/// <summary>
		/// Wizard parameters.
		/// </summary>
        protected ProcessingParams pParams;

		/// <summary>
		/// Url of wizard help.
		/// </summary>
		public Uri HelpUri { get; private set; }

		/// <summary>
		/// Use Xstep(Uri) constructor.
		/// </summary>
		private Xstep()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Xstep"/> class.
		/// </summary>
		/// <param name="helpUrl">Url of wizard help.</param>
		public Xstep(Uri helpUrl)
		{
			// The setter is private, so HelpUri is fixed here for the control's lifetime; a null
			// argument is stored as is.
			HelpUri = helpUrl;
		}

		/// <summary>
		/// Sets settings for parameters.
		/// </summary>
		public virtual bool SetSettings()
		{
			// The base step has nothing to apply, so it always reports success; derived steps
			// decide when to return false.
			return true;
		}

		/// <summary>
		/// Sets focus and initializes controls parameters before control displayed.
		/// </summary>
		public virtual void Entering()
		{
		}

		/// <summary>
		/// Sets visible, enabled and text of buttons.
		/// </summary>
		/// <param name="btnBack">Back button.</param>
		/// <param name="btnNext">Next button.</param>
		/// <param name="btnCancel">Cancel button.</param>
		public virtual void SetButtons(System.Windows.Forms.Button btnBack, System.Windows.Forms.Button btnNext, System.Windows.Forms.Button btnCancel)
		{
		}
	}
}
