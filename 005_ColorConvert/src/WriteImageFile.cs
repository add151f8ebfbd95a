/*
 * Writes bitmaps to disk as JPEG or LZW-compressed TIFF, copies image files, and picks file names
 * for them. Several writers retry IO failures after a short sleep, a bounded number of times.
 * Other failures are rethrown as a plain Exception whose message names the cause, and two HRESULTs
 * are mapped to a disk-full message. JPEG writers pass the target through JpgFilename first, so
 * the name actually written can differ from the one given; the JPEG SaveImage and SaveTiff return
 * it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace ColorConvert
{
    public static class WriteImageFile
    {
        /// <summary>
        /// Messages used when wrapping failures; callers see them as the Exception's Message, with
        /// the original exception as InnerException.
        /// </summary>
        private const string DiskFull = "File write error: Disk full";
        private const string DiskError = "File write error";
        /// <summary>
        /// Appends digits until the name is free. For an existing a.jpg, the interpolation reads
        /// count as 0 and then ++count as 1, giving a01.jpg. The recursive call starts again at 0,
        /// so if that name exists too, the next try is a0101.jpg.
        /// </summary>
        internal static string UniqueFileName(string filename, int count = 0)
        {
            if (File.Exists(filename))
            {
                var extension = Path.GetExtension(filename);
                var f = Path.GetFileNameWithoutExtension(filename);
                var directory = Path.GetDirectoryName(filename);
                var fn = directory == null ? $"{f}{count}{++count}{extension}" : Path.Combine(directory, $"{f}{count}{++count}{extension}");
                return UniqueFileName(fn);
            }
            return filename;
        }

       /// <summary>
       /// FileMode.Create truncates any existing file, and the name is forced to .jpg. Only
       /// IOExceptions raised while encoding are retried, up to retry more times and 500 ms apart,
       /// which is seven attempts by default; a failure in File.Open itself escapes unwrapped.
       /// </summary>
       internal static void WriteJpgFile(BitmapFrame destinationFrame, string outputFile, int retry = 6)
       {
           
           var fileStream = File.Open(JpgFilename(outputFile), FileMode.Create, FileAccess.Write);
            try
            {
                var jpegEncoder = new JpegBitmapEncoder {Frames = {destinationFrame}, QualityLevel = 80};
                jpegEncoder.Save(fileStream);
            }
            catch (OutOfMemoryException outOfMemory)
            {
                throw new Exception("Out of Memory" , outOfMemory);
            }
            catch (OverflowException overFlow)
            {
                throw new Exception("Overflow" , overFlow);
            }
            catch (ArithmeticException arethmeticException)
            {
                throw new Exception("Arithmetic error", arethmeticException);
            }
            catch (IOException ioException) // Includes Filestream
            {
                if (retry > 0)
                {
                    // The file is released first, or the retry could not open it again.
                    fileStream.Close();
                    Thread.Sleep(500);
                    // The recursive call reopens the file from scratch; the finally below then
                    // closes this attempt's stream again, which FileStream allows.
                    WriteJpgFile(destinationFrame, outputFile, --retry);
                    return;
                }
                throw new Exception("File IO error", ioException);
            }
            catch (COMException comException)
            {
                throw new Exception("File corrupt", comException);
            }
            catch (ArgumentException argumentException)
            {
                throw new Exception("File corrupt", argumentException);
            }
            catch (FileFormatException fileFormatException)
            {
                throw new Exception("File format", fileFormatException);
            }
            catch (Exception ex)
            {
                throw new Exception("Error" , ex);
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// Doesnt use MS colorcontext and converts to Adobe/sRGB correctly
        /// </summary>
        internal static string SaveImage(string fileName, BitmapSource bms, ColorContext contexts)
        {
            // The colour context is put on the frame here; the JPEG writer then saves that frame
            // at quality 75.
            BitmapFrame bmsframe = GetFrame.GetBitmapFrame(bms, null, null, contexts);
            return SaveImage(fileName, bmsframe);
        }

        internal static string SaveImage(string fileName, BitmapSource bms)
        {
            var wb = BitmapFrame.Create(bms);
            // Freezing makes the frame immutable, so it can be used from threads other than the
            // one that created it.
            wb.Freeze();
            return SaveImage(fileName, wb);
        }

        /// <summary>
        /// Writes a TIFF (the extension becomes .tif), tagged with the colour context when one is
        /// given.
        /// </summary>
        internal static string SaveTiff(string fileName, BitmapSource bms, ColorContext context)
        {
            // The extension is replaced whatever it was, and the changed name is returned. Any
            // failure, IO included, is wrapped at once with no retry.
            fileName = Path.ChangeExtension(fileName, ".tif");
            var frame = GetFrame.GetBitmapFrame(bms, null, null, context);
            var enc = new TiffBitmapEncoder { Compression = TiffCompressOption.Lzw };
            enc.Frames.Add(frame);
            try
            {
                using (var saveToStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    enc.Save(saveToStream);
                    return fileName;
                }
            }
            catch (Exception e)
            {
                throw new Exception(CheckDiskFull(e.HResult), e);
            }
        }

        internal static void SaveImage(string fileName, string outFilename, int count = 5)
        {
            // Copying a file onto itself would fail, so identical paths, compared
            // case-insensitively as strings, are a no-op.
            if (outFilename.Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            try
            {
                // Overwrites the target; on an IOException it waits 2 s and retries up to count
                // more times, six attempts by default.
                File.Copy(fileName, outFilename, true);
            }
            catch (IOException ioEx)
            {
                if (count > 0)
                {
                    Thread.Sleep(2000);
                    SaveImage(fileName, outFilename, --count);
                    return;
                }
                throw new Exception("Write image IO error", ioEx);                
            }
            catch (Exception ex)
            {
                throw new Exception(CheckDiskFull(ex.HResult), ex);
            }
        }

        /// <summary>
        /// Encodes at quality ql into memory first, so the disk write can be retried with the
        /// finished bytes; any encoder failure is reported with the generic write-error message.
        /// </summary>
        internal static void WriteJpgQ(string outFile, BitmapSource ccbitmap, int ql)
        {
            JpegBitmapEncoder enc = new JpegBitmapEncoder();

            // add the created frame tp the Frames collection
            enc.QualityLevel = ql;
            enc.Frames.Add(BitmapFrame.Create(ccbitmap));
            using (var stream = new MemoryStream())
            {

                try
                {
                    enc.Save(stream);
                }
                catch (Exception ex)
                {
                    throw new Exception(DiskError, ex);
                }
                finally
                {
                    stream.Close();
                }

                // ToArray still works after the MemoryStream is closed; the write gets 2 retries,
                // three attempts in all.
                WriteOutput(outFile, stream.ToArray(), 2);
            }
        }

        /// <summary>
        /// Uses quality 75. A disk-full IOException is thrown at once, and other IOExceptions are
        /// retried every 2 s up to count more times. An OverflowException is retried with no delay
        /// on a frame rebuilt from this one, keeping its colour contexts.
        /// </summary>
        private static string SaveImage(string fileName, BitmapFrame bitmapFrame, int count = 5)
        {
            fileName = JpgFilename(fileName);// Make sure its .jpg
            JpegBitmapEncoder enc = new JpegBitmapEncoder();
            enc.QualityLevel = 75;
            enc.Frames.Add(bitmapFrame);
            try
            {
                using (var saveToStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    enc.Save(saveToStream);
                    return fileName;
                }
            }
            catch (IOException ioe)
            {
                if (IsDiskFull(ioe.HResult))
                {
                    throw new Exception(DiskFull, ioe);
                }

                if (count > 0)
                {
                    Thread.Sleep(2000);
                    // fileName already ends in .jpg, so the retry writes to the same path.
                    return SaveImage(fileName, bitmapFrame, --count);
                }
                throw new Exception("Cannot save image", ioe);
            }
            catch (OverflowException oe)
            {
                if (count > 0)
                {
                    bitmapFrame = BitmapFrame.Create(bitmapFrame, null, null, bitmapFrame.ColorContexts);
                    return SaveImage(fileName, bitmapFrame, --count);
                }
                throw new Exception("Cannot save image", oe);
            }
            catch (Exception e)
            {
                throw new Exception(CheckDiskFull(e.HResult), e);
            }
        }

        /// <summary>
        /// Returns a changed clone; the metadata passed in is left as it was.
        /// </summary>
        private static BitmapMetadata SetDpiInMeta(BitmapMetadata wpfMetadata)
        {
            // Set the DPI
            BitmapMetadata meta = wpfMetadata.Clone();
            var val = meta.GetQuery("/app1/ifd/exif/{uint=282}");
            meta.SetQuery("/app1/ifd/exif/{uint=282}", 200);
            meta.SetQuery("/app1/ifd/exif/{uint=283}", 200);

            var k = meta.GetQuery("/app1/ifd/exif/{uint=296}");
            meta.SetQuery("/app1/ifd/exif/{uint=296}", "2"); // Resolution Unit  	
            return meta;
        }

        private static string CheckDiskFull(int hrResult)
        {
            return IsDiskFull(hrResult) ? DiskFull : DiskError;
        }

        private static bool IsDiskFull(int hrResult)
        {
            // Only these two HRESULT values count as disk full; every other code maps to the
            // generic write-error message.
            return hrResult == unchecked((int)0x80070070) || hrResult == unchecked((int)0x80070027);
        }

        /// <summary>
        /// The extension is matched case-insensitively, so photo.JPG is kept as it is. Any other
        /// extension is replaced, so out\photo.png becomes out\photo.jpg, and a name without one
        /// gets .jpg appended.
        /// </summary>
        internal static string JpgFilename(string filePath)
        {
            var extension = System.IO.Path.GetExtension(filePath);
            if (!String.IsNullOrEmpty(extension))
            {
                if (extension.ToLower() == ".jpg")
                {
                    return filePath;
                }
                string directory = System.IO.Path.GetDirectoryName(filePath);
                var filename = System.IO.Path.GetFileNameWithoutExtension(filePath);
                return directory != null
                    ? System.IO.Path.Combine(directory, filename + ".jpg")
                    : filename + ".jpg";
            }
            return $"{filePath}.jpg";
        }

        /// <summary>
        /// Access-denied and IO failures are both retried every 500 ms, up to retry more times;
        /// anything else is wrapped at once with the generic message.
        /// </summary>
        private static void WriteOutput(string outFile, byte[] bytes, int retry = 6)
        {
            try

            {
                File.WriteAllBytes(outFile, bytes);
            }
            catch (UnauthorizedAccessException ur)
            {
                if (retry > 0)
                {
                    Thread.Sleep(500);
                    WriteOutput(outFile, bytes, --retry);
                    return;
                }
                throw new Exception(DiskError, ur);
            }
            catch (IOException ioex)
            {
                if (retry > 0)
                {
                    Thread.Sleep(500);
                    WriteOutput(outFile, bytes, --retry);
                    return;
                }
                throw new Exception(DiskError, ioex);
            }
            catch (Exception ex)
            {
                throw new Exception(DiskError, ex);
            }
        }

        /// <summary>
        /// Returns false when count is negative or when the encoder raises NotSupportedException or
        /// InvalidOperationException; every other exception is rethrown with its stack trace
        /// intact.
        /// </summary>
        private static bool SaveImage(Stream fileStream, JpegBitmapEncoder jpegEncoder, int count = 5)
        {
            if (count < 0)
            {
                return false;
            }

            try
            {
                jpegEncoder.Save(fileStream);
                return true;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Exception )
            {
                throw;
            }
        }
    }
}
