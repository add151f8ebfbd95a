/*
 * Hosts a settings editor for one minilab of type "J": the control passes its Minilabname on to a
 * child channels control and forwards that child's format location into a FujiJobViewData taken
 * from its resources. FujiJobViewData listens on the static OutputNameShare.nameSetting event, and
 * for "J" minilabs it loads the stored settings and raises a change for every property. Each bound
 * property setter then writes its value to the database first. It updates its cached copy only if
 * that write succeeds, and raises PropertyChanged so the binding reads back the value that is
 * really held.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using FujiChannels;
using FujiJobmakerSettings2.Properties;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using BackPrint2.Annotations;
using System.ComponentModel;
using static OMInterfaces.OutputEventArgs;
using static OMInterfaces.OutputNameShare;
using static FujiJobmakerSettings2.FujiJobViewData;
using static OMSqlite2020a.FujiJobData;
using static OMSqlite2020a.MinilabData;

namespace FujiJobmakerSettings2 {
    /// <summary>
    /// Interaction logic for jobmaker.xaml
    /// </summary>
    public partial class UCFujiJob : System.Windows.Controls.UserControl
    {


        #region Minilabname
        /// <summary>
        /// Default value is null, and each change is copied into the write-only CLR Minilabname
        /// property, so a binding on this property also runs that setter's setup.
        /// </summary>
        public static readonly DependencyProperty MinilabnameProperty =
            DependencyProperty.Register("Minilabname", typeof(string), typeof(UCFujiJob),
            new FrameworkPropertyMetadata
                (null, FrameworkPropertyMetadataOptions.None, OnNamePropertyChanged));

        private string _minilabname = null;

        /// <summary>
        /// Assigned only inside the Minilabname setter, so it stays null until Minilabname has been
        /// set at least once.
        /// </summary>
        private FujiJobViewData dta = null;


        private static void OnNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UCFujiJob ctrl)
            {
                ctrl.Minilabname = (string)e.NewValue;

            }
        }

        #endregion

        #region BackPrintsList

        public static readonly DependencyProperty BackPrintsListProperty =
            DependencyProperty.Register("BackPrintsList", typeof(ObservableCollection<BackprintList>), typeof(UCFujiJob),
                new FrameworkPropertyMetadata(null));



        public ObservableCollection<BackprintList> BackPrintsList
        {
            get { return (ObservableCollection<BackprintList>)GetValue(BackPrintsListProperty); }
            set {  SetValue(BackPrintsListProperty, value); }
        }
        #endregion

        public string Minilabname
        {

            set
            {
                _minilabname = value;
                // Fetched again on each set; if the "fujijob" resource is missing or is another
                // type, the `as` cast leaves dta null.
                dta = Resources["fujijob"] as FujiJobViewData;
                UcFujiChannels.MinilabName = _minilabname;
            }
        }



        public UCFujiJob()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Copies the format location from the child channels control into the view data, whose
        /// Formatlocation setter stores it in the database; this needs dta to have been assigned
        /// through Minilabname first.
        /// </summary>
        private void UcFujiChannels_channelUpdate(object sender, UcFujiChannels.ChannelEventArgs channelEventArgs)
        {
            dta.Formatlocation = channelEventArgs.FormatLocation;   
        }

        private void buttonCDStagingFolder_Click(object sender, RoutedEventArgs e)
        {
        }

        private void buttonSurface_Click(object sender, RoutedEventArgs e)
        {
             MessageBox.Show("Locate the paperinfo.ini file");
        }
    }


    /// <summary>
    /// Binding source for the job settings. fujiJobSettings is the in-memory copy of the stored
    /// row, and Cd, CdStagingFolder and the autocorrect text keep their own backing fields.
    /// </summary>
    public class FujiJobViewData : INotifyPropertyChanged
    {
       
        private readonly IFujiJobData fujiJobData = new FujiJobData();

        private readonly IMinilab _minilabDb = new MinilabData();

        /// <summary>
        /// Starts as an empty settings object, so getters return default or null values until the
        /// first successful load replaces it.
        /// </summary>
        private  FujiJobSettings fujiJobSettings = new FujiJobSettings();

        public FujiJobViewData()
        {
            // The handler is attached to a static event, so every instance created stays
            // subscribed.
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Names for other minilab types are ignored, so this object only tracks the most
            // recent "J" minilab.
            if (val.MinilabType == "J")
            {
                MinilabName = val.Name;
                MinilabId = val.MinilabId;
                await SetMinilabSettingsAsync();
            }

        }

        /// <summary>
        /// Holds Guid.Empty and MinilabName holds null until the first "J" event arrives; setters
        /// used before then pass these values to the stores.
        /// </summary>
        private Guid MinilabId { get; set; }

        private string MinilabName { get; set; }

        private async Task<bool> SetMinilabSettingsAsync()
        {

            // On a null result the cached settings are kept and no change notification is raised.
            var settings = await fujiJobData.FujiJobAllSettings(MinilabId);
            if (settings == null)
            {
                return false;
            }
            fujiJobSettings = settings;

            // Cd and CdStagingFolder keep their own fields, so they are loaded here too.
            _Cd = fujiJobSettings.cd;
            _CdStagingFolder = fujiJobSettings.cDStagingFolder;

            // Turns the nullable flag into one of the three strings that AutocorrectSettings
            // offers: true gives "Yes", false gives "No" and null gives "not set".
            if (fujiJobSettings.autocorrect != null)

            {
                if (fujiJobSettings.autocorrect.GetValueOrDefault())
                    _autocorrectSetting = "Yes";

                else
                {
                    _autocorrectSetting = "No";
                }
            }

            else
            {
                _autocorrectSetting = "not set";
                
            }
            
            // A null property name in PropertyChangedEventArgs tells WPF that all properties
            // changed, so every binding reads its value again after the reload.
            Notify(null);
            return true;
        }

        public bool ClearFolders
        {
            get
            {
                // A null stored value reads as false.
                return fujiJobSettings.clearFolders.HasValue && fujiJobSettings.clearFolders.Value;
            }
            set
            {

                // Comparing the bool? with a bool is false when the cached value is null, so the
                // first write always goes to the store.
                if (fujiJobSettings.clearFolders == value)
                    return;

                // This value, MaxImageSize and SplitJobs are stored by minilab name through the
                // minilab table, while the other properties are stored by MinilabId.
                if (_minilabDb.SetClearOutput(MinilabName, value))
                {
                    fujiJobSettings.clearFolders = value;
                }
                // Raised even if the store call fails, so the bound control goes back to the
                // cached value.
                Notify("ClearFolders");
            }
        }

        #region autocorrect

        public List<string> AutocorrectSettings
        {
            // Builds a new list on each call; the strings must match the ones set in
            // SetMinilabSettingsAsync and the cases in AutocorrectSetting.
            get { return new List<string>() { "Yes", "No", "not set"}; }
        }

        private string _autocorrectSetting;

        /// <summary>
        /// Text form of the autocorrect flag. It writes through the same SetAutocorrect call as
        /// Autocorrect, but it updates only _autocorrectSetting, so the bool view and the text view
        /// are refreshed together only on the next reload.
        /// </summary>
        public string AutocorrectSetting
        {
            get { return _autocorrectSetting; }
            set
            {
                if (_autocorrectSetting == value)
                {
                    return;
                }

                bool? returnValue;

                // Any string other than "Yes" or "No", including "not set", is stored as null.
                switch (value)
                {
                    case "Yes":
                        returnValue = true;
                    break;

                    case "No":
                        returnValue = false;
                    break;

                    default:
                        returnValue = null;
                    break;
                }

                if (fujiJobData.SetAutocorrect(MinilabId, returnValue))
                {
                    _autocorrectSetting = value;
                }
                
                Notify("AutocorrectSetting");
            }
        }

        #endregion

        #region Backprints

        /// <summary>
        /// Guid.Empty counts as no backprint: it is turned into null before it is stored and
        /// cached. The comparison runs before that change, so setting Empty while the cache is null
        /// still calls SetBackprint with null.
        /// </summary>
        public Guid? SelectedBackprint
        {
            get { return fujiJobSettings.backprintid; }
            set
            {
                if (fujiJobSettings.backprintid != value)
                {
                    if(value == Guid.Empty)
                    {
                        value = null;
                    }
                    if (fujiJobData.SetBackprint(MinilabId, value))
                    {
                        fujiJobSettings.backprintid = value;
                    }

                    Notify("SelectedBackprint");
                }
            }
        }

        #endregion

        #region MaxImageSize

        /// <summary>
        /// Null is allowed and is written to the store as it is.
        /// </summary>
        public double? MaxImageSize
        {
            get { return fujiJobSettings.maxImageSize; }
            set
            {
                if (value == fujiJobSettings.maxImageSize)
                    return;
                if (_minilabDb.SetMaxFileSize(MinilabName, value))
                {
                    fujiJobSettings.maxImageSize = value;
                }
                Notify("MaxImageSize");
            }
        }



        #endregion

        #region Cd

        /// <summary>
        /// Nullable so that a row without a CD value can be told apart; the public Cd property
        /// reads null as false.
        /// </summary>
        private bool? _Cd;

        public bool Cd
        {
            get { return (_Cd??false); }
            set
            {
                // A null _Cd never equals a bool, so the first set after a load with no value
                // always writes.
                if (_Cd == value)
                {
                    return;
                }

                if (fujiJobData.SetCD(MinilabId, value))
                {
                    _Cd = value;
                }

                Notify("Cd");
            }
        }



        #endregion

        #region Autocorrect

        /// <summary>
        /// Bool view of the same stored flag as AutocorrectSetting, with null read as false.
        /// </summary>
        public bool Autocorrect
        {
            get
            {
                return fujiJobSettings.autocorrect??false;
            }
            set
            {
                if (fujiJobSettings.autocorrect == value)
                {
                    return;
                }

                if (fujiJobData.SetAutocorrect(MinilabId, value))
                {
                    fujiJobSettings.autocorrect = value;
                }

                Notify("Autocorrect");
            }
        }

        #endregion

        #region Surface

        public string Surface
        {
            get {return fujiJobSettings.surface; }
            set
            {
                // Unlike Printer and CdStagingFolder, no notification is raised when the value is
                // unchanged.
                if (fujiJobSettings.surface != value)
                {
                    if (fujiJobData.SetSurface(MinilabId, value))
                    {
                        fujiJobSettings.surface = value; 
                    }

                    Notify("Surface");
                }
            }
        }
        #endregion

        #region Printer

        public string Printer
        {
            get => fujiJobSettings.printer;
            set
            {
                // Because of the combined condition, PropertyChanged is raised even when the value
                // is unchanged or the store call fails.
                if (fujiJobSettings.printer != value && fujiJobData.SetPrinter(MinilabId, value))
                {
                    fujiJobSettings.printer = value;
                }

                Notify("Printer");
            }
        }
        #endregion

        #region Format location

        public string Formatlocation
        {
            get => fujiJobSettings.formatLocation;
            set
            {
                // Also reached from the channels control through UCFujiJob, not only through
                // binding.
                if (fujiJobSettings.formatLocation != value)
                {
                    if (fujiJobData.SetFormatLocation(MinilabId, value))
                    {
                        fujiJobSettings.formatLocation = value;
                    }

                    Notify("Formatlocation");
                }
            }
        }

        #endregion

        #region Split jobs

        /// <summary>
        /// Stored as a minilab option flag and not as a column: true adds SplitJobs to the options
        /// and false removes it.
        /// </summary>
        public bool SplitJobs
        {
            get => fujiJobSettings.splitJobs;
            set
            {
                if (value == fujiJobSettings.splitJobs)
                {
                    return;
                }
                // Uses a new MinilabData instance here instead of the _minilabDb field.
                IMinilab minilab = new MinilabData();
                bool ok;
                if (value)
                {
                    ok = minilab.SetOption(MinilabName, MinilabOption.SplitJobs);
                }
                else
                {
                    ok = minilab.RemoveOption(MinilabName, MinilabOption.SplitJobs);
                }

                if (ok)
                {
                    fujiJobSettings.splitJobs = value;
                }
                Notify("SplitJobs");
            }
        }

        #endregion

        #region Image folder

        public string ImageFolder
        {
            get => fujiJobSettings.imageFolder;
            set
            {
                if (fujiJobSettings.imageFolder == value)
                {
                    return;
                }

                if (fujiJobData.SetImageFolder(MinilabId, value))
                {
                    fujiJobSettings.imageFolder = value;
                }

                Notify("ImageFolder");
            }
        }

        #endregion

        #region CdStagingFolder

        /// <summary>
        /// Filled by SetMinilabSettingsAsync together with _Cd, because the getter does not read
        /// fujiJobSettings.
        /// </summary>
        private string _CdStagingFolder;

        public string CdStagingFolder
        {
            get => _CdStagingFolder;
            set
            {
                // Same pattern as Printer: the store is only called on a real change, but the
                // notification is always raised.
                if (_CdStagingFolder != value && fujiJobData.SetCdStagingFolder(MinilabId, value))
                {
                    _CdStagingFolder = value;
                }

                Notify("CdStagingFolder");
            }
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The annotation attribute only marks this method for code tools; callers pass the
        /// property name as a literal string, or null to refresh every property.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void Notify(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion

    }

}
