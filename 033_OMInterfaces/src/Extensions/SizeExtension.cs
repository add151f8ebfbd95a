/*
 * Orientation helpers for WPF Size. Rotate swaps width and height on its own copy, because Size is
 * a struct.
 */
using System.Windows;

namespace OMInterfaces.Extensions {

	public static class SizeExtension
		{
		public static bool IsLandscape(this Size bms)
			{
			return bms.Width > bms.Height;
			}

		public static Size Rotate(this Size size)
			{
			(size.Width, size.Height) = (size.Height, size.Width);
			return size;
			}
		}
	}
