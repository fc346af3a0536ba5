/*
 * Draws a tickable option row and flips its state on each release. The control sizes itself as a
 * full-width row 36 high. Draw puts a square box near the left edge, adds a tick when Checked, and
 * writes the text in the space to the right, all offset by the scroll value passed in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// A box with a tick and a text to its right; a tap toggles Checked. Callers set only Top, so
    /// the default is a full width row.
    /// </summary>
    public class AChkBox : AControl {
        public string Text = "";
        public bool Checked = false;

        private Font fnt = new Font("Tahoma", 9, FontStyle.Bold);
        private Color col = Color.WhiteSmoke;

        public AChkBox() {
            // Left and Top start at zero and only the height is fixed here; callers place the row
            // by setting Top.
            this.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 36);
        }

        public override void OnMouseUp(MouseEventArgs e, bool Movable) {
            // The flip happens before the base handler runs, so the base handler already sees the
            // new state.
            this.Checked = !this.Checked;
            base.OnMouseUp(e, Movable);
        }

        public void Draw(Graphics g, IntPtr hdc, int MouseMoveTop) {
            Rectangle r = this.DrawRect(MouseMoveTop);
            int size = AScale.Scale(20);
            // The box is a scaled 20-pixel square, inset a scaled 7 pixels from the left and
            // centred vertically in the row.
            Rectangle box = new Rectangle(r.X + AScale.Scale(7), r.Y + (r.Height - size) / 2, size, size);
            using(SolidBrush back = new SolidBrush(this.Pressed ? Color.Gray : Color.FromArgb(160, 0, 0, 0))) {
                g.FillRectangle(back, box);
            }
            using(Pen border = new Pen(this.col, AScale.Scale(1))) {
                g.DrawRectangle(border, box);
            }
            if(this.Checked) {
                using(Pen tick = new Pen(this.col, AScale.Scale(3))) {
                    // The tick is three points placed as fractions of the box side: for a 20-pixel
                    // box they are (4,10), (8,15) and (16,5) from its corner.
                    Point[] pts = new Point[] {
                        new Point(box.X + size / 5, box.Y + size / 2),
                        new Point(box.X + size * 2 / 5, box.Y + size * 3 / 4),
                        new Point(box.X + size * 4 / 5, box.Y + size / 4)
                    };
                    g.DrawLines(tick, pts);
                }
            }
            // The text starts a scaled 7 pixels after the box and stops a scaled 4 pixels before
            // the row's right edge.
            int tx = box.Right + AScale.Scale(7);
            Rectangle tr = new Rectangle(tx, r.Y, r.Right - tx - AScale.Scale(4), r.Height);
            using(StringFormat sf = new StringFormat())
            using(SolidBrush b = new SolidBrush(this.col)) {
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                g.DrawString(this.Text, this.fnt, b, tr, sf);
            }
        }
    }
}
