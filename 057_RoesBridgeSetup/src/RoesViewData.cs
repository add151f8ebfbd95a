using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Notify;
using OMInterfaces;
using OMInterfaces.BackPrint;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace RoesBridgeSetup
{
    /// <summary>
    /// Settings of one ROES/ORB output, type "O": the server and lab it sends orders to, where its
    /// images are found and fetched from, its temporary folder and backprint. Nothing is loaded at
    /// construction; values arrive when such an output is selected. Each setter saves first and
    /// keeps the new value only if the save succeeds.
    /// </summary>
    public sealed class RoesViewData : INotifyPropertyChanged
    {
        private readonly IRoesOrbData _roesOrbData = new RoesOrbData();
        private readonly IMinilab _minilab = new MinilabData();
        private List<BackprintList> _backprints = new List<BackprintList>();
        private RoesSettings _settings = new RoesSettings();

        public RoesViewData()
        {
            OutputNameShare.nameSetting += OutputNameShare_nameSetting;
        }

        private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
        {
            // Other types are ignored, and the output already shown is not loaded again
            // unless it was renamed.
            if (val.MinilabType == "O" && (val.MinilabId != MinilabId || val.Name != MinilabName))
            {
                await SetMinilabSettings(val.MinilabId, val.Name);
            }
        }

        /// <summary>
        /// Without a stored row the values and the output shown stay as they were. Errors are
        /// logged here, because the caller is an async void handler.
        /// </summary>
        private async Task SetMinilabSettings(Guid minilabId, string minilabName)
        {
            try
            {
                var settings = await _roesOrbData.RoesOrbAllSettingsAsync(minilabName);
                if (settings != null)
                {
                    _backprints = await BackPrints.GetBackprintListAsync();
                    MinilabId = minilabId;
                    MinilabName = minilabName;
                    // Kept as loaded, so loading writes nothing back.
                    _settings = settings;
                }
            }
            catch (Exception ex)
            {
                MessageLog.MessageLogInstance.AddMessage(ex, "Database error");
            }

            // A null property name refreshes every binding.
            Notify(null);
        }

        private Guid MinilabId { get; set; }

        private string MinilabName { get; set; }

        /// <summary>
        /// Saves a text setting through save; the value is kept only if the save succeeds, and the
        /// change is raised either way, so a bound control shows the kept value again.
        /// </summary>
        private void SetText(string value, string current, Func<string, string, bool> save, Action<string> keep,
            string propertyName)
        {
            if (value == current) return;
            if (save(MinilabName, value)) keep(value);
            Notify(propertyName);
        }

        public string LabId
        {
            get => _settings.LabId;
            set => SetText(value, _settings.LabId, _roesOrbData.SetLabId, v => _settings.LabId = v, nameof(LabId));
        }

        public string ServerUrl
        {
            get => _settings.ServerUrl;
            set => SetText(value, _settings.ServerUrl, _roesOrbData.SetServerUrl, v => _settings.ServerUrl = v,
                nameof(ServerUrl));
        }

        public string UserName
        {
            get => _settings.UserName;
            set => SetText(value, _settings.UserName, _roesOrbData.SetServerId, v => _settings.UserName = v,
                nameof(UserName));
        }

        public string ServerPassword
        {
            get => _settings.ServerPassword;
            set => SetText(value, _settings.ServerPassword, _roesOrbData.SetServerPassword,
                v => _settings.ServerPassword = v, nameof(ServerPassword));
        }

        /// <summary>
        /// Test mode sends to the ROES test server with test credentials instead of these.
        /// </summary>
        public bool IsTest
        {
            get => _settings.IsTest == true;
            set
            {
                if (_settings.IsTest == value) return;
                if (_roesOrbData.SetIsTest(MinilabName, value)) _settings.IsTest = value;
                Notify(nameof(IsTest));
            }
        }

        public bool IsRalrenoImage
        {
            get => _settings.IsRalrenoImage == true;
            set
            {
                if (_settings.IsRalrenoImage == value) return;
                if (_roesOrbData.SetIsRalrenoImage(MinilabName, value)) _settings.IsRalrenoImage = value;
                Notify(nameof(IsRalrenoImage));
            }
        }

        /// <summary>
        /// The web address the lab fetches the images from.
        /// </summary>
        public string ImageUrl
        {
            get => _settings.ImageUrl;
            set => SetText(value, _settings.ImageUrl, _roesOrbData.SetImageUrl, v => _settings.ImageUrl = v,
                nameof(ImageUrl));
        }

        public string ImageUser
        {
            get => _settings.ImageUser;
            set => SetText(value, _settings.ImageUser, _roesOrbData.SetImageUrlUser, v => _settings.ImageUser = v,
                nameof(ImageUser));
        }

        public string ImagePassword
        {
            get => _settings.ImagePassword;
            set => SetText(value, _settings.ImagePassword, _roesOrbData.SetImageUrlPassword,
                v => _settings.ImagePassword = v, nameof(ImagePassword));
        }

        /// <summary>
        /// The local folder the images are copied to for the lab to fetch.
        /// </summary>
        public string ImageLocal
        {
            get => _settings.ImageLocal;
            set => SetText(value, _settings.ImageLocal, _roesOrbData.SetImageLocal, v => _settings.ImageLocal = v,
                nameof(ImageLocal));
        }

        /// <summary>
        /// Where the order files are written before they are sent; stored as the output folder.
        /// </summary>
        public string TempFolder
        {
            get => _settings.TempFolder;
            set => SetText(value, _settings.TempFolder, _roesOrbData.SetTempFolder, v => _settings.TempFolder = v,
                nameof(TempFolder));
        }

        public List<BackprintList> Backprints => _backprints;

        public Guid? SelectedBackprint
        {
            get => _settings.Backprintid;
            set
            {
                if (value == _settings.Backprintid) return;
                if (_roesOrbData.SetBackprintId(MinilabId, value)) _settings.Backprintid = value;
                Notify(nameof(SelectedBackprint));
            }
        }

        /// <summary>
        /// In megapixels; null leaves the size unlimited by this output.
        /// </summary>
        public double? MaxImageSize
        {
            get => _settings.MaxImageSize;
            set
            {
                if (value == _settings.MaxImageSize) return;
                if (_minilab.SetMaxFileSize(MinilabId, value)) _settings.MaxImageSize = value;
                Notify(nameof(MaxImageSize));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
