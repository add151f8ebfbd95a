using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Notify;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace WalletsSetup
{
    /// <summary>
    /// Settings of one wallet output, type "T": the output its sheets are printed on, and its
    /// pages (one per wallet layout, each printed on a channel of that output). Nothing is loaded
    /// at construction; values arrive when such an output is selected.
    /// </summary>
    public sealed class WalletSetupViewData : INotifyPropertyChanged
    {
        private readonly IWalletData _walletData = new WalletData();
        private readonly IMinilab _minilab = new MinilabData();
        private IList<WalletMinilab> _outputs = new List<WalletMinilab>();
        private List<string> _channels = new List<string>();
        private string _attachedName;
        private WalletViewData _selectedPage;

        public WalletSetupViewData()
        {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Other types are ignored, and the output already shown is not loaded again
            // unless it was renamed.
            if (val.MinilabType == "T" && (val.MinilabId != MinilabId || val.Name != MinilabName))
            {
                await SetMinilabSettings(val.MinilabId, val.Name);
            }
        }

        /// <summary>
        /// Errors are logged here, because the caller is an async void handler.
        /// </summary>
        private async Task SetMinilabSettings(Guid minilabId, string minilabName)
        {
            try
            {
                _outputs = _walletData.WalletMinilabs();
                _attachedName = _walletData.GetAttachedMinilab(minilabName)?.Name;
                _channels = await GetChannels(_attachedName);
                MinilabId = minilabId;
                MinilabName = minilabName;
                _selectedPage = null;
                Pages.Clear();
                foreach (var page in _walletData.GetWalletPages(minilabName) ?? new List<WalletViewData>())
                {
                    // The page list leaves IsPortrait out; the single-page read has it.
                    page.IsPortrait = (await _walletData.GetWalletPageAsync(page.Id))?.IsPortrait;
                    Pages.Add(page);
                }
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
            }

            // A null property name refreshes every binding.
            Notify(null);
        }

        private async Task<List<string>> GetChannels(string outputName)
        {
            if (string.IsNullOrEmpty(outputName)) return new List<string>();
            return (await _minilab.GetChannelsMinilab(outputName)).Select(p => p.Channel).ToList();
        }

        private Guid MinilabId { get; set; }

        private string MinilabName { get; set; }

        /// <summary>
        /// The outputs a wallet can be printed on.
        /// </summary>
        public IList<WalletMinilab> Outputs => _outputs;

        /// <summary>
        /// The name of the output the wallet is printed on; null when none is attached.
        /// </summary>
        public string AttachedName => _attachedName;

        /// <summary>
        /// The channels of the attached output, offered for each page.
        /// </summary>
        public List<string> Channels => _channels;

        /// <summary>
        /// Attaches the wallet to the named output and offers that output's channels. Returns
        /// false, keeping the output attached before, when the save fails.
        /// </summary>
        public async Task<bool> AttachAsync(string outputName)
        {
            if (outputName == _attachedName) return true;
            var (newId, _) = await _walletData.SetAttachedMinilabAsync(MinilabName, outputName);
            if (newId != null)
            {
                _attachedName = outputName;
                _channels = await GetChannels(outputName);
                Notify(nameof(Channels));
            }
            Notify(nameof(AttachedName));
            return newId != null;
        }

        public ObservableCollection<WalletViewData> Pages { get; } = new ObservableCollection<WalletViewData>();

        /// <summary>
        /// The page being edited; its fields are bound directly and kept when it is saved.
        /// </summary>
        public WalletViewData SelectedPage
        {
            get => _selectedPage;
            set
            {
                if (value == _selectedPage) return;
                _selectedPage = value;
                Notify(nameof(SelectedPage));
            }
        }

        /// <summary>
        /// Adds a one-up page and selects it; it is stored only when saved.
        /// </summary>
        public void NewPage()
        {
            var page = new WalletViewData
            {
                Id = Guid.NewGuid(),
                MinilabName = MinilabName,
                PageName = "Page " + (Pages.Count + 1),
                Columns = 1,
                Rows = 1
            };
            Pages.Add(page);
            SelectedPage = page;
        }

        /// <summary>
        /// Saves the selected page. A page needs a name, and a name used by another page of this
        /// wallet is refused, because page names are the wallet's channels.
        /// </summary>
        public async Task<bool> SavePageAsync()
        {
            var page = SelectedPage;
            if (page == null || string.IsNullOrWhiteSpace(page.PageName)) return false;
            var id = _walletData.IsWalletPageDefined(MinilabName, page.PageName);
            if (id != null && id != page.Id) return false;
            var oldName = (await _walletData.GetWalletPageAsync(page.Id))?.PageName;
            var (success, isNameChanged) = await _walletData.SetWalletPageAsync(MinilabId, page);
            if (!success) return false;
            // The output's formats stored under the page name (its channels) follow a rename.
            if (isNameChanged)
                await ((IMinilabChannel)new MinilabChannelData()).UpdateRowSourceMinilabChannel(MinilabId, oldName, page.PageName);
            // Putting the page back in its place redraws its name in the list.
            Pages[Pages.IndexOf(page)] = page;
            _selectedPage = null;
            SelectedPage = page;
            return true;
        }

        /// <summary>
        /// Deletes the selected page and the formats stored under its name; a page never saved
        /// only leaves the list.
        /// </summary>
        public async Task<bool> DeletePageAsync()
        {
            var page = SelectedPage;
            if (page == null) return false;
            if (await _walletData.GetWalletPageAsync(page.Id) != null && !await _walletData.DeleteWalletPageAsync(page.Id))
                return false;
            Pages.Remove(page);
            SelectedPage = null;
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
