/*
 * IsZero is true when either dimension is zero, for example a 0 by 5 size.
 */
using System.Windows;

namespace ImageInterfaces.ColorConvert {
	public static class SizeExtensions {
		public static bool IsZero(this Size size) {
			if (size.Width == 0) { return true; }
			if (size.Height == 0) { return true; }
			return false;
		}
	}
}
