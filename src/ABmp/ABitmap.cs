using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ABmp {
    /// <summary>
    /// Creates the bitmaps the controls and forms cache and paint into.
    /// </summary>
    public static class ABitmap {
        /// <summary>
        /// A 32 bpp ARGB bitmap, so the wallpaper copied into it stays opaque and images drawn
        /// over it keep their alpha.
        /// </summary>
        public static Bitmap Bmp(int Width, int Height) {
            return new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        /// A bitmap in the given pixel format.
        /// </summary>
        public static Bitmap Bmp(int Width, int Height, PixelFormat Format) {
            return new Bitmap(Width, Height, Format);
        }

        /// <summary>
        /// A copy of Source with the same size and pixel format.
        /// </summary>
        public static Bitmap Bmp(Bitmap Source) {
            return Source.Clone(new Rectangle(0, 0, Source.Width, Source.Height), Source.PixelFormat);
        }
    }
}
