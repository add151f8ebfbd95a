/*
 * Manages the index print layouts shown as tabs and the layout chosen for each minilab output.
 * IndexPrintTabViewData keeps one static tab collection, shared by every instance and by
 * IndexPrintViewData, and RefreshIndexPrints rebuilds it from the store. OnAssign creates new tabs
 * from the chosen output's channel data and selects them. Switching tabs guards unsaved edits and
 * hands the tab's setting to that tab's own IndexPrintViewData. IndexPrintOutputViewData loads one
 * minilab's print option and assigned layout when its name is set, and writes later changes
 * straight back to the store.
 */
using MainSettings.DataContextData;
using OMInterfaces;
using OMInterfaces.IndexPrint;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;


namespace MainSettings.IndexPrints
{
    /// <summary>
    /// Holds the index print option and the assigned layout for the minilab named in MinilabName.
    /// </summary>
    public sealed class IndexPrintOutputViewData : INotifyPropertyChanged

    {
        private string _minilabName;
        private NotifyTaskCompletion<bool> _selectedEnumSuccess;
        private OrderIndexEnum _selectedIndexEnum;
        private IndexPrintSetting _selectedIndexPrintSetting;

        public string MinilabName
        {
            get => _minilabName;
            set
            {
                if (value == _minilabName)
                {
                    return;
                }
                // A null name is ignored, so the previous minilab's data stays loaded.
                if (value == null)
                {
                    return;
                }
                _minilabName = value;
                // The load runs asynchronously, so the setter returns before the values arrive.
                // The loaded values are announced through their own change notifications.
                _selectedEnumSuccess = new NotifyTaskCompletion<bool>(GetSelectedIndex(_minilabName));
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Loads into the backing fields rather than through the setters, so loaded values are not
        /// written back to the store. A missing or empty Guid for the assigned layout leaves the
        /// layout null.
        /// </summary>
        private async Task<bool> GetSelectedIndex(string minilabName)
        {
            IMinilab minilabdata = new MinilabData();
            _selectedIndexEnum  = await minilabdata.GetIdPrintOption(minilabName);
            OnPropertyChanged(nameof(SelectedIndexEnum));
            var ipsid =  await  minilabdata.GetIndexPrintSetting(minilabName);
            IIndexPrint indexprintdata = new IndexPrintData();
            if (ipsid != null && ipsid != Guid.Empty)
            {
                _selectedIndexPrintSetting =  await indexprintdata.GetIndexPrint(ipsid.Value);
            }
            else
            {
                _selectedIndexPrintSetting = null;
            }
            OnPropertyChanged(nameof(SelectedIndexPrintSetting));
            return true;
        }

        public OrderIndexEnum  SelectedIndexEnum
        {
            get => _selectedIndexEnum;
            set
            {
                if (value == _selectedIndexEnum)
                {
                    return;
                }

                // The option is stored first and kept only on success. The change is raised either
                // way, so bound controls read back the value actually held.
                if (((IMinilab)new MinilabData()).SetIdPrintOption(MinilabName, value))
                {
                    _selectedIndexEnum = value;
                }
                OnPropertyChanged();
            }
        }

        private IndexPrintSetting SelectedIndexPrintSetting
        {
            get => _selectedIndexPrintSetting;
            set
            {
                if (value == _selectedIndexPrintSetting)
                {
                    return;
                }

                // A null layout clears the minilab's assignment; otherwise the layout's Id is
                // stored. The field changes only when the store reports success.
                IMinilab minilabdata = new MinilabData();
                if (value == null)
                {
                    if (minilabdata.SetIndexPrintSetting(MinilabName, null))
                    {
                        _selectedIndexPrintSetting = value;
                    }
                }
                else
                {
                    if (minilabdata.SetIndexPrintSetting(MinilabName, value.Id))
                    {
                        _selectedIndexPrintSetting = value;
                    }
                }
                
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// View model for the list of layout tabs and for creating new tabs.
    /// </summary>
    public class IndexPrintTabViewData : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance and IndexPrintViewData.OnDelete work on the same tabs.
        /// </summary>
        public static ObservableCollection<UcIndexPrintTab> IndexPrintTabs { get; set; } = new ObservableCollection<UcIndexPrintTab>();
        
        private UcIndexPrintTab _selectedIndexPrintTab;
        private bool _newItem;
        /// <summary>
        /// Static, so the pending name is shared by all instances. The RaiseCanExecuteChanged call
        /// in NewName only reaches the instance whose setter ran.
        /// </summary>
        public static string _newName;
        
        public ICommand AddCommand { get; set; }
        public ICommand AssignCommand { get; set; }

        public IndexPrintTabViewData()
        {
            AddCommand = new DelegateCommand(OnAdd, CanAdd);
            // Assign is always enabled. Its argument is cast to OutputSetting in OnAssign.
            AssignCommand = new DelegateCommand<object>(OnAssign, CanAssign);
        }

        private bool CanAssign(object args)
        {
            return true;
        }

        /// <summary>
        /// Builds a tab named NewName from the output's channel data. A rejected header name yields
        /// a null tab, and in that case nothing is selected or changed.
        /// </summary>
        private void OnAssign(object obj)
        {
            ChannelEventArgs channelEventArgs = ((OutputSetting)obj).GetChannelEventArgs();
            UcIndexPrintTab tab = AddUcIndexPrintTab(NewName);
            if (tab == null)
            {
                return;
            }

            // Selecting first makes the setter hand the tab's IndexPrintSetting to its view data.
            // The assignments below write to the new tab's own setting, which is that same object.
            SelectedIndexPrintTab = tab;

            tab.IndexPrintSetting.Name = NewName;
            tab.IndexPrintSetting.MinilabName = channelEventArgs.MlName;
            tab.IndexPrintSetting.MinilabType = channelEventArgs.MlType;
            tab.IndexPrintSetting.MinilabId = channelEventArgs.MlId;
            tab.IndexPrintSetting.Id = channelEventArgs.indexprintId;
            tab.IndexPrintSetting.Channel = channelEventArgs.Channel;
            tab.IndexPrintSetting.Width = channelEventArgs.Width;
            tab.IndexPrintSetting.Height = channelEventArgs.Height;

            // Clearing the name also disables Add again, through CanAdd.
            NewName = string.Empty;
            NewItem = false;
        }

        /// <summary>
        /// Example: with tabs "Small" and "Large", a NewName of "Large" disables Add. "large"
        /// enables it, because the name check compares case-sensitively. "  " disables it.
        /// </summary>
        private bool CanAdd()
        {
            if (string.IsNullOrWhiteSpace(NewName))
            {
                return false;
            }

            if (CheckName(NewName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add only switches the view into new-item mode; OnAssign creates the tab once an output
        /// has been chosen.
        /// </summary>
        private void OnAdd()
        {
            NewItem = true;
        }

        private bool CheckName(string name)
        {
            return IndexPrintTabs.Any(p => p.HeaderName == name);
        }

        public UcIndexPrintTab SelectedIndexPrintTab
        {
            get
            {
                return _selectedIndexPrintTab;
            }
            set
            {
                //->> prevent deselect
                var deselectedItem = _selectedIndexPrintTab;
                if (Equals(value, _selectedIndexPrintTab))
                    return;
                _selectedIndexPrintTab = value;

                // Only the tab being left is checked; if it has unsaved edits, the user is asked
                // before the switch.
                if (deselectedItem != null && deselectedItem.ViewData.IsChanged)
                {
                    MessageBoxResult result = MessageBox.Show("Items have changed, change without saving?", "Save", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                    {
                       // Restoring the old tab and raising the change makes a bound tab control
                       // move its selection back.
                       _selectedIndexPrintTab = deselectedItem;
                       OnPropertyChanged();
                        return;
                    }
                    else
                    {
                       
                       // A saved layout is rolled back to its snapshot; an unsaved one is left as
                       // it is.
                       if (deselectedItem.IndexPrintSetting.Id != null)
                       {
                            
                            deselectedItem.ViewData.Reset();
                       }
                    }
                }

                if( _selectedIndexPrintTab != null)
                {
                    // Handing the setting to the view data takes a new snapshot and clears
                    // IsChanged, so each selection starts with no pending changes.
                    _selectedIndexPrintTab.ViewData.SelectedIndexPrintSetting = _selectedIndexPrintTab.IndexPrintSetting;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns null without adding anything when assigning the header throws; otherwise the tab
        /// joins the shared collection.
        /// </summary>
        private static UcIndexPrintTab AddUcIndexPrintTab(string name)
        {
            var tab = new UcIndexPrintTab();
            tab.IndexPrintSetting = new IndexPrintSetting();
            // Every change event the setting raises marks the tab's view data as changed, which
            // can enable its Save command.
            tab.IndexPrintSetting.PropertyChanged += tab.ViewData.IndexPrintSetting_PropertyChanged;
            try
            {
                tab.HeaderName = name;
            }
            catch (Exception)
            {
                MessageBox.Show(name + " That name is not valid, try another name", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }

            IndexPrintTabs.Add(tab);
            return tab;
        }

        private static void AddUcIndexPrintTab(IndexPrintSetting indexPrintSetting)
        {
            var tab = new UcIndexPrintTab();
            tab.IndexPrintSetting = indexPrintSetting;
            tab.IndexPrintSetting.PropertyChanged += tab.ViewData.IndexPrintSetting_PropertyChanged;
            tab.HeaderName = indexPrintSetting.Name;
            IndexPrintTabs.Add(tab);
        }

        /// <summary>
        /// The store is read before the collection is cleared, so the old tabs stay in place during
        /// the load. Settings with no Id or an empty Guid get no tab.
        /// </summary>
        public static async Task RefreshIndexPrints()
        {
            var ips = await ((IIndexPrint)new IndexPrintData()).GetIndexPrintSettingsAsync();
            IndexPrintTabs.Clear();
            foreach (var indexPrintSetting in ips)
            {
                if (indexPrintSetting.Id != null && indexPrintSetting.Id != Guid.Empty)
                {
                    AddUcIndexPrintTab(indexPrintSetting);
                }
            }
        }

        public string NewName
        {
            get => _newName;
            set
            {
                if (value == _newName)
                {
                    return;
                }
                _newName = value;
                ((DelegateCommand)AddCommand).RaiseCanExecuteChanged();
                OnPropertyChanged();
            }
        }

        public bool NewItem
        {
            get => _newItem;
            set
            {
                if (value == _newItem)
                {
                    return;
                }

                _newItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads through to the app settings and raises no change notification.
        /// </summary>
        public bool IsPro
        {
            get => OutputData.AppSettings.IsPro;
        }

       

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
