/*
 * Exposes the native AlphaBlend call from coredll.dll, which blends one device context onto
 * another, together with the AC_SRC_OVER blend operation value.
 */
using System;
using System.Runtime.InteropServices;

namespace ACtrls
{
	public class PlatformAPIs
	{
		public const int AC_SRC_OVER = 0;
		[DllImport("coredll.dll")]
		public static extern int AlphaBlend(
			IntPtr hdcDest, 
			int xDest,
			int yDest,
			int cxDest,
			int cyDest, 
			IntPtr hdcSrc, 
			int xSrc,
			int ySrc,
			int cxSrc,
			int cySrc, 
			BlendFunction blendFunction);
		public PlatformAPIs()
		{
		}
	}
}
