/*
 * Exercises the process-wide MessageLog singleton. Messages added through its AddMessage overloads
 * show up in Messages with their order number, status and exception, newest first. AddAlertMessage
 * sends its text to Notifications.AlertsList instead. Because the log is shared by every test,
 * each text carries a fresh GUID so a lookup finds only its own entry.
 */
using System;
using System.Linq;
using Notify;
using OMInterfaces.Messages;
using Xunit;

namespace Tests
{
	public class NotifyTests
	{
		private static MessageItem Logged(string text)
		{
			// Single throws when there is no match or more than one, so the GUID in each text is
			// what keeps the lookup unambiguous. Entries with a null Message are skipped.
			return MessageLog.MessageLogInstance.Messages.Single(m => m.Message != null && m.Message.Contains(text));
		}

		[Fact]
		public void AddedMessageIsKeptWithItsOrderAndStatus()
		{
			var text = "printed " + Guid.NewGuid();
			MessageLog.MessageLogInstance.AddMessage("1234", text, MessageStatus.Information);
			var item = Logged(text);
			Assert.Equal("1234", item.OrderNumber);
			Assert.Equal(MessageStatus.Information, item.Status);
		}

		[Fact]
		public void NewestMessageComesFirst()
		{
			var first = "first " + Guid.NewGuid();
			var second = "second " + Guid.NewGuid();
			var log = MessageLog.MessageLogInstance;
			// This overload takes no order number.
			log.AddMessage(first, MessageStatus.Ok);
			log.AddMessage(second, MessageStatus.Warning);
			var messages = log.Messages.Select(m => m.Message).ToList();
			// The message added later has the lower index, since the list puts the newest first.
			Assert.True(messages.IndexOf(second) < messages.IndexOf(first));
		}

		[Fact]
		public void ExceptionIsLoggedAsAnErrorWithItsMessage()
		{
			var title = "Database error " + Guid.NewGuid();
			var exception = new InvalidOperationException("disk full");
			// The exception overload joins the title and the exception's message with ": " and
			// marks the entry as an Error.
			MessageLog.MessageLogInstance.AddMessage(exception, title);
			var item = Logged(title);
			Assert.Equal(title + ": disk full", item.Message);
			Assert.Equal(MessageStatus.Error, item.Status);
			Assert.Same(exception, item.ExceptionError);
		}

		[Fact]
		public void JobExceptionKeepsTheOrderNumber()
		{
			var text = "Printing error " + Guid.NewGuid();
			// The overload taking an order number and an exception is called through the
			// IMessageLog interface.
			IMessageLog log = MessageLog.MessageLogInstance;
			log.AddMessage("5678", text, new Exception("paper jam"));
			var item = Logged(text);
			Assert.Equal("5678", item.OrderNumber);
			Assert.Equal(text + ": paper jam", item.Message);
		}

		[Fact]
		public void TitledMessageJoinsTitleAndTextAndIsAnErrorOnlyWhenSaid()
		{
			var title = "Database missing " + Guid.NewGuid();
			var log = MessageLog.MessageLogInstance;
			// The boolean true makes this titled entry an Error, and the title and text are joined
			// with ": ".
			log.AddMessage(title, "Database at x", true);
			// With empty first arguments, the logged message is the third argument alone, and
			// false gives Information.
			log.AddMessage("", "", title + " settings", false);
			Assert.Equal(MessageStatus.Error, Logged(title + ": Database at x").Status);
			Assert.Equal(MessageStatus.Information, Logged(title + " settings").Status);
		}

		[Fact]
		public void AlertGoesToTheAlertsListNotTheLog()
		{
			var text = Guid.NewGuid() + " Received";
			MessageLog.MessageLogInstance.AddAlertMessage("Received", text);
			// The alert is found in AlertsList and not in the message log.
			Assert.Contains(Notifications.AlertsList, a => a.Message == text);
			Assert.DoesNotContain(MessageLog.MessageLogInstance.Messages, m => m.Message == text);
		}
	}
}
