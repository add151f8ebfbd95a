using System.Windows;
using OMInterfaces;

namespace OutputData.OutputSelect
{
	/// <summary>
	/// Dialog to choose another output for one job. After OK (DialogResult true) ChannelEventArgs
	/// holds the chosen output, channel, index print and option.
	/// </summary>
	public partial class SelectOutput : Window
	{
		private readonly OutputSelectViewData _viewData;

		public SelectOutput(string jobName)
		{
			InitializeComponent();
			_viewData = (OutputSelectViewData)Resources["OutputSelectViewData"];
			textBlockJob.Text = jobName;
		}

		public ChannelEventArgs ChannelEventArgs { get; private set; }

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			await _viewData.Reset();
		}

		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			ChannelEventArgs = _viewData.OutputSetting.GetChannelEventArgs();
			DialogResult = true;
		}
	}
}
