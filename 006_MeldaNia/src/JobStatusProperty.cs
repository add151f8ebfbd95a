/*
 * Wraps one job in a WPF-bindable view model: the job supplied at construction feeds the Details
 * text, while Status, PrintedSuccess and the other settable values drive the brushes and messages
 * a view shows. Each setter returns early when the value is unchanged and otherwise raises
 * PropertyChanged through OnPropertyChanged, so bindings refresh only on real changes. Status is
 * the hub: changing it drops the cached Details text and announces Details and Brush as well.
 * Reading Brush also sets JobToolTip, so the tooltip only follows Status once something reads
 * Brush.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Media;
using OMPrintInterfaces;

namespace MeldaNia;

public sealed class JobStatusProperty : INotifyPropertyChanged
{
    private string _printingMessage = string.Empty;
    /// <summary>
    /// Job whose fulfiller, counts, size and flags Details reads whenever it builds its text; only
    /// the constructor assigns it.
    /// </summary>
    private RalrenoJob _ralrenoJob;
    /// <summary>
    /// Cached Details text; null or empty means it must be rebuilt, and the Status setter clears
    /// it.
    /// </summary>
    private string _details;
    private DateTime? _printedDatetime;
    private string _printingMessage1;
    private string _jobToolTip;
    private OrderChannelStatus _status;
    private SuccessStatus _printedSuccess;
    private string _urlString;
    private bool _isActive;

    public JobStatusProperty(RalrenoJob ralrenoJob) => _ralrenoJob = ralrenoJob;

    public string PrintingMessage
    {
        get => _printingMessage;
        set
        {
            if (_printingMessage == value) return;
            _printingMessage = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Built lazily and cached only when the full path runs; the NotFulfilled and NotRendered early
    /// returns leave the cache empty, so those texts are rebuilt on every read. Masks are tested as
    /// (Status &amp; X) == X, which needs every bit of X to be set.
    /// </summary>
    public string Details
    {
        get
        {
            if (!string.IsNullOrEmpty(_details)) return _details;
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(_ralrenoJob.Fulfiller)) sb.AppendLine("Fulfilled by " + _ralrenoJob.Fulfiller);

            // Checked after the fulfiller line, so a not-fulfilled job shows at most the fulfiller
            // and this message.
            if ((Status & OrderChannelStatus.NotFulfilled) == OrderChannelStatus.NotFulfilled)
            {
                sb.AppendLine("This format is not fulfilled at this lab.");
                return sb.ToString();
            }

            // Photo factory jobs report pages and quantity and stop early on NotRendered; other
            // jobs report image and print counts and never take that exit. Example: Pagecount 20
            // and Printcount 2 give "Pages: 20 Quantity: 2".
            if (_ralrenoJob.IsPhotoFactory)
            {
                sb.AppendLine($"Pages: {_ralrenoJob.Pagecount} Quantity: {_ralrenoJob.Printcount}");
                if ((Status & OrderChannelStatus.NotRendered) == OrderChannelStatus.NotRendered)
                {
                    sb.AppendLine("Not rendered");
                    return sb.ToString();
                }
            }
            else sb.AppendLine($"Images: {_ralrenoJob.ImageCount}, Prints: {_ralrenoJob.Printcount}");

            if (_ralrenoJob.IsPrerendered) sb.AppendLine("Prerendered");
            // The size gets an inch mark appended, so a ProductSize of 8x10 shows as 8x10".
            if (!string.IsNullOrWhiteSpace(_ralrenoJob.ProductSize)) sb.AppendLine(_ralrenoJob.ProductSize + "\"");
            if ((Status & OrderChannelStatus.MissingImages) == OrderChannelStatus.MissingImages)
                sb.AppendLine("Images are missing!");
            if (Status.HasFlag(OrderChannelStatus.IgnoredImages)) sb.AppendLine("Images are missing");
            _details = sb.ToString();
            return _details;
        }
    }

    public DateTime? PrintedDatetime
    {
        get => _printedDatetime;
        set
        {
            if (Nullable.Equals(value, _printedDatetime)) return;
            _printedDatetime = value;
            OnPropertyChanged();
        }
    }

    public string PrintingMessage1
    {
        get => _printingMessage1;
        set
        {
            if (value == _printingMessage1) return;
            _printingMessage1 = value;
            OnPropertyChanged();
        }
    }

    public string JobToolTip
    {
        get => _jobToolTip;
        // Private setter: only GetBrush assigns the tooltip, as a side effect of working out the
        // brush.
        private set
        {
            if (value == _jobToolTip) return;
            _jobToolTip = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Details and Brush are both derived from Status, so their bindings are told too; a view that
    /// re-reads Brush thereby also refreshes JobToolTip.
    /// </summary>
    public OrderChannelStatus Status
    {
        get => _status;
        set
        {
            if (_status == value) return;
            _status = value;
            // The cached Details text was built from the old flags.
            _details = null;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Details));
            OnPropertyChanged(nameof(Brush));
        }
    }

    public Brush Brush => GetBrush();

    /// <summary>
    /// The first matching flag wins, in this order: Instant, Printing, NotRendered, NotFulfilled,
    /// MissingImages, NoChannel, then black. Example: a status with both NotRendered and NoChannel
    /// gives Goldenrod and the tooltip "Not rendered", never the "Select an output" prompt.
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

        // Reached only when none of the flags tested above is set.
        JobToolTip = "Right - click to remove output assignment";
        return Brushes.Black;
    }

    public SuccessStatus PrintedSuccess
    {
        get => _printedSuccess;
        set
        {
            if (value == _printedSuccess) return;
            _printedSuccess = value;
            OnPropertyChanged();
            // PrintingStatus is derived from PrintedSuccess, so its binding is notified as well.
            OnPropertyChanged(nameof(PrintingStatus));
        }
    }

    /// <summary>
    /// Failed, Cancelled and Missing map to red, Partial to goldenrod and Pending to blue; any
    /// other value falls through to green.
    /// </summary>
    public Brush PrintingStatus =>
        PrintedSuccess switch
        {
            SuccessStatus.Failed or SuccessStatus.Cancelled or SuccessStatus.Missing => Brushes.Red,
            SuccessStatus.Partial => Brushes.Goldenrod,
            SuccessStatus.Pending => Brushes.Blue,
            _ => Brushes.Green
        };


    public string UrlString
    {
        get => _urlString;
        set
        {
            if (value == _urlString) return;
            _urlString = value;
            OnPropertyChanged();
        }
    }

    public bool isActive
    {
        get => _isActive;
        set
        {
            if (_isActive == value) return;
            _isActive = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
