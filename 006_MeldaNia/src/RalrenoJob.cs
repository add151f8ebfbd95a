using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Converter;
using MeldaNia.Annotations;
using OMInterfaces;
using OMPrintInterfaces;
using StaticLists = OMInterfaces.StaticLists;

namespace MeldaNia
{
    /// <summary>
    /// One print job within an online order. It raises PropertyChanged so bound views refresh its
    /// brush, tooltip, details and printing state.
    /// </summary>
    public sealed class RalrenoJob : INotifyPropertyChanged
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        private readonly string _fulfiller;
        public readonly string FulfillerId;
        public string CancelFolder;
        public string Name { get; set; }

        /// <summary>
        /// Holds the job's status flags and printing state; Status, PrintedSuccess,
        /// PrintingMessage, PrintingMessage1, UrlString, PrintedDatetime and isActive read and
        /// write it.
        /// </summary>
        public JobStatusProperty JobStatusProperty { get; }

        public string Fulfiller => _fulfiller;

        public int ImageCount => Imagelist.Count;

        public string ValidName => RegexFileConverter.ValidFilename(Name);

        public RalrenoJob OriginalJob { get; set; }

        public RalrenoOrder RalrenoOrder
        {
            get => _ralrenoOrder;
            // Job options are built partly from order values, so the cache is dropped and rebuilt
            // from the new order on the next JobOptions read.
            set
            {
                if (_ralrenoOrder == value) return;
                _ralrenoOrder = value;
                _jobOptions = null;
            }
        }

        public PrintChannel JobChannel { get; } = new PrintChannel();
        
        public List<JobImage> Imagelist { get; } = new List<JobImage>();

        private List<(string, string)> Specifications { get; set; }
        
        /// <summary>
        /// Flags are tested in priority order and the first match wins. For example, a job flagged
        /// both NotRendered and NoChannel shows "Not rendered". This also sets JobToolTip, so the
        /// tooltip only changes when Brush is read.
        /// </summary>
        private Brush GetBrush()
        {
            if (Status.HasFlag(OrderChannelStatus.Instant))
            {
                var brush = Brushes.Gray;
                JobToolTip = "Printed on kiosk";
                return brush;
            }
            if (Status.HasFlag(OrderChannelStatus.Printing))
            {
                var brush = Brushes.Gray;
                JobToolTip = "Printing";
                return brush;
            }
            if (Status.HasFlag(OrderChannelStatus.NotRendered))
            {
                var brush = Brushes.Goldenrod;
                JobToolTip = "Not rendered";
                return brush;
            }
            if ((Status & OrderChannelStatus.NotFulfilled) == OrderChannelStatus.NotFulfilled)
            {
                var brush = Brushes.DarkKhaki;
                JobToolTip = "Not fulfilled";
                return brush;
            }
            if ((Status & OrderChannelStatus.MissingImages) == OrderChannelStatus.MissingImages)
            {
                var brush = Brushes.DarkRed;
                JobToolTip = "Missing images";
                return brush;
            }
            if ((Status & OrderChannelStatus.NoChannel) == OrderChannelStatus.NoChannel)
            {
                var brush = Brushes.Red;
                JobToolTip = "Select an output";
                return brush;
            }

            // Reached only when none of the listed flags are set.
            JobToolTip = "Right - click to remove output assignment";

            return Brushes.Black;
        }

        public bool IsIndex { get; set; }

        /// <summary>
        /// None is grouped with the error states, so a job with no reported result shows red. Any
        /// status not listed here shows green.
        /// </summary>
        public Brush PrintingStatus
        {
            get
            {
                if ((PrintedSuccess == SuccessStatus.OtherFileError) ||
                    (PrintedSuccess == SuccessStatus.MinilabError) ||
                    (PrintedSuccess == SuccessStatus.None))
                    return Brushes.Red;

                if (PrintedSuccess == SuccessStatus.PartialSuccess) return Brushes.Goldenrod;
                if (PrintedSuccess == SuccessStatus.Processing) return Brushes.Blue;
                return Brushes.Green;
            }
        }

        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Created lazily on first read. A cancelled source stays cancelled, so assigning null
        /// makes the next read hand out a fresh one.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                if (_cancellationTokenSource == null)
                    _cancellationTokenSource = new CancellationTokenSource();
                return _cancellationTokenSource;
            }
            set => _cancellationTokenSource = value;
        }

        public double WidthIn { get; set; }
        public double HeightIn { get; set; }
        public Size PageSize => new Size(WidthIn, HeightIn);

        /// <summary>
        /// Cached once it is non-empty, so later WidthIn or HeightIn changes are not reflected.
        /// With WidthIn 0 it stays empty and is recomputed on every read. For example, 4 and 6 give
        /// "4x6", formatted with the current culture.
        /// </summary>
        public string ProductSize
        {
            get
            {
                if (string.IsNullOrEmpty(_productSize))
                {
                    _productSize = WidthIn > 0 ? string.Format("{0}x{1}", WidthIn, HeightIn) : string.Empty;
                }

                return _productSize;
            }
        }

        /// <summary>
        /// The text stops early for NotFulfilled jobs, and for photo-factory jobs flagged
        /// NotRendered. The size line adds an inch mark, as in 4x6".
        /// </summary>
        public string Details
        {
            get
            {
                var details = new StringBuilder();

                if (!string.IsNullOrEmpty(_fulfiller))
                    details.AppendLine($"Fulfilled by {_fulfiller}");

                if ((Status & OrderChannelStatus.NotFulfilled) == OrderChannelStatus.NotFulfilled)
                {
                    details.AppendLine("This format is not fulfilled at this lab.");

                    return details.ToString();
                }

                if (IsPhotoFactory)
                {
                    details.AppendLine($"Pages: {Pagecount} Quantity: {Printcount}");

                    if ((Status & OrderChannelStatus.NotRendered) == OrderChannelStatus.NotRendered)
                    {
                        details.AppendLine("Not rendered");
                        return details.ToString();
                    }
                }
                else
                    details.AppendLine($"Images: {Imagelist.Count}, Prints: {Printcount}");

                if (IsPrerendered)
                    details.AppendLine("Prerendered");

                if(!string.IsNullOrWhiteSpace(ProductSize))
                    details.AppendLine(ProductSize + "\"");

                if ((Status & OrderChannelStatus.MissingImages) == OrderChannelStatus.MissingImages)
                    details.AppendLine("Images are missing!");

                if (Status.HasFlag(OrderChannelStatus.IgnoredImages))
                    details.AppendLine("Images are missing");

                return details.ToString();
            }
        }

        /// <summary>
        /// Built on first read and kept until RalrenoOrder is replaced. RalrenoOrder must be set
        /// by then.
        /// </summary>
        public List<JobOption> JobOptions
        {
            get
            {
                if (_jobOptions == null)
                {
                    _jobOptions = GetJobOptions();
                }
                return _jobOptions;
            }
        }

        private List<JobOption> GetJobOptions()
        {
            var options = new List<JobOption>
            {
                new JobOption() {IsSelected = true, Option = new KeyValuePair<string, string>("Format", Name), Source = "F"}
            };

            if (!string.IsNullOrWhiteSpace(ProductSize))
            {
                options.Add(new JobOption(){IsSelected = false, Option = new KeyValuePair<string, string>("Product Size", ProductSize), Source = "F" });
            }

            if (RalrenoOrder.UseBusinessName)
            {
                // The business name goes through StaticLists.Truncate with a limit of 60.
                var truncate = StaticLists.Truncate(RalrenoOrder.BusinessName, 60);

                options.Add(new JobOption() {IsSelected = true, Option = new KeyValuePair<string, string>("BusinessName", truncate), Source = "B"});
            }

            if (RalrenoOrder.PrintingOrderOptions != null)
            {
                foreach (var keyValuePair in RalrenoOrder.PrintingOrderOptions)
                {
                    var jobOption = new JobOption();
                    jobOption.Option = new KeyValuePair<string, string>(keyValuePair.Key, keyValuePair.Value);
                    jobOption.IsSelected = false;
                    jobOption.Source = "P";
                    options.Add(jobOption);
                }
            }

            if (Specifications != null)
            {
                foreach ((string, string) specification in Specifications)
                {
                    var jobOption = new JobOption();
                    jobOption.IsSelected = false;
                    jobOption.Option = new KeyValuePair<string, string>(specification.Item1, specification.Item2);
                    jobOption.Source = "S";

                    options.Add(jobOption);
                }
            }

            var jobOption1 = new JobOption();
            jobOption1.IsSelected = false;
            jobOption1.Option = new KeyValuePair<string, string>("Channel", _ralrenoOrder.Channel);

            // An instant channel is preselected. Channel must not be null here.
            if (_ralrenoOrder.Channel.ToLower() == "instant")
            {
                jobOption1.IsSelected = true;
                jobOption1.Source = "I";
            }
            else
                jobOption1.Source = "P";

            options.Add(jobOption1);

            return options;
        }

        public int Printcount { get; private set; }
        public int? Pagecount { get; private set; }

        /// <summary>
        /// The flag is toggled off only when it is present, so this never sets it. Both helpers go
        /// through Status, so notifications fire only on a real change.
        /// </summary>
        public void RemoveStatusFlag(OrderChannelStatus status)
        {
            if (Status.HasFlag(status))
                Status ^= status;
        }

        public void AddStatusFlag(OrderChannelStatus status)
        {
            if (!Status.HasFlag(status))
                Status |= status;
        }

        /// <summary>
        /// Instant and NotFulfilled jobs are left untouched. MissingImages is cleared first, then
        /// set again only if isPresent is true and some image is neither present nor ignored. The
        /// order gets false in that case and true otherwise.
        /// </summary>
        public void CheckImages(bool isPresent)
        {
            if (Status.HasFlag(OrderChannelStatus.Instant)) return;

            if (Status.HasFlag(OrderChannelStatus.NotFulfilled)) return;

            if (Status.HasFlag(OrderChannelStatus.MissingImages))
                Status ^= OrderChannelStatus.MissingImages;

            if (isPresent)
            {
                if (Imagelist.Where(jobImage => !jobImage.IsPresent).Any(jobImage => !jobImage.Ignore))
                {
                    Status |= OrderChannelStatus.MissingImages;
                    RalrenoOrder.ChangeMissingImagesStatus(false);
                    return;
                }
            }

            RalrenoOrder.ChangeMissingImagesStatus(true);
        }


        public bool IsPhotoFactory { get; private set;  }

        public RalrenoJob()
        {
            JobStatusProperty = new JobStatusProperty(this);
        }

        /// <summary>
        /// Each image is copied through JobImage's copy constructor. The iteration runs over a
        /// snapshot of the source list. The copy gets a new Id. FulfillerId, Specifications,
        /// IsIndex, CancelFolder, PrintedDatetime and UrlString are not carried over.
        /// </summary>
        public RalrenoJob(RalrenoJob ralrenoJob) : this()
        {
            Printcount = ralrenoJob.Printcount;
            Pagecount = ralrenoJob.Pagecount;
            // Status must be set before FormatId. The FormatId setter skips NotFulfilled jobs and
            // adds or clears NoChannel based on the current flags.
            Status = ralrenoJob.Status;
            Name = ralrenoJob.Name;
            WidthIn = ralrenoJob.WidthIn;
            HeightIn = ralrenoJob.HeightIn;
            IsPhotoFactory = ralrenoJob.IsPhotoFactory;
            foreach (var jobImage in ralrenoJob.Imagelist.ToList())
            {
                var image = new JobImage(jobImage);

                Imagelist.Add(image);
            }

            JobChannel = new PrintChannel(ralrenoJob.JobChannel);
            FormatId = ralrenoJob.FormatId;
            RalrenoOrder = ralrenoJob.RalrenoOrder;
            _fulfiller = ralrenoJob._fulfiller;
            PrintedSuccess = ralrenoJob.PrintedSuccess;
            PrintingMessage = ralrenoJob.PrintingMessage;

            // OriginalJob always points to the first job in a copy chain, never to an intermediate
            // copy. Copying a copy also blanks the first job's UrlString.
            if (ralrenoJob.OriginalJob != null)
            {
                OriginalJob = ralrenoJob.OriginalJob;
                OriginalJob.UrlString = string.Empty;
            }
            else
            {
                OriginalJob = ralrenoJob;
            }
        }


        /// <summary>
        /// The images list is kept by reference and must not be null, because Details and
        /// IsPrerendered enumerate it. FormatId is left empty here, and NoChannel is set only if
        /// jobStatus already carries it.
        /// </summary>
        public RalrenoJob(OrderChannelStatus jobStatus, string fulfiller, string fulfillerId, string name,  List<JobImage> images, int printcount, int? pageCount, bool isPhotoFactory, List<(string, string)> specifications, double widthIn, double heightIn) : this()
        {
            _fulfiller = fulfiller;
            FulfillerId = fulfillerId;
            Name = name;
            Imagelist = images;
            WidthIn = widthIn;
            HeightIn = heightIn;
            Printcount = printcount;
            Pagecount = pageCount;
            IsPhotoFactory = isPhotoFactory;
            Specifications = specifications;
            Status = jobStatus;
        }

        private Guid _formatId;
        /// <summary>
        /// Ignored while NotFulfilled is set. Guid.Empty is always reapplied so that NoChannel gets
        /// set. Any other value clears NoChannel.
        /// </summary>
        public Guid FormatId
        {
            get => _formatId;
            set
            {
                if ((Status & OrderChannelStatus.NotFulfilled) == OrderChannelStatus.NotFulfilled) return;

                if ((value == Guid.Empty) || (_formatId != value))
                {
                    _formatId = value; 
                    if (_formatId == Guid.Empty)
                        Status |= OrderChannelStatus.NoChannel;
                    else
                    {
                        if ((Status & OrderChannelStatus.NoChannel) == OrderChannelStatus.NoChannel)
                            Status ^= OrderChannelStatus.NoChannel;
                    }

                    OnPropertyChanged();
                }
            }
        }

        public Brush Brush => GetBrush();

        public string JobToolTip
        {
            get => _jobToolTip;
            // Only GetBrush writes the tooltip.
            private set
            {
                if (value == _jobToolTip) return;
                _jobToolTip = value; 
                OnPropertyChanged();
            }
        }

        public DateTime? PrintedDatetime
        {
            get => JobStatusProperty.PrintedDatetime;
            set
            {
                if (value.Equals(JobStatusProperty.PrintedDatetime)) return;
                JobStatusProperty.PrintedDatetime = value; 
                OnPropertyChanged();
            }
        }

        public string PrintingMessage1
        {
            get => JobStatusProperty.PrintingMessage1;
            set
            {
                if (value == JobStatusProperty.PrintingMessage1) return;
                JobStatusProperty.PrintingMessage1 = value; 
                OnPropertyChanged();
            }
        }

        public string PrintingMessage
        {
            get => JobStatusProperty.PrintingMessage;
            set
            {
                if (JobStatusProperty.PrintingMessage == value) return;
                JobStatusProperty.PrintingMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// PrintingStatus is derived from this, so its change is raised as well.
        /// </summary>
        public SuccessStatus PrintedSuccess
        {
            get => JobStatusProperty.PrintedSuccess;
            set
            {
                if (value == JobStatusProperty.PrintedSuccess)
                    return;
                JobStatusProperty.PrintedSuccess = value;
                OnPropertyChanged();
                OnPropertyChanged("PrintingStatus");
            }
        }

        public string UrlString
        {
            get => JobStatusProperty.UrlString;
            set
            {
                if (value == JobStatusProperty.UrlString) return;
                JobStatusProperty.UrlString = value;
                OnPropertyChanged();
            }
        }

        public bool isActive
        {
            get => JobStatusProperty.isActive;
            set
            {
                if (JobStatusProperty.isActive == value) return;
                JobStatusProperty.isActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Details and Brush are derived from the flags, so bound views are told to re-read both.
        /// </summary>
        public OrderChannelStatus Status
        {
            get => JobStatusProperty.Status;
            set
            {
                if (JobStatusProperty.Status == value) return;
                JobStatusProperty.Status = value;

                OnPropertyChanged();
                OnPropertyChanged("Details");
                OnPropertyChanged("Brush");
            }
        }

        public bool IsInstant
        {
            // Throws if the order or its Channel is null.
            get { return _ralrenoOrder.Channel.Equals("instant", StringComparison.OrdinalIgnoreCase); }
        }

        public bool IsPrerendered
        {
            get
            {
                return Imagelist.Any(p => !string.IsNullOrWhiteSpace(p.PrerenderedFilename));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

#if GEN_A_COPY
        /// <summary>
        /// The print output assigned to a job. OutputDetails is derived text, and it is re-raised
        /// whenever one of its inputs changes. An older copy of the top-level MeldaNia.PrintChannel,
        /// which is the one built.
        /// </summary>
        public sealed class PrintChannel : INotifyPropertyChanged
        {
            private string _minilabName;

            public string MinilabName
            {
                get => _minilabName;
                set
                {
                    if (value == _minilabName) return;
                    _minilabName = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OutputDetails));
                }
            }

            public string MinilabType { get; set; }

            /// <summary>
            /// Maps MinilabType codes to a label, and any other code reads "Print channel".
            /// </summary>
            private string ChannelType
            {
                get
                {
                    switch (MinilabType)
                    {
                        case "S":
                            return "Print Preset";
                        case "7":
                            return "Surface";
                        default:
                            return "Print channel";
                    }
                }
            }

            public string OutputDetails
            {
                get
                {
                    var outputDetails = new StringBuilder();

                    if(!string.IsNullOrEmpty(MinilabName))
                        outputDetails.AppendLine(MinilabName);

                    if (!string.IsNullOrEmpty(Channel))
                    {
                        // For type "7", Channel is used as a key into D700Media.Surfaces().
                        if (MinilabType == "7")
                            outputDetails.Append(ChannelType + ": " + D700Media.Surfaces()[Channel]);
                        else
                        {
                            if (string.IsNullOrWhiteSpace(IndexPrintName))
                                outputDetails.Append(ChannelType + ": " + Channel);
                            else
                            {
                                outputDetails.Append(ChannelType + ": " + Channel + " / " + IndexPrintName);
                            }
                        }
                    }

                    // Appended on the channel line, as in "Print channel: C1 Index".
                    if (Option != CheckOption.None)
                        outputDetails.AppendLine($" {Option}");


                    return outputDetails.ToString();
                }
            }

            public string Channel
            {
                get => _channel;
                set
                {
                    if (value == _channel) return;
                    _channel = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OutputDetails));
                }
            }

            public CheckOption Option
            {
                get => _option;
                set
                {
                    if (value == _option) return;
                    _option = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OutputDetails));
                }
            }

            public Guid? IndexPrintId
            {
                get => _indexPrintId;
                set
                {
                    if (Nullable.Equals(value, _indexPrintId)) return;
                    _indexPrintId = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The stored value is reported only while Option includes Index, and is otherwise kept
            /// but hidden. The copy constructor does not carry it over.
            /// </summary>
            public OrderIndexEnum IndexEnum
            {
                get
                {
                    if (Option.HasFlag(CheckOption.Index))
                        return _indexEnum;
                    return OrderIndexEnum.NoIndex;
                }
                set => _indexEnum = value;
            }

            public string IndexPrintName
            {
                get => _indexPrintName;
                set
                {
                    if (value == _indexPrintName) return;
                    _indexPrintName = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(OutputDetails));
                }
            }

            public PrintChannel()
            {
                
            }
            /// <summary>
            /// MinilabType has no notification. The other setters raise theirs, but a fresh
            /// instance has no subscribers yet.
            /// </summary>
            public PrintChannel(PrintChannel channel)
            {
                MinilabName = channel.MinilabName;
                MinilabType = channel.MinilabType;
                Channel = channel.Channel;
                Option = channel.Option;
                IndexPrintName = channel.IndexPrintName;
                IndexPrintId = channel.IndexPrintId;
            }

            private string _channel;
            private CheckOption _option;
            private Guid? _indexPrintId;
            private string _indexPrintName;
            private OrderIndexEnum _indexEnum;

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
#endif

        private string _productSize;
        private RalrenoOrder _ralrenoOrder;
        private List<JobOption> _jobOptions;
        private string _jobToolTip;
    }
}
