/*
 * Holds the data model of one print order. An AgfaOrder owns one Batch, the batch owns one
 * JobOrder with the paper and job settings, and the job owns a list of JobImage entries, each
 * wrapping an Image that names a processed file and its thumbnail. DwOutput sends the numeric enum
 * values to the native calls as plain integers, so those values must not be renumbered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;


namespace DWConnection
{
    public class AgfaOrder
    {
        public Batch batch;
        public double MaxImageSize;

        public AgfaOrder()
        {
            // Every order starts with a Batch whose JobOrder is null. PrepareOrder assigns the job
            // before Print reads it.
            batch = new Batch();
            MaxImageSize = 50000000;
        }

        /// <summary>
        /// DTfs starts at 1, and PrepareOrder sets it to 2 when DwOutput was created with dTfs
        /// true. Print sends LabName, not the job's DealerName, as the batch dealer name.
        /// </summary>
        public class Batch
        {
            public string OrderNumber;
            public string CustomerName;
            public string LabName;

            public int FilmCategory = 3;
            public int FilmSize;
            public int DTfs = 1;
            public int PhotoFinishingMode;

            public JobOrder JobOrder;
            public string DataPath;
        }

        public class JobOrder
        {
            /// <summary>
            /// Only width, quantity, surface and border are set here. FitFill starts as Fill, and
            /// FormatWidth and FormatLength stay 0 unless assigned.
            /// </summary>
            public JobOrder(Int32 printWidth, Int32 quantity, PaperType papersurface, Int32? border)
            {
                this.PrintWidth = printWidth;
                Quantity = quantity;
                PaperSurface = papersurface;
                Border = border;
            }

            public Int32 PrintWidth;
            public Int32 FormatWidth;
            public Int32 FormatLength;
            public int WorkType = 1;
            public PaperType PaperSurface = PaperType.Glossy;
            public Int32? Border;

            public AgfaFitFill FitFill = AgfaFitFill.Fill;

            private String _envelopeNumber;
            public String EnvelopeNumber
            {
                get { return _envelopeNumber; }
                // A value longer than 18 characters keeps only its first 18, so a 20-character
                // order number loses its last 2. Null is stored unchanged.
                set
                {
                    if (value != null && value.Length > 18)
                        value = value.Substring(0, 18);
                    _envelopeNumber = value;
                }
            }

            private String _dealerName;
            public String DealerName
            {
                get { return _dealerName; }
                // Same truncation rule as EnvelopeNumber, at 32 characters.
                set
                {
                    if (value != null && value.Length > 32)
                        value = value.Substring(0, 32);
                    _dealerName = value;
                }
            }

            public Int32 Quantity;
            public List<JobImage> JobImages = new List<JobImage>();
            public UInt32 JobHandle;
        }

        /// <summary>
        /// Quantity is the number of prints requested for this image, and PrintLength is the length
        /// PrepareOrder computed for it. Backprint is sent only when it is not empty.
        /// </summary>
        public class JobImage
        {
            public const Int32 WorkType = 1;
            public Int32 PrintLength;
            public Int32 Quantity;
            public String Backprint;
            public Image Image;

            public AgfaFitFill Fill = AgfaFitFill.Fill;

            public JobImage(Image image, int quantity, String backprint, int printLength)
            {
                Image = image;
                PrintLength = printLength;
                Quantity = quantity;
                Backprint = backprint;
            }
        }

        public enum AgfaFitFill
        {
            /// <summary>
            /// Print makes a fit/fill call only when the job is set to Fit.
            /// </summary>
            Fit = 0,
            Fill = 1,
            Shortside = 2,
            Longside = 3,
        }

        public class Image
        {
            public String FileName;
            /// <summary>
            /// Derived from FileName on each read, e.g. C:\temp\a.jpg gives a.jpg.
            /// </summary>
            public String FileNameShort { get { return Path.GetFileName(FileName); } }
            public String ThumbnailName;
            public String PhotoDate;
            public String PtcScheme = @"PDM://";
            public string PtcSharename;
            public int InputMedia = 4; // Unknow = 4
            public Boolean DeleteSource;
            public UInt32 ImageHandle;

            public Image(string fileName, string thumbnailName, string photoDate)
            {
                FileName = fileName;
                ThumbnailName = thumbnailName;
                PhotoDate = photoDate;
            }
        }

        /// <summary>
        /// PrepareOrder casts its int surface to this type, and Print passes it back as an int to
        /// AddImageJob. Description supplies display text.
        /// </summary>
        public enum PaperType
        {
            [Description("Dont Care")]
            DontCare = 0,
            [Description("Other")]
            Other = 1,

            [Description("Matte")]
            Matte = 2,
            [Description("Semi Matte")]
            SemiMatte = 3,
            [Description("Glossy")]
            Glossy = 4,
            [Description("Smooth/Luster")]
            SmoothLuster = 5,
            [Description("Ultra Smooth/HiLuster")]
            UltraSmoothHiLuster = 6,
            [Description("Fine Grained/Luster")]
            FineGrainedLuster = 7,
            [Description("Silk")]
            Silk = 8,
            [Description("Luster")]
            Luster = 9,
            [Description("Deep Matte")]
            DeepMatte = 10,

            [Description("High Gloss")]
            HighGloss = 11,
        }
    }
}
