// Stands in for Microsoft.WindowsCE.Forms.InputPanel of the .NET Compact Framework (the soft
// input panel). There is no soft keyboard here: keys reach frmMain's hidden txtInput from the X
// keyboard, so the panel only keeps its Enabled state and reports changes of it.
using System;
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private bool enabled = false;

        public event EventHandler EnabledChanged;

        public InputPanel()
        {
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (this.enabled == value)
                {
                    return;
                }
                this.enabled = value;
                if (this.EnabledChanged != null)
                {
                    this.EnabledChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
