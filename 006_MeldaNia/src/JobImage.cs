/*
 * Describes one image of a print job: its file path and print settings, plus facts read from the
 * file on demand. The file format, the decoded pixel size and metadata, the parsed date taken, the
 * file creation time and the date sort string are each worked out on first use and, once a value
 * is found, kept in nullable fields so later reads skip the disk. Decoding goes through one static
 * lock, so only one file is decoded at a time across all instances. The date sort string is what
 * ImageSorter compares when sorting by date.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using OMInterfaces;
using OMInterfaces.Enums;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;

namespace MeldaNia
{
    /// <summary>
    /// Holds what GetImageAttribute reads from a file; a default value has null strings and zero
    /// width and height.
    /// </summary>
    internal struct ImageAttribute
    {
        public string CameraModel;
        public string PhotoDate;
        public string DateTaken;
        public int PixelWidth;
        public int PixelHeight;
        public bool IsSet { get; set; }
    }

    public class JobImage : PrintJob
    {
        private static readonly object ImageLock = new object();

        public string ImageFolder;
        /// <summary>
        /// Cached format; null means it has not been determined yet, see ImageFormat.
        /// </summary>
        private FileFormat? _isImage;
        public string PhotoFilename;

        public bool Ignore;
        private DateTime? _dateTaken;
        /// <summary>
        /// Null until the file has been read once; after that the struct is returned as is.
        /// </summary>
        private ImageAttribute? _imageAttribute;
        private string _dateTakenSortString;
        private DateTime? _fileCreation;
        public double UnitCost { get; set; }

        public JobImage()
        {
            // New images start with a unit cost of 1 unless it is set later.
            UnitCost = 1;
        }

        /// <summary>
        /// Reading ImageFormat and ImageAttribute on the source goes through their getters, so an
        /// unread source is probed or decoded first and the copy starts with those results instead
        /// of opening the file itself. The cached date fields are not carried over.
        /// </summary>
        public JobImage(JobImage jobImage)
        {
            Quantity = jobImage.Quantity;
            ImageFilename = jobImage.ImageFilename;
            ImageFolder = jobImage.ImageFolder;
            Transformations = jobImage.Transformations;
            Crop = jobImage.Crop;
            AdjustValues = jobImage.AdjustValues;
            Ignore = jobImage.Ignore;
            IsPhotoFactory = jobImage.IsPhotoFactory;
            UnitCost = jobImage.UnitCost;
            ImageFormat = jobImage.ImageFormat;
            PrerenderedFilename = jobImage.PrerenderedFilename;
            ImageAttribute = jobImage.ImageAttribute;
        }

        public bool IsPhotoFactory { get; set; }

        public string Filenameshort => Path.GetFileName(ImageFilename);


        /// <summary>
        /// A blank name or a missing file returns Invalid without caching, so a file that appears
        /// later is classified on the next read. Otherwise the lower-cased extension decides and is
        /// cached: .jpg, .jpeg, .heic and .jfif are Image, .pdf is Pdf, anything else Other; for
        /// example photo.JPG becomes .jpg and so Image.
        /// </summary>
        public FileFormat ImageFormat
        {
            get
            {
                if (!_isImage.HasValue)
                {
                    if (string.IsNullOrWhiteSpace(ImageFilename))
                    {
                        return FileFormat.Invalid;
                    }

                    if (!File.Exists(ImageFilename))
                    {
                        return FileFormat.Invalid;
                    }

                    var extension = Path.GetExtension(ImageFilename).ToLower();

                    if (extension == ".jpg"
                        || extension == ".jpeg"
                        || extension == ".heic"
                        || extension == ".jfif")
                    {
                        _isImage = FileFormat.Image;
                        return _isImage.Value;
                    }


                    if (extension == ".pdf")
                    {
                        _isImage = FileFormat.Pdf;
                        return _isImage.Value;
                    }


                    _isImage = FileFormat.Other;
                }
                return _isImage.Value;
            }
            // Setting replaces the cached value and skips the file check.
            set => _isImage = value;
        }

        public string Transformations { get; set; }

        public bool Crop { get; set; }

        public bool IsPresent => File.Exists(ImageFilename);

        /// <summary>
        /// Parses the metadata date with DateTime.TryParse under the current culture; only a
        /// successful parse is cached, so a missing or unparsable date is parsed again on each
        /// read.
        /// </summary>
        private DateTime? DateTaken
        {
            get
            {
                if (_dateTaken != null)
                {
                    return _dateTaken;
                }

                if (DateTime.TryParse(ImageAttribute.DateTaken, out var dateValue))
                {
                    _dateTaken = dateValue;
                }

                return _dateTaken;
            }
        }


        public string PhotoDate => ImageAttribute.PhotoDate;
        public string CameraModel => ImageAttribute.CameraModel;

        /// <summary>
        /// Decodes the file the first time it is read and reuses the result; the setter lets the
        /// copy constructor supply it without decoding.
        /// </summary>
        private ImageAttribute ImageAttribute
        {
            get
            {
                if (_imageAttribute == null)
                {
                    _imageAttribute = GetImageAttribute(ImageFilename);
                }

                return _imageAttribute.Value;
            }
            set => _imageAttribute = value;
        }

        /// <summary>
        /// A null name gives an empty result and a PDF is not decoded, so both yield zero width and
        /// height; other files are decoded under the static lock.
        /// </summary>
        private static ImageAttribute GetImageAttribute(string fileName)
        {
            var result = new ImageAttribute();

            if (fileName == null)
            {
                return result;
            }

            result.IsSet = true;

            if (Path.GetExtension(fileName).ToLower() == ".pdf")
            {
                return result;
            }

            lock (ImageLock)
            {
                return GetImageAttribute(fileName, BitmapCreateOptions.None);
            }
        }

        /// <summary>
        /// Opens the file read-only and decodes only its first frame. Any failure retries with
        /// IgnoreColorProfile, lowering retry each time until it is below zero: from 4 the calls
        /// run with 4, 3, 2, 1, 0 and -1, six attempts in all, and the last failure returns an
        /// empty result.
        /// </summary>
        private static ImageAttribute GetImageAttribute(string fileName, BitmapCreateOptions bitmapCreateOptions =
                BitmapCreateOptions.None,
            int retry = 4)
        {
            var result = new ImageAttribute();
            try
            {
                using var source = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                var bitmapFrame = BitmapDecoder.Create(source, bitmapCreateOptions, BitmapCacheOption.Default).Frames.FirstOrDefault();

                if (bitmapFrame == null)
                {
                    return result;
                }

                result.PixelWidth = bitmapFrame.PixelWidth;
                result.PixelHeight = bitmapFrame.PixelHeight;
                // Metadata errors are caught separately so the width and height already read are
                // still returned.
                try
                {
                    if (bitmapFrame?.Metadata is BitmapMetadata theMetadata)
                    {
                        result.DateTaken = theMetadata.DateTaken;

                        var (photoDate, cameraModel) = GetExifData(theMetadata);
                        result.PhotoDate = photoDate;
                        result.CameraModel = cameraModel;
                    }
                }
                catch (Exception)
                {
                    return result;
                }

                return result;
            }
            catch (Exception)
            {
                if (retry < 0)
                {
                    return result;
                }

                return GetImageAttribute(fileName, BitmapCreateOptions.IgnoreColorProfile, --retry);
            }
        }

        /// <summary>
        /// Returns the string form of the queried EXIF value as the photo date together with the
        /// camera model; a missing value gives an empty date with the model kept, and any exception
        /// gives two empty strings.
        /// </summary>
        private static (string, string) GetExifData(BitmapMetadata theMetadata)
        {
            try
            {
                var cameraModel = theMetadata.CameraModel;

                var query = "/app1/ifd/exif/subifd:{uint=36867}";

                var result = theMetadata.GetQuery(query);

                if (result == null)
                {
                    return (string.Empty, cameraModel);
                }

                return (result.ToString(), cameraModel);
            }
            catch (Exception)
            {
                return (string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Read once from FileInfo in local time and cached.
        /// </summary>
        private DateTime FileCreation
        {
            get
            {
                if (_fileCreation != null)
                {
                    return _fileCreation.Value;
                }

                var fInfo = new FileInfo(ImageFilename);
                _fileCreation = fInfo.CreationTime;
                return _fileCreation.Value;
            }
        }

        /// <summary>
        /// Formats the date taken, or the file creation time when there is none, as two digits each
        /// of year, month, day, hour, minute and second, a fixed twelve-character string whose
        /// ordinal order follows time order for years in the same century. The value is cached; a
        /// null file name returns null, and any exception returns an empty string without caching,
        /// so the next read tries again.
        /// </summary>
        public string DateTakenSortString
        {
            get
            {
                try
                {
                    if (ImageFilename == null)
                    {
                        return null;
                    }

                    if (_dateTakenSortString != null)
                    {
                        return _dateTakenSortString;
                    }

                    if (DateTaken != null)
                    {
                        _dateTakenSortString = DateTaken.Value.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
                        return _dateTakenSortString;
                    }

                    _dateTakenSortString = FileCreation.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
                    return _dateTakenSortString;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Both sizes come from the decoded attributes, so reading either may decode the file.
        /// </summary>
        public int PixelWidth => ImageAttribute.PixelWidth;
        public int PixelHeight => ImageAttribute.PixelHeight;

        public string PrerenderedFilename { get; set; }
    }
}
