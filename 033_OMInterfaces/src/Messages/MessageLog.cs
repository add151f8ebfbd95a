/*
 * Logging contract with one overload for an order and its exception and one for a message with a
 * status, plus the status levels.
 */
using System;

namespace OMInterfaces.Messages
	{
	public interface IMessageLog
		{
		void AddMessage(string OrderNumber, string message, Exception exception);
		void AddMessage(string message, MessageStatus isError);
		}

	public enum MessageStatus
		{
		Ok, Error, Information, Warning
		}
	}
