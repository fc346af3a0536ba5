using System;
using System.Drawing;

namespace ACtrls
{
	/// <summary>
	/// Size of a decoded image, in image pixels.
	/// </summary>
	public struct ImageInfo
	{
		public uint Width;
		public uint Height;
	}

	/// <summary>
	/// Tells the factory who frees the buffer an image is created from.
	/// </summary>
	public enum BufferDisposalFlag
	{
		BufferDisposalFlagNone,
		BufferDisposalFlagGlobalFree,
		BufferDisposalFlagCoTaskMemFree,
		BufferDisposalFlagUnmapView
	}

	/// <summary>
	/// A decoded image of the imaging API. Draw takes the destination as RECT edges: X and Y are
	/// left and top, Width and Height hold right and bottom. srcRect null draws the whole image.
	/// </summary>
	public interface IImage
	{
		uint GetImageInfo(out ImageInfo info);
		uint Draw(IntPtr hdc, ref Rectangle dstRect, object srcRect);
	}

	/// <summary>
	/// Creates images from a file or from an encoded buffer.
	/// </summary>
	public interface IImagingFactory
	{
		uint CreateImageFromFile(string filename, out IImage image);
		uint CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image);
	}
}
