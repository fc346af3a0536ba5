using System;
using System.Drawing;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// Base of every drawn control. The Rectangle, Left, Top, Width and Height setters take layout
    /// units (240 wide screen) and the getters return screen pixels, so a value read back has to
    /// be divided by AScale.Ratio before it is set again.
    /// </summary>
    public class AControl : IDisposable {
        public delegate void MouseDownHandler(object sender, MouseEventArgs e, bool Movable);
        public delegate void MouseUpHandler(object sender, MouseEventArgs e, bool Movable);

        public event MouseDownHandler MouseDown;
        public event MouseUpHandler MouseUp;

        public string Name = "";
        public bool Pressed = false;
        public Form Owner;
        /// <summary>
        /// Index into the language texts, -1 when the control is not translated.
        /// </summary>
        public int LangID = -1;
        public int[] LangIDs;

        // Screen pixels
        private Rectangle rect = new Rectangle(0, 0, 0, 0);
        private bool visible = true;

        /// <summary>
        /// A change repaints the whole owner, so the page shows what changed with it (the buttons
        /// that swap places, a cleared list).
        /// </summary>
        public bool Visible {
            get {
                return this.visible;
            }
            set {
                if(this.visible != value) {
                    this.visible = value;
                    if(this.Owner != null) {
                        this.Owner.Invalidate();
                    }
                }
            }
        }

        public Rectangle Rectangle {
            get {
                return this.rect;
            }
            set {
                this.rect = new Rectangle(AScale.Scale(value.X), AScale.Scale(value.Y), AScale.Scale(value.Width), AScale.Scale(value.Height));
            }
        }

        public int Left {
            get {
                return this.rect.X;
            }
            set {
                this.rect.X = AScale.Scale(value);
            }
        }

        public int Top {
            get {
                return this.rect.Y;
            }
            set {
                this.rect.Y = AScale.Scale(value);
            }
        }

        public int Width {
            get {
                return this.rect.Width;
            }
            set {
                this.rect.Width = AScale.Scale(value);
            }
        }

        public int Height {
            get {
                return this.rect.Height;
            }
            set {
                this.rect.Height = AScale.Scale(value);
            }
        }

        /// <summary>
        /// e carries form coordinates, with Y moved back by the scroll offset for movable controls.
        /// </summary>
        public virtual void OnMouseDown(MouseEventArgs e, bool Movable) {
            this.Pressed = true;
            this.Invalidate();
            if(this.MouseDown != null) {
                this.MouseDown(this, e, Movable);
            }
        }

        public virtual void OnMouseUp(MouseEventArgs e, bool Movable) {
            this.Pressed = false;
            this.Invalidate();
            if(this.MouseUp != null) {
                this.MouseUp(this, e, Movable);
            }
        }

        /// <summary>
        /// Repaints the control on its owner. The control does not know whether it scrolls, so
        /// both its fixed and its scrolled position are invalidated.
        /// </summary>
        protected void Invalidate() {
            if(this.Owner != null) {
                Rectangle r = this.rect;
                r.Y += AForm.MouseMoveTop;
                this.Owner.Invalidate(Rectangle.Union(this.rect, r));
            }
        }

        /// <summary>
        /// Screen rectangle of the control shifted by the scroll offset.
        /// </summary>
        protected Rectangle DrawRect(int MouseMoveTop) {
            return new Rectangle(this.rect.X, this.rect.Y + MouseMoveTop, this.rect.Width, this.rect.Height);
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
        }
    }
}
