/*
 * Provides a UserControl base whose help Uri can be set only through its public constructor. Its
 * virtual hooks by default accept settings by returning true, and do nothing on entering or when
 * handed the Back, Next and Cancel buttons.
 */
using System;
using System.Windows.Forms;

namespace GalsaZa.WebDAV.Server.Wizard4_5_2806_11.Forms
{
    public  class Xstep : UserControl
    {
        protected GalsaZa.WebDav.Server.SampleGenerator4_5_2806.ProcessingParams pParams;

        public Uri HelpUri { get; private set; }

        private Xstep()
        {
        }


        public Xstep(Uri helpUrl)
        {
            HelpUri = helpUrl;
        }

        public virtual bool SetSettings()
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
