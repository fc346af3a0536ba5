/*
 * A single-line text box that takes focus on release and paints its content with a caret. Text is
 * set from outside and always repaints, while Focused raises GotFocus or LostFocus only when it
 * changes. Draw fills the box and frames it blue when focused, grey otherwise. It aligns the text
 * left, or right once the text is wider than the box, and places the caret just after the visible
 * end.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// A one-line text field. A tap gives it the focus; the owner then feeds typed text into Text.
    /// </summary>
    public class ATxtBox : AControl {
        public delegate void GotFocusHandler(object sender);
        public delegate void LostFocusHandler(object sender);

        public event GotFocusHandler GotFocus;
        public event LostFocusHandler LostFocus;

        private string text = "";
        private bool focused = false;

        private Font fnt = new Font("Tahoma", 10, FontStyle.Regular);

        public ATxtBox() {
            // Spans the row with a 7-pixel margin on each side and a height of 30.
            this.Rectangle = new Rectangle(7, 0, AScale.FullWidth() - 14, 30);
        }

        public string Text {
            get {
                return this.text;
            }
            set {
                // Repaints even when the new text equals the old one.
                this.text = value;
                this.Invalidate();
            }
        }

        public bool Focused {
            get {
                return this.focused;
            }
            set {
                if(value != this.focused) {
                    this.focused = value;
                    this.Invalidate();
                    if(value) {
                        if(this.GotFocus != null) {
                            this.GotFocus(this);
                        }
                    }
                    else {
                        if(this.LostFocus != null) {
                            this.LostFocus(this);
                        }
                    }
                }
            }
        }

        public override void OnMouseUp(MouseEventArgs e, bool Movable) {
            // Any release focuses the field; nothing in this class removes the focus, which only
            // happens when Focused is set to false from outside.
            this.Focused = true;
            base.OnMouseUp(e, Movable);
        }

        public void Draw(Graphics g, int MouseMoveTop) {
            Rectangle r = this.DrawRect(MouseMoveTop);
            using(SolidBrush back = new SolidBrush(this.Pressed ? Color.LightGray : Color.White)) {
                g.FillRectangle(back, r);
            }
            if(this.focused) {
                using(Pen fp = new Pen(Color.DodgerBlue, AScale.Scale(2))) {
                    // The 2-pixel focus frame is inset by a scaled pixel so its full width stays
                    // inside the box.
                    g.DrawRectangle(fp, r.X + AScale.Scale(1), r.Y + AScale.Scale(1), r.Width - AScale.Scale(2), r.Height - AScale.Scale(2));
                }
            }
            else {
                using(Pen bp = new Pen(Color.Gray, AScale.Scale(1))) {
                    g.DrawRectangle(bp, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }
            Rectangle tr = Rectangle.Inflate(r, -AScale.Scale(4), 0);
            // The width is measured once and used both to choose the alignment and to place the
            // caret.
            float w = g.MeasureString(this.text, this.fnt).Width;
            using(StringFormat sf = new StringFormat())
            using(SolidBrush b = new SolidBrush(Color.Black)) {
                sf.FormatFlags = StringFormatFlags.NoWrap;
                sf.LineAlignment = StringAlignment.Center;
                // A text longer than the field shows its end, where the typing happens.
                sf.Alignment = w > tr.Width ? StringAlignment.Far : StringAlignment.Near;
                g.DrawString(this.text, this.fnt, b, tr, sf);
            }
            if(this.focused) {
                // The caret follows the text but never passes the right edge of the text area.
                // With a 200-pixel area and 250-pixel text, the text is right-aligned and the
                // caret sits at X plus 200.
                int cx = tr.X + (int)Math.Min(w, tr.Width);
                using(Pen cp = new Pen(Color.Black, AScale.Scale(1))) {
                    g.DrawLine(cp, cx, r.Y + AScale.Scale(5), cx, r.Bottom - AScale.Scale(6));
                }
            }
        }
    }
}
