/*
 * Backs a WPF setup view that edits the settings record of one minilab. A shared name-setting
 * event triggers loading the record, which is cached and exposed as bindable properties. Each
 * setter saves one field through the data layer before touching the cache, so the view only shows
 * saved values. Two commands carry a string key naming one of four folders, then assign the result
 * through those same setters. Until a record loads, getters return null or false and setters do
 * nothing.
 */
using InputBoxWpf;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FujiPicProSetup
{
    /// <summary>
    /// Raises PropertyChanged for single properties after saves, and with a null name after a
    /// reload so bindings refresh every property.
    /// </summary>
    public class FujiPicProViewData : INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribing here means every instance listens to the shared event for its whole life,
        /// since no unsubscribe appears in this class.
        /// </summary>
        public FujiPicProViewData()
        {
            EditFolderCommand = new DelegateCommand<object>(OnEditFolder);
            FindFolderCommand = new DelegateCommand<object>(OnFindFolder, CanFindFolder);
            // This static event is the only way a minilab gets selected, so nothing loads until
            // another part of the program raises it.
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        #region Command Methods

        /// <summary>
        /// Always returns true, so the find-folder command is never disabled, even before any
        /// settings have loaded.
        /// </summary>
        private bool CanFindFolder(object arg)
        {
            return true;
        }

        /// <summary>
        /// Shows a folder browser for the folder named by the command parameter and saves the
        /// choice. Keys are "OData", "IData", "MData" and "TData", matching the edit command.
        /// </summary>
        private void OnFindFolder(object obj)
        {
            var doWhat = obj as string;
            string path;
            string description;
            // The first switch picks the starting path and prompt, and the second writes the
            // result back. Both must list the same keys.
            switch (doWhat)
            {
                case "OData":
                    path = OrderDataFolder;
                    description = "Locate Order Data folder. Usually on D drive.";
                    break;

                case "IData":
                    path = ImageFolder;
                    description = "Locate Digin (images) folder";
                    break;

                case "MData":
                    path = MergeFolder;
                    description = "Locate Merge Data folder (on D drive).";
                    break;

                case "TData":
                    path = PicProTempFolder;
                    description = "Locate Temp folder for image building; must be on same server/drive as Digin folder";
                    break;

                // An unknown key or a non-string parameter (which gives null through the as cast)
                // leaves without showing a dialog.
                default:
                    return;
            }
            // On cancel GetFolder returns the starting path. The setter then sees an unchanged
            // value and skips the save.
            var fullPath = GetFolder(path, description);
            // Stops when the browser produced nothing usable, for example when no path was set and
            // the user cancelled.
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return;
            }
            // Assigning through the properties routes the choice through the data-layer save, so a
            // failed save leaves the cached value and the view unchanged.
            switch (doWhat)
            {
                case "OData":
                    OrderDataFolder = fullPath;
                    break;

                case "IData":
                    ImageFolder = fullPath;
                    break;

                case "MData":
                    MergeFolder = fullPath;
                    break;

                case "TData":
                    PicProTempFolder = fullPath;
                    break;
            }
        }

        /// <summary>
        /// Lets the user type a folder path directly, prefilled with the current value for the key.
        /// It uses the same keys as OnFindFolder.
        /// </summary>
        private void OnEditFolder(object obj)
        {
            var doWhat = obj as string;
            // This is created before the key is checked, so an unknown key still opens the box
            // with empty input, and its result is then ignored.
            var dlg = new InputBox("Edit folder", "Edit the folder for this output");

            switch (doWhat)
            {
                case "OData":
                    dlg.Input = OrderDataFolder;
                    break;

                case "IData":
                    dlg.Input = ImageFolder;
                    break;

                case "MData":
                    dlg.Input = MergeFolder;
                    break;

                case "TData":
                    dlg.Input = PicProTempFolder;
                    break;
            }

            // Blocks until the box closes. DialogResult is a nullable bool, so the comparison with
            // true treats null as a cancel.
            dlg.ShowDialog();
            // An OK with unchanged text saves nothing, because each setter compares against the
            // cached value first.
            if (dlg.DialogResult == true)
            {
                switch (doWhat)
                {
                    case "OData":
                        OrderDataFolder = dlg.Input;
                        break;

                    case "IData":
                        ImageFolder = dlg.Input;
                        break;

                    case "MData":
                        MergeFolder = dlg.Input;
                        break;

                    case "TData":
                        PicProTempFolder = dlg.Input;
                        break;
                }
            }
        }

        /// <summary>
        /// Wraps the Windows Forms folder browser, starting at path. It returns the selected folder
        /// on OK and the unchanged starting path otherwise.
        /// </summary>
        private string GetFolder(string path, string description)
        {
            var p = new System.Windows.Forms.FolderBrowserDialog();
            p.SelectedPath = path;
            p.Description = description;

            // Runs modally from the WPF command handler.
            var result = p.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                return p.SelectedPath;
            }
            return path;
        }

        #endregion Command Methods

        #region Commands Declaration

        /// <summary>
        /// Both are bound from the view with a string CommandParameter holding the folder key.
        /// </summary>
        public ICommand EditFolderCommand { get; set; }
        public ICommand FindFolderCommand { get; set; }

        #endregion Commands Declaration

        /// <summary>
        /// Created directly per instance. minilabDb only serves the order-folder lookup, while
        /// fujiPicProData handles the load and every save.
        /// </summary>
        private readonly IMinilab minilabDb = new MinilabData();
        private readonly IFujiPicPro fujiPicProData = new FujiPicProData();

        #region Setup State Share

        /// <summary>
        /// async void because it is an event handler, so exceptions it throws are not observed by
        /// the raiser. SetMinilabSettings catches its own.
        /// </summary>
        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Reloads only for minilab type "R", and only when the name differs from the loaded
            // one, so repeated events for the same minilab do not reload.
            if (val.MinilabType == "R" && val.Name != MinilabName)
            {
                await SetMinilabSettings(val.MinilabId);
            }
        }

        /// <summary>
        /// Loads the full settings record for minilabId and makes it current. The record is
        /// assigned before the id, with no await between them, so setters never pair the new record
        /// with the old id.
        /// </summary>
        private async Task SetMinilabSettings(Guid minilabId)
        {
            try
            {
                // If this throws, the earlier record, id and name all stay in place, because the
                // assignments after it never run.
                FujiPicProSettings = await fujiPicProData.FujiPicProAllSettingsAsync(minilabId);
                MinilabId = minilabId;
                // Takes the name from the record, not from the event. A null record leaves the
                // name null, so the next event for any name will reload.
                MinilabName = FujiPicProSettings?.Minilabname;
            }
            catch (Exception)
            {
                // Shown through Windows Forms to match the folder browser.
                System.Windows.Forms.MessageBox.Show("There was an error getting settings", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            // Runs after success or failure. A null name tells WPF bindings to reread every
            // property, including OrderFolderMl, which has no notification of its own.
            Notify(null);
        }

        /// <summary>
        /// Stays the default empty Guid until a load succeeds. Setters never use it before then,
        /// because they check for a loaded record first.
        /// </summary>
        private Guid MinilabId { get; set; }

        private string MinilabName { get; set; }

        #endregion Setup State Share

        #region View Accessors

        /// <summary>
        /// The cached record that getters read and setters update after each successful save. A
        /// null value means nothing is loaded.
        /// </summary>
        private OMInterfaces.MinilabInterfaces.FujiPicProSettings FujiPicProSettings;

        public bool IsVisible
        {
            get => _IsVisible;
            private set
            {
                // Notifies only on a real change, to avoid redundant binding updates.
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    Notify(nameof(IsVisible));
                }
            }
        }
        private bool _IsVisible;

        /// <summary>
        /// Returns a new array on each read, so a bound list receives a fresh instance each time
        /// the binding queries it.
        /// </summary>
        public string[] Versions => new[] { "2.0", "2.5", "2.6", "3.0" };

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version
        {
            // Returns null until a record is loaded, which a bound combo shows as no selection.
            get => FujiPicProSettings?.Version;
            set
            {
                // The same order holds for the folder and version setters: check that a record is
                // loaded, skip unchanged values, save, and only then cache and notify.
                if (FujiPicProSettings is object && FujiPicProSettings.Version != value)
                {
                    // A false result leaves the cache alone and raises no notification, so the
                    // bound control may keep showing the rejected value.
                    if (fujiPicProData.SetVersion(MinilabId, value))
                    {
                        FujiPicProSettings.Version = value;
                        Notify(nameof(Version));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the order folder as recorded by the Minilab Resource
        /// </summary>
        /// <value>
        /// The order folder (Ml).
        /// </value>
        public string OrderFolderMl => minilabDb.GetFolder(MinilabName);

        /// <summary>Gets or sets the order data folder.</summary>
        /// <value>The order data folder.</value>
        public string OrderDataFolder
        {
            // The path the OData key in both folder commands reads and writes.
            get => FujiPicProSettings?.Orderfolder;
            set
            {
                if (FujiPicProSettings is object && FujiPicProSettings.Orderfolder != value)
                {
                    // The save is keyed by MinilabId, the id captured at the last successful load.
                    if (fujiPicProData.SetOrderFolder(MinilabId, value))
                    {
                        FujiPicProSettings.Orderfolder = value;
                        Notify(nameof(OrderDataFolder));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the file path to the format definitions.
        /// </summary>
        /// <value>
        /// The format location.
        /// </value>
        public string Formatlocation
        {
            get => FujiPicProSettings?.FormatLocation;
            set
            {
                if (FujiPicProSettings is object && FujiPicProSettings.FormatLocation != value)
                {
                    if (fujiPicProData.SetFormatLocation(MinilabId, value))
                    {
                        FujiPicProSettings.FormatLocation = value;
                        Notify(nameof(Formatlocation));
                    }
                }
            }
        }

        /// <summary>Gets or sets the image folder.</summary>
        /// <value>The image folder.</value>
        public string ImageFolder
        {
            get => FujiPicProSettings?.Imagefolder;
            set
            {
                if (FujiPicProSettings is object && FujiPicProSettings.Imagefolder != value)
                {
                    if (fujiPicProData.SetImageFolder(MinilabId, value))
                    {
                        FujiPicProSettings.Imagefolder = value;
                        Notify(nameof(ImageFolder));
                    }
                }
            }
        }

        /// <summary>Gets or sets the merge folder.</summary>
        /// <value>The merge folder.</value>
        public string MergeFolder
        {
            get => FujiPicProSettings?.Mergefolder;
            set
            {
                if (FujiPicProSettings is object && FujiPicProSettings.Mergefolder != value)
                {
                    if (fujiPicProData.SetMergeFolder(MinilabId, value))
                    {
                        FujiPicProSettings.Mergefolder = value;
                        Notify(nameof(MergeFolder));
                    }
                }
            }
        }

        /// <summary>Gets or sets the pic pro temporary folder.</summary>
        /// <value>The pic pro temporary folder.</value>
        public string PicProTempFolder
        {
            get => FujiPicProSettings?.TempFolder;
            set
            {
                // Written as early-return guards but follows the same rules as the other setters:
                // no record or an unchanged value means no save.
                if (FujiPicProSettings is null || FujiPicProSettings.TempFolder == value)
                {
                    return;
                }
                if (fujiPicProData.SetTempFolder(MinilabId, value))
                {
                    FujiPicProSettings.TempFolder = value;
                    Notify(nameof(PicProTempFolder));
                }
            }
        }

        /// <summary>Gets or sets the selected backprint.</summary>
        /// <value>The selected backprint.</value>
        public Guid? SelectedBackprint
        {
            // Null means no backprint is assigned, or that no record is loaded.
            get => FujiPicProSettings?.Backprintid;
            set
            {
                if (FujiPicProSettings is object && FujiPicProSettings.Backprintid != value)
                {
                    if (fujiPicProData.SetBackprint(MinilabId, value))
                    {
                        FujiPicProSettings.Backprintid = value;
                    }
                    // Notifies whether or not the save succeeded, so the control rereads the
                    // getter, which still holds the old value after a failed save.
                    Notify(nameof(SelectedBackprint));
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether a [Release] job is auto released after processing.</summary>
        /// <value>
        ///   <c>true</c> if [release]; otherwise, <c>false</c>.
        /// </value>
        public bool Release
        {
            // Reads false when no record is loaded.
            get => FujiPicProSettings is object ? FujiPicProSettings.Release : false;
            set
            {
                if (FujiPicProSettings is object && FujiPicProSettings.Release != value)
                {
                    if (fujiPicProData.SetRelease(MinilabId, value))
                    {
                        FujiPicProSettings.Release = value;
                    }
                    // As with SelectedBackprint, the notification runs after a failed save too, so
                    // the bound check box reverts to the stored value.
                    Notify(nameof(Release));
                }
            }
        }

        #endregion View Accessors

        #region Notify

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass nameof for one property, or null to refresh all bindings at once.
        /// </summary>
        private void Notify(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion Notify
    }
}
