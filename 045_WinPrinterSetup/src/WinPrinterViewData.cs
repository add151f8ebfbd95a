using ErrorReporter;
using InputBoxWpf;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using Prism.Commands;
using OMSqlite2020a;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using WinPrinter;

namespace WinPrinterSetup
{
    /// <summary>
    /// This view model holds the printer choice, the named page setups and their layout flags for
    /// one output, identified by MinilabId.
    /// </summary>
    public class WinPrinterViewData : INotifyPropertyChanged
    {
        /// <summary>
        /// Create a new instance of <see cref="WinPrinterViewData"/>
        /// </summary>
        public WinPrinterViewData()
        {
            AddCommand = new DelegateCommand(OnAdd, CanAdd);
            EditCommand = new DelegateCommand(OnEdit, CanEdit);
            DeleteCommand = new DelegateCommand(OnDelete, CanDelete);
            // The settings for an output are loaded when its name is announced, not in this
            // constructor.
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
            try
            {
                Printers = WinPrinter.DevMode.GetPrinterNames();
            }
            catch (Exception)
            {
                // An empty array keeps _printers non-null, which the Contains check in
                // SelectedPrinter relies on.
                Printers = new string[] { };
            }
        }
        /// <summary>
        /// Store Data for AddCommand
        /// </summary>
        public DelegateCommand AddCommand { get; set; }
        /// <summary>
        /// Store Data for EditCommand
        /// </summary>
        public DelegateCommand EditCommand { get; set; }
        /// <summary>
        /// Store data for DeleteCommand
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }
        /// <summary>
        /// Can we delete
        /// </summary>
        /// <returns></returns>
        private bool CanDelete()
        {
            return SelectedPage != null;
        }
        /// <summary>
        /// Delete the selected page
        /// </summary>
        private async void OnDelete()
        {
            if (SelectedPage != null)
            {
                await RemoveSelectedPage();
            }
        }
        /// <summary>
        /// Test if we can edit
        /// </summary>
        /// <returns></returns>
        private bool CanEdit()
        {
            return SelectedPage != null;
        }
        /// <summary>
        /// On Edit we need to edit the values
        /// </summary>
        private async void OnEdit()
        {
            // First test if the printer still exists
            if (SelectedNotExists)
            {
                // This flag starts true, and only choosing a printer from the installed list
                // clears it. Editing is refused until then.
                MessageBox.Show("You cannot edit this page as the printer does not exist", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            else if (SelectedPage != null)
            {
                if (DevModeItem == null)
                {
                    MessageBox.Show("You cannot edit this page as the page does not exist", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            else
            {
                return;
            }
            // OK now do the edit
            try
            {


                // Only a result of 1 goes on to save the changed devmode.
                if (WinPrinter.DevMode.PrinterSetup(DevModeItem, SelectedPrinter, ParentWindow, out var bDevMode) == 1)
                {
                    if (bDevMode != null)
                    {
                        // The name is kept before the save so a rename can be detected afterwards.
                        string currentPageName = SelectedPage.Name;
                        List<DevModeData> lst = PageNames.ToList();
                        string sPageName = GetPageName(currentPageName, SelectedPage.Id, lst);
                        if (!string.IsNullOrWhiteSpace(sPageName))
                        {
                            // SaveDevMode only adds entries for new ids, so an existing entry
                            // keeps its old name in the list. After a rename, the reload below
                            // brings the list up to date.
                            AddDevMode(bDevMode, SelectedPage.Id, sPageName, SelectedPage.Schema);
                            // Need to check the channels that are defined with the watermarks to see if need to be updated.
                            if (!currentPageName.Equals(sPageName))
                            {
                                // A change to the name, needs to be used in places
                                IMinilabChannel cha = new MinilabChannelData();
                                // Channels that refer to the old page name are switched to the new
                                // one before the settings are read again.
                                int cnt = await cha.UpdateRowSourceMinilabChannel(MinilabId, currentPageName, sPageName);
                                await SetMinilabSettings(MinilabName, MinilabId); // Re-read the data
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Errors.FileError("WinPrinter", ex.ToString());
                MessageBox.Show("Error encountered while accessing printer properties", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Test that the add command can be done
        /// </summary>
        /// <returns></returns>
        private bool CanAdd()
        {
            return true;
        }
        /// <summary>
        /// Called on the AddCommand
        /// </summary>
        private void OnAdd()
        {
            PrintQueue queue = null;
            PrintTicket printTicket = null;
            try
            {
                printTicket = WinPrinter.DevMode.GetDefaultPrintTicketFromPrinter(SelectedPrinter, out queue);
            }
            catch(Exception)
            {
                MessageBox.Show("Error encountered while getting printer properties.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Both are needed, because the queue supplies the schema version saved with the page.
            if (printTicket != null && queue != null)
            {
                int lRet = 0;
                try
                {
                    lRet = WinPrinter.DevMode.PrinterSetup(ref printTicket, queue, ParentWindow);
                }
                catch(Exception ex)
                {
                    Errors.FileError("WinPrinter", ex.ToString());
                    MessageBox.Show("Error encountered while accessing printer properties", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // Only a result of 1 goes on to name and save the page.
                if (lRet == 1)
                {
                    string devname = ""; // Suggest a name

                    // Without a media size there is nothing to suggest a name from.
                    if(printTicket.PageMediaSize == null)
                    {
                        MessageBox.Show("Error encountered while accessing printer page size", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    PageMediaSizeName? pm = printTicket.PageMediaSize.PageMediaSizeName;
                    if (pm.HasValue)
                    {
                        if (pm.HasValue && pm.GetValueOrDefault() == PageMediaSizeName.Unknown)
                        {
                            // An Unknown size has no usable name, so the name is built from its
                            // dimensions.
                            devname = GetSize(printTicket.PageMediaSize);
                        }
                        else
                        {
                            devname = $"{pm}";
                        }
                    }
                    int i = 0;
                    if (PageNames != null)
                    {
                        List<DevModeData> lst = PageNames.ToList();
                        if (lst.Any())
                        {
                            string devnamec = devname;
                            // The base name is kept apart so suffixes do not pile up. If "A4" and
                            // "A4(1)" exist, the suggestion becomes "A4(2)".
                            while (NameExists(lst, devname))
                            {
                                i++;
                                devname = devnamec + $"({i})";
                            }
                        }
                        // A new id matches no entry, so GetPageName removes nothing from the list.
                        Guid id = Guid.NewGuid();
                        string newpage = GetPageName(devname, id, lst);
                        if (!string.IsNullOrWhiteSpace(newpage))
                        {
                            // The queue's schema version is stored with the page and is passed
                            // back in when the page is edited.
                            AddDevMode(printTicket, id, newpage, queue.ClientPrintSchemaVersion);
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("There was an error encountered", "Error");
            }
        }
        /// <summary>
        /// Get a page name
        /// Run dialog to get the page name but only if the name is unique
        /// </summary>
        /// <param name="nme">Default name</param>
        /// <param name="id">Current ID</param>
        /// <param name="lst">Current list</param>
        /// <returns>A name for the page</returns>
        private static string GetPageName(string nme, Guid id, List<DevModeData> lst)
        {
            DevModeData e = lst.FirstOrDefault(p => p.Id == id);
            if(e != null)
            {
                // The page being renamed is taken out of this copy, so keeping its own name is not
                // seen as a duplicate. The list is a fresh copy made by ToList, so PageNames
                // itself is not changed.
                lst.Remove(e);
            }
            // This repeats until the name is unique or the dialog is cancelled. Cancel returns
            // null, and callers then save nothing.
            while (true)
            {
                InputBox dlg = new InputBox("Page settings name", "Enter a descriptive name for this setup", 20)
                {
                    Input = nme
                };
                if (dlg.ShowDialog() == true)
                {
                    // The match is exact and case-sensitive, so "A4" and "a4" count as different
                    // names.
                    if (!lst.Where(p => p.Name == dlg.Input).Any())
                    {
                        return dlg.Input;
                    }
                    else
                    {
                        MessageBox.Show("That name is already defined, try again", "Duplicate", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    break;
                }
            }
            return null;
        }
        /// <summary>
        /// Add decmode
        /// </summary>
        /// <param name="bDevMode">The dev mode</param>
        /// <param name="id">ID for pagename</param>
        /// <param name="name">Name</param>
        /// <param name="schema">Schema to use</param>
        private void AddDevMode(byte[] bDevMode, Guid id, string name, int schema)
        {
            // A null devmode saves nothing and shows no message.
            if (bDevMode != null)
            {
                if (!SaveDevMode(id, name, bDevMode, schema))
                {
                    MessageBox.Show("The page definition was not saved", "Error");
                }
            }
        }
        /// <summary>
        /// Add devmode
        /// </summary>
        /// <param name="printTicket"> The printticket</param>
        /// <param name="id">ID of page name</param>
        /// <param name="name">Name to save</param>
        /// <param name="schema">Schema to use</param>
        private void AddDevMode(PrintTicket printTicket, Guid id, string name, int schema)
        {
            // The ticket is turned into devmode bytes for the currently selected printer.
            byte[] bDevMode = WinPrinter.DevMode.GetDevMode(printTicket, SelectedPrinter, schema);
            if (bDevMode != null)
            {
                AddDevMode(bDevMode, id, name, schema);
            }
        }
        /// <summary>
        /// Get the size as text measured in whole inches
        /// </summary>
        /// <param name="pageMediaSize">The media size</param>
        /// <returns>Text containing the size of the page media size</returns>
        private static string GetSize(PageMediaSize pageMediaSize)
        {
            // 1 inch = 96 pixels
            double? dwWidth = pageMediaSize.Width / 96;
            // Width and Height are in 1/96 inch. For example, 384 x 576 gives 4 x 6 and the text
            // "4x6".
            if (dwWidth.HasValue)
            {
                // Math.Round rounds halves to even, so 4.5 inches becomes 4 and 5.5 becomes 6.
                // With the "##.##" format, a dimension that rounds to 0 gives empty text.
                double Width = Math.Round(dwWidth.Value);
                double? dwHeight = pageMediaSize.Height / 96;
                if (dwHeight.HasValue)
                {
                    double Height = Math.Round(dwHeight.Value);
                    return $"{Width:##.##}x{Height:##.##}";
                }
            }
            // This is returned when either dimension is missing; the suggested name is then empty.
            return "";
        }
        /// <summary>
        /// Test if the name exists
        /// </summary>
        /// <param name="lst">LIst of names</param>
        /// <param name="nme">The name</param>
        /// <returns>Found or not found</returns>
        private bool NameExists(IList<DevModeData> lst, string nme)
        {
            foreach (DevModeData item in lst)
            {
                if (item.Name == nme) { return true; }
            }
            return false;
        }
        /// <summary>
        /// Get or set an option selection
        /// </summary>
        private WinPrinterMode winPrinterMode { get; set; }
        /// <summary>
        /// Set the correct bit and test that the value has changed before doing so
        /// </summary>
        /// <param name="value">Value being set</param>
        /// <param name="mode">The mode flags</param>
        /// <param name="flag">The bit flag to be set</param>
        /// <returns></returns>
        private static WinPrinterMode SetWinPrinterMode(bool value, WinPrinterMode mode, WinPrinterMode flag)
        {
            // Setting a flag that is already in the state asked for leaves the mode unchanged.
            if(value && !mode.HasFlag(flag))
            {
                mode |= flag;
            }
            if(!value && mode.HasFlag(flag))
            {
                // XOR only clears the bit because HasFlag has just shown it is set. On its own,
                // XOR would toggle it.
                mode ^= flag;
            }
            return mode;
        }
        /// <summary>
        /// Get the devmode item from the database
        /// </summary>
        private byte[] DevModeItem
        {
            get
            {
                // Each read goes to the store again; OnEdit reads it twice. It needs a selected
                // page, because _selectedPage is used without a null check.
                IWinPrinterPagesData pg = new WinPrinterPagesData();
                return pg.GetDevMode(MinilabId, _selectedPrinter, _selectedPage.Name, out _, out _);
            }
        }
        /// <summary>
        /// Save the devmode to the database
        /// </summary>
        /// <param name="pageId">The Page ID</param>
        /// <param name="name">The page name</param>
        /// <param name="devmode">The devmode and data</param>
        /// <param name="schema">The schema</param>
        /// <returns>Success</returns>
        private bool SaveDevMode(Guid pageId, string name, byte[] devmode, int schema)
        {
            IWinPrinterPagesData dt = new WinPrinterPagesData();
            if (dt.SaveDevMode(MinilabId, pageId, name, devmode, schema, _selectedPrinter))
            {
                // These will need to be altered in the listbox a new name one is to be added.
                DevModeData cd = PageNames.Where(p => p.Id == pageId).FirstOrDefault();
                if (cd == null)
                {
                    // Only an id not already listed is added; an edited page keeps its existing
                    // entry.
                    PageNames.Add(new DevModeData() { Id = pageId, Name = name, PrinterName = _selectedPrinter, Schema = schema });
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Remove the selected page
        /// </summary>
        /// <returns></returns>
        private async Task<bool> RemoveSelectedPage()
        {
            IWinPrinterPagesData pg = new WinPrinterPagesData();
            // Pages are deleted and looked up by name. GetPageName keeps names unique within the
            // list.
            if (await pg.DeletePage(MinilabId, _selectedPrinter, _selectedPage.Name))
            {
                DevModeData dd = PageNames.Where(p => p.Name == _selectedPage.Name).FirstOrDefault();
                PageNames.Remove(dd);
                OnPropertyChanged("PageNames");
                return true;
            }
            return false;
        }
        #region Data Binding and Properties
        /// <summary>
        /// Get the PrintOptions as an IEnumerable
        /// </summary>
        public IEnumerable<PrintOptions> PrintOptionSelections
        {
            // Every defined value is listed, ordered by its numeric value.
            get { return Enum.GetValues(typeof(PrintOptions)).Cast<PrintOptions>(); }
        }
        /// <summary>
        /// Store the selected page result
        /// </summary>
        private DevModeData _selectedPage = null;
        /// <summary>
        /// Set or get the selected page
        /// </summary>
        public DevModeData SelectedPage
        {
            get { return _selectedPage; }
            set
            {
                _selectedPage = value;
                // The option setters start from this page's own flags.
                winPrinterMode = value == null ? WinPrinterMode.None
                    : (value.Invert ? WinPrinterMode.Invert : 0) | (value.Fill ? WinPrinterMode.Fill : 0) | (value.CropMarks ? WinPrinterMode.CropMarks : 0)
                    | (value.Centre ? WinPrinterMode.Center : 0) | (value.Collate ? WinPrinterMode.Collate : 0) | (value.PageNumbers ? WinPrinterMode.PageNumbers : 0);
                // A null name refreshes every binding, so the option check boxes read their values
                // from the newly chosen page.
                OnPropertyChanged(null);
                // Edit and Delete are enabled only with a selected page, so they must be asked to
                // check again.
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Store the printers installed
        /// </summary>
        private string[] _printers;
        /// <summary>
        /// Store the selected printer
        /// </summary>
        private string _selectedPrinter;
        /// <summary>
        /// Set or get the selected printer
        /// </summary>
        public string SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                _selectedPrinter = value;
                // A null printer leaves SelectedNotExists as it was.
                if (_selectedPrinter == null)
                {
                    PrinterSelectionPrompt = "Select a printer:";
                    PrinterSelectionText = "";
                }
                else if (_printers.Contains(_selectedPrinter))
                {
                    SelectedNotExists = false;
                    PrinterSelectionText = "";
                    if (PageNames.Any())
                    {
                        PrinterSelectionPrompt = "Selected printer:";
                    }
                    else
                    {
                        PrinterSelectionPrompt = "Select a printer:";
                    }
                }
                else
                {
                    SelectedNotExists = true;
                    // The message is built before the field is cleared, so it still names the
                    // missing printer.
                    PrinterSelectionText = "The selected printer " + _selectedPrinter + " is not available. You should select another printer (first delete all page settings). Or delete this output.";
                    // After this the printer reads as null, and SelectedNotExists stays true. That
                    // blocks editing.
                    _selectedPrinter = null;
                    PrinterSelectionPrompt = "Invalid printer:";
                }
                OnPropertyChanged(nameof(SelectedPrinter));
                OnPropertyChanged(nameof(SelectedNotExists));
            }
        }
        /// <summary>
        /// Store the print Options
        /// </summary>
        private PrintOptions _printOptions;
        /// <summary>
        /// Set or Get print options
        /// </summary>
        public PrintOptions PrintOption
        {
            get { return _printOptions; }
            set
            {
                if (_printOptions != value)
                {
                    IWinPrinter printer = new WinPrinterData();
                    // The value is stored before the field changes; the result of the save is not
                    // checked.
                    printer.SetPrint(MinilabId, value); // Save it even if not valid
                    _printOptions = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Get or set the Duplex printer option
        /// </summary>
        public bool IsDuplex
        {
            get { return _selectedPage != null && _selectedPage.Invert; }
            set
            {
                // The setters need a selected page, because _selectedPage is used without a check.
                // The getters return false when no page is selected.
                if (_selectedPage.Invert != value)
                {
                    IWinPrinterPagesData wpd = new WinPrinterPagesData();
                    if (value && !winPrinterMode.HasFlag(WinPrinterMode.Invert))
                    {
                        winPrinterMode |= WinPrinterMode.Invert;
                    }
                    if (!value && winPrinterMode.HasFlag(WinPrinterMode.Invert))
                    {
                        winPrinterMode ^= WinPrinterMode.Invert;
                    }
                    // The page's flag changes only when the save succeeds. The notification is
                    // raised either way, so a bound control reads the value again and shows the
                    // stored state.
                    if (wpd.SaveOptionMode(MinilabId, _selectedPage.Name, winPrinterMode))
                    {
                        _selectedPage.Invert = value;
                    }
                    OnPropertyChanged("IsDuplex");
                }
            }
        }
        /// <summary>
        /// Get or Set the fill mode
        /// </summary>
        public bool IsFill
        {
            get { return _selectedPage != null && _selectedPage.Fill; }
            set
            {
                if (_selectedPage.Fill == value) { return; }
                winPrinterMode = SetWinPrinterMode(value, winPrinterMode, WinPrinterMode.Fill);
                IWinPrinterPagesData wpd = new WinPrinterPagesData();
                if (wpd.SaveOptionMode(MinilabId, _selectedPage.Name, winPrinterMode))
                {
                    _selectedPage.Fill = value;
                }
                OnPropertyChanged("IsFill");
            }
        }
        /// <summary>
        /// Get or Set the cropmarks mode.
        /// </summary>
        public bool CropMarks
        {
            get { return _selectedPage != null  && _selectedPage.CropMarks; }
            set
            {
                if (_selectedPage.CropMarks == value) { return; }
                winPrinterMode = SetWinPrinterMode(value, winPrinterMode, WinPrinterMode.CropMarks);
                IWinPrinterPagesData wpd = new WinPrinterPagesData();
                if (wpd.SaveOptionMode(MinilabId, _selectedPage.Name, winPrinterMode))
                {
                    _selectedPage.CropMarks = value;
                }
                OnPropertyChanged("CropMarks");
            }
        }
        /// <summary>
        /// Get or set the Center mode
        /// </summary>
        public bool Centre
        {
            get { return _selectedPage != null && _selectedPage.Centre; }
            set
            {
                if (_selectedPage.Centre == value) { return; }
                winPrinterMode = SetWinPrinterMode(value, winPrinterMode, WinPrinterMode.Center);
                IWinPrinterPagesData wpd = new WinPrinterPagesData();
                if (wpd.SaveOptionMode(MinilabId, _selectedPage.Name, winPrinterMode))
                {
                    _selectedPage.Centre = value;
                }
                OnPropertyChanged("Centre");
            }
        }
        /// <summary>
        /// Set or get the collate option
        /// *** Not supported
        /// </summary>
        public bool Collate
        {
            get { return _selectedPage != null && _selectedPage.Collate; }
            set
            {
                if (_selectedPage.Collate == value) { return; }
                winPrinterMode = SetWinPrinterMode(value, winPrinterMode, WinPrinterMode.Collate);
                IWinPrinterPagesData wpd = new WinPrinterPagesData();
                if (wpd.SaveOptionMode(MinilabId, _selectedPage.Name, winPrinterMode))
                {
                    _selectedPage.Collate = value;
                }
                OnPropertyChanged("Collate");
            }
        }
        /// <summary>
        /// Set or get the page number option
        /// *** Not supported
        /// </summary>
        public bool PageNumbers
        {
            get { return _selectedPage != null && _selectedPage.PageNumbers; }
            set
            {
                if (_selectedPage.PageNumbers == value) { return; }
                winPrinterMode = SetWinPrinterMode(value, winPrinterMode, WinPrinterMode.PageNumbers);
                IWinPrinterPagesData wpd = new WinPrinterPagesData();
                if (wpd.SaveOptionMode(MinilabId, _selectedPage.Name, winPrinterMode))
                {
                    _selectedPage.PageNumbers = value;
                }
                OnPropertyChanged("PageNumbers");
            }
        }

        /// <summary>
        /// Set or get printers
        /// </summary>
        public string[] Printers { get { return _printers; } set { _printers = value; OnPropertyChanged(nameof(SelectedPrinter)); } }
        /// <summary>
        /// Set or get the page names
        /// </summary>
        public ObservableCollection<DevModeData> PageNames { get; set; } = new ObservableCollection<DevModeData>();
        /// <summary>
        /// Store selected slot doesn't exist
        /// </summary>
        private bool _selectedNotExists = true;
        /// <summary>
        /// Selected slot doesn't exist
        /// </summary>
        public bool SelectedNotExists
        {
            get { return _selectedNotExists; }
            set
            {
                // Setting the same value raises no notification.
                if (_selectedNotExists == value) { return; }
                _selectedNotExists = value;
                OnPropertyChanged("SelectedNotExists");
            }
        }
        /// <summary>
        /// Store the text used to prompt for the Printer Selection
        /// </summary>
        private string _printerSelectionPrompt = null;
        /// <summary>
        /// Get or set the printer selection text
        /// </summary>
        public string PrinterSelectionPrompt
        {
            get { return _printerSelectionPrompt; }
            set
            {
                if (_printerSelectionPrompt == value) { return; }
                _printerSelectionPrompt = value;
                OnPropertyChanged("PrinterSelectionPrompt");
            }
        }
        /// <summary>
        /// Any error text
        /// </summary>
        private string _printerSelectionText = null;
        /// <summary>
        /// Set error message for printer selection
        /// </summary>
        public string PrinterSelectionText
        {
            get { return _printerSelectionText; }
            private set { _printerSelectionText = value; OnPropertyChanged("PrinterSelectionText"); }
        }
        /// <summary>
        /// Set the Parent Window of the Dialog
        /// </summary>
        public Window ParentWindow { private get; set; }
        /// <summary>
        /// Occurs when the output name is set
        /// </summary>
        /// <param name="sender">This sender</param>
        /// <param name="val">The arguments</param>
        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Only events for outputs of type "W" are handled, and a repeat of the current name
            // does nothing.
            if(val.MinilabType != "W") { return; } 
            if(val.Name == MinilabName) { return; } // No change

            await SetMinilabSettings(val.Name, val.MinilabId);
        }
        #endregion
        #region Storage
        /// <summary>
        /// Store the Minilab Name
        /// </summary>
        private string MinilabName { get; set; } = null;
        /// <summary>
        /// Store the Minilab ID
        /// </summary>
        private Guid MinilabId { get; set; } = Guid.Empty;
        /// <summary>
        /// Get the minilab setting
        /// </summary>
        /// <param name="minilabName"></param>
        /// <param name="minilabId"></param>
        /// <returns>Success</returns>
        private async Task<bool> SetMinilabSettings(string minilabName, Guid minilabId)
        {
            // The id is set before the await, but the name only after loading. A second event that
            // arrives during loading is therefore still compared against the old name.
            MinilabId = minilabId;
            IWinPrinter printer = new WinPrinterData();
            WinPrinterSettings wps = await printer.WinPrinterPagesAllSettingsAsync(minilabId);
            MinilabName = minilabName;
            if (wps.Printmode.HasValue)
            {
                // This assigns the field, not PrintOption, so loading does not write the value
                // straight back through SetPrint.
                _printOptions = (PrintOptions)wps.Printmode.Value;
            }
            else
            {
                // With no stored mode, Permissive is used.
                _printOptions = PrintOptions.Permissive;
            }
            // Copy the items to the data grid
            PageNames.Clear();
            if (wps.Pagenames != null)
            {
                foreach (IWinPrinterPageSetting item in wps.Pagenames)
                {
                    DevModeData dxn = new DevModeData
                    {
                        Id = item.Id,
                        Name = item.Name,
                        Schema = item.SchemaNumber,
                        PrinterName = _selectedPrinter
                    };
                    if (item.Mode.HasValue)
                    {
                        WinPrinterMode md = (WinPrinterMode)item.Mode.Value;
                        dxn.Invert = md.HasFlag(WinPrinterMode.Invert);
                        dxn.Fill = md.HasFlag(WinPrinterMode.Fill);
                        dxn.CropMarks = md.HasFlag(WinPrinterMode.CropMarks);
                        dxn.Centre = md.HasFlag(WinPrinterMode.Center);
                        dxn.Collate = md.HasFlag(WinPrinterMode.Collate);
                        dxn.PageNumbers = md.HasFlag(WinPrinterMode.PageNumbers);
                    }
                    PageNames.Add(dxn);
                   
                }
            }
            // This must come after PageNames is filled, because the setter picks its prompt text
            // from whether any pages exist.
            SelectedPrinter = wps.PrinterName;

            // A null name refreshes every binding, including PrintOption, which was set through
            // its field.
            OnPropertyChanged(null); // Refresh the UI
            // True when a name is known, even if no pages were found.
            return MinilabName != null;
        }
        #endregion
        /// <summary>
        /// Handle implementing INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// OnPropertyChanged notify the system
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // When the values are equal under the default comparer, the field is left alone and no
            // notification is raised.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
