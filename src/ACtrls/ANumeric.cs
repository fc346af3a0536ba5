/*
 * A spin field holding an integer from 0 to MaxValue. A press on the left arrow steps Value down
 * by Step and a press on the right arrow steps it up; either sets PressedDown or PressedUp, and
 * Pressed=false clears them. A press in the middle is remembered and turns into focus on release.
 * Value and Text both go through the clamping Value setter, which repaints and raises ValueChanged
 * only on a real change. Draw paints the arrows, a white field with the number, and a blue frame
 * while focused.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// A number field between a down arrow (left end) and an up arrow (right end). A tap on an
    /// arrow steps Value once and sets PressedDown or PressedUp while held, so the owner can
    /// repeat the step; a tap on the number gives the field the focus for typed input.
    /// </summary>
    public class ANumeric : AControl {
        public delegate void GotFocusHandler(object sender);
        public delegate void LostFocusHandler(object sender);
        public delegate void ValueChangedHandler(object sender);

        public event GotFocusHandler GotFocus;
        public event LostFocusHandler LostFocus;
        public event ValueChangedHandler ValueChanged;

        public int MaxValue = 100;
        public int Step = 1;
        public bool PressedUp = false;
        public bool PressedDown = false;

        private int value = 0;
        private bool focused = false;
        private bool textPressed = false;

        private Font fnt = new Font("Tahoma", 10, FontStyle.Bold);
        private Color col = Color.WhiteSmoke;

        public ANumeric() {
            // A 126 by 44 box centred in a full-width row, reaching 63 pixels either side of the
            // middle.
            this.Rectangle = new Rectangle(AScale.FullWidth() / 2 - 63, 0, 126, 44);
        }

        /// <summary>
        /// Kept within 0..MaxValue; a change raises ValueChanged.
        /// </summary>
        public int Value {
            get {
                return this.value;
            }
            set {
                // The upper limit is applied before the lower one, so with MaxValue 100 a value of
                // 150 becomes 100 and -5 becomes 0.
                int v = value;
                if(v > this.MaxValue) {
                    v = this.MaxValue;
                }
                if(v < 0) {
                    v = 0;
                }
                // A value equal to the current one after clamping neither repaints nor raises
                // ValueChanged, so stepping at a limit is silent.
                if(v != this.value) {
                    this.value = v;
                    this.Invalidate();
                    if(this.ValueChanged != null) {
                        this.ValueChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// The value as text. Setting it reads the digits in the string, so "12a3" gives 123 and
        /// a string without digits gives 0.
        /// </summary>
        public string Text {
            get {
                return this.value.ToString();
            }
            set {
                // Digits build up in a long and stop once they pass MaxValue, so a long digit
                // string cannot overflow. With MaxValue 100, "12a3" reads 1, 12, 123 and yields
                // 100, and "-5" gives 5 because the sign is not a digit.
                long v = 0;
                foreach(char c in value) {
                    if(c >= '0' && c <= '9') {
                        v = v * 10 + (c - '0');
                        if(v > this.MaxValue) {
                            v = this.MaxValue;
                            break;
                        }
                    }
                }
                this.Value = (int)v;
            }
        }

        public bool Focused {
            get {
                return this.focused;
            }
            set {
                // Setting the same state again raises no event; nothing in this class sets the
                // focus back to false.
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

        /// <summary>
        /// Clearing it also releases the arrows, which stops the owner's repeat.
        /// </summary>
        public new bool Pressed {
            get {
                return base.Pressed;
            }
            set {
                base.Pressed = value;
                if(!value) {
                    // Because this property hides the base property rather than overriding it, the
                    // arrows are released only when Pressed is set through an ANumeric reference.
                    this.PressedUp = false;
                    this.PressedDown = false;
                    this.textPressed = false;
                }
            }
        }

        private int ArrowWidth() {
            return this.Height * 3 / 4;
        }

        public override void OnMouseDown(MouseEventArgs e, bool Movable) {
            int x = e.X - this.Left;
            // All three press flags are cleared first, so exactly one of them is set after a
            // press.
            this.PressedUp = false;
            this.PressedDown = false;
            this.textPressed = false;
            if(x < this.ArrowWidth()) {
                this.PressedDown = true;
                // The step happens on press, not on release. A held arrow repeats only if the
                // owner keeps stepping while PressedDown or PressedUp stays true.
                this.Value -= this.Step;
            }
            else if(x >= this.Width - this.ArrowWidth()) {
                this.PressedUp = true;
                this.Value += this.Step;
            }
            else {
                this.textPressed = true;
            }
            base.OnMouseDown(e, Movable);
        }

        public override void OnMouseUp(MouseEventArgs e, bool Movable) {
            // Only a press that started on the number gives focus; a release after an arrow press
            // changes nothing here.
            bool t = this.textPressed;
            this.PressedUp = false;
            this.PressedDown = false;
            this.textPressed = false;
            if(t) {
                this.Focused = true;
            }
            base.OnMouseUp(e, Movable);
        }

        public void Draw(Graphics g, IntPtr hdc, int MouseMoveTop) {
            Rectangle r = this.DrawRect(MouseMoveTop);
            int aw = this.ArrowWidth();
            Rectangle down = new Rectangle(r.X, r.Y, aw, r.Height);
            Rectangle up = new Rectangle(r.Right - aw, r.Y, aw, r.Height);
            Rectangle text = new Rectangle(down.Right, r.Y, up.Left - down.Right, r.Height);
            using(SolidBrush back = new SolidBrush(Color.FromArgb(160, 0, 0, 0))) {
                g.FillRectangle(back, r);
            }
            using(SolidBrush pb = new SolidBrush(Color.Gray)) {
                // At most one arrow is shaded, and only while the press is held.
                if(base.Pressed && this.PressedDown) {
                    g.FillRectangle(pb, down);
                }
                else if(base.Pressed && this.PressedUp) {
                    g.FillRectangle(pb, up);
                }
            }
            // The number sits in a white field; the focused field gets a blue frame.
            Rectangle field = Rectangle.Inflate(text, -AScale.Scale(3), -AScale.Scale(6));
            // The field darkens while a press that began on it is held.
            using(SolidBrush fb = new SolidBrush(this.textPressed && base.Pressed ? Color.LightGray : Color.White)) {
                g.FillRectangle(fb, field);
            }
            if(this.focused) {
                using(Pen fp = new Pen(Color.DodgerBlue, AScale.Scale(2))) {
                    g.DrawRectangle(fp, field);
                }
            }
            using(Pen border = new Pen(this.col, AScale.Scale(1))) {
                g.DrawRectangle(border, r.X, r.Y, r.Width - 1, r.Height - 1);
                g.DrawLine(border, down.Right, r.Y, down.Right, r.Bottom - 1);
                g.DrawLine(border, up.Left, r.Y, up.Left, r.Bottom - 1);
            }
            // The left part carries the down arrow and the right part the up arrow, matching the
            // step directions in OnMouseDown.
            ACtrlsFunctions.FillArrow(g, this.col, down, 0, 1);
            ACtrlsFunctions.FillArrow(g, this.col, up, 0, -1);
            using(StringFormat sf = new StringFormat())
            using(SolidBrush b = new SolidBrush(Color.Black)) {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // NoWrap keeps a wide number on one line inside the field.
                sf.FormatFlags = StringFormatFlags.NoWrap;
                g.DrawString(this.Text, this.fnt, b, field, sf);
            }
        }
    }
}
