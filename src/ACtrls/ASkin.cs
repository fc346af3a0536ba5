/*
 * Loads skin images as IImage objects through the imaging factory, either from files or from
 * resources embedded in the executing assembly, and renders them into bitmaps of a set size. The
 * static Skin and StartupPath fields are shared by every caller and steer the folder search in
 * PNGFromFile. InitWallpaper builds on Resize to fit a file to the primary screen and crop away
 * the rows outside the working area. On failure, PNGFromFile, PNGFromEmbedded and InitWallpaper
 * return null, Resize returns a blank bitmap, and DrawFromEmbedded lets the exception through.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using ABmp;

namespace ACtrls
{
	/// <summary>
	/// This Class contains the skin functionality
	/// </summary>
	internal class ASkin
	{
		/// <summary>
		/// Name of the skin folder under skins that PNGFromFile searches before it falls back to
		/// the default folder.
		/// </summary>
		public static string Skin = "default";
		public static string StartupPath = "\\";
		public ASkin()
		{
		}

		/// <summary>
		/// Loads a PNG from a png file
		/// </summary>
		/// <param name="File">File to load from</param>
		/// <returns>Bitmap PNG</returns>
		public static IImage PNGFromFile(String File)
		{
			// Lookup order: File as given if it exists, then StartupPath\skins\<Skin>\<File>.png,
			// then StartupPath\skins\default\<File>.png. For example, "play" with Skin "dark" ends
			// at ...\skins\default\play.png when the dark copy is missing, and null is returned
			// when neither exists. Any exception while decoding also yields null.
			try
			{
				//first try only the filename
				string FilePath = "";
				if (System.IO.File.Exists(File))
				{
					FilePath = File;
				}
				else
				{
					FilePath = StartupPath + "\\skins\\" + Skin + "\\" + File + ".png";

					if (!System.IO.File.Exists(FilePath))
					{
						FilePath = StartupPath + "\\skins\\default\\" + File + ".png";
						if (!System.IO.File.Exists(FilePath))
						{
							return null;
						}
					}
				}
				// Images are decoded by the imaging factory.
				IImagingFactory factory = new ImagingFactory();
									
				IImage image;
				factory.CreateImageFromFile(FilePath, out image);
				return image;
			}
			catch
			{
				return null;
			}
		}
        /// <summary>
        /// Resizes a picture - don't call that function everytime 
        /// 
        /// </summary>
        /// <param name="File"></param>
        /// <param name="dstRect"></param>
        /// <returns></returns>
        public static Bitmap Resize(String File, Rectangle dstRect)
        {
            // The decoded image scales itself into dstRect on the bitmap's device context, so
            // dstRect's X and Y offset the picture inside a Width by Height bitmap. Any failure
            // returns a blank bitmap of that size instead of null.
            try
            {
                IImagingFactory factory = new ImagingFactory();
                IImage image;
                factory.CreateImageFromFile(File, out image);
                Bitmap Buffer = ABitmap.Bmp(dstRect.Width, dstRect.Height);
                using (Graphics graphics = Graphics.FromImage(Buffer))
                {
                    IntPtr hdc = graphics.GetHdc();
                    image.Draw(hdc, ref dstRect, null);
                    graphics.ReleaseHdc(hdc);
                }
                return Buffer;
            }
            catch
            {
                return ABitmap.Bmp(dstRect.Width, dstRect.Height);
            }
        }
		/// <summary>
		/// The dstRect part of Background is drawn at the origin, then the embedded image is scaled
		/// into dstRect on top of it. There is no try block, so a missing resource or a decode
		/// error reaches the caller.
		/// </summary>
		public static Bitmap DrawFromEmbedded(String Resource, Bitmap Background, Rectangle dstRect)
		{
			Bitmap Buffer = ABitmap.Bmp(dstRect.Width, dstRect.Height);
			IImagingFactory factory = new ImagingFactory();
			// The resource is copied into a MemoryStream; GetBuffer can be longer than the data, so
			// Length is passed separately.
			MemoryStream ms = new MemoryStream();
			System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(Resource).CopyTo(ms);
			byte[] data = ms.GetBuffer();
			UInt32 length = (UInt32)ms.Length;
			IImage img;
			factory.CreateImageFromBuffer(data, length, BufferDisposalFlag.BufferDisposalFlagNone, out img);

			using (Graphics graphics = Graphics.FromImage(Buffer))
			{
				IntPtr hdc = graphics.GetHdc();
                
				graphics.DrawImage(Background, 0, 0, dstRect, GraphicsUnit.Pixel);
				img.Draw(hdc, ref dstRect, null);

				graphics.ReleaseHdc(hdc);
			}
			return Buffer;
			
		}
		    
		/// <summary>
		/// Follows the same decoding path as DrawFromEmbedded but returns the image undrawn, or
		/// null if the resource cannot be read or decoded.
		/// </summary>
		public static IImage PNGFromEmbedded(String Resource)
		{
			try
			{
                IImagingFactory factory = new ImagingFactory();

				MemoryStream ms = new MemoryStream();
			System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(Resource).CopyTo(ms);
				byte[] data = ms.GetBuffer();
				UInt32 length = (UInt32)ms.Length;
				IImage img;
				factory.CreateImageFromBuffer(data, length, BufferDisposalFlag.BufferDisposalFlagNone, out img);
				return img;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Example: a 240 by 320 screen with a working area 294 high gives ratio 1, because Resize
		/// returns a screen-sized bitmap, and toSkip 26. Source rows 26 to 319 are then drawn into
		/// a 240 by 294 bitmap, or stretched to 320 rows when FullScreen is true. An unreadable
		/// file still gives a blank wallpaper, since Resize does not return null.
		/// </summary>
		public static Bitmap InitWallpaper(String fn, Boolean FullScreen)
		{
			try
			{
				Bitmap bmp = Resize(fn, new Rectangle(0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height));

				double ratio = Convert.ToDouble(bmp.Height) / Convert.ToDouble(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
				int toSkip = (int)(ratio * Convert.ToDouble(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height) + 0.5);
				int height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
				if (FullScreen == true) height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

				Bitmap myBack = ABitmap.Bmp(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width, height);
				using (Graphics g = Graphics.FromImage(myBack))
				{
					g.DrawImage(bmp, new Rectangle(0, 0, myBack.Width, myBack.Height), new Rectangle(0, toSkip, bmp.Width, bmp.Height - toSkip), GraphicsUnit.Pixel);
				}
				bmp.Dispose();
				return myBack;
			}
			catch
			{
				return null;
			}
		}
			
		public static Bitmap InitWallpaper(String fn)
		{
			return InitWallpaper(fn, false);	
		}		
	}
}
