using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OMInterfaces.Channels
	{
	public static class ChannelInterfaces
		{
		/// <summary>
		/// Nested type, referred to as ChannelInterfaces.IChannelData.
		/// </summary>
		public interface IChannelData
			{
			Task<bool> SaveChannelsAsync(Guid minilabId, List<ChData> channellist);

			/// <returns>NULL if COUNT 0, else nr of records deleted</returns>
			Task<int?> ClearChannelsAsync(Guid minilabId);

			Task<int> ChannelCountAsync(Guid minilabId);

			Task<List<ChData>> GetChDatasAsync(Guid minilabId);
			}
		}

	/// <summary>
	/// Channel rows for a minilab, addressed by minilab name or ID.
	/// </summary>
	public interface IChannnel
		{
		int ChannelCount(string minilabname);
		int ChannelCount(Guid minilabId);

		List<ChannelItem> GetMlChannels(string minilabname);

		bool DeleteRows(string minilabName);

		bool DeleteRow(List<Guid> id);

		bool InsertRow(string name, string channel, string description);

		/// <summary>
		/// Add rows to the database
		/// </summary>
		/// <returns>Rows added to the database</returns>
		int AddRows(Dictionary<string, string> channel, string name);
		}
	}
