// Stands in for Microsoft.WindowsCE.Forms.HardwareButton and HardwareKeys of the .NET Compact
// Framework (the device's application keys). There are no application keys here; the button only
// keeps the control and key it is given.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public enum HardwareKeys
    {
        None = 0,
        ApplicationKey1 = 193,
        ApplicationKey2 = 194,
        ApplicationKey3 = 195,
        ApplicationKey4 = 196,
        ApplicationKey5 = 197,
        ApplicationKey6 = 198
    }

    public class HardwareButton : Component
    {
        private Control associatedControl;
        private HardwareKeys hardwareKey = HardwareKeys.None;

        public HardwareButton()
        {
        }

        public Control AssociatedControl
        {
            get { return this.associatedControl; }
            set { this.associatedControl = value; }
        }

        public HardwareKeys HardwareKey
        {
            get { return this.hardwareKey; }
            set { this.hardwareKey = value; }
        }
    }
}
