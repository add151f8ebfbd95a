using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace OutputData.OutputSelect
{
	/// <summary>
	/// Output picker of the main window: choose an output, its channel, index print and option,
	/// then Assign hands the OutputSetting to the host's AssignCommand.
	/// </summary>
	public partial class OutputSelection : UserControl
	{
		private readonly OutputSelectViewData _viewData;

		public OutputSelection()
		{
			InitializeComponent();
			_viewData = (OutputSelectViewData)Resources["OutputSelectViewData"];
		}

		/// <summary>
		/// Reloads the outputs (after the settings changed) and clears the choice.
		/// </summary>
		public Task Reset()
		{
			return Dispatcher.CheckAccess() ? _viewData.Reset() : Dispatcher.InvokeAsync(_viewData.Reset).Task.Unwrap();
		}

		private async void OutputSelection_Loaded(object sender, RoutedEventArgs e)
		{
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
			if (_viewData.Outputs.Count > 0) return;
			try
			{
				await _viewData.Reset();
			}
			catch (System.Exception)
			{
				// No database yet: the picker stays empty until the next Reset.
			}
		}
	}
}
