/*
 * Extension methods that test the orientation of bitmaps, sizes and rectangles by a strict
 * width-over-height check, so a square counts as portrait. A further method swaps a size's sides.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace OMInterfaces {
    public static class BitmapSourceExtension {
        public static bool IsLandscape(this BitmapSource bms) {
            return bms.PixelWidth>bms.PixelHeight;
        }
        
    }
    public static class SizeExtension {
        public static bool IsLandscape(this Size bms) {
            return bms.Width > bms.Height;
        }

        /// <summary>
        /// For example, 4 by 6 becomes 6 by 4, which flips IsLandscape unless the size is square.
        /// </summary>
        public static Size Rotate(this Size size) {
            return new Size(size.Height, size.Width);
        }
        public static bool IsLandscape(this Rect bms) {
            return bms.Width > bms.Height;
        }
    }
}
