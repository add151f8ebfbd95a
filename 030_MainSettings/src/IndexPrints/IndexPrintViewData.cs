/*
 * Edits one index print layout behind a tab. SelectedIndexPrintSetting holds the layout being
 * edited; its setter snapshots saved layouts for Reset and clears the changed flag. Change events
 * from the layout set IsChanged, which together with IsValid decides whether Save is enabled.
 * Saving writes the layout, reloads it from the store and replaces the edited object with the
 * reloaded one. Delete removes a saved layout from the store and its tab from the shared tab
 * collection in IndexPrintTabViewData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MainSettings.Properties;
using OMInterfaces;
using OMInterfaces.IndexPrint;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using Prism.Commands;

namespace MainSettings.IndexPrints
{
    public sealed class IndexPrintViewData : INotifyPropertyChanged
    {
        private ObservableCollection<IndexPrintSetting> IndexPrintEdits { get; set; } =
            new ObservableCollection<IndexPrintSetting>();

        public RalrenoSettings.SettingsChanged SettingsChanged { get; set; }

        public ICommand SaveCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        private readonly IIndexPrint indexPrintData = new IndexPrintData();

        public IndexPrintViewData()
        {
            SaveCommand = new DelegateCommand(OnSave, CanSave);
            DeleteCommand = new DelegateCommand(OnDelete, CanDelete);
        }

        private void UCIndexPrintSetup_indexSettingsChanged(object sender, RalrenoSettings.SettingsChangedArgs e)
        {
        }


        /// <summary>
        /// Only a layout with an Id, meaning one already saved, can be deleted.
        /// </summary>
        private bool CanDelete()
        {
            if (SelectedIndexPrintSetting == null) return false;
            return SelectedIndexPrintSetting.Id.HasValue;
        }

        private async void OnDelete()
        {
            if (!SelectedIndexPrintSetting.Id.HasValue) return;

            var msg = @"Delete " + SelectedIndexPrintSetting.Name + "?";
            var title = @"Delete";
            // The confirmation defaults to No.
            if (MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Question,
                    MessageBoxResult.No) ==
                MessageBoxResult.Yes)
            {
                var success = await indexPrintData.DeleteIndexPrintAsync(SelectedIndexPrintSetting.Id.Value);
                if (success)
                {
                    // The tab is found by matching the layout Id in the shared static collection.
                    var setting = IndexPrintTabViewData.IndexPrintTabs.FirstOrDefault(p =>
                        p.IndexPrintSetting.Id == SelectedIndexPrintSetting.Id.Value);
                    IndexPrintTabViewData.IndexPrintTabs.Remove(setting);
                }
                else
                {
                    MessageBox.Show(@"There was an error");
                }
            }
        }

        public string MinilabName
        {
            get => _minilabName;
            set
            {
                if (value == _minilabName) return;
                _minilabName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Save is offered only for a valid layout that has unsaved changes.
        /// </summary>
        private bool CanSave()
        {
            if (!IsValid) return false;
            return IsChanged;
        }

        private async void OnSave()
        {
            await SaveSettings();
        }

        private bool _isChanged;

        /// <summary>
        /// The setter raises CanExecuteChanged on Save rather than PropertyChanged, so bindings on
        /// IsChanged are not updated.
        /// </summary>
        public bool IsChanged
        {
            get => _isChanged;
            set
            {
                _isChanged = value;
                ((DelegateCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Example: a Width of 0.5 or a null Height fails. A Width of 10 and a Height of 15, with a
        /// name and a minilab name, pass.
        /// </summary>
        private bool IsValid
        {
            get
            {
                if (SelectedIndexPrintSetting == null) return false;
                if (string.IsNullOrWhiteSpace(SelectedIndexPrintSetting.Name)) return false;
                if (string.IsNullOrWhiteSpace(SelectedIndexPrintSetting.MinilabName)) return false;
                if (SelectedIndexPrintSetting.Width == null) return false;
                if (SelectedIndexPrintSetting.Height == null) return false;

                if (SelectedIndexPrintSetting.Width < 1) return false;
                if (SelectedIndexPrintSetting.Height < 1) return false;

                return true;
            }
        }

        private NotifyTaskCompletion<bool> GetMinilabChannel { get; set; }


        private async Task<bool> SaveSettings()
        {
            //new id
            var indexPrint = IndexPrintTabViewData.IndexPrintTabs.FirstOrDefault(p =>
                p.IndexPrintSetting.Id == SelectedIndexPrintSetting.Id);
            // A new Guid is issued when the layout has no Id or when no tab holds a layout with
            // that Id; a layout matched by Id keeps its Id.
            var id = indexPrint?.IndexPrintSetting.Id;
            if (id == null)
            {
                SelectedIndexPrintSetting.Id = Guid.NewGuid();
            }

            // A missing size is sent as 0, though IsValid already rejects missing sizes before
            // Save is enabled.
            var width = 0.0;
            if (SelectedIndexPrintSetting.Width != null)
            {
                width = SelectedIndexPrintSetting.Width.Value;
            }

            var height = 0.0;
            if (SelectedIndexPrintSetting.Height != null)
            {
                height = SelectedIndexPrintSetting.Height.Value;
            }

            // The layout editor has no logo choice, so no logo is stored with the layout.
            var my = await indexPrintData.AddIndexPrint(SelectedIndexPrintSetting.Id.Value,
                SelectedIndexPrintSetting.MinilabId, SelectedIndexPrintSetting.MinilabType,
                SelectedIndexPrintSetting.Name, SelectedIndexPrintSetting.Channel, width,
                height, false, null);

            // A failed write returns false and leaves IsChanged set, so Save stays enabled.
            if (my == null) return false;

            IsChanged = false;
            // The saved row is reloaded through the property setter. This takes a new snapshot for
            // Reset, clears NewItem and refreshes Delete; its edits are tracked as the first ones were.
            SelectedIndexPrintSetting = await indexPrintData.GetIndexPrint(my.Value);
            if (SelectedIndexPrintSetting != null)
                SelectedIndexPrintSetting.PropertyChanged += IndexPrintSetting_PropertyChanged;
            ((DelegateCommand)DeleteCommand).RaiseCanExecuteChanged();
            return true;
        }

        public void IndexPrintSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsChanged = true;
        }

        private string _selectedChannel;
        private IndexPrintSetting _selectedIndexPrintSetting;
        private bool _newItem;
        private string _minilabName;
        private IndexPrintBase _originalIndexPrintSetting;

        public string SelectedChannel
        {
            get => _selectedChannel;
            set
            {
                if (value == _selectedChannel) return;
                _selectedChannel = value;


                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Restores only Channel, Name, Height and Width from the snapshot. Those assignments may
        /// raise change events that set IsChanged, so the flag is cleared after them. With no
        /// snapshot, only the flag is cleared.
        /// </summary>
        public void Reset()
        {
            if (_originalIndexPrintSetting != null)
            {
                SelectedIndexPrintSetting.Channel = _originalIndexPrintSetting.Channel;
                SelectedIndexPrintSetting.Name = _originalIndexPrintSetting.Name;
                SelectedIndexPrintSetting.Height = _originalIndexPrintSetting.Height;
                SelectedIndexPrintSetting.Width = _originalIndexPrintSetting.Width;
            }

            IsChanged = false;
        }

        public IndexPrintSetting SelectedIndexPrintSetting
        {
            get => _selectedIndexPrintSetting;
            set
            {
                if (Equals(value, _selectedIndexPrintSetting)) return;
                _selectedIndexPrintSetting = value;
                // Only layouts with an Id are snapshotted, so Reset on a layout that was never
                // saved changes no fields.
                if (_selectedIndexPrintSetting?.Id != null)
                {
                    _originalIndexPrintSetting = _selectedIndexPrintSetting.Copy();
                }
                else
                {
                    _originalIndexPrintSetting = null;
                }

               

                // A layout without an Id is shown as a new item.
                if (_selectedIndexPrintSetting != null && _selectedIndexPrintSetting.Id == null)
                {
                    NewItem = true;
                }
                else
                {
                    NewItem = false;
                }

                // Cleared last, so that the snapshot and the flags all describe the newly selected
                // layout.
                IsChanged = false;
                OnPropertyChanged();
                ((DelegateCommand)DeleteCommand).RaiseCanExecuteChanged();
            }
        }

        public bool NewItem
        {
            get => _newItem;
            set
            {
                if (value == _newItem) return;
                _newItem = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
