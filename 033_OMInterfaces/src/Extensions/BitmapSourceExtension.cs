/*
 * Reports pixel orientation, and a square bitmap does not count as landscape.
 */
using System.Windows.Media.Imaging;

namespace OMInterfaces.Extensions
	{
	public static class BitmapSourceExtension
		{
		public static bool IsLandscape(this BitmapSource bms)
			{
			return bms.PixelWidth > bms.PixelHeight;
			}
		}
	}
