// Stand-in for Patagames.Pdf.Net.PdfBitmap (Pdfium.Net SDK): a 32-bit pixel buffer shared with a
// System.Drawing bitmap. The buffer is made when first used, so a bitmap that only holds a size
// costs nothing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Patagames.Pdf.Enums;

namespace Patagames.Pdf.Net
{
	public class PdfBitmap : IDisposable
	{
		private readonly bool _useAlpha;
		private GCHandle _handle;
		private Bitmap _image;

		public PdfBitmap(int width, int height, bool useAlphaChannel)
		{
			Width = width;
			Height = height;
			_useAlpha = useAlphaChannel;
		}

		public int Width { get; }
		public int Height { get; }
		public int Stride => Width * 4;
		public bool IsCmyk => false;
		public BitmapFormats Format => _useAlpha ? BitmapFormats.FXDIB_Argb : BitmapFormats.FXDIB_Rgb32;

		public IntPtr Buffer
		{
			get
			{
				MakeImage();
				return _handle.AddrOfPinnedObject();
			}
		}

		public Image Image
		{
			get
			{
				MakeImage();
				return _image;
			}
		}

		internal bool HasImage => _image != null;

		private void MakeImage()
		{
			if (_image != null)
				return;
			_handle = GCHandle.Alloc(new byte[Stride * Height], GCHandleType.Pinned);
			_image = new Bitmap(Width, Height, Stride,
				_useAlpha ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb, _handle.AddrOfPinnedObject());
		}

		public void Dispose()
		{
			_image?.Dispose();
			_image = null;
			if (_handle.IsAllocated)
				_handle.Free();
		}
	}
}
