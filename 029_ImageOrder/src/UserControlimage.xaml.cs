/*
 * A WPF user control that shows a preview of one job image, with quantity entry, print state and
 * color adjustment. The constructor binds to the PreviewData resource. SetUcImageData then runs
 * AddImage on the dispatcher, which loads the image through IViewImage, applies its adjust values
 * and fills PreviewData with the tooltip, crop, corrections and quantity. AdjustColor may arrive
 * before the image data; its values are then held in eventArgsStored and applied when AddImage
 * runs. Clicks raise imageClicked with the job name, throttled by a window shared across
 * instances, and the quantity box accepts only digits.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageOrder.Properties;
using ColorAdjustment;
using ColorConvert;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;

namespace ImageOrder
{
    public partial class UserControlimage
    {
        public delegate void ImageClicked(object sender, ClickEventArgs eventArgs);

        /// <summary>
        /// Raised by Button_Click with JobName, at most once per throttle window.
        /// </summary>
        public event ImageClicked imageClicked;
        /// <summary>
        /// Taken from the control's "PreviewData" resource; most members use it directly, so the
        /// resource must be present.
        /// </summary>
        public readonly PreviewData PreviewData;
        public readonly string FileName;
        public readonly string JobName;

        /// <summary>
        /// Image loaded by AddImage, kept unchanged and passed to each later ColorAdjust call
        /// alongside the working bitmap.
        /// </summary>
        private BitmapSource _originalImage = null;
        /// <summary>
        /// Bitmap shown in image1; built by AddImage and updated through a ref argument by
        /// AdjustColor.
        /// </summary>
        private WriteableBitmap _workingBitmap;
        private IViewImage _viewImage = new ColorConvert.ViewImage();
        private ImageData _ucImageData;

        private bool _allowAdjust;
        /// <summary>
        /// Static, so the 200 ms click throttle is shared by every instance: a click on any control
        /// blocks clicks on all others for that window.
        /// </summary>
        private static DateTime clickTime;
        /// <summary>
        /// Adjustments received before image data exists; AddImage applies them once the data
        /// arrives.
        /// </summary>
        private AdjustValuesEventArgs eventArgsStored;

        private string _fileNameShort;
        private object lockAdjust = new object();

        /// <summary>
        /// Only whether lowResMessage is empty is kept, as PreviewData.LowRes; the text itself is
        /// not stored.
        /// </summary>
        public UserControlimage(string name, string filename, bool isEnlarged, bool adjustEnabled, string lowResMessage)
        {
            InitializeComponent();

            JobName = name;
            FileName = filename;
            PreviewData = Resources["PreviewData"] as PreviewData;
            if (PreviewData != null)
            {
                PreviewData.IsEnlarged = isEnlarged;
                PreviewData.AdjustEnabled = adjustEnabled;
                PreviewData.LowRes = !string.IsNullOrEmpty(lowResMessage);
            }

            // When adjustEnabled is false the setter returns early because _allowAdjust starts
            // false; the PreviewData assignment above already covers that case.
            AllowAdjust = adjustEnabled;
        }

        public string FileNameShort
        {
            get
            {
                // Computed lazily from FileName and cached; a null or blank result is recomputed
                // on the next read.
                if (string.IsNullOrWhiteSpace(_fileNameShort))
                {
                    _fileNameShort = Path.GetFileName(FileName);
                }

                return _fileNameShort;
            }
        }

        /// <summary>
        /// Wait cursor stays until image1 loads; see image1_Loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) { PreviewData.ThisCursor = Cursors.Wait; }

        public bool AllowAdjust
        {
            get => _allowAdjust;
            set
            {
                // Skipping unchanged values avoids redundant PreviewData updates.
                if (_allowAdjust == value)
                {
                    return;
                }

                _allowAdjust = value;
                PreviewData.AdjustEnabled = _allowAdjust;
            }
        }

        public ImageData GetUcImageData() => _ucImageData;


        /// <summary>
        /// Runs AddImage and sets image1.Source on the UI thread at Background priority; the task
        /// completes when that work finishes. If AddImage fails early, image1 still receives
        /// whatever _workingBitmap held before.
        /// </summary>
        public async Task SetUcImageData(ImageData imageData, CancellationToken cancellationToken)
        {
            await Dispatcher.InvokeAsync(() =>
                {
                    AddImage(imageData, cancellationToken);
                    image1.Source = _workingBitmap;
                }
                ,System.Windows.Threading.DispatcherPriority.Background);
        }


        /// <summary>
        /// Any exception is swallowed and reported only as a false result.
        /// </summary>
        private bool AddImage(ImageData value, CancellationToken cancellationToken)
        {
            try
            {
                _ucImageData = value;
                if (_ucImageData.Transformations != null)
                {
                    PreviewData.Transformation = _ucImageData.Transformations.ToString();
                }
                PreviewData.Crop = _ucImageData.Crop;
                PreviewData.Tooltip = GetTooltip(_ucImageData);

                if (!string.IsNullOrWhiteSpace(_ucImageData.FileNameFull))
                {
                    // The image kind returned through imageEnum is discarded.
                    _originalImage = _viewImage.GetViewImage(_ucImageData.FileNameFull, 200, cancellationToken, out ImageEnum imageEnum);
                    // Stored adjustments from an early AdjustColor call take precedence over those
                    // passed in with the data; the ImageData setter copies them into its own
                    // instance.
                    if (eventArgsStored != null)
                    {
                        _ucImageData.AdjustValues = eventArgsStored;
                    }
                    // Builds the displayed bitmap from the original and the current adjust values;
                    // the out result is unused.
                    _workingBitmap = ColorAdjust.Adjust(_originalImage, _ucImageData.AdjustValues, false, out _);

                    if (_ucImageData.AdjustValues != null)
                    {
                        PreviewData.Corrections = _ucImageData.AdjustValues.ToString();
                    }
                    // Quantity reaches PreviewData only when a full file name is present.
                    PreviewData.Quantity = _ucImageData.Quantity;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Photo-factory images show only the short name; the others list name, size and quantity,
        /// then optional transformations, "Cropped" and adjustments, each on a new line. Example:
        /// a.jpg, 4x6, quantity 2, cropped gives the lines "a.jpg", "4x6", "Quantity=2 ",
        /// "Cropped".
        /// </summary>
        private string GetTooltip(ImageData jobImage)
        {
            string rv;
            if (jobImage.IsPhotoFactory)
            {
                rv = jobImage.FilenameShort;
            }
            else
            {
                string crop = string.Empty;
                string adjust = string.Empty;
                string transform = string.Empty;

                if (jobImage.Crop)
                {
                    crop = Environment.NewLine + "Cropped";
                }

                if (jobImage.Transformations != null && !string.IsNullOrEmpty(jobImage.Transformations))
                {
                    transform = Environment.NewLine + jobImage.Transformations.ToString();
                }

                // Adjustments are listed only when IsSet reports values.
                if (jobImage.AdjustValues != null && jobImage.AdjustValues.IsSet)
                {
                    adjust = Environment.NewLine + jobImage.AdjustValues;
                }

                rv = $"{jobImage.FilenameShort}{Environment.NewLine}{jobImage.WidthIn}x{jobImage.HeightIn}{Environment.NewLine}Quantity={jobImage.Quantity} {transform}{crop}{adjust}";
            }

            return rv;
        }

        public bool Print
        {
            get => PreviewData.IsChecked;
            // Ignored while PreviewData.IsEnabled is false, so disabled items keep their checked
            // state.
            set
            {
                if (PreviewData.IsEnabled)
                {
                    PreviewData.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Reflects PreviewData.Quantity, which AddImage sets from the image data.
        /// </summary>
        public int Quantity => PreviewData.Quantity;

        public bool ProfileError { get => PreviewData.ProfileError; set => PreviewData.ProfileError = value; }

        public class ClickEventArgs : EventArgs
        {
            public string Name;
        }

        /// <summary>
        /// Rejects any typed text containing a non-digit, so only 0-9 can be entered.
        /// </summary>
        private void textBoxQty_PreviewTextInput(object sender, TextCompositionEventArgs e) { e.Handled = !IsTextAllowed(e.Text); }

        /// <summary>
        /// True when the text holds no non-digit character; an empty string counts as allowed.
        /// </summary>
        private static bool IsTextAllowed(string text) { return !new Regex("[^0-9]+").IsMatch(text); }

        /// <summary>
        /// Pastes are cancelled unless the data is a string made only of digits.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!IsTextAllowed((string)e.DataObject.GetData(typeof(string))))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// On load failure, adjustment is disabled and the cursor shows No.
        /// </summary>
        private void image1_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            PreviewData.AdjustEnabled = false;
            PreviewData.ThisCursor = Cursors.No;
        }

        /// <summary>
        /// Per-image settings passed in through SetUcImageData and read by AddImage, GetTooltip and
        /// AdjustColor.
        /// </summary>
        public class ImageData
        {
            public string FilenameShort => Path.GetFileName(FileNameFull);
            public string FileNameFull;
            public bool IsPhotoFactory;
            public bool Crop;
            public int Quantity;
            public string Transformations;
            public AdjustValuesEventArgs AdjustValues
            {
                get => _adjustValues;
                // Null assignments are ignored; other values are copied into _adjustValues, so the
                // getter always returns the same owned object.
                set
                {
                    if (value == null)
                    {
                        return;
                    }

                    _adjustValues.SetValues(value);
                }
            }

            public PixelFormat PixelFormat;
            public readonly double WidthIn;
            public readonly double HeightIn;
            private readonly AdjustValuesEventArgs _adjustValues = new AdjustValuesEventArgs(3);


            public ImageData(string filenameFull, int qty, bool crop, string transformations, double wid, double ht, AdjustValuesEventArgs adjustValues)
            {
                FileNameFull = filenameFull;
                Quantity = qty;
                Crop = crop;
                Transformations = transformations;
                WidthIn = wid;
                HeightIn = ht;
                // Goes through the setter, so a null adjustValues leaves _adjustValues as
                // constructed.
                AdjustValues = adjustValues;
            }
        }


        /// <summary>
        /// Marks the event handled, drops clicks inside the throttle window, then raises
        /// imageClicked and opens a new 200 ms window. Example: a click at t=0 sets the window end
        /// to t=200 ms, so a second click at t=150 ms is ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (DateTime.Now < clickTime)
            {
                return;
            }

            imageClicked?.Invoke(this, new ClickEventArgs { Name = JobName });
            clickTime = DateTime.Now.AddMilliseconds(200);
        }


        /// <summary>
        /// Before image data exists the values are only stored for AddImage; afterwards they are
        /// copied into the image data and applied to _workingBitmap. The corrections text is
        /// updated in either case.
        /// </summary>
        public void AdjustColor(AdjustValuesEventArgs eventArgs)
        {
            if (_ucImageData != null)
            {
                _ucImageData.AdjustValues = eventArgs;
                ColorAdjust.Adjust(ref _workingBitmap, _originalImage, eventArgs);
            }
            else
            {
                lock (lockAdjust)
                {
                    eventArgsStored = eventArgs;
                }
            }

            PreviewData.Corrections = eventArgs.ToString();
        }

        /// <summary>
        /// Restores the Arrow cursor once the image element loads, ending the Wait cursor set in
        /// UserControl_Loaded.
        /// </summary>
        private void image1_Loaded(object sender, RoutedEventArgs e) { PreviewData.ThisCursor = Cursors.Arrow; }
    }
}
