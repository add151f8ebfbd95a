/*
 * Holds one output's channel and option choices for a bound UI and turns them into a
 * ChannelEventArgs. Setters raise PropertyChanged, and some also announce dependent properties
 * such as EditChannelVisible and AssignEnabled. Changing the selected channel or its text clears
 * IsSaved. Reading AssignEnabled recomputes whether assignment is allowed and raises Assigned when
 * that answer changes. Setting MinilabName to null resets the channel, index print and check box
 * state. GetChannelEventArgs builds the event data, with GetOption and GetIndexId deciding which
 * options apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using OMInterfaces.IndexPrint;

namespace OMInterfaces
{
    /// <summary>
    /// Receives the new IsAssignEnabled value, with the OutputSetting whose value changed as the
    /// sender.
    /// </summary>
    public delegate void OutputAssign(object sender, bool enabled);
    /// <summary>
    /// These properties hide the base class's same-named auto-properties. Values set through an
    /// OutputSettingBase reference go to separate storage from the fields read and compared here.
    /// </summary>
    public sealed class OutputSetting : OutputSettingBase, INotifyPropertyChanged, IEquatable<OutputSetting>
    {
        private int _channelWidth = 60;
        private string _channelPrompt;
        private bool _indexPrintVisible;
        private bool _checkBoxVisible;
        private string _checkBoxContent;
        private string _buttonContent;
        private string _minilabName;
        private Guid _mlId;
        private string _mlType;
        private bool _indexSelectionVisible;
        private ObservableCollection<IndexPrintSetting> _indexPrintSettings = new ObservableCollection<IndexPrintSetting>();
        public event OutputAssign Assigned;

        private void OnAssigned(bool enabled)
        {
            Assigned?.Invoke(this, enabled);
        }

        /// <summary>
        /// Has an effect only when MinilabName is non-null, because the setter returns early on an
        /// unchanged value; in that case it runs the full reset.
        /// </summary>
        public void Reset()
        {
            MinilabName = null;
        }

        

        public string MinilabName
        {
            get { return _minilabName; }
            set
            {
                if (value == _minilabName)
                    return;
                _minilabName = value;
                // A null name empties the channel list, selection text, prompt and index print
                // list, clears both check states and hides the index print and check box controls;
                // SelectedChData is left as it was.
                if (_minilabName == null)
                {
                    ChannelList.Clear();
                    SelectedChannelText = string.Empty;
                    ChannelPrompt = string.Empty;
                    IndexPrintSettings.Clear();
                    // This nulls the private field, not the IndexPrintSettings auto-property
                    // cleared above, so the bound collection stays in place, empty.
                    _indexPrintSettings = null;
                    IndexChecked = false;
                    IsChecked = false;
                    IndexPrintVisible = false;
                    CheckBoxVisible = false;

                }

                // A null property name tells listeners that all properties changed, so every
                // binding re-reads after a rename or reset.
                OnPropertyChanged(null);
            }
        }

        public bool NoSetting { get; set; }

        /// <summary>
        /// The text is set first. Then, if channels are loaded, the entry whose Channel matches it
        /// is selected. With no match, SelectedChData becomes null and the text stays as given.
        /// Each value that actually changes clears IsSaved.
        /// </summary>
        public void LoadSelection(string selectedChannel)
        {
          
            SelectedChannelText = selectedChannel;
            if (ChannelList.Any())
                SelectedChData = ChannelList.FirstOrDefault(p => p.Channel == selectedChannel);
        }

        private bool _enableSelection = true;
        public bool EnableSelection
        {
            get { return _enableSelection; }
            set
            {
                if (value == _enableSelection)
                    return;
                _enableSelection = value;
                OnPropertyChanged("EnableSelection");
            }
        }

        public Guid MlId
        {
            get { return _mlId; }
            set
            {
                if (value.Equals( _mlId))
                    return;
                _mlId = value;
                OnPropertyChanged("MlId");
            }
        }

        public string MlType
        {
            get { return _mlType; }
            set
            {
                if (value == _mlType)
                    return;
                _mlType = value;
                OnPropertyChanged("MlType");
            }
        }

        public string ChannelPrompt
        {
            get { return _channelPrompt; }
            set
            {
                if (value == _channelPrompt)
                    return;
                _channelPrompt = value;
                OnPropertyChanged("ChannelPrompt");
                // The prompt feeds how the edit-channel state and AssignEnabled are shown, so both
                // are announced for re-reading.
                OnPropertyChanged("EditChannelVisible");
                OnPropertyChanged("AssignEnabled");
            }
        }

        public bool IndexPrintVisible
        {
            get { return _indexPrintVisible; }
            set
            {
                if (value == _indexPrintVisible)
                    return;
                _indexPrintVisible = value;
                OnPropertyChanged("IndexPrintVisible");
            }
        }

        /// <summary>
        /// Computed on each read. Its change is announced only by the all-properties notice from
        /// MinilabName or Refresh, not when the list itself is edited.
        /// </summary>
        public bool IndexSelectionVisible => IndexPrintSettings.Count > 0;



        private bool _indexChecked;
        private bool _isChecked;

       

        public ObservableCollection<IndexPrintSetting> IndexPrintSettings { get; set; } =
            new ObservableCollection<IndexPrintSetting>();


        public int ChannelWidth
        {
            get { return _channelWidth; }
            set
            {
                if (value == _channelWidth)
                    return;
                _channelWidth = value;
                OnPropertyChanged("ChannelWidth");
            }
        }

        /// <summary>
        /// Refills the existing collection instead of replacing it, so bindings keep the same
        /// instance. ShowChannel is announced because it depends on the item count. A null argument
        /// throws on enumeration after the list has already been cleared.
        /// </summary>
        public void AddChannelList(IList<ChData> chDatas)
        {
            ChannelList.Clear();
            foreach (ChData channel in chDatas)
                ChannelList.Add(channel);
            OnPropertyChanged("ShowChannel");
        }

        private ObservableCollection<ChData> _channelList = new ObservableCollection<ChData>();

        public ObservableCollection<ChData> ChannelList
        {
            get { return _channelList; }
            set
            {
                if (Equals(value, _channelList))
                    return;
                _channelList = value;
                OnPropertyChanged("ChannelList");
            }
        }

        private ChData _selectedChData;

        public ChData SelectedChData
        {
            get { return _selectedChData; }
            set
            {
                if (Equals(value, _selectedChData))
                    return;
                _selectedChData = value;
                // A null selection leaves SelectedChannelText unchanged. A non-null one copies its
                // Channel into the text, which also clears IsSaved when the text differs.
                if (_selectedChData != null)
                    SelectedChannelText = _selectedChData.Channel;
                OnPropertyChanged("SelectedChData");
                // Reached only when the selection changed, so re-selecting the same item keeps
                // IsSaved as it was.
                IsSaved = false;
            }
        }

        /// <summary>
        /// Returns true when there is a channel list item.
        /// </summary>
        public bool ShowChannel => ChannelList.Any();

        private string _selectedChannelText;

        public string SelectedChannelText
        {
            get { return _selectedChannelText; }
            set
            {
                if (value == _selectedChannelText)
                    return;
                _selectedChannelText = value;
                OnPropertyChanged("SelectedChannelText");
                IsSaved = false;
            }
        }

        private bool _isSaved = true;

        public bool IsSaved
        {
            get { return _isSaved; }
            set
            {
                // There is no equality check, so every set raises both notices, and readers
                // recompute AssignEnabled even when the value is unchanged.
                _isSaved = value;
                OnPropertyChanged("IsSaved");
                OnPropertyChanged("AssignEnabled");
            }
        }

        /// <summary>
        /// Checks in order. Saved settings or a blank minilab name give false. In edit mode, only
        /// non-blank channel text is needed. Otherwise, a non-empty channel list needs a selected
        /// item. Example: unsaved, name set, not editing, two channels and nothing selected gives
        /// false; with no channels it gives true.
        /// </summary>
        private bool GetAssign()
        {
            if (IsSaved)
                return false;
            if (string.IsNullOrWhiteSpace(MinilabName))
                return false;
            if (EditChannelVisible )

            {
                if (!string.IsNullOrWhiteSpace(SelectedChannelText))
                    return true;
                return false;
            }
            if (ChannelList.Any())
            {
                if (SelectedChData == null)
                    return false;
            }
            return true;
        }

        private bool _isAssignEnabled;

        /// <summary>
        /// Raises Assigned only when the value flips, and raises no PropertyChanged itself.
        /// </summary>
        public bool IsAssignEnabled
        {
            get => _isAssignEnabled;

            set
            {
                if (_isAssignEnabled == value) 
                    return;
                _isAssignEnabled = value;
                OnAssigned(_isAssignEnabled);

            }
        }

        /// <summary>
        /// Reading this getter recomputes GetAssign and stores the result in IsAssignEnabled, which
        /// may raise Assigned. So Assigned fires only when something reads AssignEnabled, for
        /// example a binding reacting to the notices from IsSaved, ChannelPrompt or
        /// EditChannelVisible.
        /// </summary>
        public bool AssignEnabled
        {
            get
            {
                IsAssignEnabled = GetAssign();
                return IsAssignEnabled;

            }
        }

        private IndexPrintSetting _selectedIndexPrintSetting;

        public IndexPrintSetting SelectedIndexPrintSetting
        {
            get { return _selectedIndexPrintSetting; }
            set
            {
                if (Equals(value, _selectedIndexPrintSetting))
                    return;
                _selectedIndexPrintSetting = value;
                OnPropertyChanged("SelectedIndexPrintSetting");
            }
        }

        public bool IndexChecked
        {
            get { return _indexChecked; }
            set
            {
                if (value == _indexChecked)
                    return;
                _indexChecked = value;
                OnPropertyChanged("IndexChecked");
            }
        }

        public bool CheckBoxVisible
        {
            get { return _checkBoxVisible; }
            set
            {
                if (value == _checkBoxVisible)
                    return;
                _checkBoxVisible = value;
                OnPropertyChanged("CheckBoxVisible");
            }
        }

        public string CheckBoxContent
        {
            get { return _checkBoxContent; }
            set
            {
                if (value == _checkBoxContent)
                    return;
                _checkBoxContent = value;
                OnPropertyChanged("CheckBoxContent");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        private bool _editChannelVisible;

        public bool EditChannelVisible
        {
            get { return _editChannelVisible; }
            set
            {
                if (value == _editChannelVisible)
                    return;
                _editChannelVisible = value;
                OnPropertyChanged("EditChannelVisible");
                OnPropertyChanged("AssignEnabled");
            }
        }

        public string ButtonContent
        {
            get { return _buttonContent; }
            set
            {
                if (value == _buttonContent)
                    return;
                _buttonContent = value;
                OnPropertyChanged("ButtonContent");
            }
        }

        /// <summary>
        /// The all-properties notice also makes bindings re-read AssignEnabled, so this may raise
        /// Assigned.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Width and Height are null when no channel item is selected. The index print id and name
        /// come as a pair from GetIndexId, and Option comes from GetOption.
        /// </summary>
        public ChannelEventArgs GetChannelEventArgs()
        {
            var index = GetIndexId();
            return new ChannelEventArgs
            {
                Channel = SelectedChannelText,
                indexprintId = index.Item1,
                Width = SelectedChData?.Width,
                Height = SelectedChData?.Height,
                Option = GetOption(),
                MlId = MlId,
                MlName = MinilabName,
                MlType = MlType,
                indexPrintName = index.Item2
            };
        }

        /// <summary>
        /// An index print is reported only when the index control is both visible and checked. A
        /// null selection gives a null id, which is not Guid.Empty, so the first return yields
        /// (null, null). A selection whose id is Guid.Empty falls through to the same (null, null).
        /// </summary>
        private (Guid?, string) GetIndexId()
        {
            Guid? indexId;
            if (IndexPrintVisible && IndexChecked)
            {
                
                indexId = SelectedIndexPrintSetting?.Id;
                if (indexId != Guid.Empty)
                    return (SelectedIndexPrintSetting?.Id, SelectedIndexPrintSetting?.Name);
            }
            indexId = null;
            return (indexId, null);
        }

        /// <summary>
        /// The check box gives Duplex or Border only when it is visible and checked and its content
        /// equals that member's name exactly; any other text leaves None. Index is then OR'd in.
        /// Example: a visible, checked box reading Duplex plus a visible, checked index gives
        /// Duplex | Index.
        /// </summary>
        private CheckOption GetOption()
        {
            CheckOption option = CheckOption.None;
            if (CheckBoxVisible)
            {
                if (IsChecked)
                { 

                    if (CheckBoxContent == CheckOption.Duplex.ToString())
                        option = CheckOption.Duplex;
                    else if (CheckBoxContent == CheckOption.Border.ToString())
                       option = CheckOption.Border;
                }

            }

            if (IndexPrintVisible )
            {
                if (IndexChecked)
                    option |= CheckOption.Index;
            } 
            return option;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {

            
            
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
         
        }

        /// <summary>
        /// Compares only the five selection fields: channel item, channel text, both check states
        /// and the index print setting. Minilab name, id, type and the channel list do not affect
        /// equality.
        /// </summary>
        public bool Equals(OutputSetting other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Equals(_selectedChData, other._selectedChData) && _selectedChannelText == other._selectedChannelText
                                                                && _indexChecked == other._indexChecked && _isChecked == other._isChecked
                                                                && Equals(_selectedIndexPrintSetting, other._selectedIndexPrintSetting);
        } 

        /// <summary>
        /// A null or non-OutputSetting argument fails the pattern test and gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
          

            if (ReferenceEquals(this, obj))
                return true;

            return obj is OutputSetting other && Equals(other);
        }

        /// <summary>
        /// Hashes the same five fields as Equals, so equal objects hash alike; unchecked lets the
        /// multiply by 397 wrap. The hash changes whenever a selection changes, so an instance must
        /// not be edited while it is a key in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (_selectedChData != null ? _selectedChData.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_selectedChannelText != null ? _selectedChannelText.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ _indexChecked.GetHashCode();
                hashCode = (hashCode * 397) ^ _isChecked.GetHashCode();
                hashCode = (hashCode * 397) ^ (_selectedIndexPrintSetting != null ? _selectedIndexPrintSetting.GetHashCode() : 0);
                return hashCode;
            }
        }
       
        
    }
   


}
