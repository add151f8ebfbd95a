/*
 * Holds one machine's PDF options in memory as a WPF view model and writes every change through to
 * the OMSqlite2020a data classes. When OutputNameShare.nameSetting names a different machine of
 * type "A", it loads that machine's settings and splits the Options flags into IgnoreQty, Invert,
 * Collate and PageSetting. Each option setter rebuilds the combined flags through GetOption,
 * writes them to the store, and updates its backing field only if the write succeeds, then raises
 * PropertyChanged so the UI re-reads the real value. Page and channel lists are queried again from
 * the database on each get.
 */
using Microsoft.Win32;
using OMInterfaces;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace PdfSetup2
{
    public class Pdfs : INotifyPropertyChanged
    {
        /// <summary>
        /// Store access for the per-machine settings row and the page-size table, kept for the
        /// lifetime of the view model.
        /// </summary>
        IPdfData pdfData = new OMSqlite2020a.PdfData();
        IPdfPagesData pdfPagesData = new OMSqlite2020a.PdfPagesData();


        bool _useFolders;
        bool _ignoreQty;
        bool _invert;
        bool _collate;
        /// <summary>
        /// In-memory copy of the loaded settings. The setters change its Options, Usepages and
        /// Usefolders, so the next GetOption call starts from the latest values, and
        /// SetMinilabSettings replaces it when another machine loads.
        /// </summary>
        private PdfSettings _pdfSettings = new PdfSettings();

        ObservableCollection<PdfRecord> _pages;
        List<CheckedListItem> _availablePagesByName;
        public DelegateCommand<Object> RadioButtonCommand { get; set; }
        private PdfPageSetting _pageSetting;

        /// <summary>
        /// Subscribes to the shared machine-selection event. Until that event fires, MinilabName is
        /// null and the folder and page-name lists return null.
        /// </summary>
        public Pdfs()
        {
            RadioButtonCommand = new DelegateCommand<object>(OnOption);

            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }



        // set the enum if the radio button changes
        void OnOption(Object obj)
        {
            // The parameter is the radio button's CommandParameter string. Any value other than
            // "none", "ralreno" or "custom" is ignored.
            string buttonOption = obj as string;
            if (buttonOption == null)
                return;
            switch (buttonOption)
            {
                case "none":
                    PageSetting = PdfPageSetting.none;
                    break;
                case "ralreno":
                    PageSetting = PdfPageSetting.ralreno;
                    break;
                case "custom":
                    PageSetting = PdfPageSetting.custom;
                    break;
                default:
                    break;
            }
        }


        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Only events for machine type "A" are handled, and selecting the machine already
            // loaded does nothing, so there is no reload and no notification.
            if (val.MinilabType == "A"
                && val.Name != MinilabName)
                await SetMinilabSettings(val.Name);
        }


        private async Task SetMinilabSettings(string minilabName)
        {

            var settings = await pdfData.PdfAllSettings(minilabName);

            // When no settings come back, the previous machine's values and MinilabName stay in
            // place, but Notify(null) still runs.
            if (settings != null)
            {
                _pdfSettings = settings;
                MinilabName = minilabName;
                _ignoreQty = GetForceQty(_pdfSettings.Options);
                _invert = GetInvert(_pdfSettings.Options);
                _collate = GetCollate(_pdfSettings.Options);
                // The page mode depends on both the flag bits and the separate Usepages column, so
                // both are passed.
                _pageSetting = GetUseRalrenoPage(_pdfSettings.Options, _pdfSettings.Usepages);
                // A null Usefolders in the store counts as folders off.
                if (_pdfSettings.Usefolders.HasValue)
                    _useFolders = _pdfSettings.Usefolders.Value;
                else
                    _useFolders = false;
            }

            // A null property name tells WPF bindings that every property changed, so all bound
            // controls read again.
            Notify(null);
        }

        /// <summary>
        /// The dakispage flag takes precedence and gives ralreno. Otherwise, with the none flag,
        /// Usepages true gives custom and false or null gives none. For example, Options holding
        /// none with Usepages true gives custom.
        /// </summary>
        private static PdfPageSetting GetUseRalrenoPage(PdfOption pdfOption, bool? usePages)
        {
            if (pdfOption.HasFlag(PdfOption.dakispage))
                return PdfPageSetting.ralreno;
            else if (pdfOption.HasFlag(PdfOption.none))
            {
                if (usePages != null && usePages.Value)
                    return PdfPageSetting.custom;
                else
                    return PdfPageSetting.none;
            }
            else
                return PdfPageSetting.none;
        }

        private static bool GetUseNonePage(PdfOption pdfOption)
        {
            if (pdfOption.HasFlag(PdfOption.none))
                return true;
            else
                return false;
        }

        private static bool GetForceQty(PdfOption pdfOption)
        {
            if (pdfOption.HasFlag(PdfOption.forceqty))
                return true;
            else
                return false;
        }

        private static bool GetInvert(PdfOption pdfOption)
        {
            if (pdfOption.HasFlag(PdfOption.invert))
                return true;
            else
                return false;
        }

        private static bool GetCollate(PdfOption pdfOption)
        {
            if (pdfOption.HasFlag(PdfOption.collate))
                return true;
            else
                return false;
        }



        /// <summary>
        /// Name of the loaded machine, passed as the key to every store call that takes a machine.
        /// </summary>
        private string MinilabName
        {
            get;
            set;
        }


        /// <summary>
        /// Lets the host refresh all bindings after a dialog has changed data behind this object.
        /// </summary>
        public void TriggerUpdate()
        {
            Notify(null);
        }



        #region Page
        public PdfPageSetting PageSetting
        {
            get
            {
                return _pageSetting;
            }

            // Private, so it changes only through RadioButtonCommand. Usepages is set first
            // because GetOption writes it to the store together with the flags.
            private set
            {
                if (value == _pageSetting)
                    return;

                if (value == PdfPageSetting.custom)
                    _pdfSettings.Usepages = true;
                else
                    _pdfSettings.Usepages = false;


                // The backing field changes only when the store accepts the options write.
                if (GetOption(value,
                              _pdfSettings.Usepages,
                              _pdfSettings.Usefolders,
                              IgnoreQty,
                              Invert,
                              Collate))
                {
                    _pageSetting = value;
                }

                // IgnoreQty and Invert are notified as well, so their controls refresh along with
                // the mode change.
                Notify("PageSetting");
                Notify("IgnoreQty");
                Notify("Invert");
            }
        }

        /// <summary>
        /// Creates a new data object for each call and writes the page's enabled state for the
        /// current machine without raising any property change.
        /// </summary>
        public void SetPage(Guid id, bool setting)
        {
            IPdfPagesData data = new OMSqlite2020a.PdfPagesData();
            data.SetPage(MinilabName, id, setting);
        }

        #endregion


        #region Helpers

        /// <summary>
        /// Writes the use-pages and use-folders values and then the options flags to the store, and
        /// returns only the result of the options write.
        /// </summary>
        private bool GetOption(
            PdfPageSetting pageSetting,
            bool? usePages,
            bool? useFolders,
            bool ignoreQty,
            bool invert,
            bool collate)
        {
            // Starts from the stored flags so bits not handled here are kept.
            // PdfOption uses the MinilabOption bits, so the flags convert one to one.
            MinilabOption curentSetting = (MinilabOption)_pdfSettings.Options;
            GetOption(ref curentSetting, pageSetting, usePages, ignoreQty, invert, collate);

            _pdfSettings.Options = (PdfOption)curentSetting;


            if (usePages != null && usePages.Value)
                pdfData.SetUsePages(MinilabName, true);
            else
                pdfData.SetUsePages(MinilabName, false);

            if (useFolders != null && useFolders.Value)
                pdfData.SetUseFolders(MinilabName, true);
            else
                pdfData.SetUseFolders(MinilabName, false);

            return pdfData.SetOption(MinilabName, _pdfSettings.Options);
        }


        /// <summary>
        /// Sets or clears each managed bit from its argument, so those bits end up depending only
        /// on the arguments. For example, forceQty true and invert false on a value with invert set
        /// leave forceqty set and invert cleared.
        /// </summary>
        void GetOption(
            ref MinilabOption option,
            PdfPageSetting pageSetting,
            bool? usePages,
            bool forceQty,
            bool invert,
            bool collate)
        {

            if (forceQty)
                OptionSetter.SetOption(ref option, MinilabOption.forceqty);
            else
                OptionSetter.RemoveOption(ref option, MinilabOption.forceqty);

            if (invert)
                OptionSetter.SetOption(ref option, MinilabOption.invert);
            else
                OptionSetter.RemoveOption(ref option, MinilabOption.invert);




            if (collate)
                OptionSetter.SetOption(ref option, MinilabOption.collate);
            else
                OptionSetter.RemoveOption(ref option, MinilabOption.collate);


            // Only the ralreno mode sets dakispage. The custom and none modes both clear it.
            if (pageSetting == PdfPageSetting.ralreno)
                OptionSetter.SetOption(ref option, MinilabOption.dakispage);
            else
                OptionSetter.RemoveOption(ref option, MinilabOption.dakispage);



        }
        static void SetOption(ref PdfPageSetting curentMinilabOption, PdfPageSetting minilabOption)
        {
            curentMinilabOption = curentMinilabOption | minilabOption;
        }
        static void RemoveOption(ref PdfPageSetting curentMinilabOption, PdfPageSetting minilabOption)
        {
            curentMinilabOption =
                (PdfPageSetting)((int)curentMinilabOption & ~(int)minilabOption);
        }
        #endregion



        #region folders

        /// <summary>
        /// Writes only the use-folders value, not the option flags. The field and
        /// _pdfSettings.Usefolders change only when that store write succeeds.
        /// </summary>
        public bool UseFolders
        {
            get
            {
                return _useFolders;
            }
            set
            {
                if (value == _useFolders)
                    return;

                if (pdfData.SetUseFolders(MinilabName, value))
                {
                    _useFolders = value;
                    _pdfSettings.Usefolders = value;
                }

                Notify("UseFolders");
            }
        }



        #endregion

        #region forceqty
        public bool IgnoreQty
        {
            get
            {
                return _ignoreQty;
            }

            set
            {
                if (value == _ignoreQty)
                    return;

                // The new value goes in its own slot while the other flags come from the current
                // properties, so one call stores the whole combined set. Invert and Collate follow
                // the same pattern.
                if (GetOption(PageSetting,
                              _pdfSettings.Usepages,
                              _pdfSettings.Usefolders,
                              value,
                              Invert,
                              Collate))
                    _ignoreQty = value;

                Notify("IgnoreQty");

            }
        }



        #endregion



        #region invert
        public bool Invert
        {
            get
            {
                return _invert;
            }
            set
            {
                if (value == _invert)
                    return;

                if (GetOption(PageSetting,
                              _pdfSettings.Usepages,
                              _pdfSettings.Usefolders,
                              IgnoreQty,
                              value,
                              Collate))
                    _invert = value;

                Notify("Invert");

            }
        }
        #endregion

        #region Collate

        public bool Collate
        {
            get
            {
                return _collate;
            }

            set
            {
                if (value == _collate)
                    return;

                if (GetOption(PageSetting,
                              _pdfSettings.Usepages,
                              _pdfSettings.Usefolders,
                              IgnoreQty,
                              Invert,
                              value))
                    _collate = value;

                Notify("Collate");
            }
        }



        #endregion









        #region pages
        /// <summary>
        /// Each get builds a new collection from the store, so Notify("Pages") after a save or
        /// delete is enough to show the new list.
        /// </summary>
        public ObservableCollection<PdfRecord> Pages
        {
            get
            {
                _pages = new ObservableCollection<PdfRecord>(pdfPagesData.GetPages());
                return _pages;
            }
        }

        public List<CheckedListItem> AvailablePagesByName
        {
            get
            {

                // Returns null before any machine is loaded, otherwise reads the page names for
                // that machine again on each get.
                if (string.IsNullOrEmpty(MinilabName))
                    return null;
                _availablePagesByName = OMSqlite2020a.PdfPagesData.AvailablePagesByName(MinilabName);
                return _availablePagesByName;
            }
            set
            {
                _availablePagesByName = value;
            }
        }


        /// <summary>
        /// Both SavePage and both DeletePage overloads notify Pages whatever the store returns, so
        /// the page grid always reloads.
        /// </summary>
        public bool SavePage(
            decimal width,
            decimal length,
            decimal? border,
            string units)
        {
            var flag = pdfPagesData.SavePage(width, length, border, units);
            Notify("Pages");
            return flag;
        }

        public bool SavePage(string channel,
            decimal? border,
            string units)
        {

            var flag = pdfPagesData.SavePage(channel, border, units);
            Notify("Pages");
            return flag;
        }

        public bool DeletePage(string channel)
        {
            var flag = pdfPagesData.DeletePage(channel);
            Notify("Pages");
            return flag;
        }

        public bool DeletePage(List<Guid> ids)
        {
            var flag = pdfPagesData.DeletePage(ids);
            Notify("Pages");
            return flag;
        }
        #endregion




        #region channel
        /// <summary>
        /// Adds a channel row for the current machine, then notifies PdfFolders so its getter reads
        /// the rows again.
        /// </summary>
        public bool AddChannel(string channel, string description)
        {
            IChannnel data = new OMSqlite2020a.ChannelsData();
            var flag = data.InsertRow(MinilabName, channel, description);
            Notify("PdfFolders");
            return flag;
        }



        /// <summary>
        /// The folders stored as this machine's channels, re-read on every get, so
        /// Notify("PdfFolders") refreshes the folders list. Null until a machine is selected.
        /// </summary>
        public List<ChannelItem> PdfFolders
        {
            get
            {
                if (string.IsNullOrEmpty(MinilabName))
                    return null;
                IChannnel data = new OMSqlite2020a.ChannelsData();
                return data.GetMlChannels(MinilabName);
            }
        }

        /// <summary>
        /// Deletes rows by id alone, without a machine name, and then refreshes the folders list.
        /// </summary>
        public bool DeleteChannels(List<Guid> guids)
        {
            IChannnel data = new OMSqlite2020a.ChannelsData();
            var flag = data.DeleteRow(guids);
            Notify("PdfFolders");
            return flag;
        }
        #endregion





        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, and null refreshes every binding, as used
        /// after a machine loads.
        /// </summary>
        void Notify(string property)
        {

            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
