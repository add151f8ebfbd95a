/*
 * Prepares WPF bitmaps for output: it loads and measures image files, crops them to a product's
 * aspect ratio, converts pixel formats and ICC colour profiles, applies colour adjustments,
 * rotates them, and resamples them to a target size and DPI. ProcessImageWallet chains these steps
 * in a fixed order (crop, colour conversion, adjustment, 180-degree rotation, resize). It carries
 * the current ColorContext along so the colour step knows the source profile. Most results are
 * frozen, so other threads can read them. The loading helpers wrap failures in exceptions with
 * short messages, while ConvertSafely returns the unconverted image instead of throwing.
 */
using ColorAdjustment;
using ImageInterfaces;
using ImageInterfaces.IccProfiles;
using OMInterfaces;
using OMInterfaces.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ColorConvert
{
    /// <summary>
    /// ImageHelpers
    /// </summary>
    public static class ImageHelpers
    {
        /// <summary>
        /// ProcessImageWallet
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <param name="productSize"></param>
        /// <param name="cropSize"></param>
        /// <param name="dpi"></param>
        /// <param name="adjustValues"></param>
        /// <param name="profileSettings"></param>
        /// <param name="rotate"></param>
        /// <param name="sourceContext"></param>
        /// <returns></returns>
        public static (BitmapSource, ColorContext) ProcessImageWallet(BitmapSource bitmapSource, Size? productSize, Size? cropSize, short? dpi, AdjustValuesEventArgs adjustValues, ProfileSettings profileSettings, bool rotate, ColorContext sourceContext)
        {
            // A missing source profile is treated as sRGB, so the colour conversion below always
            // has a source context to compare with the destination.
            if (sourceContext is null)
            {
                sourceContext = new ColorContext(PixelFormats.Bgr24);
            }
            if (cropSize.HasValue)
            {
                if (!cropSize.Value.IsEmpty)
                {
                    // Crops the centre of the image to the aspect ratio of cropSize. Only the
                    // ratio of its short side to its long side is used, so its units do not need
                    // to be pixels.
                    bitmapSource = ImageHelpers.CropBitmap(bitmapSource, cropSize.Value);
                }
            }
            // The returned context replaces sourceContext, so later steps and the caller see the
            // profile that describes the converted pixels. The third tuple item, which records
            // whether a pixel-format conversion happened, is ignored here. The adjustment below
            // works on these converted pixels.
            var result = ImageHelpers.ColorConvertImage(bitmapSource, profileSettings, sourceContext);
            bitmapSource = result.Item1;
            sourceContext = result.Item2;
            // 調整値を取得
            if (adjustValues != null && adjustValues.IsSet)
            {
                // A null result from the adjustment keeps the unadjusted bitmap.
                var tmpBitmapSource = ImageHelpers.GetAdjustedBitmapSource(bitmapSource, adjustValues);
                if (tmpBitmapSource != null)
                {
                    bitmapSource = tmpBitmapSource;
                }
            }
            if (rotate)
            {
                // The image is rotated before it is resized, so ResizeDpi compares orientations on
                // the final orientation.
                bitmapSource = ImageHelpers.Rotate(bitmapSource, 180);
            }
            // Resizing needs both a positive DPI and a product size. Without them the image keeps
            // its current pixel size and DPI.
            if (dpi != null && dpi > 0 && productSize != null)
            {
                bitmapSource = ImageHelpers.ResizeDpi(bitmapSource, productSize.Value, dpi.Value);
            }
            // 調整画像を返す
            return (bitmapSource, sourceContext);
        }
        /// <summary>
        /// Rotate
        /// </summary>
        /// <param name="bi"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public static BitmapSource Rotate(BitmapSource bi, int rotation)
        {
            // Freezing makes the transformed bitmap immutable, so other threads can read it.
            var bitmap = new TransformedBitmap(bi, new RotateTransform(rotation));
            bitmap.Freeze();
            return bitmap;
        }
        /// <summary>
        /// リサイズ
        /// </summary>
        /// <param name="bms"></param>
        /// <param name="pageSize"></param>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public static BitmapSource ResizeDpi(BitmapSource bms, Size pageSize, short dpi)
        {
            // A zero DPI, or an empty or zero-sized page, returns the input unchanged, which also
            // keeps the divisions below away from zero.
            if (dpi == 0) return bms;
            if (pageSize.IsEmpty) return bms;
            if (pageSize.Width == 0 || pageSize.Height == 0) return bms;

            // 指定のサイズに対してスケーリングされる割合
            //   指定のサイズに長辺を合わせた時の割合
            double pageWidth;
            // pageWidth is the page width that maps onto the image width. When the two orientation
            // checks agree it is the page width itself. When they differ it is scaled by the image
            // aspect ratio, so the page's long side still maps to the image's long side. Example:
            // a 6 by 4 page taken as landscape and a 2000 by 3000 image that is not give 6 × 2000
            // / 3000 = 4.
            if (pageSize.IsLandscape())
            {
                // 原稿が横長の場合向きを合わせる
                if (bms.IsLandscape())
                {
                    pageWidth = pageSize.Width;
                }
                else
                {
                    pageWidth = pageSize.Width * bms.PixelWidth / bms.PixelHeight;
                }
            }
            else
            {
                // 原稿が横長の場合は幅を指定サイズ分大きくする
                if (bms.IsLandscape())
                {
                    pageWidth = pageSize.Width * bms.PixelWidth / bms.PixelHeight;
                }
                else
                {
                    pageWidth = pageSize.Width;
                }
            }

            // サイズ的調整率
            var rateSize = pageWidth * dpi / bms.PixelWidth;

            // DPI的割合
            //   指定DPIによって変更された割合
            var rateDpi = bms.DpiX / dpi;

            // 出力するサイズ
            var w = bms.PixelWidth * rateSize;
            // w and h are truncated to int when the render target is created, so any fractional
            // pixel is dropped.
            var h = bms.PixelHeight * rateSize;

            // サイズ変更されていない時はそのまま返す
            if (Math.Abs(rateSize - 1) < 0.01 && Math.Abs(rateDpi - 1) < 0.01)
            {
                // When both the size factor and the DPI factor are within one percent of 1, the
                // original bitmap is returned and no resample takes place.
                return bms;
            }

            // BitmapSource をリサイズする
            var rect = new Rect(new Size(bms.Width * rateDpi * rateSize
                                       , bms.Height * rateDpi * rateSize));
            // The draw rectangle is in device-independent units. bms.Width is PixelWidth × 96 /
            // DpiX, so multiplying it by rateDpi and rateSize gives w × 96 / dpi, which is exactly
            // the extent of a w-pixel target rendered at dpi. Example: 1200 pixels at 300 dpi is
            // 384 units.
            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                dc.DrawImage(bms, rect);
                dc.Close();
            }

            // リサイズした画像を生成する
#pragma warning disable IDE0017 // オブジェクトの初期化を簡素化します
            var rtb = new RenderTargetBitmap((int)w, (int)h, dpi, dpi, PixelFormats.Pbgra32);
#pragma warning restore IDE0017 // オブジェクトの初期化を簡素化します
            // The output is always Pbgra32 at the requested DPI on both axes, whatever the input
            // format was.
            rtb.Render(dv);

            rtb.Freeze();
            return rtb;
        }
        /// <summary>
        /// GetImageInfo
        /// </summary>
        /// <param name="printJobImageFilename"></param>
        /// <returns></returns>
        public static ImageInfo GetImageInfo(string printJobImageFilename, int count = 5)
        {
            // Only header-level data is copied into info: the format, the pixel size, the embedded
            // colour contexts and, where they can be read, the metadata, the date taken and the
            // camera model.
            var info = new ImageInfo();
            try
            {
                try
                {
                    // IgnoreColorProfile and PreservePixelFormat stop the decoder from converting
                    // colours or format, so Format reports the file's own pixel format. A
                    // malformed path makes new Uri throw, and that failure ends up as "invalid
                    // image" below.
                    var bitmapDecoder = BitmapDecoder.Create(new Uri(printJobImageFilename), BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
                    var bitmapFrame = bitmapDecoder.Frames.FirstOrDefault();
                    if (bitmapFrame == null) throw new Exception("Empty image");

                    info.Format = bitmapFrame.Format;
                    info.PixelHeight = bitmapFrame.PixelHeight;
                    info.PixelWidth = bitmapFrame.PixelWidth;

                    try
                    {
                        // A failure while reading the colour contexts is not fatal; Contexts is
                        // set to null instead.
                        info.Contexts = bitmapFrame.ColorContexts;
                    }
                    catch (Exception)
                    {
                        info.Contexts = null;
                    }

                    BitmapMetadata wpfMetadata = null;
                    try
                    {
                        // Metadata problems are swallowed. A Metadata value that is not
                        // BitmapMetadata makes the cast below throw, the empty catch absorbs it,
                        // and DateTaken and CameraModel stay unset.
                        if (bitmapFrame.Metadata is BitmapMetadata meta)
                        {
                            info.Metadata = meta;
                        }
                        wpfMetadata = (BitmapMetadata)bitmapFrame.Metadata;
                        if (wpfMetadata != null)
                        {
                            info.DateTaken = wpfMetadata.DateTaken;

                            // MimeTypes is a single string, so Contains is a substring test. The
                            // camera model is read only for codecs whose MIME types include
                            // "jpeg".
                            if (bitmapDecoder.CodecInfo != null && bitmapDecoder.CodecInfo.MimeTypes.Contains("jpeg"))
                            {
                                info.CameraModel = wpfMetadata.CameraModel;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    return info;
                }
                catch (IOException)
                {
                    // IO errors pass through unchanged so the outer handler can retry them. Every
                    // other failure, including an image with no frames, becomes "invalid image".
                    throw;
                }
                catch (Exception)
                {
                    throw new Exception("invalid image");
                }
            }
            catch (IOException)
            {
                // Each IO failure waits one second and retries with count reduced by one. The call
                // that fails while count is already below zero throws "File IO error", so the
                // default of 5 allows up to seven attempts. An exception thrown here or by a
                // deeper retry is not caught by the sibling handler below, so it reaches the
                // caller unchanged.
                if (count < 0) throw new Exception("File IO error");
                Thread.Sleep(1000);
                return GetImageInfo(printJobImageFilename, count=count - 1);

            }
            catch (Exception ex)
            {
                // Non-IO failures, such as "invalid image", are wrapped once more as "File open
                // error", with the original as the inner exception.
                throw new Exception("File open error", ex);
            }
        }
        /// <summary>
        /// 幅と高さからBmpAdjらしいサイズに変更 
        /// </summary>
        /// <param name="maxMpix"></param>
        /// <param name="pixelWidth"></param>
        /// <param name="pixelLength"></param>
        /// <returns></returns>
        public static int CalcWidthLength(int maxMpix, int pixelWidth, int pixelLength)
        {
            // Returns a decode width that brings the pixel count down to about maxMpix while
            // keeping the aspect ratio. It returns 0 when the image is already within the limit,
            // and GetBitmapImage treats 0 as decoding at full size. Example: 6000 × 4000 =
            // 24,000,000 against a limit of 12,000,000 gives a rate of √2 ≈ 1.414 and a width of
            // 4242, so the height would be about 2828.
            int m = pixelWidth * pixelLength;  //画像のMpix

            if (m > maxMpix)
            {
                // 現在→最大　に必要な変倍率
                double rate = Math.Sqrt((double)m / (double)maxMpix);
                int decodePixelWidth = (int)(pixelWidth / rate);

                return decodePixelWidth;
            }

            return 0;
        }
        /// <summary>
        /// 幅と高さからBmpAdjらしいサイズに変更 
        /// </summary>
        /// <param name="maxMpix"></param>
        /// <param name="pixelWidth"></param>
        /// <param name="pixelLength"></param>
        /// <returns></returns>
        public static int CalcWidthLength(int maxMpix, int pixelWidth, int pixelLength, Size productSize)
        {
            // For the same three numbers this returns the same result as the overload above: 0
            // when the image is within maxMpix, otherwise the width divided by the square root of
            // the pixel-count ratio.
            int m = pixelWidth * pixelLength;

            double productPixelWidth = productSize.Width;
            double productPixelHeight = productSize.Height;

            if (m > maxMpix)
            {
                // 現在→最大　に必要な変倍率
                double rate = Math.Sqrt((double)m / (double)maxMpix);
                int decodePixelWidth = (int)(pixelWidth / rate);

                return decodePixelWidth;
            }

            return 0;
        }
        /// <summary>
        /// BitmapImageの作成
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="decodeWidth"></param>
        /// <param name="isLandscape"></param>
        /// <param name="invert"></param>
        /// <param name="bitmapCacheOption"></param>
        /// <returns></returns>
        public static BitmapImage GetBitmapImage(string fileName, int decodeWidth, bool isLandscape, bool invert, BitmapCacheOption bitmapCacheOption = BitmapCacheOption.OnLoad)
        {
            try
            {
                // All settings must be made between BeginInit and EndInit. DecodePixelWidth makes
                // the decoder scale the image down while decoding, and the height follows the
                // aspect ratio.
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                if (decodeWidth > 0)
                {
                    bi.DecodePixelWidth = decodeWidth;
                }
                // The rotation mapping is: invert with landscape gives 270°, invert alone gives
                // 180°, landscape alone gives 90°, and neither gives no rotation. Inverting
                // therefore adds 180° to the landscape turn.
                if (invert)
                {
                    if (isLandscape)
                    {
                        bi.Rotation = Rotation.Rotate270;
                    }
                    else
                    {
                        bi.Rotation = Rotation.Rotate180;
                    }

                }
                else
                {
                    if (isLandscape)
                    {
                        bi.Rotation = Rotation.Rotate90;
                    }
                }
                bi.UriSource = new Uri(fileName);
                // IgnoreColorProfile means the embedded profile is not applied during decoding.
                bi.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
                // With the default OnLoad option the whole image is read at EndInit. Freeze makes
                // the image readable from other threads.
                bi.CacheOption = bitmapCacheOption;
                bi.EndInit();
                bi.Freeze();

                return bi;
            }
            catch (ArgumentException ex)
            {
                // 外部参照はCacheOption.Defaultでやってみる
                if (bitmapCacheOption == BitmapCacheOption.Default)
                {
                    throw new Exception("Image cannot be opened", ex);
                }
                else
                {
                    // An ArgumentException under any other cache option triggers one retry with
                    // BitmapCacheOption.Default. A second ArgumentException ends in the wrapped
                    // error above, so the recursion stops after one extra attempt.
                    return ImageHelpers.GetBitmapImage(fileName, decodeWidth, isLandscape, invert, BitmapCacheOption.Default);
                }
            }
            catch (Exception ex)
            {
                // Every other failure is wrapped as "Image cannot be opened", with the original as
                // the inner exception.
                throw new Exception("Image cannot be opened", ex);
            }
        }
        /// <summary>
        /// ビットマップフレームからBitmapImageの作成。
        /// </summary>
        /// <param name="bitmapFrame"></param>
        /// <param name="decodeWidth"></param>
        /// <param name="rotate"></param>
        /// <param name="invert"></param>
        /// <returns></returns>
        public static BitmapSource GetBitmapImage(BitmapFrame bitmapFrame, int decodeWidth, bool rotate, bool invert)
        {
            try
            {
                // Uses the same rotation mapping as the file-based overload, with rotate taking
                // the place of isLandscape.
                Rotation rotation;
                if (invert)
                {
                    if (rotate)
                    {
                        rotation = Rotation.Rotate270;
                    }
                    else
                    {
                        rotation = Rotation.Rotate180;
                    }
                }
                else
                {
                    if (rotate)
                    {
                        rotation = Rotation.Rotate90;
                    }
                    else
                    {
                        rotation = Rotation.Rotate0;
                    }
                }

                // scale is the wanted width divided by the frame width, for example 1000 / 4000 =
                // 0.25. Only a factor strictly between 0 and 1 scales the image. A decodeWidth of
                // 0, or one at or above the frame width, leaves the size unchanged, so the image
                // is never enlarged.
                double scale = (double)decodeWidth / bitmapFrame.PixelWidth;

                BitmapSource Transform(BitmapSource bms, double scale)
                {
                    if (scale < 1 && scale > 0)
                    {
                        return new TransformedBitmap(bitmapFrame, new ScaleTransform(scale, scale));
                    }
                    else
                    {
                        // 1以上の場合は元のサイズで戻す
                        return bms;
                    }
                }

                BitmapSource Rotate(BitmapSource bms, Rotation rotation)
                {
                    if (rotation == Rotation.Rotate0) return bms;

                    return ImageRotate.RotateBitmap(bms, rotation);
                }

                // Scaling happens before rotation, so decodeWidth refers to the frame's unrotated
                // width. The result can be null when ImageRotate.RotateBitmap fails, and it is not
                // frozen here.
                return Rotate(Transform(bitmapFrame, scale), rotation);
            }
            catch (ArgumentException ex)
            {
                // Both handlers wrap the failure in the same way, as "Image cannot be opened".
                throw new Exception("Image cannot be opened", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Image cannot be opened", ex);
            }
        }
        /// <summary>
        /// カラー変換（させない場合はそのまま）
        /// </summary>
        /// <param name="bms"></param>
        /// <param name="profileSettings"></param>
        /// <param name="sourceColorContext"></param>
        /// <returns></returns>
        public static (BitmapSource, ColorContext, bool) ColorConvertImage(BitmapSource bms, ProfileSettings profileSettings, ColorContext sourceColorContext = null)
        {
            // result reports only whether Convert2Rgb changed the pixel format; the success flag
            // of the profile conversion is discarded below. Formats other than Bgr24 and Bgra32
            // become Bgr24 with an sRGB source context, and format then holds the output format
            // used by the conversion.
            bool result = false;
            PixelFormat format = bms.Format;

            (bms, sourceColorContext, format, result) = ImageHelpers.Convert2Rgb(bms, sourceColorContext, format);

            // With profiles disabled, only the format conversion applies.
            if (profileSettings.UseIccProfile == ProfileOption.None) return (bms, sourceColorContext, result);

            if (sourceColorContext is null)
            {
                sourceColorContext = new ColorContext(PixelFormats.Bgr24);  // CMYKとかもあり得るが、カラーマネージメントのマネージメントが0なら
            }

            ColorContext destColorContext = null;
            // The destination profile comes from a file URI, the built-in sRGB context, or an
            // Adobe RGB profile located by AdobeRGBFinder. If no Adobe RGB profile is found, or
            // the option is not recognised, the image is returned unconverted with false.
            if (profileSettings.UseIccProfile == ProfileOption.File)
            {
                destColorContext = new ColorContext(new Uri(profileSettings.IccProfileUri));
            }
            else if (profileSettings.UseIccProfile == ProfileOption.sRgb)
            {
                destColorContext = new ColorContext(PixelFormats.Bgr24);
            }
            else if(profileSettings.UseIccProfile == ProfileOption.AdobeRgb)
            {
                var profilePath = AdobeRGBFinder.GetAdobeRgbProfile();
                if(profilePath is null)
                {
                    return (bms, sourceColorContext, false);
                }
                destColorContext = new ColorContext(new Uri(profilePath));
            }
            else
            {
                return (bms, sourceColorContext, false);    // そのまま変換しない
            }

            // ここに同じになったらそのまま返す
            if (sourceColorContext.Equals(destColorContext))
            {
                return (bms, sourceColorContext, result);
            }

            (bms, sourceColorContext, _) = ImageHelpers.ConvertSafely(bms, sourceColorContext, destColorContext, format);

            // On success sourceColorContext becomes the destination context. On failure it is
            // whatever ConvertSafely fell back to, so the returned context always describes the
            // returned pixels.
            return (bms, sourceColorContext, result);
        }
        /// <summary>
        /// BitmapSource.Create を try catchで実施
        /// </summary>
        /// <param name="bms"></param>
        /// <param name="sourceColorContext"></param>
        /// <param name="destColorContext"></param>
        /// <param name="format"></param>
        /// <param name="retry"></param>
        /// <returns></returns>
        private static (BitmapSource, ColorContext, bool) ConvertSafely(BitmapSource bms, ColorContext sourceColorContext, ColorContext destColorContext, PixelFormat format, bool retry = false)
        {

            // ColorConvertedBitmap converts from the source profile to the destination profile and
            // outputs the given format. On success the method returns the destination context and
            // true.
            try
            {
#pragma warning disable IDE0017 // オブジェクトの初期化を簡素化します
                var bmpC = new ColorConvertedBitmap(bms, sourceColorContext, destColorContext, format);
#pragma warning restore IDE0017 // オブジェクトの初期化を簡素化します
                bmpC.Freeze();

                // A FileFormatException gets one retry with sRGB as the source context. If that
                // retry also fails, the bitmap comes back unconverted with the substituted sRGB
                // context and false. Any other exception returns the input unchanged, with its
                // original context and false.
                return (bmpC, destColorContext, true);
            }
            catch (System.IO.FileFormatException)
            {
                // リトライで字の場合はそのままにして戻す
                if (retry)
                {
                    // 変換せずそのまま出す
                    return (bms, sourceColorContext, false);
                }
                // 入れ替えてみる
                return ImageHelpers.ConvertSafely(bms
                                                , new ColorContext(PixelFormats.Bgr24)
                                                , destColorContext, format, true);
            }
            catch (Exception)
            {
                // 変換せずそのまま出す
                return (bms, sourceColorContext, false);
            }
        }
        /// <summary>
        /// カラープロファイル変換チェックを実施する。
        /// </summary>
        /// <param name="profileSettings"></param>
        /// <param name="format"></param>
        /// <param name="sourceColorContext"></param>
        /// <returns></returns>
        public static bool CheckColorConvert(ProfileSettings profileSettings, PixelFormat format, ColorContext sourceColorContext = null)
        {
            // Returns true when the format is neither Bgr24 nor Bgra32, or when any profile option
            // is set. A false result matches exactly the case in which ColorConvertImage hands
            // back the input untouched.
            if ((!format.Equals(PixelFormats.Bgr24))
                && (!format.Equals(PixelFormats.Bgra32)))
            {
                return true;
            }

            if (profileSettings.UseIccProfile != ProfileOption.None)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// BitmapSource をクロップする 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="int32Rect"></param>
        /// <returns></returns>
        public static BitmapSource CropBitmap(BitmapSource source, Int32Rect int32Rect)
        {
            // The rectangle is in source pixels. Freezing makes the crop readable from other
            // threads.
            var cropped = new CroppedBitmap(source, int32Rect);
            cropped.Freeze();

            return cropped;
        }
        /// <summary>
        /// BitmapSource をクロップする 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="prodSize"></param>
        /// <returns></returns>
        public static BitmapSource CropBitmap(BitmapSource source, Size prodSize)
        {
            // A null source throws ArgumentException with "source" as its message.
            if (source is null)
            {
                throw new ArgumentException(nameof(source));
            }

            // 四角を作る
            var baseInt32Rect = ImageHelpers.CropBitmapRect(source.PixelWidth
                                                          , source.PixelHeight
                                                          , prodSize);

            // クロッピングする
            return ImageHelpers.CropBitmap(source, baseInt32Rect);
        }
        /// <summary>
        /// クロップ用 Int32Rect作成
        /// </summary>
        /// <param name="pixelWidth"></param>
        /// <param name="pixelHeight"></param>
        /// <param name="prodSizePx"></param>
        /// <returns></returns>
        private static Int32Rect CropBitmapRect(int pixelWidth, int pixelHeight, System.Windows.Size prodSizePx)
        {
            // 必要を示すための矩形
            var ret = new Rect();

            // 商品の比率
            var prodR = Math.Min(prodSizePx.Width, prodSizePx.Height) / Math.Max(prodSizePx.Width, prodSizePx.Height);

            // 画像の比率
            var r = Math.Min(pixelWidth, pixelHeight) / (Double)Math.Max(pixelWidth, pixelHeight);

            // 商品の対角線に対する割合
            var a = Math.Min(prodR, r) / Math.Max(prodR, r);

            // Both ratios are short side over long side, so orientation is ignored and the crop
            // keeps the image's own orientation. a is the smaller ratio over the larger one, so it
            // is at most 1. When the image is squarer than the product (r > prodR), its short side
            // is cut by a; otherwise its long side is cut. The crop is centred either way.
            // Example: a 3000 × 2400 image (r 0.8) for a 4 × 6 product (prodR 0.667) gives a =
            // 0.833 and a 3000 × 2000 crop at Y = 200.
            if (r > prodR)
            {
                // pixelWidth側を基準に 必要な矩形の縦横を作る
                if (pixelWidth > pixelHeight)
                {
                    ret.Width = pixelWidth;
                    ret.Height = pixelHeight * a;
                    ret.Y = (pixelHeight - ret.Height) / 2;
                }
                else
                {
                    ret.Height = pixelHeight;
                    ret.Width = pixelWidth * a;
                    ret.X = (pixelWidth - ret.Width) / 2;
                }
            }
            else
            {
                // pixelLength側を基準に 必要な矩形の縦横を作る
                if (pixelWidth > pixelHeight)
                {
                    // Example for this branch: a 3000 × 2000 image (r 0.667) for a 5 × 7 product
                    // (prodR 0.714) gives a = 0.933 and a 2800 × 2000 crop at X = 100.
                    ret.Height = pixelHeight;
                    ret.Width = pixelWidth * a;
                    ret.X = (pixelWidth - ret.Width) / 2;
                }
                else
                {
                    ret.Width = pixelWidth;
                    ret.Height = pixelHeight * a;
                    ret.Y = (pixelHeight - ret.Height) / 2;
                }
            }

            // Casting truncates, so the rectangle can be a pixel short and its offset is rounded
            // down.
            return new Int32Rect((int)ret.X, (int)ret.Y, (int)ret.Width, (int)ret.Height);
        }
        /// <summary>
        /// 調整処理をおこなうBitmapSourceを返す
        /// </summary>
        /// <param name="bms"></param>
        /// <returns></returns>
        public static BitmapSource GetAdjustedBitmapSource(BitmapSource bms, AdjustValuesEventArgs adjustValues)
        {
            // Null or unset values return the input unchanged. Otherwise ColorAdjust.Adjust
            // produces the result, which is frozen before it is returned.
            if (adjustValues is null) return bms;
            if (!adjustValues.IsSet) return bms;

            // 調整
            bms = ColorAdjust.Adjust(bms, adjustValues, true, out var _);

            bms.Freeze();

            return bms;
        }
        /// <summary>
        /// BitmapFrame を取得
        /// </summary>
        /// <returns></returns>
        public static BitmapFrame GetBitmapFrame(BitmapSource bms,
                                                 BitmapSource thumbnail,
                                                 BitmapMetadata wpfMetadata,
                                                 ColorContext context, bool addProfile)
        {
            // No metadata is attached in either branch. With addProfile and a non-null context,
            // the frame carries that single colour context; otherwise it carries none. Both frames
            // are frozen.
            if (addProfile)
            {
                // context 有りの場合
                ReadOnlyCollection<ColorContext> contexts = null;
                if (context != null)
                {
                    contexts = new ReadOnlyCollection<ColorContext>(new List<ColorContext>() { context });
                }
                var bitmapFrame = BitmapFrame.Create(bms,
                                                     thumbnail,
                                                     null,
                                                     contexts);
                bitmapFrame.Freeze();
                return bitmapFrame;
            }
            else
            {
                // context 無しの場合                                       
                var bitmapFrame = BitmapFrame.Create(bms,
                                                     thumbnail,
                                                     null,        // メタデータ入れると反応しなくなる？
                                                     null);
                bitmapFrame.Freeze();
                return bitmapFrame;
            }
        }
        /// <summary>
        /// BitmapFrame with no thumbnail, metadata or colour context
        /// </summary>
        public static BitmapFrame GetBitmapFrame(BitmapSource bms)
        {
            var bitmapFrame = BitmapFrame.Create(bms);
            bitmapFrame.Freeze();
            return bitmapFrame;
        }
        /// <summary>
        /// 指定のDPIの変換された商品のピクセルサイズを取得
        /// </summary>
        /// <returns>DPI変更した商品ピクセルサイズ</returns>
        public static Size GetProductPixels(Size prodSizeIn, int dpi)
        {
            // Each side is multiplied by dpi, so the input is in inches when dpi is dots per inch.
            // Example: 4 × 6 at 300 gives 1200 × 1800 pixels.
            return new Size(prodSizeIn.Width * dpi, prodSizeIn.Height * dpi);
        }
        /// <summary>
        /// クロップされる四角を作成する
        /// </summary>
        /// <returns></returns>
        public static (Int32Rect, bool) GetImageSize(System.Windows.Size imageSizePx, System.Windows.Size prodSizePx)
        {
            // rotated reports whether imageSizePx was replaced by imageSizePx.Rotate() because its
            // orientation did not match the product's. The rectangle then refers to that replaced
            // size.
            bool rotated = false;

            // 商品の比率
            var prodR = prodSizePx.Width / prodSizePx.Height;

            // 画像の向きが合わない場合は入れ替える
            if (imageSizePx.IsLandscape() != prodSizePx.IsLandscape())
            {
                rotated = true;
                imageSizePx = imageSizePx.Rotate();
            }

            // 画像の比率
            var r = imageSizePx.Width / imageSizePx.Height;

            var rect = new Int32Rect();
            // Up to rounding, the rectangle has the product's size. It is centred in the image
            // scaled so that one side matches the product, and X and Y are offsets in that scaled
            // image, not in original pixels. Example: a 4000 × 2000 image (r 2) for an 1800 × 1200
            // product (prodR 1.5) has r > prodR, so the image is treated as 2400 × 1200 and the
            // rectangle is 1800 × 1200 at X = 300.
            if (r > prodR)
            {
                rect.Height = (int)Math.Round(prodSizePx.Height);
                rect.Width = (int)Math.Round(rect.Height * prodR);
                rect.X = (int)Math.Round((rect.Height * r - prodSizePx.Width) / 2);
                rect.Y = 0;
            }
            else
            {
                rect.Width = (int)Math.Round(prodSizePx.Width);
                rect.Height = (int)Math.Round(rect.Width / prodR);
                rect.Y = (int)Math.Round((rect.Width / r - prodSizePx.Height) / 2);
                rect.X = 0;
            }

            return (rect, rotated);
        }
        /// <summary>
        /// PixelFormatをsRGBに変更する
        /// </summary>
        /// <param name="bms"></param>
        /// <param name="sourceColorContext"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        private static (BitmapSource, ColorContext, PixelFormat, bool) Convert2Rgb(BitmapSource bms, ColorContext sourceColorContext, PixelFormat format)
        {
            // Bgr24 and Bgra32 pass through with the caller's context and format, and false. Any
            // other format is converted to Bgr24 with no palette and an alpha threshold of 0, the
            // context is replaced by sRGB, and true marks the conversion.
            if (!bms.Format.Equals(PixelFormats.Bgr24))
            {
                if (!bms.Format.Equals(PixelFormats.Bgra32))
                {
                    bms = new FormatConvertedBitmap(bms, PixelFormats.Bgr24, null, 0);
                    sourceColorContext = new ColorContext(PixelFormats.Bgr24);
                    bms.Freeze();
                    return (bms, sourceColorContext, PixelFormats.Bgr24, true);
                }
            }
            return (bms, sourceColorContext, format, false);
        }
    }
}
