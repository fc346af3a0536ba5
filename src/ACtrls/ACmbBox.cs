/*
 * A spinner-style picker split into a left arrow, a middle text part and a right arrow, each arrow
 * three quarters of the height wide. OnMouseDown records which part was hit, and OnMouseUp acts on
 * that recorded part: it steps the index with wrap-around or raises TextClicked. Draw highlights
 * the recorded part while the press is held. A change of SelectedIndex notifies listeners and
 * repaints the owner. The font fitted to the current item is cached and rebuilt only when the text
 * or the text area changes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// Shows the selected item between two arrows. The arrows step through Items and wrap around
    /// at both ends; a tap on the text raises TextClicked.
    /// </summary>
    public class ACmbBox : AControl {
        public delegate void SelectedIndexChangedHandler(object sender);
        public delegate void TextClickedHandler(object sender);

        public event SelectedIndexChangedHandler SelectedIndexChanged;
        public event TextClickedHandler TextClicked;

        public ArrayList Items = new ArrayList();

        private enum Part {
            None,
            Left,
            Text,
            Right
        }

        private int selectedIndex = 0;
        /// <summary>
        /// Set on press and read on release, so the action follows the part where the touch went
        /// down, not where it was lifted.
        /// </summary>
        private Part pressedPart = Part.None;

        private Font fnt = new Font("Tahoma", 10, FontStyle.Bold);
        private Color col = Color.WhiteSmoke;
        // Font fitted for fittedText in the text part
        private Font fittedFnt = null;
        private string fittedText = null;
        private Size fittedSize = Size.Empty;

        public ACmbBox() {
            // Centred in a full-width row: the 180-wide box starts 90 pixels left of the middle.
            this.Rectangle = new Rectangle(AScale.FullWidth() / 2 - 90, 0, 180, 44);
        }

        /// <summary>
        /// Setting a different index raises SelectedIndexChanged and repaints the owner.
        /// </summary>
        public int SelectedIndex {
            get {
                return this.selectedIndex;
            }
            set {
                // Assigning the current index does nothing, so with a single item the arrows raise
                // no event and cause no repaint.
                if(value != this.selectedIndex) {
                    this.selectedIndex = value;
                    if(this.SelectedIndexChanged != null) {
                        this.SelectedIndexChanged(this);
                    }
                    // The handlers show, hide or refill other controls without repainting them.
                    if(this.Owner != null) {
                        this.Owner.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Clearing it also releases the pressed arrow or text.
        /// </summary>
        public new bool Pressed {
            get {
                return base.Pressed;
            }
            set {
                base.Pressed = value;
                if(!value) {
                    // A release after the press was cleared then neither steps nor raises
                    // TextClicked. Because this property hides the base property rather than
                    // overriding it, the reset happens only when it is set through an ACmbBox
                    // reference.
                    this.pressedPart = Part.None;
                }
            }
        }

        private int ArrowWidth() {
            // With the default height of 44, each arrow is 33 pixels wide (integer division).
            return this.Height * 3 / 4;
        }

        private Part PartAt(int X) {
            // Hit testing uses X relative to Left. With width 180 and 33-pixel arrows, x below 33
            // is the left arrow, x from 147 up is the right arrow, and 33 to 146 is the text.
            int x = X - this.Left;
            if(x < this.ArrowWidth()) {
                return Part.Left;
            }
            if(x >= this.Width - this.ArrowWidth()) {
                return Part.Right;
            }
            return Part.Text;
        }

        private void StepIndex(int Direction) {
            // An empty list leaves the index unchanged and raises nothing.
            if(this.Items.Count < 1) {
                return;
            }
            int i = this.selectedIndex + Direction;
            // Wrap-around example: with 4 items, stepping -1 from 0 gives 3, and stepping +1 from
            // 3 gives 0.
            if(i < 0) {
                i = this.Items.Count - 1;
            }
            else if(i >= this.Items.Count) {
                i = 0;
            }
            this.SelectedIndex = i;
        }

        public override void OnMouseDown(MouseEventArgs e, bool Movable) {
            this.pressedPart = this.PartAt(e.X);
            base.OnMouseDown(e, Movable);
        }

        public override void OnMouseUp(MouseEventArgs e, bool Movable) {
            // The part is cleared before acting, so each press acts at most once.
            Part p = this.pressedPart;
            this.pressedPart = Part.None;
            if(p == Part.Left) {
                this.StepIndex(-1);
            }
            else if(p == Part.Right) {
                this.StepIndex(1);
            }
            else if(p == Part.Text && this.TextClicked != null) {
                this.TextClicked(this);
            }
            base.OnMouseUp(e, Movable);
        }

        public void Draw(Graphics g, IntPtr hdc, int MouseMoveTop) {
            Rectangle r = this.DrawRect(MouseMoveTop);
            int aw = this.ArrowWidth();
            Rectangle left = new Rectangle(r.X, r.Y, aw, r.Height);
            Rectangle right = new Rectangle(r.Right - aw, r.Y, aw, r.Height);
            Rectangle text = new Rectangle(left.Right, r.Y, right.Left - left.Right, r.Height);
            using(SolidBrush back = new SolidBrush(Color.FromArgb(160, 0, 0, 0))) {
                g.FillRectangle(back, r);
            }
            // The part is highlighted only while the press is still held.
            if(base.Pressed && this.pressedPart != Part.None) {
                Rectangle pr = this.pressedPart == Part.Left ? left : (this.pressedPart == Part.Right ? right : text);
                using(SolidBrush pb = new SolidBrush(Color.Gray)) {
                    g.FillRectangle(pb, pr);
                }
            }
            using(Pen border = new Pen(this.col, AScale.Scale(1))) {
                g.DrawRectangle(border, r.X, r.Y, r.Width - 1, r.Height - 1);
                g.DrawLine(border, left.Right, r.Y, left.Right, r.Bottom - 1);
                g.DrawLine(border, right.Left, r.Y, right.Left, r.Bottom - 1);
            }
            ACtrlsFunctions.FillArrow(g, this.col, left, -1, 0);
            ACtrlsFunctions.FillArrow(g, this.col, right, 1, 0);
            // Nothing is written when the index is outside Items, for example when the list is
            // empty.
            if(this.selectedIndex >= 0 && this.selectedIndex < this.Items.Count) {
                string s = this.Items[this.selectedIndex].ToString();
                // The text is drawn inside the middle part, shrunk by a scaled 2 pixels on each
                // side.
                Rectangle tr = Rectangle.Inflate(text, -AScale.Scale(2), -AScale.Scale(2));
                // GetFontSize runs only when the item text or the inner text rectangle differs
                // from the last call; otherwise every paint reuses the cached font.
                if(this.fittedText != s || this.fittedSize != tr.Size) {
                    this.fittedFnt = ACtrlsFunctions.GetFontSize(tr.Size, s, this.fnt, this.Owner);
                    this.fittedText = s;
                    this.fittedSize = tr.Size;
                }
                using(StringFormat sf = new StringFormat())
                using(SolidBrush b = new SolidBrush(this.col)) {
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    g.DrawString(s, this.fittedFnt, b, tr, sf);
                }
            }
        }
    }
}
