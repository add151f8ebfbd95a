/*
 * Data holder that pairs a channel name and its description with an id.
 */
using System;

namespace OMInterfaces
{
    public class ChannelItem
    {
        public Guid ID { get; set; }

        public string Channel { get; set; }

        public string Description { get; set; }
    }
}
