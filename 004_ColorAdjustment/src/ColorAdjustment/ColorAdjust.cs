using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageInterfaces;

namespace ColorAdjustment
{
    /// <summary>
    /// Applies the corrections of an AdjustValuesEventArgs to the pixels of an image.
    /// Red, Green, Blue and Density are density changes in hundredths, the C, M, Y and D of
    /// AdjustValuesEventArgs.ToString: a positive value adds density, so +Red darkens the red
    /// channel (more cyan), +Green adds magenta, +Blue adds yellow and +Density darkens all three.
    /// Contrast scales the densities about mid grey by e^(contrast/100): about one percent per unit
    /// near zero, and above zero for every value down to -128, so dark stays darker than light.
    /// Increment is only the step the values move by (3, 6 or 9), so it does not enter the
    /// arithmetic. Rotation is not applied: the callers turn their bitmaps themselves.
    /// </summary>
    public static class ColorAdjust
    {
        private const double DensityUnit = 0.01;
        private const double ContrastUnit = 0.01;
        // Linear-light mid grey, the pivot of the contrast change.
        private const double MidGrey = 0.18;

        /// <summary>
        /// Returns a corrected copy of source, Bgr32 (Bgra32 when source has alpha) at the source's
        /// dpi, or null for a null source. With null or unset values the copy is unchanged and
        /// adjusted is false. freeze freezes the result for use on other threads; leave it unfrozen
        /// to correct it again in place with Adjust(ref ...).
        /// </summary>
        public static WriteableBitmap Adjust(BitmapSource source, AdjustValuesEventArgs adjustValues, bool freeze, out bool adjusted)
        {
            adjusted = false;
            if (source == null)
                return null;

            var format = HasAlpha(source.Format) ? PixelFormats.Bgra32 : PixelFormats.Bgr32;
            var result = new WriteableBitmap(source.PixelWidth, source.PixelHeight,
                source.DpiX > 0 ? source.DpiX : 96, source.DpiY > 0 ? source.DpiY : 96, format, null);
            adjusted = Write(result, source, adjustValues);
            if (freeze)
                result.Freeze();
            return result;
        }

        /// <summary>
        /// Writes original, corrected, into working, so corrections never stack. working is written
        /// in place when it is unfrozen, of original's size and in a format written here (Bgr32,
        /// Bgra32, Pbgra32, Bgr24, Rgb24, Gray8; Gray8 takes only density and contrast); otherwise
        /// it is replaced by a new bitmap. A null original leaves working as it is.
        /// </summary>
        public static void Adjust(ref WriteableBitmap working, BitmapSource original, AdjustValuesEventArgs adjustValues)
        {
            if (original == null)
                return;

            if (working == null || working.IsFrozen || !IsWritten(working.Format)
                || working.PixelWidth != original.PixelWidth || working.PixelHeight != original.PixelHeight)
            {
                working = Adjust(original, adjustValues, false, out _);
                return;
            }
            Write(working, original, adjustValues);
        }

        private static bool Write(WriteableBitmap target, BitmapSource source, AdjustValuesEventArgs adjustValues)
        {
            var format = target.Format;
            BitmapSource pixels = source.Format == format ? source : new FormatConvertedBitmap(source, format, null, 0);
            int stride = (target.PixelWidth * format.BitsPerPixel + 7) / 8;
            var buffer = new byte[stride * target.PixelHeight];
            pixels.CopyPixels(buffer, stride, 0);

            bool adjusted = adjustValues != null && adjustValues.IsSet;
            if (adjusted)
                Correct(buffer, format, adjustValues);

            target.WritePixels(new Int32Rect(0, 0, target.PixelWidth, target.PixelHeight), buffer, stride, 0);
            return adjusted;
        }

        private static void Correct(byte[] buffer, PixelFormat format, AdjustValuesEventArgs adjustValues)
        {
            if (format == PixelFormats.Gray8)
            {
                var grey = Table(adjustValues.Density, adjustValues.Contrast);
                for (int i = 0; i < buffer.Length; i++)
                    buffer[i] = grey[buffer[i]];
                return;
            }

            // Rows carry no padding (the stride is the exact row length), so pixels follow one
            // another. Only Rgb24 has red first; a fourth byte (alpha or unused) is left alone.
            int size = format.BitsPerPixel / 8;
            int red = format == PixelFormats.Rgb24 ? 0 : 2;
            int blue = 2 - red;
            var redTable = Table(adjustValues.Density + adjustValues.Red, adjustValues.Contrast);
            var greenTable = Table(adjustValues.Density + adjustValues.Green, adjustValues.Contrast);
            var blueTable = Table(adjustValues.Density + adjustValues.Blue, adjustValues.Contrast);
            for (int i = 0; i < buffer.Length; i += size)
            {
                buffer[i + blue] = blueTable[buffer[i + blue]];
                buffer[i + 1] = greenTable[buffer[i + 1]];
                buffer[i + red] = redTable[buffer[i + red]];
            }
        }

        /// <summary>
        /// Maps each 8-bit sRGB level through linear light: contrast as a power about mid grey,
        /// then the density change as a factor of 10^-(density/100).
        /// </summary>
        private static byte[] Table(int density, int contrast)
        {
            double power = Math.Exp(contrast * ContrastUnit);
            double factor = Math.Pow(10, -density * DensityUnit);
            var table = new byte[256];
            for (int level = 0; level < 256; level++)
            {
                double linear = ToLinear(level / 255.0);
                linear = MidGrey * Math.Pow(linear / MidGrey, power) * factor;
                table[level] = (byte)Math.Round(ToSrgb(Math.Min(1, Math.Max(0, linear))) * 255);
            }
            return table;
        }

        private static double ToLinear(double value)
        {
            return value <= 0.04045 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
        }

        private static double ToSrgb(double linear)
        {
            return linear <= 0.0031308 ? linear * 12.92 : 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055;
        }

        private static bool IsWritten(PixelFormat format)
        {
            return format == PixelFormats.Bgr32 || format == PixelFormats.Bgra32 || format == PixelFormats.Pbgra32
                || format == PixelFormats.Bgr24 || format == PixelFormats.Rgb24 || format == PixelFormats.Gray8;
        }

        private static bool HasAlpha(PixelFormat format)
        {
            return format == PixelFormats.Bgra32 || format == PixelFormats.Pbgra32
                || format == PixelFormats.Rgba64 || format == PixelFormats.Prgba64
                || format == PixelFormats.Rgba128Float || format == PixelFormats.Prgba128Float;
        }
    }
}
