using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OMInterfaces;
using OMSqlite2020a;

namespace OutputData.ChannelSelect
{
  /// <summary>
  /// View data of UCChannelLookup: the stored output channels (formats) of every output, shown in
  /// the control's grid, with delete, channel update and the list of formats no order uses.
  /// </summary>
  public class UCChannelLookupViewData
  {
    private readonly IMinilabChannel _minilabChannel = new MinilabChannelData();
    private UCChannelLookup _ucChannelLookup;

    /// <summary>
    /// The control whose grid shows the channels; set by the control when it loads.
    /// </summary>
    public UCChannelLookup UcChannelLookup
    {
      set { _ucChannelLookup = value; }
    }

    public IList<FormatDisplay> Channels { get; private set; } = new List<FormatDisplay>();

    /// <summary>
    /// Reads the channels again and shows them. With keepSelection the rows selected before stay
    /// selected where they still exist.
    /// </summary>
    public async Task RefreshChannels(bool keepSelection)
    {
      var selected = new List<Guid>();
      if (keepSelection && _ucChannelLookup != null)
        selected = _ucChannelLookup.dataGridMinilabLookup.SelectedItems.OfType<FormatDisplay>().Select(p => p.MinilabChannel_id).ToList();

      Channels = (await _minilabChannel.ChannelLookups()).OrderBy(p => p.Minilab_name).ThenBy(p => p.Channel).ToList();
      if (_ucChannelLookup == null) return;

      var grid = _ucChannelLookup.dataGridMinilabLookup;
      grid.ItemsSource = Channels;
      foreach (var row in Channels.Where(p => selected.Contains(p.MinilabChannel_id)))
        grid.SelectedItems.Add(row);
    }

    public async Task DeleteMinilabChannel(List<Guid> minilabChannelIds)
    {
      await _minilabChannel.DeleteFormatAsync(minilabChannelIds);
      await RefreshChannels(false);
    }

    public async Task DeleteMinilabChannel(Guid minilabChannelId)
    {
      await _minilabChannel.DeleteFormatAsync(minilabChannelId);
      await RefreshChannels(false);
    }

    public async Task UpdateMinilabChannel(Guid minilabChannelId, string channel)
    {
      await _minilabChannel.UpdateRowSourceMinilabChannel(minilabChannelId, channel);
      await RefreshChannels(true);
    }

    /// <summary>
    /// The formats that no loaded order uses.
    /// </summary>
    public async Task<List<Guid>> UnusedFormats()
    {
      var channels = await _minilabChannel.ChannelLookups();
      return channels.Where(p => !p.InUse).Select(p => p.Format_id).ToList();
    }
  }
}
