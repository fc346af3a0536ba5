using System;
using System.Drawing;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// Text wrapped into the control's rectangle. When origFnt is set, fnt is refitted from it so
    /// the whole text fits the rectangle.
    /// </summary>
    public class ALabel : AControl {
        private string text = "";

        /// <summary>
        /// A change repaints the label on its owner.
        /// </summary>
        public string Text {
            get {
                return this.text;
            }
            set {
                if(this.text != value) {
                    this.text = value;
                    this.Invalidate();
                }
            }
        }
        public Color col = Color.WhiteSmoke;
        public Font fnt = new Font("Tahoma", 10, FontStyle.Bold);
        /// <summary>
        /// The font before fitting; null leaves fnt as it is.
        /// </summary>
        public Font origFnt = null;
        public TextVAlignment VAlign = TextVAlignment.Top;
        public TextHAlignment HAlign = TextHAlignment.Left;

        // Text and size fnt was last fitted for
        private string fittedText = null;
        private Size fittedSize = Size.Empty;

        /// <summary>
        /// True when the text on one line is wider than the label.
        /// </summary>
        public bool TooLong() {
            return ACtrlsFunctions.MeasureLine(this.Owner, this.Text, this.fnt).Width > this.Width;
        }

        /// <summary>
        /// Cuts characters off the start until "..." and the rest fit on one line.
        /// </summary>
        public void TrimLeft() {
            Bitmap scratch = null;
            Graphics g = ACtrlsFunctions.CreateMeasureGraphics(this.Owner, out scratch);
            try {
                string t = this.Text;
                while(t.Length > 0 && g.MeasureString("..." + t, this.fnt).Width > this.Width) {
                    t = t.Substring(1);
                }
                this.Text = "..." + t;
            }
            finally {
                g.Dispose();
                if(scratch != null) {
                    scratch.Dispose();
                }
            }
        }

        public void Draw(Graphics g, int MouseMoveTop) {
            Rectangle r = this.DrawRect(MouseMoveTop);
            if(this.origFnt != null && (this.fittedText != this.Text || this.fittedSize != r.Size)) {
                this.fnt = ACtrlsFunctions.GetFontSize(r.Size, this.Text, this.origFnt, this.Owner);
                this.fittedText = this.Text;
                this.fittedSize = r.Size;
            }
            using(StringFormat sf = new StringFormat())
            using(SolidBrush b = new SolidBrush(this.col)) {
                if(this.HAlign == TextHAlignment.Center) {
                    sf.Alignment = StringAlignment.Center;
                }
                else if(this.HAlign == TextHAlignment.Right) {
                    sf.Alignment = StringAlignment.Far;
                }
                else {
                    sf.Alignment = StringAlignment.Near;
                }
                if(this.VAlign == TextVAlignment.Middle) {
                    sf.LineAlignment = StringAlignment.Center;
                }
                else if(this.VAlign == TextVAlignment.Bottom) {
                    sf.LineAlignment = StringAlignment.Far;
                }
                else {
                    sf.LineAlignment = StringAlignment.Near;
                }
                g.DrawString(this.Text, this.fnt, b, r, sf);
            }
        }
    }
}
