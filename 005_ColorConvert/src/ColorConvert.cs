/*
 * Turns image files into processed outputs by reading their pixel size, format and first embedded
 * color context, then either saving the file as it is or decoding, color converting, cropping,
 * padding, adjusting, rotating and resampling it before saving with or without that context.
 * Public ProcessImage entry points take files whose extension is exactly .pdf straight to
 * WriteImageFile.SaveImage. For other files they guard against input and output being the same
 * path by reading from a temp copy, and hand off to ProcessImage1. ProcessImage1 makes the
 * pass-through decision and runs the static bitmap pipeline. Preview methods return BitmapFrames
 * for a product size and dpi, and ImageSize reports a file's size in inches from its pixels and
 * horizontal dpi.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
#nullable enable

namespace ColorConvert
{
    using ImageInterfaces;
    using ImageInterfaces.ColorConvert;
    using ImageInterfaces.IccProfiles;
    using OMInterfaces;
    using OMInterfaces.Extensions;

    /// <summary>
    /// All three fields are readonly, so every call on an instance sees the size limit, minimum
    /// size and profile settings fixed at construction.
    /// </summary>
    public sealed class ImageProcessor : IImageProcessor
    {
        /// <summary>
        /// Pixel-area ceiling (width times height) passed to CalcWidthLength; larger images are
        /// decoded at a reduced width.
        /// </summary>
        private readonly int _maxSize;
        /// <summary>
        /// Minimum side length compared against the product size sides in PlaceBitmap; null turns
        /// padding off. Only the product-size path reads it.
        /// </summary>
        private readonly double? _checkMinSize;
        private readonly ProfileSettings _profileSettings;

        #region Constructor

        /// <summary>
        /// maxMbSize is in millions of pixels: the default 36.0 gives _maxSize 36,000,000, e.g. a
        /// 6000x6000 image. A null maxMbSize falls back to 36, and null profile settings are
        /// replaced by a default ProfileSettings.
        /// </summary>
        public ImageProcessor(ProfileSettings profileSettings,
            double? maxMbSize = 36.0, double? minSize = null   // max 9000x9000
        )
        {
            _maxSize = (int)((maxMbSize ?? 36.0) * 1000000.0);
            _checkMinSize = minSize;
            _profileSettings = profileSettings ?? new ProfileSettings();
        }

        #endregion

        #region public properties

        public bool ProfileIsSet => _profileSettings.IsSet;

        /// <summary>
        /// Null when no profile is to be added; otherwise the Adobe RGB URI when that option is
        /// chosen, and the configured ICC profile URI for any other option.
        /// </summary>
        public string? ProfileUri
        {
            get
            {
                if (_profileSettings.AddProfile)
                {
                    return _profileSettings.UseIccProfile == ProfileOption.AdobeRgb ? _profileSettings.AdobeRGBUri : _profileSettings.IccProfileUri;
                }

                return null;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Processes without product size, dpi or crop. Any failure during processing is rethrown
        /// as "Process image error" with the original exception inside.
        /// </summary>
        public FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs? adjustValues)
        {
            if (Path.GetExtension(inputFile) == ".pdf")
            {
                WriteImageFile.SaveImage(inputFile, outputFile, 5);
                return new FileData { Filename = outputFile };
            }

            // inputFile and output file are the same
            string? tempFile = null;
            string? sameFile = null;
            // When input and output are the same path, the source is first copied to a temp file
            // so the decoder is not reading the file that is being overwritten, and the result is
            // written beside it, then moved into the output file under its own name. The
            // comparison ignores case because Windows paths are case-insensitive.
            if (outputFile.Equals(inputFile, StringComparison.CurrentCultureIgnoreCase))
            {
                tempFile = System.IO.Path.GetTempFileName();
                File.Copy(inputFile, tempFile, true);
                inputFile = tempFile;
                sameFile = outputFile;
                outputFile = tempFile + ".jpg";
            }

            FileData result;
            try
            {
                result = ProcessImage1(inputFile, outputFile, adjustValues);
                if (sameFile != null)
                {
                    // Copies from result.Filename, the path the save step reported, rather than
                    // the outputFile that was passed in. It then deletes that intermediate file,
                    // so only the original path remains.
                    File.Copy(result.Filename, sameFile, true);
                    File.Delete(result.Filename);
                    result.Filename = sameFile;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Process image error", ex);
            }

            // Cleanup of the temp copy runs only after success; a failed delete is swallowed so a
            // finished result is still returned.
            if (tempFile != null && File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        private static readonly object ImageLock = new object();

        /// <summary>
        /// Same as the crop overload with crop forced to true.
        /// </summary>
        public FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues, Size? productSize, short? dpi = null)
        {
            return ProcessImage(inputFile, outputFile, adjustValues, productSize, dpi, true);
        }

        /// <summary>
        /// Without crop the product size only sets the print size that the dpi resamples to; the
        /// whole image is kept.
        /// </summary>
        public FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues, Size productSize, bool crop, short? dpi = null)
        {
            return ProcessImage(inputFile, outputFile, adjustValues, productSize, dpi, crop);
        }

        /// <summary>
        /// The image is always decoded and written as a TIFF (the extension becomes .tif); PDFs are
        /// copied as they are.
        /// </summary>
        public FileData ProcessImage2Tif(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues)
        {
            // 260 characters is the classic Windows path limit; the check runs before any file is
            // touched.
            if (outputFile.Length > 260)
            {
                throw new PathTooLongException();
            }

            if (Path.GetExtension(inputFile) == ".pdf")
            {
                WriteImageFile.SaveImage(inputFile, outputFile, 5);
                return new FileData { Filename = outputFile };
            }

            string? tempFile = null;
            // Compared with a .tif extension because that is the name the saved file takes; if
            // writing it would overwrite the input, the input is read from a temp copy instead.
            if (Path.ChangeExtension(outputFile, ".tif").Equals(inputFile, StringComparison.CurrentCultureIgnoreCase))
            {
                tempFile = System.IO.Path.GetTempFileName();
                File.Copy(inputFile, tempFile, true);
                inputFile = tempFile;
            }

            var result = new FileData();
            try
            {
                var imageInfo = ImageHelpers.GetImageInfo(inputFile, 5);
                result.PixelHeight = imageInfo.PixelHeight;
                result.PixelWidth = imageInfo.PixelWidth;

                // Returns 0 when the image is within the area ceiling, otherwise a reduced decode
                // width.
                var calcWidth = CalcWidthLength(_maxSize, result.PixelWidth, result.PixelHeight);
                var b = ImageHelpers.GetBitmapImage(inputFile, calcWidth, isLandscape: false, false, BitmapCacheOption.OnLoad);
                // Only the first embedded color context is used; images without one go through
                // with null.
                var context = imageInfo.Contexts != null && imageInfo.Contexts.Count > 0 ? imageInfo.Contexts[0] : null;

                (var image, context) = ProcessImage(b, _profileSettings, context, adjustValues);
                // The context saved is the one returned by color conversion, and it is embedded
                // only when AddProfile is set.
                result.Filename = WriteImageFile.SaveTiff(outputFile, image!, _profileSettings.AddProfile ? context : null);
            }
            catch (Exception ex)
            {
                throw new Exception("Process image error", ex);
            }

            if (tempFile != null && File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the three-argument overload, the result is written directly to outputFile; only
        /// the input is moved to a temp copy when the paths match.
        /// </summary>
        private FileData ProcessImage(string inputFile, string outputFile, AdjustValuesEventArgs adjustValues, Size? productSize, short? dpi, bool crop)
        {
            if (outputFile.Length > 260)
            {
                throw new PathTooLongException();
            }

            if (Path.GetExtension(inputFile) == ".pdf")
            {
                WriteImageFile.SaveImage(inputFile, outputFile, 5);
                return new FileData { Filename = outputFile };
            }

            // inputFile and output file are the same
            string? tempFile = null;
            if (outputFile.Equals(inputFile, StringComparison.CurrentCultureIgnoreCase))
            {
                tempFile = System.IO.Path.GetTempFileName();
                File.Copy(inputFile, tempFile, true);
                inputFile = tempFile;
            }

            FileData result;
            try
            {
                result = ProcessImage1(inputFile, outputFile, adjustValues, productSize, dpi, crop);
            }
            catch (Exception ex)
            {
                throw new Exception("Process image error", ex);
            }

            if (tempFile != null && File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Calculates megapixel size from dpi and size in inches.
        /// </summary>
        /// <param name="dpi">dots per inch</param>
        /// <param name="widthIn">size in inches</param>
        /// <param name="lengthIn">size in inches</param>
        /// <returns>size in MP</returns>
        public double CalcMegaPixel(int dpi, double widthIn, double lengthIn)
        {
            // Example: 300 dpi at 6x4 inches is 90,000 x 24 = 2,160,000 pixels, divided by
            // 1,048,576 gives about 2.06.
            return (((dpi * dpi) * widthIn * lengthIn) / (1024 * 1024));
        }

        /// <summary>make thumbnail of image
        ///    copies image to destination
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="destName"></param>
        public void GenerateThumbAndCopy(string filename, string destName)
        {
            try
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(filename, UriKind.RelativeOrAbsolute);
                bi.DecodePixelWidth = 100;
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bi.EndInit();

                WriteImageFile.SaveImage(destName, bi);
            }
            catch (Exception ex)
            {
                throw new Exception("Thumbnail error", ex);     //pass error back to main program to handle
            }
        }

        /// <summary>
        /// Failure to read the image info is rethrown as "Image access error". The decode width
        /// comes from the crop rectangle for the product. The invert flag is passed as the rotate
        /// argument, so true turns the preview 180 degrees.
        /// </summary>
        public BitmapFrame GetBitmapSourcePdf(string inputFile, Size productSize, short dpi, AdjustValuesEventArgs? adjustValues = null, bool invert = false)
        {
            ImageInfo info;
            try
            {
                info = ImageHelpers.GetImageInfo(inputFile, 5);
            }
            catch (Exception ex)
            {
                throw new Exception("Image access error", ex);
            }

            var productRect = ImageHelpers.GetProductPixels(new Size(productSize.Width, productSize.Height), dpi);
            (Int32Rect cropRect, bool isLandscape) = ImageHelpers.GetImageSize(new Size(info.PixelWidth, info.PixelHeight), productRect);

            int calcWidth;
            if (isLandscape)
            {
                // Example: landscape with cropRect.Y = 150 and Height = 1200 gives 1 + 1200 + 300
                // = 1501 pixels of decode width.
                calcWidth = 1 + cropRect.Height + (cropRect.Y * 2);
            }
            else
            {
                calcWidth = 1 + cropRect.Width + (cropRect.X * 2);
            }

            var image = ImageHelpers.GetBitmapImage(inputFile, calcWidth, isLandscape, false, BitmapCacheOption.OnLoad);

            ColorContext? context = null;
            if (info.Contexts != null && info.Contexts.Any())
            {
                context = info.Contexts[0];
            }

            // No crop rectangle is passed, so the decoded image is only converted, adjusted,
            // optionally rotated and resampled; the returned color context is discarded.
            var (image1, _) = ProcessImage(image, _profileSettings, context, adjustValues, null, productSize, dpi, invert);

            var frame = ImageHelpers.GetBitmapFrame(image1);
            return frame;
        }

        /// <summary>
        /// Forwards unchanged to GetBitmapSourcePdf.
        /// </summary>
        public BitmapFrame GetPdfBitmapSource(string inputFile, Size productSizeIn, short dpi, AdjustValuesEventArgs? adjustValues = null, bool invert = false)
        {
            return GetBitmapSourcePdf(inputFile, productSizeIn, dpi, adjustValues, invert);
        }

        /// <summary>
        /// A white page of the product size at the given dpi, e.g. 6x4 in at 300 dpi is 1800x1200
        /// pixels.
        /// </summary>
        public BitmapFrame GetBlankBitmapSource(Size productSizeIn, short dpi)
        {
            var sizePx = ImageHelpers.GetProductPixels(productSizeIn, dpi);
            // Pixel size is rounded to whole pixels and both axes get the requested dpi.
            var wb = new WriteableBitmap((int)Math.Round(sizePx.Width), (int)Math.Round(sizePx.Height), dpi, dpi, PixelFormats.Bgr24, null);
            WriteBlank(wb);
            return ImageHelpers.GetBitmapFrame(wb);
        }

        /// <summary>
        /// Pads an image onto a larger white canvas when either product side is below minSizeIn.
        /// The product size keeps its proportions relative to the image.
        /// </summary>
        private static BitmapSource PlaceBitmap(BitmapSource bms, Size prodRectIn, double minSizeIn)
        {
            if (prodRectIn.Width >= minSizeIn && prodRectIn.Height >= minSizeIn)
                return bms;

            var maxSize = new Size(Math.Max(prodRectIn.Width, minSizeIn), Math.Max(prodRectIn.Height, minSizeIn));

            int w;
            int h;
            // Example: product 4x6 with minSizeIn 5 gives maxSize 5x6. If the orientation check
            // matches, a 1200x1800 image gets a 1500x1800 canvas (1200 x 5/4 and 1800 x 6/6); if
            // not, the two scale factors are swapped between the axes.
            if (maxSize.IsLandscape() == bms.IsLandscape())
            {
                w = System.Convert.ToInt32(bms.PixelWidth * (maxSize.Width / prodRectIn.Width));
                h = System.Convert.ToInt32(bms.PixelHeight * (maxSize.Height / prodRectIn.Height));
            }
            else
            {
                w = System.Convert.ToInt32(bms.PixelWidth * (maxSize.Height / prodRectIn.Height));
                h = System.Convert.ToInt32(bms.PixelHeight * (maxSize.Width / prodRectIn.Width));
            }

            int wbmp1 = bms.PixelWidth;
            int hbmp1 = bms.PixelHeight;
            WriteableBitmap wb = new WriteableBitmap(w, h, bms.DpiX, bms.DpiY, bms.Format, null);
            Int32Rect rect = new Int32Rect(0, 0, wbmp1, hbmp1);

            // The canvas is whitened first, then the source pixels are written at the top-left
            // corner with the source size, leaving white margins only on the right and bottom.
            WriteBlank(wb);
            int stride;
            var c = GetPixels(bms, out stride);
            wb.WritePixels(rect, c, stride, 0);

            return wb;
        }

        /// <summary>
        /// Sets the first three bytes of each pixel to 255. With a four-byte format such as Bgr32
        /// the fourth byte keeps its previous value.
        /// </summary>
        private static void WriteBlank(WriteableBitmap image)
        {
            var pixels = GetPixels(image, out var stride);
            var bytesPerPixel = image.Format.BitsPerPixel / 8;
            for (int ii = 0; ii < pixels.Length; ii += bytesPerPixel)
            { pixels[ii] = 255; pixels[ii + 1] = 255; pixels[ii + 2] = 255; }
            Int32Rect rect = new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight);
            image.WritePixels(rect, pixels, stride, 0);
        }

        /// <summary>
        /// Stride is the row length in bytes, e.g. 1000 pixels of Bgr24 give 3000 bytes per row.
        /// The buffer holds every row of the image.
        /// </summary>
        private static byte[] GetPixels(BitmapSource image, out int stride)
        {
            var bytesPerPixel = (image.Format.BitsPerPixel + 7) / 8;
            stride = image.PixelWidth * bytesPerPixel;
            // convert to bytes per pixel
            var bpp = image.Format.BitsPerPixel / 8;

            byte[] pixels = new byte[image.PixelHeight * image.PixelWidth * bpp];

            image.CopyPixels(pixels, stride, 0);

            return pixels;
        }

        #endregion

        #region private

        /// <summary>
        /// Product-size path. It decides whether the file can be saved as it is, otherwise decodes
        /// and runs the full pipeline with minimum-size padding.
        /// </summary>
        private FileData ProcessImage1(string inputFile, string outputFile, AdjustValuesEventArgs? adjustValues, Size? productSize, short? dpi = null, bool crop = true)
        {
            var result = new FileData();

            ImageInfo? info;
            try
            {
                info = ImageHelpers.GetImageInfo(inputFile, 5);
            }
            catch
            {
                // Any failure reading image info makes the file go through SaveImage untouched,
                // with no decoding and no pixel sizes in the result.
                info = null;
            }

            result.Filename = outputFile;
            if (info == null)
            {
                WriteImageFile.SaveImage(inputFile, outputFile, 5);
                result.Filename = outputFile;
                return result;
            }

            var imageInfo = info.Value;
            result.PixelHeight = imageInfo.PixelHeight;
            result.PixelWidth = imageInfo.PixelWidth;

            var calcWidth = CalcWidthLength(_maxSize, result.PixelWidth, result.PixelHeight);

            // The steps run in order, each only when the previous one found no need: profile
            // conversion for the format, then the NeedsAdjust checks, then the file extension.
            var needsAdjust = ImageHelpers.CheckColorConvert(_profileSettings, imageInfo.Format);
            if (needsAdjust == false)
            {
                // pixelWidth is passed as 0, so any nonzero decode width counts as a change; crop
                // counts only when a product size was given.
                needsAdjust = NeedsAdjust(imageInfo.Format, calcWidth, 0, adjustValues, crop && productSize.HasValue, invert: false, dpi);
            }

            if (needsAdjust == false)
            {
                var ext = Path.GetExtension(inputFile).ToLower();
                // HEIC and PNG inputs are always re-encoded, even when nothing else asks for it.
                if (ext is ".heic" or ".png")
                {
                    needsAdjust = true;
                }
            }

            if (needsAdjust == false)
            {
                // Pass-through: the output name gets a .jpg extension and SaveImage writes the
                // input file there.
                outputFile = Path.ChangeExtension(outputFile, ".jpg");
                // When the input already is that .jpg path nothing is written, and result.Filename
                // keeps the outputFile value assigned before the extension change.
                if (string.Compare(inputFile, outputFile, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // HACK for the PDF file in folder
                    return result;
                }
                WriteImageFile.SaveImage(inputFile, outputFile, 5);
                result.Filename = outputFile;
                return result;
            }

            BitmapSource image;
            // Decoded at calcWidth with the landscape flag off and OnLoad caching, so the file is
            // fully read during this call.
            var b = ImageHelpers.GetBitmapImage(inputFile, calcWidth,
                                                              isLandscape: false,
                                                              false,
                                                              BitmapCacheOption.OnLoad);

            ColorContext? context;
            if (imageInfo.Contexts != null && imageInfo.Contexts.Count > 0)
            {
                context = imageInfo.Contexts[0];
            }
            else
            {
                context = null;
            }

            (image, context) = ProcessImage(b, _profileSettings, context, adjustValues, _checkMinSize, productSize, dpi, false, crop);

            // The color context saved is the one returned by conversion, not the context read from
            // the file.
            if (_profileSettings.AddProfile)
            {
                result.Filename = WriteImageFile.SaveImage(outputFile, image, context);
            }
            else
            {
                result.Filename = WriteImageFile.SaveImage(outputFile, image);
            }
            return result;
        }

        /// <summary>
        /// Same decision flow and save as the product-size overload, but without product size, dpi,
        /// crop or padding.
        /// </summary>
        private FileData ProcessImage1(string inputFile, string outputFile, AdjustValuesEventArgs? adjustValues = null)
        {
            FileData result = new FileData();

            ImageInfo? info;
            try
            {
                info = ImageHelpers.GetImageInfo(inputFile, 5);
            }
            catch
            {
                info = null;
            }
            result.Filename = outputFile;
            if (info == null)
            {
                WriteImageFile.SaveImage(inputFile, outputFile, 5);
                result.Filename = outputFile;
                return result;
            }

            var imageInfo = info.Value;
            result.PixelHeight = imageInfo.PixelHeight;
            result.PixelWidth = imageInfo.PixelWidth;

            var calcWidth = CalcWidthLength(_maxSize, result.PixelWidth, result.PixelHeight);

            var needsAdjust = ImageHelpers.CheckColorConvert(_profileSettings, imageInfo.Format);
            if (needsAdjust == false)
            {
                // With crop and dpi null, only pixel format, decode width and adjustment values
                // can make this return true.
                needsAdjust = NeedsAdjust(imageInfo.Format, calcWidth, 0, adjustValues, null, false, null);
            }

            if (needsAdjust == false)
            {
                var ext = Path.GetExtension(inputFile).ToLower();
                if (ext is ".heic" or ".png")
                {
                    needsAdjust = true;
                }
            }

            if (needsAdjust == false)
            {
                outputFile = Path.ChangeExtension(outputFile, ".jpg");
                if (string.Compare(inputFile, outputFile, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // HACK for the PDF file in folder
                    return result;
                }
                WriteImageFile.SaveImage(inputFile, outputFile, 5);
                result.Filename = outputFile;
                return result;
            }

            BitmapSource image;
            var b = ImageHelpers.GetBitmapImage(inputFile, calcWidth,
                                                              isLandscape: false,
                                                              false,
                                                              BitmapCacheOption.OnLoad);

            ColorContext? context;
            if (imageInfo.Contexts != null && imageInfo.Contexts.Count > 0)
            {
                context = imageInfo.Contexts[0];
            }
            else
            {
                context = null;
            }

            (image, context) = ProcessImage(b, _profileSettings, context, adjustValues);

            if (_profileSettings.AddProfile)
            {
                result.Filename = WriteImageFile.SaveImage(outputFile, image, context);
            }
            else
            {
                result.Filename = WriteImageFile.SaveImage(outputFile, image);
            }
            return result;
        }

        /// <summary>
        /// The pipeline order is: color conversion, crop to the product size, pad to the minimum
        /// size, apply adjustments, rotate 180 degrees, then resample to product size at dpi. Each
        /// later step works on the previous step's output.
        /// </summary>
        private static (BitmapSource? bitmap, ColorContext? context) ProcessImage(BitmapSource bitmapSource, ProfileSettings? profileSettings, ColorContext? context, AdjustValuesEventArgs? adjustValues,
            double? minSize, Size? productSize, short? dpi, bool rotate, bool crop = true)
        {
            (bitmapSource, var profile, _) = ImageHelpers.ColorConvertImage(bitmapSource, profileSettings, context);

            // Padding runs only after a crop, so with crop false minSize has no effect. Crop and
            // padding failures are rethrown as "Crop error".
            if (productSize != null && crop)
            {
                // cropping only when product size is set
                try
                {
                    bitmapSource = ImageHelpers.CropBitmap(bitmapSource, productSize.Value);
                    if (minSize != null)
                    {
                        bitmapSource = PlaceBitmap(bitmapSource, productSize.Value, minSize.Value);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Crop error", ex);
                }
            }

            if (adjustValues != null && adjustValues.IsSet)
            {
                // A null result from the adjustment step leaves the current bitmap in place.
                var ba = ImageHelpers.GetAdjustedBitmapSource(bitmapSource, adjustValues);
                if (ba != null)
                {
                    bitmapSource = ba;
                }
            }

            if (rotate)
            {
                bitmapSource = ImageHelpers.Rotate(bitmapSource, 180);
            }

            // Resampling runs last, so crop and padding work at the decoded resolution; a dpi of
            // zero or below skips it.
            if (productSize.HasValue && dpi.HasValue && dpi.Value > 0)
            {
                bitmapSource = ImageHelpers.ResizeDpi(bitmapSource, productSize.Value, dpi.Value);
            }

            return (bitmapSource, profile);
        }

        /// <summary>
        /// Reduced pipeline: color conversion and adjustments only, no crop, padding, rotation or
        /// resampling.
        /// </summary>
        private static (BitmapSource? bitmap, ColorContext? context) ProcessImage(BitmapSource bitmapSource, ProfileSettings? profileSettings, ColorContext? context, AdjustValuesEventArgs? adjustValues)
        {
            (bitmapSource, var profile, _) = ImageHelpers.ColorConvertImage(bitmapSource, profileSettings, context);

            if (adjustValues != null && adjustValues.IsSet)
            {
                var ba = ImageHelpers.GetAdjustedBitmapSource(bitmapSource, adjustValues);
                if (ba != null)
                {
                    bitmapSource = ba;
                }
            }

            return (bitmapSource, profile);
        }

        /// <summary>
        /// Takes an explicit crop rectangle instead of cropping to the product size, skips padding,
        /// and does not wrap crop errors.
        /// </summary>
        private static (BitmapSource? bitmap, ColorContext? context) ProcessImage(BitmapSource bitmapSource, ProfileSettings? profileSettings, ColorContext? context, AdjustValuesEventArgs? adjustValues,
                                                                                    Size? productSize, short? dpi, Int32Rect? cropRect, bool rotate)
        {
            (bitmapSource, var profile, _) = ImageHelpers.ColorConvertImage(bitmapSource, profileSettings, context);

            if (cropRect.HasValue)
            {
                bitmapSource = ImageHelpers.CropBitmap(bitmapSource, cropRect.Value);
            }

            if (adjustValues != null && adjustValues.IsSet)
            {
                var ba = ImageHelpers.GetAdjustedBitmapSource(bitmapSource, adjustValues);
                if (ba != null)
                {
                    bitmapSource = ba;
                }
            }

            if (rotate)
            {
                bitmapSource = ImageHelpers.Rotate(bitmapSource, 180);
            }

            if (dpi.HasValue && dpi.Value > 0 && productSize.HasValue)
            {
                bitmapSource = ImageHelpers.ResizeDpi(bitmapSource, productSize.Value, dpi.Value);
            }

            return (bitmapSource, profile);
        }

        /// <summary>
        /// Returns true as soon as any condition holds: a positive dpi, invert, a format other than
        /// Bgr24 or Bgr32, a decode width different from pixelWidth, crop true, or set adjustment
        /// values. A null dpi compares as not greater than zero.
        /// </summary>
        public static bool NeedsAdjust(PixelFormat pixelFormat, int calcWidth, int pixelWidth, AdjustValuesEventArgs? adjustValues, bool? crop, bool invert, int? dpi)
        {
            if (dpi > 0)
            {
                return true;
            }

            if (invert)
            {
                return true;
            }

            if (pixelFormat != PixelFormats.Bgr24 && pixelFormat != PixelFormats.Bgr32)
            {
                return true;
            }

            if (calcWidth > 0 && calcWidth.Equals(pixelWidth) == false)
            {
                return true;
            }

            if (crop == true)
            {
                return true;
            }

            if (adjustValues != null && adjustValues.IsSet)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Retries with a decreasing count: the default of 4 gives up to five attempts before
        /// returning null.
        /// </summary>
        public static BitmapFrame? GetImageFrame(string filename, int count = 4)
        {
            if (count < 0)
                return null;

            var option = BitmapCacheOption.OnLoad;
            try
            {
                using (var stream = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    try
                    {
                        // OnLoad caching decodes the whole image at load time, so the stream
                        // can be closed in the finally block.
                        var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, option);
                        // Returns null for an image with no frames.
                        return decoder.Frames.FirstOrDefault();
                    }
                    catch (ArgumentException)
                    {
                        stream.Close();
                        return GetImageFrame(filename, count - 1);
                    }
                    catch (Exception)
                    {
                        stream.Close();
                        return GetImageFrame(filename, count - 1);
                    }
                    finally
                    {
                        stream.Close();
                    }
                }
            }
            catch (IOException)
            {
                // Only file access errors wait two seconds before retrying; decode errors retry at
                // once.
                Thread.Sleep(2000);
                return GetImageFrame(filename, count - 1);
            }
        }

        /// <summary>
        /// Example: aimArea 36,000,000 and a 12000x9000 image give an area of 108,000,000 and a
        /// ratio of 3. Its square root is about 1.732, so the width becomes 6928. Scaling only the
        /// width keeps the area near the target when the height follows proportionally.
        /// </summary>
        public static int CalcWidthLength(double aimArea, int width, int length)
        {
            var imageArea = ((width * length));
            if (imageArea > aimArea)
            {
                var ar = Math.Sqrt(imageArea / aimArea);
                var r = (int)(width / ar);  // only width is used in resizing. Aspart should not change

                return r;
            }

            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Reports an image file's size in inches from its pixel size and horizontal dpi.
    /// </summary>
    public static class ImageSize
    {
        #region Public methods

        public static bool GetImageSize(string fileName, out double widthIn, out double heightIn)
        {
            var result = GetImageSize(fileName, out var width, out var height, out var dpi);
            // Integer pixels divided by a double dpi give fractional inches, e.g. 1800 / 300 =
            // 6.0. On failure width and dpi are both zero, so both values become NaN and false is
            // returned.
            widthIn = width / dpi;
            heightIn = height / dpi;
            return result;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// new Uri(fileName) needs an absolute path; any failure, including a relative path,
        /// returns false with all outputs set to zero.
        /// </summary>
        private static bool GetImageSize(string fileName, out int width, out int height, out double dpi)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.UriSource = new Uri(fileName);
                image.EndInit();
                width = image.PixelWidth;
                height = image.PixelHeight;
                // Only the horizontal dpi is taken, and the caller divides both width and height
                // by it.
                dpi = image.DpiX;
                return true;
            }
            catch (Exception)
            {
                width = 0;
                height = 0;
                dpi = 0;
                return false;
            }
        }

        #endregion Private methods
    }
}
