/*
 * Value-type log entry that mixes properties and public fields, so assigning it copies the entry.
 */
using System;

namespace OMInterfaces.Messages
	{
	public struct MessageItem
		{
		public string Time { get; set; }
		public object sender;
		public string Message { get; set; }
		public string Output;
		public string OrderNumber;

		public Exception ExceptionError;
		public MessageStatus Status;
		}
	}
