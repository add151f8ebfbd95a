/*
 * Loads image files for display as frozen BitmapImages, optionally decoded to a reduced width, and
 * reports the outcome through an ImageEnum code rather than by throwing. The public GetViewImage
 * checks the path and decodes once while honoring the embedded color profile. If that attempt ends
 * with a color error, it decodes again with the profile ignored. The private overload does the
 * actual decoding and maps exception types to codes. GetViewImageInstant does not read a file; it
 * renders a small text placeholder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageInterfaces.ColorConvert;
using OMInterfaces;

namespace ColorConvert
{
	public class ViewImage : IViewImage
	{
		public BitmapImage GetViewImage(string filenamefull, int? decodeSize, CancellationToken token, out ImageEnum error)
		{
			if (filenamefull == null)
			{
				error = ImageEnum.NotFound;
				return null;
			}

			if (!File.Exists(filenamefull))
			{
				error = ImageEnum.NotFound;
				return null;
			}

			// First try to show the image without modifying the color space
			var bitmapImage = GetViewImage(filenamefull, BitmapCreateOptions.None, decodeSize, token, out error);

			if (error == ImageEnum.NoImage)
				return null;

			if (error == ImageEnum.ImageColorError)
			{
				// Try again, but this time ignore the embedded color profile
				var bitmapImage2 = GetViewImage(filenamefull, BitmapCreateOptions.IgnoreColorProfile, decodeSize, token, out error);

				// The retry's code is raised to at least ImageColorError, so a fallback that
				// succeeds (Good) still tells the caller the profile was dropped. Any code that
				// compares higher is kept as it is.
				if (error < ImageEnum.ImageColorError)
					error = ImageEnum.ImageColorError;

				return bitmapImage2;
			}

			return bitmapImage;
		}

		/// <summary>
		/// Draws a fixed label and the given name, wrapped at 100 units, onto a 100x100 Pbgra32
		/// bitmap at 96 DPI, where one unit equals one pixel.
		/// </summary>
		public BitmapSource GetViewImageInstant(string name)
		{
			var formattedText1 = new FormattedText("Kiosk print", new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, new FontStretch()), 12.0, Brushes.Black, 1.0);
			var formattedText2 = new FormattedText(name, new CultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, new FontStretch()), 12.0, Brushes.Blue, 1.0);
			formattedText2.MaxTextWidth = 100.0;
			var drawingVisual = new DrawingVisual();
			var drawingContext = drawingVisual.RenderOpen();
			drawingContext.DrawText(formattedText1, new Point(2.0, 2.0));
			drawingContext.DrawText(formattedText2, new Point(2.0, 20.0));
			drawingContext.Close();
			var renderTargetBitmap = new RenderTargetBitmap(100, 100, 96.0, 96.0, PixelFormats.Pbgra32);
			renderTargetBitmap.Render(drawingVisual);
			return renderTargetBitmap;
		}

		private static BitmapImage GetViewImage(string filenamefull, BitmapCreateOptions bitmapcreateoptions, int? decodeSize, CancellationToken token, out ImageEnum error)
		{
			// A cancelled request returns null together with Good, so cancellation shows only as a
			// missing image.
			if (token.IsCancellationRequested)
			{
				error = ImageEnum.Good;
				return null;
			}

			try
			{
				var decodePixelWidth = new BitmapImage();
				decodePixelWidth.BeginInit();
				if (decodeSize != null)
					decodePixelWidth.DecodePixelWidth = decodeSize.Value;
				// OnLoad reads every pixel during EndInit. That is what allows the stream to be
				// closed straight away and the image to be frozen for use on other threads.
				decodePixelWidth.CacheOption = BitmapCacheOption.OnLoad;
				decodePixelWidth.CreateOptions = bitmapcreateoptions;

				// FileShare.ReadWrite lets the file be read even while another handle has it open
				// for writing.
				using (Stream stream = decodePixelWidth.StreamSource = (Stream)new FileStream(filenamefull, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					decodePixelWidth.EndInit();
					decodePixelWidth.Freeze();
					decodePixelWidth.StreamSource.Close();
					error = ImageEnum.Good;
				}

				return decodePixelWidth;
			}
			catch (ArgumentException)
			{
				error = ImageEnum.ImageColorError;
				return null;
			}
			catch (NotSupportedException)
			{
				// With None, this exception is reported as a color error so that the caller
				// retries without the profile. On that retry the same exception becomes NoImage,
				// meaning the data can't be decoded at all.
				if (bitmapcreateoptions == BitmapCreateOptions.None)
				{
					error = ImageEnum.ImageColorError;
				}
				else
				{
					error = ImageEnum.NoImage;
				}
				return null;
			}
			catch (IOException)
			{
				// IOException, for example a sharing violation, maps to Locked.
				error = ImageEnum.Locked;
				return null;
			}
			catch (Exception)
			{
				error = ImageEnum.Error;
				return null;
			}
		}
	}
}
