using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using OMInterfaces;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using OMInterfaces.MinilabInterfaces;
using OMSqlite2020a;

namespace OutputData.OutputSelect
{
	/// <summary>
	/// The output picker: the stored outputs, and for the chosen one an OutputSetting with its
	/// channels, its index prints and the Duplex/Border box, ready to be assigned to a job.
	/// </summary>
	public sealed class OutputSelectViewData : INotifyPropertyChanged
	{
		/// <summary>
		/// Output types whose channel is not chosen (pdf, hot folder, ignore).
		/// </summary>
		private const string NoChannelTypes = "AZI";

		/// <summary>
		/// Output types that take index prints (as MinilabData.MinilabOutputsIndex).
		/// </summary>
		private const string IndexTypes = "NPJS7W";

		private MinilabDetail _selectedOutput;
		private int _loading;

		public OutputSelectViewData()
		{
			OutputSetting.PropertyChanged += OutputSetting_PropertyChanged;
		}

		public ObservableCollection<MinilabDetail> Outputs { get; } = new ObservableCollection<MinilabDetail>();

		public OutputSetting OutputSetting { get; } = new OutputSetting();

		public MinilabDetail SelectedOutput
		{
			get => _selectedOutput;
			set
			{
				if (Equals(value, _selectedOutput)) return;
				_selectedOutput = value;
				OnPropertyChanged();
				_ = LoadOutputAsync(value);
			}
		}

		/// <summary>
		/// Reloads the outputs from the database (Pro outputs only when registered as Pro) and
		/// clears the choice.
		/// </summary>
		public async Task Reset()
		{
			SelectedOutput = null;
			ClearSetting();
			IMinilab minilab = new MinilabData();
			var outputs = await minilab.MinilabOutputs(AppSettings.IsPro);
			Outputs.Clear();
			if (outputs == null) return;
			foreach (var output in outputs.Where(p => p.MinilabType1 != "I").OrderBy(p => p.Name))
				Outputs.Add(output);
		}

		/// <summary>
		/// Fills the setting for one output. A newer choice made while this one loads wins.
		/// </summary>
		public async Task LoadOutputAsync(MinilabDetail output)
		{
			var loading = ++_loading;
			ClearSetting();
			if (output == null) return;

			var channels = await ((ChannelInterfaces.IChannelData)new ChannelData()).GetChDatasAsync(output.MinilabId);
			var indexPrints = IndexTypes.Contains(output.MinilabType1)
				? (await ((IIndexPrint)new IndexPrintData()).GetIndexPrintSettingsAsync()).Where(p => p.MinilabId == output.MinilabId).ToList()
				: null;
			if (loading != _loading) return;

			OutputSetting.MlId = output.MinilabId;
			OutputSetting.MlType = output.MinilabType1;
			OutputSetting.AddChannelList(channels);
			// Without a stored channel list the channel is typed in, except for outputs that take
			// no channel at all.
			OutputSetting.EditChannelVisible = !channels.Any() && !NoChannelTypes.Contains(output.MinilabType1);
			OutputSetting.ChannelPrompt = OutputSetting.EditChannelVisible ? "Channel" : string.Empty;
			if (indexPrints != null)
				foreach (var indexPrint in indexPrints)
					OutputSetting.IndexPrintSettings.Add(indexPrint);
			OutputSetting.IndexPrintVisible = OutputSetting.IndexPrintSettings.Any();
			OutputSetting.SelectedIndexPrintSetting = OutputSetting.IndexPrintSettings.FirstOrDefault();
			OutputSetting.MinilabName = output.Name;
			// Choosing the output is itself a change, so an output without channels can be assigned.
			OutputSetting.IsSaved = false;
		}

		private void ClearSetting()
		{
			OutputSetting.Reset();
			OutputSetting.SelectedChData = null;
			OutputSetting.SelectedChannelText = string.Empty;
			OutputSetting.ChannelList.Clear();
			OutputSetting.IndexPrintSettings.Clear();
			OutputSetting.SelectedIndexPrintSetting = null;
			OutputSetting.IndexPrintVisible = false;
			OutputSetting.IndexChecked = false;
			OutputSetting.EditChannelVisible = false;
			OutputSetting.ChannelPrompt = string.Empty;
			OutputSetting.CheckBoxVisible = false;
			OutputSetting.IsChecked = false;
			OutputSetting.IsSaved = true;
		}

		/// <summary>
		/// A channel stored with the Duplex or Border option offers that option as a tick box.
		/// </summary>
		private void OutputSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(OutputSetting.SelectedChData)) return;
			var options = OutputSetting.SelectedChData?.Options ?? CheckOption.None;
			if (options.HasFlag(CheckOption.Duplex))
				OutputSetting.CheckBoxContent = CheckOption.Duplex.ToString();
			else if (options.HasFlag(CheckOption.Border))
				OutputSetting.CheckBoxContent = CheckOption.Border.ToString();
			else
			{
				OutputSetting.CheckBoxVisible = false;
				OutputSetting.IsChecked = false;
				return;
			}
			OutputSetting.CheckBoxVisible = true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
