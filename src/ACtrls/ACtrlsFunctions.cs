using System;
using System.Drawing;
using System.Windows.Forms;

namespace ACtrls {
    /// <summary>
    /// Text measuring helpers for the controls.
    /// </summary>
    public static class ACtrlsFunctions {
        /// <summary>
        /// Height in pixels of Text wrapped to Width.
        /// </summary>
        public static int GetTextHeight(Graphics g, string Text, Font Fnt, int Width) {
            SizeF s = g.MeasureString(Text, Fnt, Width);
            return (int)Math.Ceiling(s.Height);
        }

        /// <summary>
        /// The largest font of Fnt's family and style, not larger than Fnt, whose text wrapped to
        /// Max.Width fits into Max. Fnt itself is returned when the text already fits.
        /// </summary>
        public static Font GetFontSize(Size Max, string Text, Font Fnt, Form Owner) {
            Bitmap scratch = null;
            Graphics g = CreateMeasureGraphics(Owner, out scratch);
            try {
                Font f = Fnt;
                float size = Fnt.Size;
                while(size > 1) {
                    SizeF s = g.MeasureString(Text, f, Max.Width);
                    if(s.Width <= Max.Width && s.Height <= Max.Height) {
                        break;
                    }
                    size -= 0.5f;
                    f = new Font(Fnt.FontFamily, size, Fnt.Style);
                }
                return f;
            }
            finally {
                g.Dispose();
                if(scratch != null) {
                    scratch.Dispose();
                }
            }
        }

        /// <summary>
        /// A Graphics to measure text with: the owner's, or that of a scratch bitmap when there is
        /// no owner. The caller disposes both.
        /// </summary>
        internal static Graphics CreateMeasureGraphics(Form Owner, out Bitmap Scratch) {
            Scratch = null;
            if(Owner != null) {
                return Owner.CreateGraphics();
            }
            Scratch = new Bitmap(1, 1);
            return Graphics.FromImage(Scratch);
        }

        /// <summary>
        /// Size of Text on one line, without wrapping.
        /// </summary>
        internal static SizeF MeasureLine(Form Owner, string Text, Font Fnt) {
            Bitmap scratch = null;
            Graphics g = CreateMeasureGraphics(Owner, out scratch);
            try {
                return g.MeasureString(Text, Fnt);
            }
            finally {
                g.Dispose();
                if(scratch != null) {
                    scratch.Dispose();
                }
            }
        }

        /// <summary>
        /// A filled triangle centred in Zone, pointing along (DirX, DirY): (-1, 0) left, (1, 0)
        /// right, (0, -1) up, (0, 1) down.
        /// </summary>
        internal static void FillArrow(Graphics g, Color c, Rectangle Zone, int DirX, int DirY) {
            int cx = Zone.X + Zone.Width / 2;
            int cy = Zone.Y + Zone.Height / 2;
            int h = Math.Min(Zone.Width, Zone.Height) / 5;
            Point[] pts;
            if(DirX != 0) {
                pts = new Point[] { new Point(cx + DirX * h, cy), new Point(cx - DirX * h, cy - h), new Point(cx - DirX * h, cy + h) };
            }
            else {
                pts = new Point[] { new Point(cx, cy + DirY * h), new Point(cx - h, cy - DirY * h), new Point(cx + h, cy - DirY * h) };
            }
            using(SolidBrush b = new SolidBrush(c)) {
                g.FillPolygon(b, pts);
            }
        }
    }
}
