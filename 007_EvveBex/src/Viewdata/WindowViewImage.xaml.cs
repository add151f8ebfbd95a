/*
 * A WPF window that previews the images of one job, or of every job in an order, with one tab per
 * job. It lets the user choose which images to print, opens an adjust popup to set colour
 * corrections per file, and writes those corrections into the image files. The constructors copy
 * jobs into the ViewImageData resource. Window_Loaded reads saved adjustments from
 * metadata/OMAttributes.xml under the order path, fills one tab per job, then hooks the click and
 * check handlers. Popup corrections update the image controls and the shared Adjusts list;
 * applying them rewrites the files on a background task, and closing saves the list back to the
 * XML. ViewImageData.userControlimages holds the image controls of all tabs together.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ColorAdjustment;
using ColorConvert;
using MeldaNia;
using ImageAdjust;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;
using ImageOrder;
using Notify;
using OMInterfaces;
using OMInterfaces.WindowPlacement;
using OutputData.OutputSelect;

namespace EvveBex.Viewdata
{
    public partial class WindowViewImage : Window
    {
        /// <summary>
        /// View model taken from the window's XAML resources; it carries the selected jobs, every
        /// image control, the adjustment list and the enable flags the buttons bind to.
        /// </summary>
        public readonly ViewImageData ViewImageData;
        /// <summary>
        /// Step value copied onto the Increment of every adjustment read from the XML in
        /// Window_Loaded.
        /// </summary>
        private readonly byte _correction;
        /// <summary>
        /// Maps each tab to the job it shows, so a tab change can make that job the selected one.
        /// </summary>
        private readonly Dictionary<TabItem, RalrenoJob> jobItems = new Dictionary<TabItem, RalrenoJob>();
        
        /// <summary>
        /// Remembers the "check all" state per job so it can be restored when that job's tab is
        /// selected again; AddTab starts each job at true.
        /// </summary>
        private readonly Dictionary<RalrenoJob, bool> jobChecked = new Dictionary<RalrenoJob, bool>();
        /// <summary>
        /// Cancelled in Window_Closing so the image loading loops in AddJobs stop at their next
        /// check; disposed at the end of Window_Closing.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Null when the window was opened for a single job; Window_Loaded uses this to choose
        /// between the single-job and whole-order paths.
        /// </summary>
        private RalrenoOrder _ralrenoOrder;
        /// <summary>
        /// Minimum resolution handed to StaticLists.IsLowRes when deciding whether an image gets a
        /// low-resolution message.
        /// </summary>
        private int _minRes;

        /// <summary>
        /// Most recently opened adjust popup; each image click replaces it with a new one.
        /// </summary>
        private AdjustPopUp adjustPopUp;
        /// <summary>
        /// Files offered by the current popup, in the order built by im_imageClicked.
        /// </summary>
        private List<AdjustPopUp.PopupFile> popupFiles;

        /// <summary>
        /// Single-job constructor: the order string is used only as the window title, and a new
        /// RalrenoJob built from the given one becomes both the only entry in SelectedJobs and the
        /// selected job.
        /// </summary>
        public WindowViewImage(RalrenoJob ralrenoJob, string order, string orderPath,  bool isRegistered, bool uniqueJob, int minRes, byte correction)
        {
            InitializeComponent();
            _correction = correction;
            // The "as" cast gives null if the resource is missing or of another type, so the setup
            // below is skipped in that case.
            ViewImageData = Resources["ViewImageData"] as ViewImageData;
            if (ViewImageData != null)
            {
                ViewImageData.IsRegistered = isRegistered;
                ViewImageData.SelectedJobs.Add(new RalrenoJob(ralrenoJob));
                ViewImageData.SelectedRalrenoJob = ViewImageData.SelectedJobs[0];
                ViewImageData.OrderPath = orderPath;
                ViewImageData.UniqueJob = uniqueJob; 
                // Lets the view model close this window through ViewImageData_CloseEvent.
                ViewImageData.CloseEvent += ViewImageData_CloseEvent;
            }

            _ralrenoOrder = null;
            _minRes = minRes;

            Title = order;
        }

        /// <summary>
        /// Closes the window whatever value isClose carries.
        /// </summary>
        private void ViewImageData_CloseEvent(object sender, bool isClose)
        {
            Close();
        }


        /// <summary>
        /// Whole-order constructor: one new RalrenoJob is built per job in the order; the selected
        /// job is left unset here and AddJobs sets it as each job finishes loading.
        /// </summary>
        public WindowViewImage(RalrenoOrder ralrenoOrder,  bool isRegistered, bool uniqueJob, int minRes, byte correction)
        {
            InitializeComponent();
            _correction = correction;
            ViewImageData = Resources["ViewImageData"] as ViewImageData;
            _ralrenoOrder = ralrenoOrder;

            if (ViewImageData != null)
            {
                ViewImageData.IsRegistered = isRegistered;
                ViewImageData.OrderPath = ralrenoOrder.Path;

                foreach (var j in ralrenoOrder.JobsinOrder)
                {
                    ViewImageData.SelectedJobs.Add(new RalrenoJob(j));
                }
                 
                ViewImageData.UniqueJob = uniqueJob;
                ViewImageData.CloseEvent += ViewImageData_CloseEvent;
            }
          
            Title = ralrenoOrder.OrderNumber;
            _minRes = minRes;
        }


        /// <summary>
        /// Restores the window position saved by buttonClose_Click; any failure, such as a
        /// malformed stored string, is swallowed so the window still opens at its default place.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            try
            {
                var placement = Properties.Settings.Default.PreviewWindowPlacement;
                if (!string.IsNullOrEmpty(placement))
                {
                    WindowPlacement.SetPlacement(this, placement);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Loads saved adjustments, then builds tabs and image controls. In the single-job path the
        /// job's own IsPhotoFactory flag picks the image source; in the order path jobs whose
        /// status has the Hold flag get no tab, and every other job is loaded from its image list.
        /// Jobs load one after another because each AddJobs call is awaited.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewImageData.Adjusts = XmlData.ReadAdjusts(Path.Combine(ViewImageData.OrderPath, "metadata", "OMAttributes.xml"));
            foreach (var adjustData in ViewImageData.Adjusts)
            {
                adjustData.AdjustValues.Increment = _correction;
            }
            
            if (_ralrenoOrder == null)
            {
                var wrapPanelImages = AddTab(ViewImageData.SelectedRalrenoJob);
                await AddJobs(ViewImageData.SelectedRalrenoJob, ViewImageData.SelectedRalrenoJob.IsPhotoFactory, wrapPanelImages);
            }
            else
            {
                foreach (var ralrenoJob in ViewImageData.SelectedJobs)
                {
                    if (!ralrenoJob.JobStatusProperty.Status.HasFlag(OrderChannelStatus.Hold))
                    {
                        var wrapPanelImages = AddTab(ralrenoJob);
                        await AddJobs(ralrenoJob, false, wrapPanelImages);
                    }
                }
            }

         

            // Click and check handlers are attached only here, after every control exists;
            // AllowImageClick walks the list as it is at this moment.
            AllowImageClick(true);
            // The check-all handlers are attached last, so the box changing state while tabs are
            // built does not rewrite Print on any image.
            CheckBoxAll.Checked += CheckBoxAll_Checked;
            CheckBoxAll.Unchecked += CheckBoxAll_Unchecked;
        }

        /// <summary>
        /// Attaches or detaches the click and selection handlers on every image control currently
        /// in the list.
        /// </summary>
        private void AllowImageClick(bool allow)
        {
            if (allow)
            {
                foreach (var im in ViewImageData.userControlimages)
                {
                    im.imageClicked += im_imageClicked;
                    im.PreviewData.imageSelected += PreviewData_imageSelected;
                }
            }
            else
            {
                foreach (var im in ViewImageData.userControlimages)
                {
                    im.imageClicked -= im_imageClicked;
                    im.PreviewData.imageSelected -= PreviewData_imageSelected;
                }
            }
        }

        /// <summary>
        /// Runs when any image's check state changes and brings the check-all box into line with
        /// it.
        /// </summary>
        private void PreviewData_imageSelected(object sender, SelectedEventArgs eventArgs)
        {
            var checkAll = GetCheckAll();
            if (checkAll)
            {
                // Setting true fires CheckBoxAll_Checked, which sets Print on the selected job's
                // images; every image is already checked at this point.
                CheckBoxAll.IsChecked = true;
            }
            else
            {
                // Handlers are detached while the box is cleared, so unchecking it does not also
                // uncheck every image of the job.
                CheckBoxAll.Checked -= CheckBoxAll_Checked;
                CheckBoxAll.Unchecked -= CheckBoxAll_Unchecked;
                CheckBoxAll.IsChecked = false;
                CheckBoxAll.Checked += CheckBoxAll_Checked;
                CheckBoxAll.Unchecked += CheckBoxAll_Unchecked;
            }
            if(jobChecked.ContainsKey(ViewImageData.SelectedRalrenoJob))
                jobChecked[ViewImageData.SelectedRalrenoJob] = checkAll;
        }

        /// <summary>
        /// True only when every control on every tab is checked; an empty list also gives true,
        /// because All returns true for no elements. The view model's print-enabled state is
        /// refreshed on each call.
        /// </summary>
        private bool GetCheckAll()
        {
            var isCheck = ViewImageData.userControlimages.All(p => p.PreviewData.IsChecked);
            ViewImageData.CheckPrintEnabled();
         
            return isCheck;
        }

       
        /// <summary>
        /// Fills one tab. A photo-factory job takes every JPEG from the order's transformed_photos
        /// folder, or else its originals folder. Any other job takes its image list: a missing file
        /// is reported and skipped, and a low-resolution message is worked out. Each control is
        /// added to the panel before its image data loads, and the token is checked before each
        /// image.
        /// </summary>
        private async Task AddJobs(RalrenoJob ralrenoJob, bool isPhotoFactory, WrapPanel wrapPanelImages)
        {
           
            if (isPhotoFactory)
            {
                //get images in the order's transformed photos or Originals folder
                var images = GetTransformedPhotos(ralrenoJob.RalrenoOrder.Path, out var folder);
                ViewImageData.IsOriginalFiles = true;
                // GetTransformedPhotos returns null when the order folder or both subfolders are
                // missing, and an empty list when the folder has no JPEG files.
                if (images != null && images.Any())
                {
                    foreach (var imag in images)
                    {
                        if(cancellationTokenSource.IsCancellationRequested)
                            return;
                        // These controls are named "Originals" instead of the job name and get no
                        // adjustment values.
                        var im = await GetImageControl("Originals", imag, null, "", cancellationTokenSource.Token);
                        wrapPanelImages.Children.Add(im);
                        ViewImageData.userControlimages.Add(im); ;
                    }

                    ViewImageData.CheckEnabled = true;
                }
                else
                {
                    MessageBox.Show($"There are no images found for this order", "No images",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                ViewImageData.IsOriginalFiles = false;
                var imageDict = new Dictionary<UserControlimage, JobImage>();
                foreach (var imag in ralrenoJob.Imagelist)
                {
                    if (cancellationTokenSource.IsCancellationRequested)
                        return;
                    // Controls are made only for files that exist on disk; the rest are reported
                    // one message box at a time.
                    if (!File.Exists(imag.ImageFilename))
                    {
                        MessageBox.Show($"Missing image {imag.ImageFilename}",
                            "Missing image", MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                        continue;
                    }

                    string lowRes;
                    // In the order path this branch also runs for photo-factory jobs, because
                    // Window_Loaded passes false; those images get no low-resolution message.
                    if (ralrenoJob.IsPhotoFactory)
                    {
                        lowRes = string.Empty;
                    }
                    else
                    {
                        StaticLists.IsLowRes(ralrenoJob.HeightIn, ralrenoJob.WidthIn, imag.PixelHeight,
                            imag.PixelWidth, _minRes, out lowRes);
                    }

                    var im = GetImageControl(ralrenoJob.Name, imag, lowRes);
                    imageDict.Add(im, imag);
                    wrapPanelImages.Children.Add(im);
                    ViewImageData.userControlimages.Add(im);
                    // Adjustments are matched on the file name alone, without its folder. When
                    // none is saved, a default built from the CorrIncrement setting is used
                    // instead of _correction.
                    var adjust = ViewImageData.Adjusts.Where(p => p.filename == Path.GetFileName(imag.ImageFilename))
                        .Select(p => p.AdjustValues).FirstOrDefault();
                    if (adjust == null)
                        adjust = new AdjustValuesEventArgs(Properties.Settings.Default.CorrIncrement);
                    if (cancellationTokenSource.IsCancellationRequested)
                        return;
                    await AddImage(im, imag, ralrenoJob.WidthIn, ralrenoJob.HeightIn, adjust, cancellationTokenSource.Token);
                }

                ViewImageData.CheckEnabled = true;
            }
            
            // Reached only when the loop was not cancelled; the last job loaded becomes the
            // selected one.
            ViewImageData.SelectedRalrenoJob = ralrenoJob;
        }
        /// <summary>
        /// Makes a control for a list image. A blank file name gives a disabled, non-printing
        /// control with a "missing" tooltip. Otherwise it is marked for print unless the image is
        /// flagged Ignore, in which case Print keeps the control's own default. The tooltip is the
        /// short name followed by the transformation text.
        /// </summary>
        private static UserControlimage GetImageControl(string jobName, JobImage imag, string lowResMessage)
        {
            var im = new UserControlimage(jobName, imag.ImageFilename, false, true,  lowResMessage);
            if (string.IsNullOrWhiteSpace(imag.ImageFilename))
            {
                im.Print = false;
                im.IsEnabled = false;
                im.ToolTip = $"{imag.Filenameshort} missing";
            }
            else
            {
                if(!imag.Ignore)
                    im.Print = true;
                im.ToolTip = $"{imag.Filenameshort}{imag.Transformations}";
            }

            im.Margin = new Thickness(5);


            return im;
        }
        /// <summary>
        /// Packs the image's quantity, crop, transformations, the job's size in inches and its
        /// adjustment values into ImageData, then waits for the control to load them.
        /// </summary>
        private static async Task AddImage(UserControlimage im, JobImage imag, double WidthIn, double HeightIn, AdjustValuesEventArgs adjust, CancellationToken cancellationToken)
        {
            var imageData = new UserControlimage.ImageData(imag.ImageFilename, imag.Quantity, imag.Crop,
                imag.Transformations, WidthIn, HeightIn, adjust);
            await im.SetUcImageData(imageData, cancellationToken);
        }
        /// <summary>
        /// Control for a photo-factory file: quantity 0, no crop, no transformations and a size of
        /// 0 by 0. Unlike the other overload, the image data is loaded before the blank-name check.
        /// Print is left at the control's default when the name is present.
        /// </summary>
        private static async Task<UserControlimage> GetImageControl(string jobName, string imagFilenamefull, AdjustValuesEventArgs adjust, string lowResMessage, CancellationToken cancellationToken)
        {
            var im = new UserControlimage(jobName, imagFilenamefull,  false, true, lowResMessage);
            var imageData = new UserControlimage.ImageData(imagFilenamefull, 0, false, "", 0, 0, adjust) { IsPhotoFactory = true };
            await im.SetUcImageData(imageData, cancellationToken);
            if (string.IsNullOrWhiteSpace(imagFilenamefull) )
            {
                im.Print = false;
                im.IsEnabled = false;
                im.ToolTip = $"{Path.GetFileName(imagFilenamefull)} missing";
            }
            else
            {
                im.ToolTip = imagFilenamefull;
            }


            im.Margin = new Thickness(5);

            return im;
        }
        /// <summary>
        /// Opens a fresh adjust popup with adjusting turned off on every control. The list holds
        /// first every control of the clicked job, then each control from other jobs whose file
        /// name is not yet listed, numbered in that order. Example: job A has a.jpg and b.jpg, job
        /// B has b.jpg and c.jpg; a click in A gives a=0, b=1, c=2.
        /// </summary>
        private void im_imageClicked(object sender, UserControlimage.ClickEventArgs eventArgs)
        {
            AllowAdjust(false);
            var imageSelected = sender as UserControlimage;
            popupFiles = new List<AdjustPopUp.PopupFile>();
            var ind = 0;
            foreach (var im in ViewImageData.userControlimages)
            {
                if (im.JobName == eventArgs.Name)
                {
                    popupFiles.Add(new AdjustPopUp.PopupFile() {Filename = im.FileName, Format = im.JobName, Index = ind});
                    ind++;
                }
            }

            foreach (var im in ViewImageData.userControlimages)
            {
                var file = Path.GetFileName(im.FileName);
                if (!popupFiles.Where(VAR => Path.GetFileName(VAR.Filename) == file).Any())
                {
                    popupFiles.Add(new AdjustPopUp.PopupFile() {Filename = im.FileName, Format = im.JobName, Index = ind});
                    ind++;
                }
            }

            IViewImage vi = new ViewImage();
            adjustPopUp = new AdjustPopUp(popupFiles, vi, Properties.Settings.Default.CorrIncrement);

            adjustPopUp.nextClicked += adjustPopUp_nextClicked;
            adjustPopUp.adjustColor += adjustPopUp_adjustColor;
            adjustPopUp.adjustClosed += adjustPopUp_adjustClosed;

            // The popup is shown before the image loads into it and activated after, so it ends up
            // in front of this window.
            adjustPopUp.Show();
            if (imageSelected != null) LoadImage(imageSelected);
            adjustPopUp.Activate();
            
          
        }

        /// <summary>
        /// Sends the control's file, its current adjustment values and its transformation text to
        /// the popup, with a wait cursor during the call. A null control only toggles the cursor.
        /// </summary>
        private void LoadImage(UserControlimage userControlimage)
        {
            Cursor = Cursors.Wait;
            if (userControlimage != null)
                adjustPopUp.LoadImage(userControlimage.FileName,
                    userControlimage.GetUcImageData().AdjustValues,
                    userControlimage.GetUcImageData().Transformations, Properties.Settings.Default.CorrIncrement);
            Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// Finds the first control whose full path equals the given name; with no match, null goes
        /// on and the popup is left as it is.
        /// </summary>
        private void LoadImage(string fileName)
        {
            var userControlimage =
                ViewImageData.userControlimages.Where(p => p.FileName == fileName).FirstOrDefault();
          LoadImage(userControlimage);
        }

        /// <summary>
        /// The popup asks for another file when the user steps through its list.
        /// </summary>
        private void adjustPopUp_nextClicked(object sender, AdjustPopUp.NextClickedEventArgs nextClickedEventArgs)
        {
            LoadImage(nextClickedEventArgs.PopupFile);
        }

        /// <summary>
        /// Detaches from the closed popup so it no longer drives this window, then lets the image
        /// controls adjust again.
        /// </summary>
        private void adjustPopUp_adjustClosed(object sender)
        {
            adjustPopUp.nextClicked -= adjustPopUp_nextClicked;
            adjustPopUp.adjustColor -= adjustPopUp_adjustColor;
            adjustPopUp.adjustClosed -= adjustPopUp_adjustClosed;
            AllowAdjust(true);
        }

        private void AllowAdjust(bool allow)
        {
            foreach (var userControlimage in ViewImageData.userControlimages)
            {
                userControlimage.AllowAdjust = allow;
            }
        }

        /// <summary>
        /// The path is reduced to its file name because controls and saved adjustments are matched
        /// by that alone.
        /// </summary>
        private void adjustPopUp_adjustColor(object sender, AdjustPopUp.AdjustPopupEventArgs eventArgs)
        {
            var adjustValuesEventArgs = eventArgs.AdjustArgs;
            var filename = Path.GetFileName(eventArgs.Filename);
            im_adjusted(filename, adjustValuesEventArgs);
        }
        
        /// <summary>
        /// With Hold set, the values go to every control and an entry is stored under each
        /// control's short name; otherwise they go to every control with that file name, on any
        /// tab, and are stored once. CheckAdjusts then refreshes the view model's adjustment state.
        /// </summary>
        private void im_adjusted(string filename, AdjustValuesEventArgs adjustValuesEventArgs)
        {
            Cursor = Cursors.Wait;
            if (adjustValuesEventArgs.Hold)
            {
                foreach (var im in ViewImageData.userControlimages)
                {
                    im.AdjustColor(adjustValuesEventArgs);
                    AddUpdateAdjust(im.FileNameShort, adjustValuesEventArgs);
                }
            }
            else
            {
                foreach (var im in ViewImageData.userControlimages.Where(p => p.FileNameShort == filename))
                {
                    im.AdjustColor(adjustValuesEventArgs);
                }
                AddUpdateAdjust(filename, adjustValuesEventArgs);
            }

            Cursor = Cursors.Arrow;
            ViewImageData.CheckAdjusts();
        }
        /// <summary>
        /// Keeps at most one entry per file name, as this method adds one: an existing entry has
        /// its values replaced, otherwise a new entry is added.
        /// </summary>
        private void AddUpdateAdjust(string filename, AdjustValuesEventArgs adjustValuesEventArgs)
        {
            var adj = ViewImageData.Adjusts.Where(p => p.filename == filename).FirstOrDefault();
            if (adj != null)
            {
                adj.AdjustValues = adjustValuesEventArgs;
            }
            else
                ViewImageData.Adjusts.Add(new XmlData.AdjustData() {AdjustValues = adjustValuesEventArgs, filename = filename});
        }
        #region Tab control

        /// <summary>
        /// Builds a tab as ScrollViewer, then Border, then WrapPanel, and returns the panel for
        /// AddJobs to fill. The new tab is selected and the job is registered in both dictionaries
        /// with check-all on. Dictionary.Add throws if the same tab or job is registered twice.
        /// </summary>
        private WrapPanel AddTab(RalrenoJob ralrenoJob)
        {
            var wrapPanelImages = new WrapPanel();

            
            var border = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.LightGray,
                Background = Brushes.White,
                Padding = new Thickness(4)
            };
            var scrollViewer = new ScrollViewer();


            var tabItem = new TabItem {Header = ralrenoJob.Name};
            border.Child = wrapPanelImages;
            scrollViewer.Content = border;
            tabItem.Content = scrollViewer;
            tabControlJobs.Items.Add(tabItem);
            tabItem.IsSelected = true;
            jobItems.Add(tabItem, ralrenoJob);
            jobChecked.Add(ralrenoJob, true);
            // The selection handler is subscribed again on every call to AddTab.
            tabControlJobs.SelectionChanged += tabControlJobs_SelectionChanged;
            return wrapPanelImages;
        }

        #endregion

        #region Print

        /// <summary>
        /// Writes the whole adjustment list to the same XML file Window_Loaded reads it from.
        /// </summary>
        private void SaveAdjustValues()
        {
            XmlData.SaveAdjusts(Path.Combine(ViewImageData.OrderPath, "metadata", "OMAttributes.xml"),
                ViewImageData.Adjusts);
        }

        #endregion

        /// <summary>
        /// Only makes the job the selected one in the view model.
        /// </summary>
        private void ShowJobOutput(RalrenoJob ralrenoJob)
        {
            ViewImageData.SelectedRalrenoJob = ralrenoJob;
        }
        /// <summary>
        /// Looks one level below the order folder for transformed_photos, and falls back to
        /// originals, comparing names in lower case. It lists only the *.jpg files directly inside
        /// the folder it finds. It returns null, with a null folder, when neither subfolder exists.
        /// </summary>
        private static List<string> GetTransformedPhotos(string orderFolder, out string folder)
        {
            var folderinfo = new DirectoryInfo(orderFolder);
            if (!folderinfo.Exists)
            {
                folder = null;
                return null;
            }

            var foldersinfo = folderinfo.GetDirectories();
            var transformedFolderInfo = foldersinfo.FirstOrDefault(p => p.Name.ToLower() == "transformed_photos");
            if (transformedFolderInfo == null)
            {
                transformedFolderInfo = foldersinfo.FirstOrDefault(p => p.Name.ToLower() == "originals");
            }

            if (transformedFolderInfo != null)
            {
                folder = transformedFolderInfo.FullName; 
                return Directory.EnumerateFiles(folder, "*.jpg").ToList();
            }

            folder = null;
            return null;
        }
        private void tabControlJobs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from controls inside the tabs as well, so events not
            // raised by the TabControl itself are ignored.
            if (!(e.Source is TabControl))
                return;
            if (!(e.AddedItems[0] is TabItem tabitem))
                return;
            // For a known tab the job's saved check-all state is restored with the handlers
            // detached, so restoring it does not rewrite Print on that job's images.
            if (jobItems.ContainsKey(tabitem))
            {
                CheckBoxAll.Checked -= CheckBoxAll_Checked;
                CheckBoxAll.Unchecked -= CheckBoxAll_Unchecked;
                ViewImageData.SelectedRalrenoJob = jobItems[tabitem];
                ShowJobOutput(ViewImageData.SelectedRalrenoJob);
                CheckBoxAll.IsChecked = jobChecked[ViewImageData.SelectedRalrenoJob];
                CheckBoxAll.Checked += CheckBoxAll_Checked;
                CheckBoxAll.Unchecked += CheckBoxAll_Unchecked;
                ViewImageData.PrintEnabled = true;
                e.Handled = true;
            }
            else
            {
                ViewImageData.PrintEnabled = false;
            }
        }

        private void CheckBoxAll_Checked(object sender, RoutedEventArgs e)
        {
            CheckUncheckAll(true);
        }

        private void CheckBoxAll_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckUncheckAll(false);
        }

        /// <summary>
        /// Sets Print only on controls whose JobName equals the selected job's name, then records
        /// the state for that job's tab.
        /// </summary>
        private void CheckUncheckAll(bool check)
        {
            if (ViewImageData.SelectedRalrenoJob == null) return;
           
            foreach (var im in ViewImageData.userControlimages)
            {
                if(im.JobName == ViewImageData.SelectedRalrenoJob.Name)
                    im.Print = check;
            }

            if (jobChecked.ContainsKey(ViewImageData.SelectedRalrenoJob))
                jobChecked[ViewImageData.SelectedRalrenoJob] = check;
        }
        /// <summary>
        /// Opens the output chooser 50 pixels below and to the right of this window; the output
        /// changes only when the dialog returns true.
        /// </summary>
        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            var outputInput = new SelectOutput(ViewImageData.SelectedRalrenoJob.Name)
            {
                Left = Left + 50,
                Top = Top + 50
            };
            var res = outputInput.ShowDialog();
            if (res.HasValue && res.Value)
            {
                ViewImageData.ChangeOutput(outputInput.ChannelEventArgs);
            }
        }

        /// <summary>
        /// Returns at once when no adjustment is stored, so no file is rewritten, sRGB or not.
        /// After a successful run the window closes; an exception that escapes leaves it open with
        /// a message.
        /// </summary>
        private async void ButtonApplyCorrection_Click(object sender, RoutedEventArgs e)
        {
                if (!ViewImageData.Adjusts.Any())
                    return;
                Cursor = Cursors.Wait;
                try
                {
                    await ApplyCorrections(ViewImageData.ConvertsRgb);
                    Close();
                }
                catch (Exception)
                {
                    MessageBox.Show("Oops, could not save the corrections.", "Error", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }
                Cursor = Cursors.Arrow;

           
        }

        /// <summary>
        /// Runs on a worker thread. Each file with a stored adjustment is rewritten in place with
        /// those values; when sRGB is asked for, a file with no adjustment is still rewritten with
        /// null values so only the profile step applies. A failure on one file is shown and the
        /// loop goes on.
        /// </summary>
        private Task ApplyCorrections(bool sRgb)
        {
            return Task.Run(() =>
            {
                var profileSettings = new ProfileSettings();
                if (sRgb)
                {
                    // With sRGB set, the processor is told to use the sRGB profile and add it to
                    // the written file.
                    profileSettings.UseIccProfile = ProfileOption.sRgb;
                    profileSettings.AddProfile = true;
                }

                IImageProcessor imageProcessor = new ImageProcessor(profileSettings, 0);

                // A photo in two jobs has a control in each; its file is corrected once.
                foreach (var userControlimage in ViewImageData.userControlimages.GroupBy(p => p.FileName, StringComparer.OrdinalIgnoreCase).Select(p => p.First()))
                {
                    var adjust = ViewImageData.Adjusts.Where(p => p.filename == Path.GetFileName(userControlimage.FileName))
                        .FirstOrDefault();

                    if (adjust != null)
                    {
                        try
                        {
                            imageProcessor.ProcessImage(userControlimage.FileName, userControlimage.FileName,
                                adjust.AdjustValues);
                        }
                        catch (FileNotFoundException ex)
                        {
                            MessageBox.Show(ex.Message + "", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        catch(ColorConvertException ex)
                        {
                            MessageBox.Show(ex.Message + "", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Could not save file " + e.Message, "Error", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                        }
                    }
                    else if (sRgb)
                    {
                        try
                        {
                            imageProcessor.ProcessImage(userControlimage.FileName, userControlimage.FileName,
                                null);
                        }
                        catch (ColorConvertException ex)
                        {
                            MessageBox.Show(ex.Message + "", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); 
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Could not save file " + e.Message, "Error", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                        }
                    }
                }

                // Clearing the list means the save in Window_Closing writes an empty list over the
                // XML, so these corrections do not load again.
                ViewImageData.Adjusts.Clear();
                ViewImageData.CheckAdjusts();
                MessageBox.Show(
                    $"Corrections have been applied. Click Rerender on the ralrenoOrder Downloader to re build the product. To reset the images, click Redownload.{Environment.NewLine}Preview will now close.",
                    "Corrections", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            });
        }


        /// <summary>
        /// When original files are shown and there are unapplied adjustments, the user must
        /// confirm, and No is the default answer. The window placement is then saved for
        /// OnSourceInitialized.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (ViewImageData.IsOriginalFiles)
            {
                if (ViewImageData.IsAdjust)
                {
                    if (MessageBox.Show("Close without applying corrections", "CLose", MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;

                }
            }

            try
            {
                var placement = WindowPlacement.GetPlacement(this);
                Properties.Settings.Default.PreviewWindowPlacement = placement;
            }
            catch
            {
            }

            try
            {
                // WPF throws when DialogResult is set on a window not opened with ShowDialog; the
                // catch lets Close run in that case.
                DialogResult = false;
            }
            catch
            {
                
            }
            Close();
        }


        /// <summary>
        /// Runs however the window closes, including after corrections are applied or the view
        /// model raises CloseEvent. Loading is cancelled first, then adjustments are saved, the
        /// popup is closed and the token source is disposed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            cancellationTokenSource.Cancel();
            // Adjustments not yet applied are saved with the order so they load again next time;
            // an empty list is also saved over an existing file so applied ones do not reload.
            if (ViewImageData.Adjusts.Count > 0 ||
                File.Exists(Path.Combine(ViewImageData.OrderPath, "metadata", "OMAttributes.xml")))
            {
                try
                {
                    SaveAdjustValues();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    // The same failure is also written to the shared message log.
                    MessageLog.MessageLogInstance.AddMessage(exception, "Adjust values error");
                }
            }
            if (adjustPopUp != null)
            {
                // The popup would otherwise stay open after its owner window has gone.
                adjustPopUp.Close();
            }

            cancellationTokenSource.Dispose();
        }


    }
}
