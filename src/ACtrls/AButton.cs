/*
 * Draws an image button over a wallpaper, with optional animation from a horizontal strip of
 * frames and a separate image for the pressed state. Cache paints the wallpaper area under the
 * control into each frame slot and then the image over the whole strip, keeping one bitmap per
 * state. Draw copies the current frame from that bitmap and advances the frame counter on a timer.
 * When no cached bitmap matches the current state, Draw paints the image straight onto the device
 * context instead.
 */
using System;
using ACtrls;
using ABmp;

using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;


namespace ACtrls {
    public class AButton:AControl {
        
        //
        // Dispose
        //
        
        // Cached bitmaps
        private Bitmap CachedBmp = null;
        private Bitmap CachedBmp_p = null;

        /// <summary>
        /// Frees both cached bitmaps whatever the disposing flag and nulls them, so the null checks
        /// skip them on a repeated call, then lets the base class finish.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(this.CachedBmp != null) {
                this.CachedBmp.Dispose();
                this.CachedBmp = null;
            }
            if(this.CachedBmp_p != null) {
                this.CachedBmp_p.Dispose();
                this.CachedBmp_p = null;
            }
            base.Dispose(disposing);
        }
        
        // Destructor
        ~AButton() {
            this.Dispose(false);
        }
        
        //
        // End of Dispose
        //
        #region Animate
        public IImage Image;
        public IImage Image_p;
        /// <summary>
        /// When false, Cache skips CheckMulti and builds a control-sized bitmap with the image
        /// stretched over it, and Draw copies that bitmap whole.
        /// </summary>
        public bool Animated= true;
        
        /// <summary>
        /// Frame counts, delays in milliseconds and current frame indices are kept separately for
        /// the normal and pressed images; each counter wraps at its own frame count.
        /// </summary>
        private int Frames = 1;
        private int Frames_p = 1;

        private int FramesCounter = 0;
        private int FramesCounter_p = 0;

        public int FrameTime = 100;
        public int FrameTime_p = 100;

        /// <summary>
        /// Width of one frame in source-image pixels. It is shared by both images, so when Image_p
        /// is set, CheckMulti leaves Image_p's value here and Draw uses it for both strips.
        /// </summary>
        private int FrameWidth;

        private double Ratio = 1.0;
        private double Ratio_p = 1.0;

        /// <summary>
        /// TickCount of the last frame advance, shared by the normal and pressed states.
        /// </summary>
        private int LastTick = 0;

        /// <summary>
        /// Ratio is source-image pixels per control pixel. An image wider than one control-shaped
        /// frame at that scale is split into a rounded number of frames. Example: a 300x50 image on
        /// a 50x25 control gives Ratio 2.0, a frame width of 100 source pixels and (int)(300/100 +
        /// 0.5) = 3 frames.
        /// </summary>
        private void CheckMulti() {
            ImageInfo ii;
            Image.GetImageInfo(out ii);
            
            this.Ratio = (double)ii.Height / this.Height;
            
            if(ii.Width > this.Width * Ratio && this.Animated == true) {
                this.Frames = (int)(ii.Width / (this.Width * this.Ratio) + 0.5);
                this.FrameWidth = (int)(this.Width * this.Ratio + 0.5);
            }
            else {
                this.Frames = 1;
                this.FrameWidth = (int)ii.Width;
            }
            
            if(this.Image_p != null) {
                ImageInfo ii_p;
                this.Image_p.GetImageInfo(out ii_p);
                
                this.Ratio_p = (double)ii_p.Height / this.Height;
                
                if(ii_p.Width > this.Width * this.Ratio_p && this.Animated == true) {
                    this.Frames_p = (int)(ii_p.Width / (this.Width * this.Ratio_p) + 0.5);
                    this.FrameWidth = (int)(this.Width * this.Ratio_p + 0.5);
                }
                else {
                    this.Frames_p = 1;
                    this.FrameWidth = (int)ii_p.Width;
                }
            }
        }

        /// <summary>
        /// Builds the bitmaps only while CachedBmp is null; later calls return without redrawing,
        /// even with a different wallpaper.
        /// </summary>
        public void Cache(Bitmap Wallpaper) {
            if(CachedBmp == null) {
                if(this.Animated == true) {
                    // A failing CheckMulti is tried once more; a second failure is swallowed and
                    // the frame fields keep whatever values they hold.
                    try {
                        this.CheckMulti();
                    }
                    catch {
                        try {
                            this.CheckMulti();
                        }
                        catch {}
                    }
                    ImageInfo ii;
                    Image.GetImageInfo(out ii);
                    
                    // The strip is the image width divided by Ratio and as tall as the control; in
                    // the example above that is 150x25, holding three 50-pixel frames.
                    CachedBmp = ABitmap.Bmp((int)(ii.Width / this.Ratio + 0.5), this.Height);
                    using(Graphics g = Graphics.FromImage(CachedBmp)) {
                        // Each frame slot gets its own copy of the wallpaper under the control, so
                        // the image drawn next over the whole strip lands on the right background
                        // in every frame.
                        for(int i = 0; i < this.Frames; i++) {
                            g.DrawImage(Wallpaper, new Rectangle((int)(i * this.FrameWidth / this.Ratio + 0.5), 0, (int)(this.FrameWidth / this.Ratio + 0.5), Height), Rectangle, GraphicsUnit.Pixel);
                        }
                        IntPtr hdc = g.GetHdc();
                        Rectangle r = new Rectangle(0, 0, CachedBmp.Width, CachedBmp.Height);
                        Image.Draw(hdc, ref r, null);
                        g.ReleaseHdc(hdc);
                    }
                    
                    if(this.Image_p != null) {
                        ImageInfo ii_p;
                        this.Image_p.GetImageInfo(out ii_p);
                        
                        CachedBmp_p = ABitmap.Bmp((int)(ii_p.Width / this.Ratio_p + 0.5), this.Height);
                        using(Graphics g = Graphics.FromImage(CachedBmp_p)) {
                            for(int i = 0; i < this.Frames_p; i++) {
                                g.DrawImage(Wallpaper, new Rectangle((int)(i * this.FrameWidth / this.Ratio_p + 0.5), 0, (int)(this.FrameWidth / this.Ratio_p + 0.5), Height), Rectangle, GraphicsUnit.Pixel);
                            }
                            IntPtr hdc = g.GetHdc();
                            Rectangle r = new Rectangle(0, 0, CachedBmp_p.Width, CachedBmp_p.Height);
                            this.Image_p.Draw(hdc, ref r, null);
                            g.ReleaseHdc(hdc);
                        }
                    }
                }
                else {
                    CachedBmp = ABitmap.Bmp(Width, Height);
                    using(Graphics g = Graphics.FromImage(CachedBmp)) {
                        g.DrawImage(Wallpaper, new Rectangle(0, 0, Width, Height), Rectangle, GraphicsUnit.Pixel);
                        IntPtr hdc = g.GetHdc();
                        Rectangle r = new Rectangle(0, 0, Width, Height);
                        Image.Draw(hdc, ref r, null);
                        g.ReleaseHdc(hdc);
                    }
                    
                    if(this.Image_p != null) {
                        CachedBmp_p = ABitmap.Bmp(Width, Height);
                        using(Graphics g = Graphics.FromImage(CachedBmp_p)) {
                            g.DrawImage(Wallpaper, new Rectangle(0, 0, Width, Height), Rectangle, GraphicsUnit.Pixel);
                            IntPtr hdc = g.GetHdc();
                            Rectangle r = new Rectangle(0, 0, Width, Height);
                            this.Image_p.Draw(hdc, ref r, null);
                            g.ReleaseHdc(hdc);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the cached normal strip when not pressed and the cached pressed strip when pressed;
        /// otherwise it paints the live image. MouseMoveTop is added to Top in every path.
        /// </summary>
        public void Draw(Graphics myBackBufferGraphics, IntPtr hdc, int MouseMoveTop) {
            if(this.Image == null) {
                return;
            }
            
            if(this.CachedBmp != null && this.Pressed == false) {
                if(this.Animated == true) {
                    // Source rectangle of the current frame: with FrameWidth 100 and Ratio 2.0,
                    // frame 2 starts at x = 100 and is 50 wide.
                    Rectangle r = new Rectangle((int)(this.FramesCounter * this.FrameWidth / this.Ratio + 0.5), 0, (int)(this.FrameWidth / this.Ratio + 0.5), CachedBmp.Height);
                    myBackBufferGraphics.DrawImage(CachedBmp, new Rectangle(Left, Top + MouseMoveTop, Width, Height), r, GraphicsUnit.Pixel);
                    
                    // Frames advance only while Draw is being called, by at most one per call,
                    // once FrameTime milliseconds have passed since LastTick.
                    if(Environment.TickCount - this.LastTick >= this.FrameTime) {
                        this.FramesCounter++;
                        if(this.FramesCounter >= this.Frames) {
                            this.FramesCounter = 0;
                        }
                        this.LastTick = Environment.TickCount;
                    }
                }
                else {
                    myBackBufferGraphics.DrawImage(CachedBmp, new Rectangle(Left, Top + MouseMoveTop, Width, Height), new Rectangle(0, 0, Width, Height), GraphicsUnit.Pixel);
                }
            }
            else if(this.CachedBmp_p != null && this.Pressed == true) {
                if(this.Animated == true) {
                    Rectangle r = new Rectangle((int)(this.FramesCounter_p * this.FrameWidth / this.Ratio_p + 0.5), 0, (int)(this.FrameWidth / this.Ratio_p + 0.5), CachedBmp_p.Height);
                    myBackBufferGraphics.DrawImage(CachedBmp_p, new Rectangle(Left, Top + MouseMoveTop, Width, Height), r, GraphicsUnit.Pixel);
                    
                    if(Environment.TickCount - this.LastTick >= this.FrameTime_p) {
                        this.FramesCounter_p++;
                        if(this.FramesCounter_p >= this.Frames_p) {
                            this.FramesCounter_p = 0;
                        }
                        this.LastTick = Environment.TickCount;
                    }
                }
                else {
                    myBackBufferGraphics.DrawImage(CachedBmp_p, new Rectangle(Left, Top + MouseMoveTop, Width, Height), new Rectangle(0, 0, Width, Height), GraphicsUnit.Pixel);
                }
            }
            else {
                // Reached when nothing is cached for the current state. The third and fourth
                // values are right and bottom edges, the form the image drawing call reads, not a
                // width and height.
                Rectangle r = new Rectangle(Left, Top + MouseMoveTop, Left + Width, Height + Top + MouseMoveTop);
                if(this.Pressed == false || this.Image_p == null)
                    this.Image.Draw(hdc, ref r, null);
                else if(this.Pressed == true && this.Image_p != null) {
                    this.Image_p.Draw(hdc, ref r, null);
                }
            }
        }
        #endregion
    }
}
