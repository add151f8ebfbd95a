/*
 * Shows minilab format rows in a grid and lets the user delete them, remove unused ones, or edit
 * one row's channel. Storage work goes to a view-data object taken from the control's resources
 * when it loads. Selection changes decide whether the single-row channel editor is visible. Delete
 * and update raise format_changed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace OutputData.ChannelSelect
{
  /// <summary>
  /// Interaction logic for UCChannelLookup.xaml
  /// </summary>
  public partial class UCChannelLookup : UserControl
  {
    /// <summary>
    /// Set in UserControl_Loaded, so the button handlers rely on the control having loaded first.
    /// </summary>
    private UCChannelLookupViewData ChannelsData;

    public delegate void FormatHandler(object sender, EventArgs e);
    public event FormatHandler format_changed;

    public UCChannelLookup()
    {
      InitializeComponent();
    }
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      ChannelsData = this.Resources["MinilabChannelsView"] as UCChannelLookupViewData;
      // The back-link is set before the design-mode check, so it also exists in the designer,
      // where the refresh is skipped.
      ChannelsData.UcChannelLookup = this;

      if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;

      await ChannelsData.RefreshChannels(false).ConfigureAwait(false);
    }

    private async void buttonDeleteFormat_Click(object sender, RoutedEventArgs e)
    {
      List<Guid> format2DeleteGuid = new List<Guid>();
      foreach(object item in this.dataGridMinilabLookup.SelectedItems)
      {
        var format = item as OMInterfaces.FormatDisplay;
        // If any selected item is not a FormatDisplay, the whole delete is abandoned and
        // format_changed is not raised.
        if (format == null) return;

        format2DeleteGuid.Add(format.Format_id);
      }

      await ChannelsData.DeleteMinilabChannel(format2DeleteGuid);

      if (format_changed != null)
        format_changed(this, e);
    }

    private async void buttonUpdateFormat_Click(object sender, RoutedEventArgs e)
    {
      if (this.dataGridMinilabLookup.SelectedItems.Count == 0) return;
      // Only the first selected row is edited; its Channel is changed in memory before the store
      // is updated by MinilabChannel_id.
      var format =  this.dataGridMinilabLookup.SelectedItems[0] as OMInterfaces.FormatDisplay;
      string newGmcFormat = this.textBoxChannel.Text;
      if (format != null)
      {
        format.Channel = newGmcFormat;
        await ChannelsData.UpdateMinilabChannel(format.MinilabChannel_id, newGmcFormat);
      }

      // Raised even when the first selected item was not a FormatDisplay and nothing changed.
      if (format_changed != null)
        format_changed(this, e);

    }

    private void dataGridLookup_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (e.AddedItems.Count == 1)
      {
        var format = e.AddedItems[0] as OMInterfaces.FormatDisplay;
        if (format == null) return;

        // Z/A/I processes do not allow changing channels
        string type = format.Minilab_type;
        // For example, a type of "ZB" hides the editor, while "B" shows it.
        if (type.Contains("Z") ||  type.Contains("A") || type.Contains("I"))
        {
          this.StackUpdateChannels.Visibility = Visibility.Hidden;
          return;
        }

        if (format.Channel != null)
          this.textBoxChannel.Text = format.Channel;
        else
          this.textBoxChannel.Text = "";

        this.StackUpdateChannels.Visibility = Visibility.Visible;
      }

      // A Ctrl-click that adds one row to an existing selection first shows the editor, then this
      // hides it again.
      if (this.dataGridMinilabLookup.SelectedItems.Count > 1)
        this.StackUpdateChannels.Visibility = Visibility.Hidden;
    }

    private async void buttonRemoveUnused_Click(object sender, RoutedEventArgs e)
    {
      List<Guid> unusedFormatGuids = await ChannelsData.UnusedFormats();
      // The prompt also appears when the count is zero; No is the default button.
      if (System.Windows.MessageBox.Show("There are " + unusedFormatGuids.Count.ToString() + " unused formats." +
        Environment.NewLine + "Delete them?",
        "Delete unused formats", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
      {
        // Each format is deleted and awaited in turn, and format_changed is not raised afterwards.
        foreach(Guid guid in unusedFormatGuids)
          await ChannelsData.DeleteMinilabChannel(guid);
      }
    }
  }
}
