/*
 * Draws a menu row made of an icon and a text label over a slice of the wallpaper, adding a
 * background image in the pressed state. Cache renders both states into bitmaps the size of the
 * control's Rectangle. Draw copies the bitmap that matches Pressed to the control's position,
 * shifted down by MouseMoveTop. If that bitmap is missing, Draw paints the parts directly: images
 * through the device context and text through the Graphics object.
 */
using System;
using ACtrls;
using ABmp;

using System.Windows.Forms;
using System.Drawing;

using GWatch;


namespace GWatch {
    public class AMenuItem : ACtrls.AControl {
        public string Text = "Menu1";
        public Font fnt = new Font("Tahoma", 12, FontStyle.Bold);
        public Brush col = new SolidBrush(Color.White);
        public IImage Background;
        public IImage Icon;
        
        /// <summary>
        /// Both stay null until Cache runs; Draw paints live for any state whose bitmap is null.
        /// </summary>
        private Bitmap CachedPressed;
        private Bitmap CachedNormal;
        
        /// <summary>
        /// Each call allocates two new bitmaps and replaces both fields. Icon must be set before
        /// calling, and Background too for the pressed bitmap, since neither is checked for null
        /// here.
        /// </summary>
        public void Cache(Bitmap Wallpaper) {
            CachedNormal = ABitmap.Bmp(Rectangle.Width, Rectangle.Height);
            CachedPressed = ABitmap.Bmp(Rectangle.Width, Rectangle.Height);
            using(Graphics g = Graphics.FromImage(CachedNormal)) {
                g.DrawImage(Wallpaper, new Rectangle(0, 0, Rectangle.Width, Rectangle.Height), Rectangle, GraphicsUnit.Pixel);
                IntPtr hdc = g.GetHdc();
                // Icon area in edge form, from Scale(4) to Scale(4)+Scale(55). If Scale returned
                // its argument unchanged, that is 4..59; iconr.Width then reads 59, so the text
                // starts at x = 63.
                Rectangle iconr = new Rectangle(ACtrls.AScale.Scale(4), ACtrls.AScale.Scale(4), ACtrls.AScale.Scale(4) + ACtrls.AScale.Scale(55), ACtrls.AScale.Scale(4) + ACtrls.AScale.Scale(55));
                // Text starts 4 units right of the icon's right edge and runs to the right edge of
                // the screen working area.
                Rectangle r = new Rectangle(iconr.Width + ACtrls.AScale.Scale(4), 0, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - (iconr.Width + ACtrls.AScale.Scale(4)), Rectangle.Height);
                Icon.Draw(hdc, ref iconr, null);
                g.ReleaseHdc(hdc);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                g.DrawString(Text, this.fnt, this.col, r, sf);
            }
            using(Graphics g = Graphics.FromImage(CachedPressed)) {
                g.DrawImage(Wallpaper, new Rectangle(0, 0, Rectangle.Width, Rectangle.Height), Rectangle, GraphicsUnit.Pixel);
                IntPtr hdc = g.GetHdc();
                // The pressed background is inset by Scale(4) from the top and bottom, since the
                // last two values are edges. It is drawn before the icon so the icon stays on top.
                Rectangle backr = new Rectangle(0, ACtrls.AScale.Scale(4), Rectangle.Width, Rectangle.Height - ACtrls.AScale.Scale(4));
                Rectangle iconr = new Rectangle(ACtrls.AScale.Scale(4), ACtrls.AScale.Scale(4), ACtrls.AScale.Scale(4) + ACtrls.AScale.Scale(55), ACtrls.AScale.Scale(4) + ACtrls.AScale.Scale(55));
                Rectangle r = new Rectangle(iconr.Width + ACtrls.AScale.Scale(4), 0, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - (iconr.Width + ACtrls.AScale.Scale(4)), Rectangle.Height);
                Background.Draw(hdc, ref backr, null);
                Icon.Draw(hdc, ref iconr, null);
                g.ReleaseHdc(hdc);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                g.DrawString(Text, this.fnt, this.col, r, sf);
            }
        }
        
        /// <summary>
        /// Copies the cached bitmap for the current state over the control's Rectangle, with the
        /// top shifted by MouseMoveTop.
        /// </summary>
        public void Draw(Graphics myBackBufferGraphics, IntPtr hdc, int MouseMoveTop) {
            if(this.Pressed == true && CachedPressed != null) {
                myBackBufferGraphics.DrawImage(CachedPressed, new Rectangle(this.Rectangle.Left, this.Rectangle.Top + MouseMoveTop, this.Rectangle.Width, this.Rectangle.Height), new Rectangle(0, 0, this.Rectangle.Width, this.Rectangle.Height), GraphicsUnit.Pixel);
            }
            else if(this.Pressed == false && CachedNormal != null) {
                myBackBufferGraphics.DrawImage(CachedNormal, new Rectangle(this.Rectangle.Left, this.Rectangle.Top + MouseMoveTop, this.Rectangle.Width, this.Rectangle.Height), new Rectangle(0, 0, this.Rectangle.Width, this.Rectangle.Height), GraphicsUnit.Pixel);
            }
            else {
                // The live path builds RECT edges, top and bottom offset by the scroll position.
                Rectangle backr = new Rectangle(this.Rectangle.Left, this.Rectangle.Top + MouseMoveTop + ACtrls.AScale.Scale(4), this.Rectangle.Left + this.Rectangle.Width, this.Rectangle.Top + this.Rectangle.Height - ACtrls.AScale.Scale(4) + MouseMoveTop);
                // In the live path the icon's left edge is Scale(4) from the target's left, not
                // from Rectangle.Left, while its top follows the row.
                Rectangle iconr = new Rectangle(ACtrls.AScale.Scale(4), this.Rectangle.Top + ACtrls.AScale.Scale(4) + MouseMoveTop, ACtrls.AScale.Scale(4) + ACtrls.AScale.Scale(55), this.Rectangle.Top + ACtrls.AScale.Scale(4) + ACtrls.AScale.Scale(55) + MouseMoveTop);
                Rectangle r = new Rectangle(iconr.Width + ACtrls.AScale.Scale(4), this.Rectangle.Top + MouseMoveTop, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - (iconr.Width + ACtrls.AScale.Scale(4)), this.Rectangle.Height);
                // The live pressed images are drawn only when both Background and Icon exist, and
                // the normal one only needs Icon; the label is drawn in either state.
                if(this.Pressed == true) {
                    if(this.Background != null && this.Icon != null) {
                        this.Background.Draw(hdc, ref backr, null);
                        this.Icon.Draw(hdc, ref iconr, null);
                    }
                }
                if(this.Pressed == false) {
                    if(this.Icon != null)
                        this.Icon.Draw(hdc, ref iconr, null);
                }
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;
                myBackBufferGraphics.DrawString(this.Text, this.fnt, this.col, r, sf);
            }
        }
    }
}
