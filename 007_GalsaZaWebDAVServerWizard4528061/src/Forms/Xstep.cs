/*
 * Base wizard-step control holding a help URI and a protected parameter object; subclasses
 * override hooks whose defaults accept settings and do nothing.
 */
using System;
using System.Windows.Forms;

using GalsaZa.WebDav.Server.SampleGenerator4_5_2806;
using GalsaZa.WebDAV.Server.Wizard4_5_2806_14;


namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_14.Forms
{
	public class Xstep : UserControl
	{
        protected ProcessingParams pParams;

        public Uri HelpUri { get; private set; }

        /// <summary>
        /// Being private, this forces subclasses to supply a help URI.
        /// </summary>
        private Xstep() { }

        public Xstep(Uri helpUrl)
        {
            HelpUri = helpUrl;
        }

        /// <summary>
        /// Default reports success without checking anything.
        /// </summary>
        public virtual Boolean SetSettings()
        {
            return true;
        }

        public virtual void Entering()
        { 
        }

        public virtual void SetButtons(Button btnBack, Button btnNext, Button btnCancel)
        {
        }
	}
}
