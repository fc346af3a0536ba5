// Stands in for the Windows CE imaging API (the ImagingFactory COM object, CLSID
// 327ABDA8-072B-11D3-9D7B-0000F81EF32E, and the IImage objects it makes), backed by System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ACtrls
{
    public class ImagingFactory : IImagingFactory
    {
        private const uint S_OK = 0;
        private const uint E_FAIL = 0x80004005;

        public ImagingFactory()
        {
        }

        public uint CreateImageFromFile(string filename, out IImage image)
        {
            image = null;
            try
            {
                // Read as bytes: MONO_IOMAP maps the backslash paths for file streams but not for
                // Image.FromFile, and the file is not kept locked.
                byte[] data = File.ReadAllBytes(filename);
                image = new DrawingImage(data, data.Length);
                return S_OK;
            }
            catch
            {
                return E_FAIL;
            }
        }

        public uint CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image)
        {
            image = null;
            try
            {
                image = new DrawingImage(buffer, (int)size);
                return S_OK;
            }
            catch
            {
                return E_FAIL;
            }
        }
    }

    /// <summary>
    /// A decoded image held as a 32 bpp ARGB bitmap, so PNG transparency is kept when drawn. The
    /// bitmap has a one pixel border repeating the edge pixels: libgdiplus fades the edges of a
    /// scaled image that it samples up to its own border.
    /// </summary>
    public class DrawingImage : IImage
    {
        private const uint S_OK = 0;
        private const uint E_FAIL = 0x80004005;

        private Bitmap bmp;
        private int width;
        private int height;

        public DrawingImage(byte[] data, int length)
        {
            using (MemoryStream ms = new MemoryStream(data, 0, length, false))
            using (Image decoded = Image.FromStream(ms))
            {
                this.width = decoded.Width;
                this.height = decoded.Height;
                this.bmp = new Bitmap(this.width + 2, this.height + 2, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(this.bmp))
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.DrawImage(decoded, new Rectangle(1, 1, this.width, this.height), 0, 0, this.width, this.height, GraphicsUnit.Pixel);
                }
            }
            for (int x = 0; x < this.width + 2; x++)
            {
                int sx = Math.Min(Math.Max(x, 1), this.width);
                this.bmp.SetPixel(x, 0, this.bmp.GetPixel(sx, 1));
                this.bmp.SetPixel(x, this.height + 1, this.bmp.GetPixel(sx, this.height));
            }
            for (int y = 1; y <= this.height; y++)
            {
                this.bmp.SetPixel(0, y, this.bmp.GetPixel(1, y));
                this.bmp.SetPixel(this.width + 1, y, this.bmp.GetPixel(this.width, y));
            }
        }

        public uint GetImageInfo(out ImageInfo info)
        {
            info = new ImageInfo();
            info.Width = (uint)this.width;
            info.Height = (uint)this.height;
            return S_OK;
        }

        public uint Draw(IntPtr hdc, ref Rectangle dstRect, object srcRect)
        {
            try
            {
                // dstRect holds RECT edges: X = left, Y = top, Width = right, Height = bottom.
                Rectangle dst = new Rectangle(dstRect.X, dstRect.Y, dstRect.Width - dstRect.X, dstRect.Height - dstRect.Y);
                using (Graphics g = Graphics.FromHdc(hdc))
                {
                    g.DrawImage(this.bmp, dst, 1, 1, this.width, this.height, GraphicsUnit.Pixel);
                }
                return S_OK;
            }
            catch
            {
                return E_FAIL;
            }
        }
    }
}
