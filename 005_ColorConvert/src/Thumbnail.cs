/*
 * Scales a bitmap uniformly so that its width becomes 100 pixels, keeping the aspect ratio, and
 * returns null if building the transformed bitmap throws.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ColorConvert
{
    public static class Thumbnail
    {
        internal static BitmapSource GenerateThumb(BitmapSource bitmapFrame)
        {
            // Example: a 4000x3000 source gives a factor of 0.025 on both axes, so the result is
            // 100x75.
            double scale = 100 / (double)bitmapFrame.PixelWidth;
            Transform transform = new ScaleTransform(scale, scale);
            TransformedBitmap transformedBitmap = new TransformedBitmap();

            try
            {
                transformedBitmap.BeginInit();
                transformedBitmap.Source = bitmapFrame;
                transformedBitmap.Transform = transform;
                transformedBitmap.EndInit();
                return transformedBitmap;
            }
            catch
            {
                return null;
            }
        }
    }
}
