using System;
using System.Windows;
using System.Windows.Controls;
using MeldaNia;

namespace EvveBex.UserControls
{
	/// <summary>
	/// The selected job's output: where it goes, its printing message and the output folder link.
	/// "Remove output" raises Onremove and a click on the link raises Onclick; the host asks and
	/// acts.
	/// </summary>
	public partial class UCOutputDetails : UserControl
	{
		public static readonly DependencyProperty RalrenoJobProperty = DependencyProperty.Register(
			"RalrenoJob", typeof(RalrenoJob), typeof(UCOutputDetails), new FrameworkPropertyMetadata(null));

		public UCOutputDetails()
		{
			InitializeComponent();
		}

		public event EventHandler<ActionEventArgs> Onremove;
		public event EventHandler<UrlClickEventArgs> Onclick;

		public RalrenoJob RalrenoJob
		{
			get { return (RalrenoJob)GetValue(RalrenoJobProperty); }
			set { SetValue(RalrenoJobProperty, value); }
		}

		private void buttonRemove_Click(object sender, RoutedEventArgs e)
		{
			Onremove?.Invoke(this, new ActionEventArgs { SelectedRalrenoJob = RalrenoJob });
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			var url = RalrenoJob?.JobStatusProperty.UrlString;
			if (string.IsNullOrWhiteSpace(url))
			{
				return;
			}

			Onclick?.Invoke(this, new UrlClickEventArgs { url = url });
		}
	}

	public class ActionEventArgs : EventArgs
	{
		public RalrenoJob SelectedRalrenoJob;
	}

	public class UrlClickEventArgs : EventArgs
	{
		public string url;
	}
}
