using System;
using System.Drawing;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// A row whose left half counts down and right half counts up. The owner's MouseDown handler
    /// decides the half and sets PressedDown or PressedUp; a label is usually drawn over the
    /// middle.
    /// </summary>
    public class AUpDown : AControl {
        public bool PressedUp = false;
        public bool PressedDown = false;

        private Color col = Color.WhiteSmoke;

        public AUpDown() {
            this.Rectangle = new Rectangle(0, 0, AScale.FullWidth(), 58);
        }

        public override void OnMouseDown(MouseEventArgs e, bool Movable) {
            this.PressedUp = false;
            this.PressedDown = false;
            base.OnMouseDown(e, Movable);
        }

        public override void OnMouseUp(MouseEventArgs e, bool Movable) {
            this.PressedUp = false;
            this.PressedDown = false;
            base.OnMouseUp(e, Movable);
        }

        public void Draw(Graphics g, IntPtr hdc, int MouseMoveTop) {
            Rectangle r = this.DrawRect(MouseMoveTop);
            int m = AScale.Scale(4);
            Rectangle down = new Rectangle(r.X + m, r.Y + m, r.Width / 2 - m - m / 2, r.Height - 2 * m);
            Rectangle up = new Rectangle(r.X + r.Width / 2 + m / 2, r.Y + m, r.Width / 2 - m - m / 2, r.Height - 2 * m);
            using(SolidBrush back = new SolidBrush(Color.FromArgb(120, 0, 0, 0)))
            using(SolidBrush pb = new SolidBrush(Color.Gray)) {
                g.FillRectangle(this.Pressed && this.PressedDown ? pb : back, down);
                g.FillRectangle(this.Pressed && this.PressedUp ? pb : back, up);
            }
            using(Pen border = new Pen(this.col, AScale.Scale(1))) {
                g.DrawRectangle(border, down);
                g.DrawRectangle(border, up);
            }
            // The arrows sit at the outer ends, leaving the middle for the label.
            Rectangle da = new Rectangle(down.X, down.Y, down.Height, down.Height);
            Rectangle ua = new Rectangle(up.Right - up.Height, up.Y, up.Height, up.Height);
            ACtrlsFunctions.FillArrow(g, this.col, da, 0, 1);
            ACtrlsFunctions.FillArrow(g, this.col, ua, 0, -1);
        }
    }
}
