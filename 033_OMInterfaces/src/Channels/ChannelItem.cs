/*
 * Row shape for one channel list entry: identifier, channel and description.
 */
using System;

namespace OMInterfaces.Channels
	{
	public class ChannelItem
		{
		public Guid ID { get; set; }

		public string Channel { get; set; }

		public string Description { get; set; }
		}
	}
