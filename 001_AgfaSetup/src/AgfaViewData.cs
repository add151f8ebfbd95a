/*
 * Holds the state behind the Agfa setup page and writes each edited setting straight through to
 * the data stores. A minilab is loaded when the shared output-name event reports one of type "D"
 * whose name differs from the current one; SetMinilabSettings then fills the backing fields and
 * reloads the paper widths. Setters for stored values call the store first and keep the new value
 * only if the store reports success, but raise PropertyChanged either way. The folder command
 * builds the hot-folder tree under FolderLocation and is disabled once DataFoldersActive is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using AgfaSetup.Annotations;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;
using Prism.Commands;


namespace AgfaSetup
{
	public sealed class AgfaViewData :   INotifyPropertyChanged
	{
		#region HotFolders
		public Guid MinilabId;
		public DelegateCommand FolderCommand { get; set; }
		public DelegateCommand<object> CheckCommand { get; set; }
		/// <summary>
		/// Each instance creates its own store objects: agfaData and agfaPapersData serve settings
		/// and paper lists, while _minilabDb handles the IP address and the file-size limit.
		/// </summary>
		readonly OMInterfaces.MinilabInterfaces.IAgfa agfaData = new AgfaData();
		readonly IAgfaPaperData agfaPapersData = new AgfaPapersData();
		readonly IMinilab _minilabDb = new MinilabData();

		#endregion HotFolders

		#region Widths

		public ObservableCollection<AgfaPaperList> Widths { get; set; } = new ObservableCollection<AgfaPaperList>();

		#endregion Widths

		#region NetworkSettings

		/// <summary>
		/// These defaults stay until set; neither value is loaded from or saved to a store in this
		/// class, and their setters raise no change event.
		/// </summary>
		private int? _machineNumber = 200;
		private string _port = "5001";

		#endregion NetworkSettings

		public AgfaViewData()
		{
			FolderCommand = new DelegateCommand(OnFolder, CanFolder);
			CheckCommand = new DelegateCommand<object>(OnCheck);
			Surfaces = agfaData.AgfaSurfacesDict();
			// Settings arrive later through this event; until then MinilabName is null, so no
			// widths are loaded and SaveWidths returns false.
			OutputNameShare.nameSetting += OutputNameShare_nameSetting;
		}

		private void OnCheck(object arg)
		{
			SaveWidths();
		}
		void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
		{
			// Events for other minilab types are ignored, and a repeat of the current minilab name
			// does not trigger a reload.
			if (val.MinilabType!="D") return;	
			if (val.Name!=MinilabName)
				SetMinilabSettings(val.MinilabId);
		}

		private void SetMinilabSettings(Guid minilabId)
		{

			// A null result leaves every current value, including MinilabId, unchanged.
			var b = agfaData.AgfaAllSettings(minilabId);
			if (b == null) return;
			MinilabId = minilabId;
			// Backing fields are assigned directly so that their setters do not write the freshly
			// loaded values back to the stores.
			_selectedBackprint = b.Backprintid;
			_dTfs = b.Dtfs;
			_dealerName = b.Dealername;
			_ipAddress = b.IpAddress;
			_border = b.Border == null ? (double?) null : b.Border.Value;
			MinilabName = b.minilabName;
			FolderLocation = b.Folder;
			Widths.Clear();
			_maxImageSize = b.MaxFileSize;
			if (BuildFolders.FoldersExist(FolderLocation))
			{
				DataFoldersActive = true;
			}
			else
			{
				DataFoldersActive = false;
			}
			// Resetting the field first makes the setter see a change even if 4 was already
			// selected, so the paper widths for the newly loaded minilab are reloaded.
			_selectedSurface = 0;
			SelectedSurface = 4;

			// A null property name tells WPF bindings that every property changed, which covers
			// the fields assigned above without notification.
			OnPropertyChanged(null);
		}

		bool CanFolder()
		{
			return !DataFoldersActive;
		}

		void OnFolder()
		{
			// An empty path is ignored silently and a missing directory is reported in a message
			// box. The store is flagged and the command disabled only when both folder creation
			// and file writing succeed.
			if (string.IsNullOrEmpty(FolderLocation)) return;
			if (!Directory.Exists(FolderLocation))
			{
				System.Windows.MessageBox.Show(FolderLocation + " is invalid", "Error", System.Windows.MessageBoxButton.OK,
				System.Windows.MessageBoxImage.Exclamation);
				return;
			}
			if (BuildFolders.Build(FolderLocation))
			{
				if (BuildFolders.AddAttys(FolderLocation))
				{
					agfaData.SetFolderSetup(MinilabName,true);
					DataFoldersActive = true;
				}
			}
		}

		private string MinilabName { get; set; }
		private double? _maxImageSize;
		public double? MaxImageSize
		{
			get { return _maxImageSize; }
			set
			{
				// The change event is raised even when the store rejects the value, so bound
				// controls read back the old value.
				if (value == _maxImageSize) return;
				var b = _minilabDb.SetMaxFileSize(MinilabName, value);
				if (b)
					_maxImageSize = value;
				OnPropertyChanged();
			}
		}

		private string _ipAddress;

		public string IpAddress
		{
			get { return _ipAddress; }
			set
			{
				if (_ipAddress == value) return;
				
				if (string.IsNullOrEmpty(value)) 
					throw new ApplicationException("IpAddress is mandatory.");
					

				if (System.Text.RegularExpressions.Regex.Match(value,
					@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}").Success)
				{
					if (_minilabDb.SetIpAddress(MinilabName, value))
					{
						_ipAddress = value;
						OnPropertyChanged();
					}

				}
				    else
					throw new ApplicationException("IpAddress is invalid.");
			}
		}

		private string _folderLocation;

		public string FolderLocation
		{
			get { return _folderLocation; }
			set
			{
				if (_folderLocation == value) return;
				_folderLocation = value;
				OnPropertyChanged();
			}
		}

		private bool _dataFoldersActive;

		public bool DataFoldersActive
		{
			get { return _dataFoldersActive; }
			set
			{
				if (_dataFoldersActive == value) return;
				
				_dataFoldersActive = value;
				OnPropertyChanged();
				// DataFolderText is built from this flag and CanFolder reads it, so both are
				// refreshed whenever the flag changes.
				OnPropertyChanged("DataFolderText");
				FolderCommand.RaiseCanExecuteChanged();

			}
		}

		public string DataFolderText
		{
			get
			{
				if (DataFoldersActive) return "Data folders have been setup in: " + FolderLocation;

				return "Data folders need to be setup.";
			}
		}

		public Dictionary<int, string> Surfaces { get; set; }

		private int? _selectedSurface;

		public int? SelectedSurface
		{
			get { return _selectedSurface; }
			set
			{
				if (_selectedSurface == value) return;
				// Widths are loaded only when a minilab is known and a surface is chosen;
				// otherwise the list is emptied.
				if (MinilabName != null && value!=null) 
					GetPaperLists(value.Value);
				else
				{
					Widths.Clear();
				}
				_selectedSurface = value;
				OnPropertyChanged();
				OnPropertyChanged("Widths");
			}
		}


		void SaveWidths()
		{
			var widths = new List<int>();
			// Only ticked widths are sent, and the count returned through del is not used here.
			foreach (AgfaPaperList ur in Widths)
			{
				if (ur.IsSelected)
				{
					widths.Add(ur.Width);

				}
			}
			int del;
			if (!SaveWidths(widths, out del))
			{
				System.Windows.MessageBox.Show("Some Agfa data was not saved");
			}
		}


		void GetPaperLists(int surface)
		{
			Widths.Clear();
			foreach (var v in agfaPapersData.GetAgfaPaperLists(MinilabName, surface))
			{
				Widths.Add(v);
			}
		}


		private Guid? _selectedBackprint;
		public Guid? SelectedBackprint
		{
			get { return _selectedBackprint; }
			set
			{
				if (_selectedBackprint == value) return;
				if (agfaData.SetBackprintId(MinilabId, value))
				{
					_selectedBackprint = value;
				}
				OnPropertyChanged();
			}
		}

		
		public bool SaveWidths(List<int> widths, out int del)
		{
			del = 0;
			// del is assigned before the early return, as an out parameter must be. The selected
			// key must exist in Surfaces, or the lookup throws.
			if (MinilabName == null || !SelectedSurface.HasValue) return false;
			return agfaPapersData.SetAgfaPaperLists(MinilabName, SelectedSurface !=null ? SelectedSurface.Value:1, Surfaces[SelectedSurface.Value], widths,out del);
		}

		private bool? _dTfs;

		public bool DTfs
		{
			// A value that was never loaded (null) reads as false.
			get { return _dTfs != null && _dTfs.Value; }
			set
			{
				if (_dTfs == value) return;
				if (agfaData.SetDtfs(MinilabName, value))
				{
					_dTfs = value;
				}
				OnPropertyChanged();
			}
		}

		private string _dealerName;
		private double? _border;

		public double? Border
		{
			get { return _border; }
			set
			{
				if (Nullable.Equals(value, _border)) return;

				// The explicit double-to-byte conversion drops the fraction, e.g. 2.7 is sent as
				// 2.
				if (agfaData.SetBorder(MinilabName, value==null?(byte?)null:(byte?) value.Value))
				{
					_border = value;
				}
				OnPropertyChanged();
			}
		}

		public string DealerName
		{
			get { return _dealerName; }
			set
			{
				if (_dealerName != value)
				{
					if (agfaData.SetDealerName(MinilabName, value))
					{
						_dealerName = value;
					}
					OnPropertyChanged();
				}
			}
		}

		public int MachineNumber
		{
			get
			{
				if (_machineNumber != null) return (int) _machineNumber;
				return 0;
			}
			set { _machineNumber = value; }
		}

		public string Port
		{
			get { return _port; }
			set { _port = value; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// The null-conditional call skips raising the event when nothing is subscribed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
