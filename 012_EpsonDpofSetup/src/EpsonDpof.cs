/*
 * Holds the settings of one minilab of type "S" for data binding: the folder, the maximum image
 * size, the clear-output flag, the verify-printed option and the channel count. It stays empty
 * until the shared output-name event reports an "S" minilab with a new name, then loads that
 * minilab's stored settings, refreshes the channel count and raises a change for every property.
 * Setters write to the minilab store first and keep the new value only if the store accepts it.
 * The channels command opens a modal dialog and counts the channels again once it closes.
 */
using Prism.Commands;
using System;
using System.Threading.Tasks;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using System.ComponentModel;
using OMInterfaces.Enums;
using static OMInterfaces.Channels.ChannelInterfaces;
using CsvChannels;
using OMSqlite2020a;
using System.Windows;

namespace EpsonDpofSetup
{
	public class EpsonDpof: INotifyPropertyChanged
	{
		private string _folder;
		private bool _clearOutput;
		private readonly IEpsonDpof _epsonDpofData = new EpsonDpofData();
		private readonly IMinilab _minilab = new MinilabData();
		private bool _lockChannelCommand = false;
		private double? _maxImageSize;
		private bool _verifyPrinted = false;
		private int _channelCount = 0;


		public DelegateCommand ChannelsCommand { get; set; }

		public EpsonDpof()
		{
			ChannelsCommand = new DelegateCommand(OnChannels, CanChannels);

			OutputNameShare.nameSetting += OutputNameShare_nameSetting;
		}

		private bool CanChannels()
		{
			return !LockChannelCommand;
		}

		private async void OnChannels()
		{

			// Setting the lock makes CanChannels return false, so the command cannot start a
			// second dialog while this one or the recount is still running.
			LockChannelCommand = true;
			var channels = new Channels(MinilabId, MinilabName, "S", false, "Import the presets that have been exported from the Order Controller");

			// ShowDialog blocks until the dialog closes, so the recount below includes any presets
			// imported in it.
			channels.ShowDialog();
			await GetChannelsAsync();
			LockChannelCommand = false;
		}

		private bool LockChannelCommand
		{
			get
			{
				return _lockChannelCommand;
			}
			set
			{
				// Skipping equal values avoids raising CanExecuteChanged when nothing has changed.
				if (value == _lockChannelCommand) return;
				_lockChannelCommand = value;
				ChannelsCommand.RaiseCanExecuteChanged();
			}
		}


		private async void OutputNameShare_nameSetting(object sender, OutputEventArgs val)
		{
			if (val.MinilabType != "S") return;
			// Reporting the current name again does not reload anything, but a new name always
			// reloads the settings.
			if (val.Name != MinilabName)
			{
				await SetMinilabSettingsAsync(val.MinilabId, val.Name);
			}
			return;
		}

		public string Folder
		{
			get
			{
				return _folder;
			}
			set
			{
				if (_folder == value) return;
				_minilab.SetFolder(MinilabId, value);
				_folder = value;
			}
		}
		private string MinilabName { get; set; }
		private Guid MinilabId { get; set; }

		private async Task<bool> SetMinilabSettingsAsync(Guid minilabId, string minilabName)
		{
			var data = await _epsonDpofData.EpsonDpofSettings(minilabId);
			if (data != null)
			{
				MinilabId = minilabId;
				MinilabName = minilabName;
				_maxImageSize = data.MaxFileSize;
				// If Options is null, the verify flag counts as off.
				_verifyPrinted = data.Options.HasValue ?  data.Options.Value.HasFlag(MinilabOption.DPOF_VERIFY_PRINTED) : false;
				_folder = data.Folder;
				if (data.ClearOutput.HasValue && data.ClearOutput.Value)
				{
					_clearOutput = true;
				} else
				{
					_clearOutput = false;
				}
				await GetChannelsAsync();

			}
			// This runs even when no settings were found. A null name tells bindings that every
			// property has changed. The return value is true if any name has been set, even by an
			// earlier load.
			Notify(null);
			return MinilabName == null ? false : true;
		}

		public void TriggerUpdate()
		{
			Notify("");
		}

		public double? MaxImageSize
		{
			get
			{
				return _maxImageSize;
			}
			set
			{
				if (value == _maxImageSize) return;
				// The value is cached only if the store accepts it. The change is still raised
				// either way, so a bound control shows the value that was actually kept.
				if (_minilab.SetMaxFileSize(MinilabName,value))
				{
					_maxImageSize = value;
				}
				Notify("MaxImageSize");
			}

		}

		public bool  ClearOutput
		{
			get
			{
				return _clearOutput;
			}
			set
			{
				if (_clearOutput == value) return;
				if (_minilab.SetClearOutput(MinilabName, value))
				{
					_clearOutput = value;
				}
				Notify("ClearOutput");
			}
		}

		public bool  VerifyPrinted
		{
			get
			{
				return _verifyPrinted;
			}
			set
			{
				if (value == _verifyPrinted) return;
				// Verify-printed is stored as an option flag, so turning it on sets the flag and
				// turning it off removes it.
				if (value)
				{
					if (_minilab.SetOption(MinilabName, MinilabOption.DPOF_VERIFY_PRINTED)) 
						_verifyPrinted = true;
				} else
				{
					if (_minilab.RemoveOption(MinilabName, MinilabOption.DPOF_VERIFY_PRINTED))
						_verifyPrinted = false;
				}

				Notify("VerifyPrinted");
			}

		}

		public int ChannelCount
		{
			get
			{
				return _channelCount;
			}
			set
			{
				if (_channelCount == value) return;
				_channelCount = value;
				Notify("ChannelCount");
			}
		}
		private async Task GetChannelsAsync()
		{
			ChannelCount = await new ChannelData().ChannelCountAsync(MinilabId);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		void Notify(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
