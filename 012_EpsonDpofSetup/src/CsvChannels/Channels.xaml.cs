using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using OMInterfaces.Channels;
using OMSqlite2020a;

namespace CsvChannels
{
	/// <summary>
	/// Imports an output's channels from a CSV preset list (PresetFile). The list read is shown
	/// first; Import stores it as the output's channels, replacing the stored ones unless append
	/// is set, and closes with DialogResult true.
	/// </summary>
	public partial class Channels : Window
	{
		private readonly Guid _minilabId;
		private readonly bool _append;
		private List<ChData> _presets;

		public Channels(Guid minilabId, string minilabName, string minilabType, bool append, string prompt)
		{
			InitializeComponent();
			_minilabId = minilabId;
			_append = append;
			Title = minilabName + " channels";
			textBlockPrompt.Text = prompt;
		}

		private void buttonOpen_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" };
			if (dialog.ShowDialog(this) != true) return;
			try
			{
				_presets = PresetFile.Read(dialog.FileName);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			textBlockFile.Text = dialog.FileName;
			listViewChannels.ItemsSource = _presets;
			buttonImport.IsEnabled = _presets.Any();
		}

		private async void buttonImport_Click(object sender, RoutedEventArgs e)
		{
			ChannelInterfaces.IChannelData channelData = new ChannelData();
			var list = _presets;
			if (_append)
			{
				var stored = await channelData.GetChDatasAsync(_minilabId);
				list = stored.Concat(_presets.Where(p => stored.All(q => q.Channel != p.Channel))).ToList();
			}
			if (await channelData.SaveChannelsAsync(_minilabId, list))
			{
				DialogResult = true;
				return;
			}
			MessageBox.Show("The channels were NOT saved", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}
	}
}
