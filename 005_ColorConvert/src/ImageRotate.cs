/*
 * Rotates bitmaps. The Rotation overload maps each enum value to 90, 180 or 270 degrees and
 * returns the source unchanged for Rotate0 or any other value; the degree overload does the actual
 * work. Sources that fail ProfileConvert.IsRGB are first converted to a Bgr24 frame tagged with an
 * sRGB colour context. Failures during conversion or rotation are caught and produce null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ColorConvert
{
    /// <summary>
    /// ImageRotate
    /// </summary>
    public static class ImageRotate
    {
        /// <summary>
        /// RotateBitmap
        /// </summary>
        /// <param name="source"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static BitmapSource RotateBitmap(BitmapSource source, Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotate90:
                    return ImageRotate.RotateBitmap(source, 90);

                case Rotation.Rotate180:
                    return ImageRotate.RotateBitmap(source, 180);

                case Rotation.Rotate270:
                    return ImageRotate.RotateBitmap(source, 270);

                case Rotation.Rotate0:
                default:
                    return source;

            }
        }
        /// <summary>
        /// RotateBitmap
        /// </summary>
        /// <param name="source"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static BitmapSource RotateBitmap(BitmapSource source, double rotation)
        {
            // A null source throws ArgumentException with "source" as its message. This happens
            // before the try block, so it is not turned into null.
            if (source is null)
            {
                throw new ArgumentException(nameof(source));
            }

            if (!ProfileConvert.IsRGB(source))
            {
                source = ConvertBitmapBgr24(source);
            }

            // パフォーマンス改善
            var rotatedImage = new TransformedBitmap();
            // The source and transform are set between BeginInit and EndInit. Any exception during
            // that setup returns null, and ImageHelpers.GetBitmapImage passes that null on to its
            // caller.
            try
            {
                // do rotation...  
                var rotateTransform = new RotateTransform(rotation);
                rotatedImage.BeginInit();
                rotatedImage.Source = source;
                rotatedImage.Transform = rotateTransform;
                rotatedImage.EndInit();

                return rotatedImage;
            }
            catch (Exception)
            {
                return default;
            }
        }
        /// <summary>
        /// RGB24に変換する
        /// </summary>
        /// <param name="destinationFrame"></param>
        /// <returns></returns>
        private static BitmapFrame ConvertBitmapBgr24(BitmapSource destinationFrame)
        {
            // パフォーマンス改善
            var converteRGB = new FormatConvertedBitmap();
            // The converted bitmap is wrapped in a BitmapFrame together with an sRGB ColorContext,
            // so the converted pixels carry a matching profile. On failure null is returned.
            try
            {
                converteRGB.BeginInit();
                converteRGB.Source = destinationFrame;
                converteRGB.DestinationFormat = PixelFormats.Bgr24;
                converteRGB.EndInit();
                var xx = new ColorContext(PixelFormats.Bgr24);
                var contexts = new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { xx });
                return BitmapFrame.Create(converteRGB, null, null, contexts);
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}
