using System;
using System.Collections.ObjectModel;
using OMInterfaces.Messages;

namespace Notify
{
    /// <summary>
    /// The program's message log: every part reports errors and progress here through
    /// <see cref="MessageLogInstance"/>. Messages are kept in <see cref="Messages"/>, alerts in
    /// <see cref="Notifications.AlertsList"/>.
    /// </summary>
    public sealed class MessageLog : IMessageLog
    {
        private MessageLog()
        {
        }

        public static MessageLog MessageLogInstance { get; } = new MessageLog();

        /// <summary>
        /// The main window's notifier (its XAML resource "MessageNotify"), set when the window is made.
        /// </summary>
        public static MessageNotify MessageNotify { get; set; }

        /// <summary>
        /// Logged messages, newest first. Changed on the WPF dispatcher when the program has one.
        /// </summary>
        public ObservableCollection<MessageItem> Messages { get; } = new ObservableCollection<MessageItem>();

        public void AddMessage(string orderNumber, string message, Exception exception)
        {
            Add(orderNumber, null, Join(message, exception?.Message), MessageStatus.Error, exception);
        }

        public void AddMessage(Exception exception, string message)
        {
            AddMessage(null, message, exception);
        }

        public void AddMessage(string message, MessageStatus status)
        {
            Add(null, null, message, status, null);
        }

        public void AddMessage(string orderNumber, string message, MessageStatus status)
        {
            Add(orderNumber, null, message, status, null);
        }

        public void AddMessage(string title, string message, bool isError)
        {
            Add(null, null, Join(title, message), StatusOf(isError), null);
        }

        public void AddMessage(string orderNumber, string output, string message, bool isError)
        {
            Add(orderNumber, output, message, StatusOf(isError), null);
        }

        /// <summary>
        /// Logs the message; with <paramref name="alert"/> it is also raised as an alert.
        /// </summary>
        public void AddMessage(string orderNumber, string message, bool isError, string output, bool alert)
        {
            Add(orderNumber, output, message, StatusOf(isError), null);
            if (alert)
            {
                AddAlertMessage(orderNumber, message, isError);
            }
        }

        public void AddAlertMessage(string title, string message)
        {
            AddAlertMessage(title, message, false);
        }

        /// <summary>
        /// Adds the message to <see cref="Notifications.AlertsList"/> and shows it as a balloon on
        /// the tray icon once the main window has set the icon up.
        /// </summary>
        public void AddAlertMessage(string title, string message, bool isError)
        {
            Notifications.Add(NewItem(null, null, message, StatusOf(isError), null));
            Message.ShowBalloon(title, message, isError);
        }

        private void Add(string orderNumber, string output, string message, MessageStatus status, Exception exception)
        {
            var item = NewItem(orderNumber, output, message, status, exception);
            UiThread.Run(() =>
            {
                lock (Messages)
                {
                    Messages.Insert(0, item);
                }
            });
        }

        private static MessageItem NewItem(string orderNumber, string output, string message, MessageStatus status,
            Exception exception)
        {
            return new MessageItem
            {
                Time = DateTime.Now.ToString("G"),
                OrderNumber = orderNumber,
                Output = output,
                Message = message,
                Status = status,
                ExceptionError = exception
            };
        }

        private static MessageStatus StatusOf(bool isError)
        {
            return isError ? MessageStatus.Error : MessageStatus.Information;
        }

        private static string Join(string first, string second)
        {
            if (string.IsNullOrEmpty(first))
            {
                return second;
            }
            return string.IsNullOrEmpty(second) ? first : first + ": " + second;
        }
    }
}
