using System;
using System.Collections;
using System.Drawing;

namespace ACtrls {
    /// <summary>
    /// The pages of one form. Only one page and one of its sub-pages show at a time.
    /// </summary>
    public class AForm {
        /// <summary>
        /// Scroll offset of the movable controls, in screen pixels.
        /// </summary>
        public static int MouseMoveTop = 0;

        public ArrayList Pages = new ArrayList();
        public int CurPage = 0;

        public APage CurrentPage {
            get {
                return (APage)this.Pages[this.CurPage];
            }
        }

        public ASubPage CurrentSubpage {
            get {
                APage p = this.CurrentPage;
                return (ASubPage)p.SubPages[p.CurSPage];
            }
        }

        /// <summary>
        /// Index of the page with this name, -1 if there is none.
        /// </summary>
        public int PageID(string Name) {
            for(int i = 0; i < this.Pages.Count; i++) {
                if(((APage)this.Pages[i]).Name == Name) {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// A page holds sub-pages the user slides between, unless AllowSlide is false.
    /// </summary>
    public class APage {
        public string Name = "";
        public ArrayList SubPages = new ArrayList();
        public int CurSPage = 0;
        public bool AllowSlide = true;
    }

    /// <summary>
    /// Movable controls scroll inside MovableRect; Sticky controls stay where they are.
    /// </summary>
    public class ASubPage {
        public string Name = "";
        public ArrayList Movable = new ArrayList();
        public ArrayList Sticky = new ArrayList();
        public Bitmap CachedBmp = null;

        // Screen pixels
        private Rectangle movableRect = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// Set in layout units, read in screen pixels like AControl.Rectangle.
        /// </summary>
        public Rectangle MovableRect {
            get {
                return this.movableRect;
            }
            set {
                this.movableRect = new Rectangle(AScale.Scale(value.X), AScale.Scale(value.Y), AScale.Scale(value.Width), AScale.Scale(value.Height));
            }
        }

        /// <summary>
        /// Screen y just below the lowest movable control, hidden ones included, without the
        /// scroll offset. MovableRect.Top when there are none.
        /// </summary>
        public int GetNextMovableY() {
            int y = this.MovableRect.Top;
            foreach(AControl c in this.Movable) {
                if(c.Top + c.Height > y) {
                    y = c.Top + c.Height;
                }
            }
            return y;
        }
    }
}
