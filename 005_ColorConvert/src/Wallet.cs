/*
 * Builds wallet print sheets. One print image is decoded and, when needed, resized and
 * color-processed into a single cell, then tiled Rows by Columns onto a white page bitmap, which
 * is saved as a JPEG. Control passes from GetWalletFile to GetBitmapFrameWallet1, then
 * GetWalletImage, then GetFrame.GetNewFrame, then WriteImageFile. The SaveWalletFile overloads
 * wrap this pipeline so that any failure reaches the caller as one outer exception. The two
 * pipeline variants differ only in whether the page size is also handed back through out
 * parameters. The profile settings and pixel budget set at construction are the only state the
 * methods share.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.Extensions;
using OMInterfaces.Wallet;

namespace ColorConvert
{
    public class Wallet: IWallet
    {
        /// <summary>
        /// Passed to the color-conversion check and to the wallet processing step to decide on and
        /// apply profile conversion.
        /// </summary>
        private ProfileSettings _profileSettings;
        /// <summary>
        /// Held in pixels rather than megapixels: 36 becomes 36,000,000. A maxMpix above 2147
        /// overflows the int product.
        /// </summary>
        private readonly int _maxMpix;

        public Wallet(ProfileSettings profileSettings, int maxMpix)
        {
            _profileSettings = profileSettings;
            _maxMpix = maxMpix * 1000000;
        }

        /// <summary>
        /// The pixel budget takes the same 36 megapixel default as ImageProcessor; it is only used
        /// when no print resolution is given.
        /// </summary>
        public Wallet(ProfileSettings profileSettings) : this(profileSettings, 36)
        {
        }

        /// <summary>
        /// Returns the path actually written plus the page size in inches. Any failure is rethrown
        /// as a generic exception with the original kept as InnerException.
        /// </summary>
        public string SaveWalletFile(string printFile, string destFile, OMInterfaces.Wallet.WalletParams walletParams, out double pageWidIn, out double pageHtIn)
        {
            try
            {
                var dest = GetWalletFile(printFile, destFile, walletParams, false, out pageWidIn, out pageHtIn);
                return dest;
            }
            catch (Exception ex)
            {
                throw new Exception("Wallet image error", ex);
            }
        }

        /// <summary>
        /// Same wrapping as the overload above, but without the page-size outputs.
        /// </summary>
        public string SaveWalletFile(string printFile, string destFile, OMInterfaces.Wallet.WalletParams walletParams)
        {
            try
            {
                var dest = GetWalletFile(printFile, destFile, walletParams, false);
                return dest; 
            }
            catch (Exception ex)
            {
                throw new Exception("Wallet image error", ex);
            }
        }

        public string GetWalletFile(string printFile, string destFile, WalletParams walletParams, bool getMeta, out double pageWidIn, out double pageHtIn)
        {
            pageWidIn = walletParams.PageWidIn;
            pageHtIn = walletParams.PageHtIn;
            var pageSize = walletParams.PageSize;
            // Cell size is the page divided by the column and row counts; for example, 8x10 inches
            // in a 2x2 grid gives 4x5. Only the fixed 300 DPI stored on ScalePage is read
            // downstream, and the decode limit comes from walletParams.PageSize.
            Size localPageSize = new Size(pageWidIn / walletParams.Columns, pageHtIn / walletParams.Rows);
            var scalePage = new ScalePage();
            scalePage.PageSize = new Size?(localPageSize);
            scalePage.Dpi = new short?((short)300);
            BitmapSource bitmapFrameWallet1;
            ColorContext colorContext;
            try
            {
                bitmapFrameWallet1 = GetBitmapFrameWallet1(printFile, pageSize, out colorContext, scalePage, false);
            }
            catch (Exception ex)
            {
                throw new Exception("Wallet image decode error", ex);
            }
            // Null means reading or decoding inside GetBitmapFrameWallet1 failed and was swallowed
            // there.
            if (bitmapFrameWallet1 == null)
                throw new Exception("Wallet image could not be processed");
            var walletImage = GetWalletImage(bitmapFrameWallet1, walletParams, pageWidIn, pageHtIn);
            BitmapFrame frame;
            try
            {
                frame = GetFrame.GetNewFrame(colorContext, walletImage, false);
            }
            catch (Exception)
            {
                throw;
            }
            // The destination goes through JpgFilename and UniqueFileName, and the resulting path,
            // not the argument, is the one written and returned.
            destFile = WriteImageFile.UniqueFileName(WriteImageFile.JpgFilename(destFile), 0);
            try
            {
                WriteImageFile.WriteJpgFile(frame, destFile, 6);
                return destFile;
            }
            catch (Exception ex)
            {
                throw new Exception("Wallet image could not be saved", ex);
            }
        }

        public string GetWalletFile(string printFile, string destFile, WalletParams walletParams)
        {
            return GetWalletFile(printFile, destFile, walletParams, false);
        }

        /// <summary>
        /// Runs the same pipeline as the overload with outputs, except that GetWalletImage reads
        /// the page size from walletParams itself.
        /// </summary>
        public string GetWalletFile(string printFile, string destFile, WalletParams walletParams, bool getMeta)
        {
            var pageSize = walletParams.PageSize;
            Size localPageSize = new Size(walletParams.PageWidIn / walletParams.Columns, walletParams.PageHtIn / walletParams.Rows);
            var scalePage = new ScalePage();
            scalePage.PageSize = new Size?(localPageSize);
            scalePage.Dpi = new short?((short)300);
            BitmapSource bitmapFrameWallet1;
            ColorContext colorContext;
            try
            {
                bitmapFrameWallet1 = GetBitmapFrameWallet1(printFile, pageSize, out colorContext, scalePage, false);
            }
            catch (Exception ex)
            {
                throw new Exception("Wallet image decode error", ex);
            }
            if (bitmapFrameWallet1 == null)
                throw new Exception("Wallet image could not be processed");
            var walletImage = GetWalletImage(bitmapFrameWallet1, walletParams);
            BitmapFrame frame;
            try
            {
                frame = GetFrame.GetNewFrame(colorContext, walletImage, false);
            }
            catch (Exception)
            {
                throw;
            }
            destFile = WriteImageFile.UniqueFileName(WriteImageFile.JpgFilename(destFile), 0);
            try
            {
                WriteImageFile.WriteJpgFile(frame, destFile, 6);
                return destFile;
            }
            catch (Exception ex)
            {
                throw new Exception("Wallet image could not be saved", ex);
            }
        }

        /// <summary>
        /// Returns the cell image together with its color context. That is either the file's frame
        /// unchanged, when no conversion or adjustment is needed, or a bitmap decoded to maxPixel
        /// and run through the wallet processing. Failures while reading pixels return null; only a
        /// failure to read the image info throws.
        /// </summary>
        private BitmapSource GetBitmapFrameWallet1(string inputFile, Size pageSizeIn, out ColorContext colorContext, OMInterfaces.ScalePage scalePage, bool invert = false)
        {
            ImageInfo imageInfo;
            int maxPixel;
            bool large = false;
            try
            {
                imageInfo = ImageHelpers.GetImageInfo(inputFile, 5);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot get image data", ex);
            }

            if (scalePage.Dpi != null)
            {
                var maxIsLong = pageSizeIn.Height > pageSizeIn.Width; // selected kiosk size 
                bool paperIsLong = !imageInfo.IsLandscape(); // is kiosk paper default landscape
                // When the page's long side and the image orientation disagree, the limit uses the
                // page height and large is set. Example on a 5x7 page at 300 DPI: a landscape
                // image gives maxIsLong true and paperIsLong false, so maxPixel = 7*300 = 2100. A
                // portrait image gives 5*300 = 1500.
                if (maxIsLong != paperIsLong) // scale for partial wallets (e.g. 2x2 on 5x7 up) SF-1539
                {
                    large = true;
                    maxPixel = (int)(pageSizeIn.Height * (int)scalePage.Dpi);
                }
                else
                {
                    maxPixel = (int)(pageSizeIn.Width * (int)scalePage.Dpi);
                }
            }
            else
            {
                // Without a DPI, the limit comes from ImageProcessor.CalcWidthLength using the
                // pixel budget and the image dimensions.
                maxPixel = ImageProcessor.CalcWidthLength(_maxMpix, imageInfo.PixelWidth, imageInfo.PixelHeight);
            }

            // Only the first embedded color context is kept; if there are none, null is passed
            // along.
            if (imageInfo.Contexts != null)
                colorContext = imageInfo.Contexts.FirstOrDefault();
            else
                colorContext = null;

            // Conversion runs when the profile settings call for it for this format, or when
            // NeedsAdjust returns true for the format and maxPixel.
            var convertColorSpace = ImageHelpers.CheckColorConvert(_profileSettings, imageInfo.Format, null);

            if (!convertColorSpace)
                convertColorSpace = ImageProcessor.NeedsAdjust(imageInfo.Format, maxPixel, 0, null, true, invert, null);


            // No color conversion needed
            if (!convertColorSpace)
            {
                try
                {
                    // The frame is returned as read, with the context found above. A read failure
                    // gives null, which GetWalletFile turns into an exception.
                    return ImageProcessor.GetImageFrame(inputFile, 4);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Color conversion
            BitmapSource bitmapImage;
            try
            {
                bitmapImage = ImageHelpers.GetBitmapImage(inputFile, maxPixel, large, false, BitmapCacheOption.OnLoad);
            }
            catch (Exception)
            {
                return null;
            }

            var src = (BitmapSource)bitmapImage;
            (BitmapSource Source, ColorContext colorContext) result = ImageHelpers.ProcessImageWallet(src, pageSizeIn, pageSizeIn, null, null, _profileSettings, invert, colorContext);
            // The context returned with the processed image replaces the one read from the file
            // and is what GetNewFrame later receives.
            colorContext = result.colorContext;
            return result.Source;
        }

        /// <summary>
        /// Tiles bms, taken as exactly one cell, Rows by Columns times on a white page. Every
        /// WalletParams length is converted to pixels using the ratio of cell pixels to product
        /// size, so gaps, margin, offsets and page size must be in the same unit as the product
        /// dimensions.
        /// </summary>
        private static BitmapSource GetWalletImage(BitmapSource bms, WalletParams walletParams, double pageWidIn, double pageHtIn)
        {
            double scaleDpi = bms.DpiX;
            // Example: a 1200x1500 cell for a 4x5 product gives 300 pixels per unit on both axes.
            // A 0.1 gap then becomes 30 px, and an 8.5x11 page becomes 2550x3300.
            double scaleX = bms.PixelWidth / walletParams.ProdWidth;
            double scaleY = bms.PixelHeight / walletParams.ProdHeight;


            int gapYPixel = Convert.ToInt32(walletParams.GapY * scaleY);
            int gapXPixel = Convert.ToInt32(walletParams.GapX * scaleX);
            // The margin is converted with the vertical scale but added to both X and Y.
            int marginPixel = Convert.ToInt32(walletParams.Margin * scaleY);

            int rightOffsetPixel = Convert.ToInt32(walletParams.OffsetX * scaleX);
            int topOffsetPixel = Convert.ToInt32(walletParams.OffsetY * scaleY);

            int pageWidPixel = Convert.ToInt32(pageWidIn * scaleX);
            int pageHtPixel = Convert.ToInt32(pageHtIn * scaleY);


            WriteableBitmap writeableWallet;
            try
            {
                // The page copies the cell's DPI and pixel format so the cell's raw bytes can be
                // written in without any conversion.
                writeableWallet = new WriteableBitmap(pageWidPixel, pageHtPixel, scaleDpi, scaleDpi, bms.Format, null);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot Create writable image", ex);
            }
           
             
            // The page is painted white first, so gaps, margins and any uncovered area come out
            // white.
            WriteBlank(writeableWallet);

            int stride;
            byte[] sourcePixels = GetPixels(bms, out stride);

            for (int iRow = 0; iRow < walletParams.Rows; ++iRow)
            {
                for (int iCol = 0; iCol < walletParams.Columns; ++iCol)
                {
                    // Cell origin = (cell size + gap) × index + leading gap + offset + margin.
                    // Example with 1200-px cells, a 30-px gap and no offset or margin: column 1
                    // starts at 1230 + 30 = 1260.
                    var rcPixel = new Int32Rect((bms.PixelWidth + gapXPixel) * iCol + gapXPixel + rightOffsetPixel + marginPixel, (bms.PixelHeight + gapYPixel) * iRow + gapYPixel + topOffsetPixel + marginPixel, bms.PixelWidth, bms.PixelHeight);
                    // A negative offset is clamped to 0 for the origin only. A cell that extends
                    // past the right or bottom edge makes WritePixels throw.
                    if (rcPixel.X < 0)
                        rcPixel.X = 0;

                    if (rcPixel.Y < 0)
                        rcPixel.Y = 0;

                    writeableWallet.WritePixels(rcPixel, sourcePixels, stride, 0);
                }
            }
            // Freezing makes the page read-only and usable from other threads by the encoder.
            writeableWallet.Freeze();
            return writeableWallet;
        }

        /// <summary>
        /// Tiling is identical to the overload above, except that the page size comes from
        /// walletParams.PageWidIn and PageHtIn.
        /// </summary>
        private static BitmapSource GetWalletImage(BitmapSource bms, WalletParams walletParams)
        {
            double scaleDpi = bms.DpiX;
            double scaleX = bms.PixelWidth / walletParams.ProdWidth;
            double scaleY = bms.PixelHeight / walletParams.ProdHeight;


            int gapYPixel = Convert.ToInt32(walletParams.GapY * scaleY);
            int gapXPixel = Convert.ToInt32(walletParams.GapX * scaleX);
            int marginPixel = Convert.ToInt32(walletParams.Margin * scaleY);

            int rightOffsetPixel = Convert.ToInt32(walletParams.OffsetX * scaleX);
            int topOffsetPixel = Convert.ToInt32(walletParams.OffsetY * scaleY);

            int pageWidPixel = Convert.ToInt32(walletParams.PageWidIn * scaleX);
            int pageHtPixel = Convert.ToInt32(walletParams.PageHtIn * scaleY);

            WriteableBitmap writeableWallet;
            try
            {
                writeableWallet = new WriteableBitmap(pageWidPixel, pageHtPixel, scaleDpi, scaleDpi, bms.Format, null);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot Create writable image", ex);
            }

            WriteBlank(writeableWallet);

            int stride;
            byte[] sourcePixels = GetPixels(bms, out stride);

            for (int iRow = 0; iRow < walletParams.Rows; ++iRow)
            {
                for (int iCol = 0; iCol < walletParams.Columns; ++iCol)
                {
                    var rcPixel = new Int32Rect((bms.PixelWidth + gapXPixel) * iCol + gapXPixel + rightOffsetPixel + marginPixel, (bms.PixelHeight + gapYPixel) * iRow + gapYPixel + topOffsetPixel + marginPixel, bms.PixelWidth, bms.PixelHeight);
                    if (rcPixel.X < 0)
                        rcPixel.X = 0;

                    if (rcPixel.Y < 0)
                        rcPixel.Y = 0;

                    writeableWallet.WritePixels(rcPixel, sourcePixels, stride, 0);
                }
            }
            writeableWallet.Freeze();
            return writeableWallet;
        }

        /// <summary>
        /// Ratio of the pixels a page length needs at dpi to the pixels available. Example: 4
        /// inches at 300 DPI over 1000 px gives 1.2.
        /// </summary>
        private static double ScaleImageToDpi(double pageSizeIn, int imagePixelSize, int dpi)
        {
            return (pageSizeIn * dpi) / imagePixelSize;
        }

        /// <summary>
        /// Copies all pixels into a tightly packed buffer whose row stride is width times bytes per
        /// pixel. Example: a 1200-wide Bgr24 image has 3 bytes per pixel, a stride of 3600, and a
        /// buffer of 3600 × height bytes.
        /// </summary>
        private static byte[] GetPixels(BitmapSource image, out int stride)
        {
            var stride1 = (image.Format.BitsPerPixel + 7) / 8;
            stride = image.PixelWidth * stride1;
            var pixelsPerPixel = image.Format.BitsPerPixel / 8;
            var length = image.PixelHeight * image.PixelWidth * pixelsPerPixel;
            var pixels = new byte[length];
            image.CopyPixels(pixels, stride, 0);
            return pixels;
        }

        /// <summary>
        /// Reads the bitmap's current pixels and sets up to three leading bytes of each pixel to
        /// 255, leaving any fourth byte untouched. For Bgr24 or Bgr32 the result is white.
        /// </summary>
        private static void WriteBlank(WriteableBitmap image)
        {
            int stride;
            byte[] pixels = GetPixels(image, out stride);
            int bytesPerPixel = image.Format.BitsPerPixel / 8;
            for (int i = 0; i < pixels.Length; i += bytesPerPixel)
            {
                pixels[i] = 255;
                if (bytesPerPixel > 1)
                    pixels[i + 1] = 255;
                if (bytesPerPixel > 2)
                    pixels[i + 2] = 255;
            }

            // The whole modified buffer is written back over the full image in one call.
            var rect = new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight);
            image.WritePixels(rect, pixels, stride, 0);
        }
    }
}
