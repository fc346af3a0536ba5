using System;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// The layout is written for a 240 pixel wide screen. Ratio is how many screen pixels one
    /// layout unit takes, so a 480 wide screen gives 2.
    /// </summary>
    public static class AScale {
        public static int Ratio = 1;

        public static void SetRatio() {
            Ratio = Screen.PrimaryScreen.WorkingArea.Width / 240;
            if(Ratio < 1) {
                Ratio = 1;
            }
        }

        /// <summary>
        /// Layout units to screen pixels.
        /// </summary>
        public static int Scale(int Value) {
            return Value * Ratio;
        }

        /// <summary>
        /// Working area width in layout units.
        /// </summary>
        public static int FullWidth() {
            return Screen.PrimaryScreen.WorkingArea.Width / Ratio;
        }

        /// <summary>
        /// Working area height in layout units.
        /// </summary>
        public static int FullHeight() {
            return Screen.PrimaryScreen.WorkingArea.Height / Ratio;
        }
    }
}
