/*
 * Classifies an image's colour handling from WPF bitmap metadata and embedded colour contexts.
 * ProfileType reads metadata queries for a date string, an orientation and a colour-space value
 * with an interoperability string, and maps them to ExifData. GetImageData and GetSourceContext
 * wrap it so that exceptions while reading metadata become ExifData.Error. GetSourceContext also
 * takes the frame's first ColorContext and uses it to classify images whose metadata gave NoExif.
 * Other helpers check pixel formats, compare four bytes of a profile and copy embedded profiles to
 * files.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ColorConvert
{
    /// <summary>
    /// A classification result together with the colour context found, which is null when the frame
    /// has none.
    /// </summary>
    public class ImageCmData
    {
        internal ExifData Exif;
        internal ColorContext Context;
    }

    public static class ProfileConvert
    {
        /// <summary>
        /// Reference context built from the Bgr24 format, compared with frame contexts using ==.
        /// </summary>
        static readonly ColorContext SRgb = new ColorContext(PixelFormats.Bgr24);

        /// <summary>
        /// Returns Error when metadata reading throws; dateTaken stays null unless a string was
        /// found.
        /// </summary>
        internal static ExifData GetImageData(BitmapFrame myBitmapFrame, out string dateTaken)
        {
            dateTaken = null;
            ExifData exifType;
            try
            {
                exifType = ProfileType(myBitmapFrame.Metadata, out var format, out dateTaken);
            }
            catch (Exception)
            {
                exifType = ExifData.Error;
            }

            return exifType;
        }

        /// <summary>
        /// Starts as NoExif with no context, which is also what a null frame gets. Only a NoExif
        /// result is replaced by the context test, giving sRGB or Other; Error and explicit
        /// metadata results are kept. A throw while reading contexts clears the context but keeps
        /// the classification.
        /// </summary>
        internal static ImageCmData GetSourceContext(BitmapFrame myBitmapFrame)
        {
            ImageCmData imageCmData = new ImageCmData();
            imageCmData.Exif = ExifData.NoExif;
            imageCmData.Context = null;
            if (myBitmapFrame == null)
            {
                return imageCmData;
            }

            ExifData exifType;
            try
            {
                exifType = ProfileType(myBitmapFrame.Metadata, out var format, out var dateTaken);
            }
            catch (Exception)
            {
                exifType = ExifData.Error;
            }

            try
            {
                if (myBitmapFrame.ColorContexts != null && myBitmapFrame.ColorContexts.Count > 0)
                {
                    imageCmData.Context = myBitmapFrame.ColorContexts[0];
                    if (exifType==ExifData.NoExif)
                    {
                        if (imageCmData.Context== SRgb)
                        {
                            exifType = ExifData.sRGB;
                        }
                        else
                        {
                            exifType = ExifData.Other;
                        }

                    }
                }
            }
            catch (Exception)
            {
                imageCmData.Context = null;
            }

            imageCmData.Exif = exifType;
            return imageCmData;
        }

        /// <summary>
        /// contextError stays true unless a first context was found, so a frame with no contexts
        /// also reports an error. isSrgb is set when that context equals SRgb.
        /// </summary>
        internal static ColorContext GetSourceContext(BitmapFrame myBitmapFrame, out bool isSrgb, out bool contextError)
        {
            contextError = true;
            isSrgb = false;
            ColorContext myCc = null;
      
            try
            {
                if (myBitmapFrame.ColorContexts != null && myBitmapFrame.ColorContexts.Count > 0)
                {
                    myCc = myBitmapFrame.ColorContexts[0];
                    if (myCc == SRgb)
                    {
                        isSrgb = true;
                    }

                    contextError = false;
                }
            }
            catch (Exception)
            {
                contextError = true;
            }

            return myCc;
        }

        /// <summary>
        /// Writes each embedded profile's bytes to a numbered file, starting at 1.
        /// </summary>
        private static void GetProfile(BitmapFrame bitmapFrame)
        {
            int i2 = 0;
            foreach (ColorContext cc2 in bitmapFrame.ColorContexts)
            {
                i2++;
                using (Stream stream = cc2.OpenProfileStream())
                {
                    byte[] bArray = new byte[stream.Length];
                    stream.Read(bArray, 0, (int)stream.Length);
                    File.WriteAllBytes(@"c:\temp\profile" + i2.ToString() + @".bin", bArray);
                }
            }
        }

        /// <summary>
        /// Compares bytes 52 to 55 of the array with a four-byte constant. The array must hold at
        /// least 56 bytes, or Array.Copy throws.
        /// </summary>
        private static bool GetHpIccDevice(byte[] bArray)
        {
            byte[] hpProfile = new byte[4] { 0x73, 0x52, 0x47, 0x42 };
            byte[] buffer = new byte[4];
            Array.Copy(bArray, 52, buffer, 0, 4);
            return buffer.SequenceEqual(hpProfile);
        }

        /// <summary>
        /// Only these three formats count; any other, such as Pbgra32, returns false.
        /// </summary>
        internal static bool IsRGB(BitmapSource myBitmapFrame)
        {
            if (myBitmapFrame.Format == PixelFormats.Bgr24 ||
                myBitmapFrame.Format == PixelFormats.Bgr32 ||
                myBitmapFrame.Format == PixelFormats.Bgra32)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as the fuller overload, with orientation discarded.
        /// </summary>
        private static ExifData ProfileType(ImageMetadata metadata, out string format, out string dateTaken)
        {
            return ProfileType(metadata, out format, out dateTaken, out _);
        }

        /// <summary>
        /// Metadata that is not BitmapMetadata gives NoExif and an empty format. Otherwise: no
        /// colour-space value gives NoExif, a value of 1 gives sRGB, and any other value falls to
        /// the interoperability string, where "R98" gives sRGB, "R03" gives AdobeRGB and anything
        /// else or a missing string gives Other. The unboxing casts throw if the stored type
        /// differs, which the callers turn into Error.
        /// </summary>
        private static ExifData ProfileType(ImageMetadata metadata, out string format, out string dateTaken,
            out ushort? orientation)
        {
            dateTaken = null;
            orientation = null;
            if (metadata is BitmapMetadata myBitmapMetadata)
            {
                if (myBitmapMetadata.CanFreeze)
                {
                    myBitmapMetadata.Freeze();
                }

                format = myBitmapMetadata.Format;

                if (myBitmapMetadata.ContainsQuery("/app1/ifd/exif/subifd:{uint=36867}"))
                {
                    var dt = myBitmapMetadata.GetQuery("/app1/ifd/exif/subifd:{uint=36867}");
                    if (dt != null)
                    {
                        // dateTaken is set only when the stored value is a string.
                        dateTaken = dt as string;
                    }
                }

                if (myBitmapMetadata.ContainsQuery("System.Photo.Orientation"))
                {
                    var tempOrientation = myBitmapMetadata.GetQuery("System.Photo.Orientation");
                    if (tempOrientation != null)
                    {
                        orientation = (ushort) tempOrientation;
                    }
                }

                object profile = null;



                if (myBitmapMetadata.ContainsQuery("/app1/{ushort=0}/{ushort=34665}/{ushort=40961}"))
                {
                    profile= myBitmapMetadata.GetQuery("/app1/{ushort=0}/{ushort=34665}/{ushort=40961}");
                }
                if (profile == null)
                {
                    return ExifData.NoExif;
                }

                if ((ushort) profile == 1)
                {
                    return ExifData.sRGB;
                }

                object interop = null;
                if (myBitmapMetadata.ContainsQuery("/app1/{ushort=0}/{ushort=34665}/{ushort=40965}/{ushort=1}"))
                {
                    interop= myBitmapMetadata.GetQuery("/app1/{ushort=0}/{ushort=34665}/{ushort=40965}/{ushort=1}");
                }

                var myInteropIndex = interop as string;
                if (myInteropIndex == null)
                {
                    return ExifData.Other;
                }

                switch (myInteropIndex)
                {
                    case "R98":
                        return ExifData.sRGB;
                    case "R03":
                        return ExifData.AdobeRGB;
                    default:
                        return ExifData.Other;
                }
            }
            else
            {
                format = "";
                return ExifData.NoExif;
            }
        }
    }

}
