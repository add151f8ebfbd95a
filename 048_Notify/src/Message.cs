using System;
using System.Windows.Forms;

namespace Notify
{
    /// <summary>
    /// Holds the program's tray icon. The main window sets the icon, text and click handlers up
    /// and disposes of it on closing.
    /// </summary>
    public sealed class Message : IDisposable
    {
        private static readonly object Gate = new object();
        private static Message _instance;

        private Message()
        {
            NotifyIcon1 = new NotifyIcon();
        }

        /// <summary>
        /// The tray icon holder, made on first use (again after Dispose).
        /// </summary>
        public static Message MessageInstance
        {
            get
            {
                lock (Gate)
                {
                    return _instance ?? (_instance = new Message());
                }
            }
        }

        public NotifyIcon NotifyIcon1 { get; }

        public void Dispose()
        {
            lock (Gate)
            {
                if (_instance == this)
                {
                    _instance = null;
                }
            }
            NotifyIcon1.Visible = false;
            NotifyIcon1.Dispose();
        }

        /// <summary>
        /// Shows a balloon on the tray icon if it has been made and is visible; else does nothing.
        /// </summary>
        internal static void ShowBalloon(string title, string text, bool isError)
        {
            var message = _instance;
            if (message == null || (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(text)))
            {
                return;
            }
            UiThread.Run(() =>
            {
                var icon = message.NotifyIcon1;
                if (icon.Visible)
                {
                    icon.ShowBalloonTip(5000, title ?? "", string.IsNullOrEmpty(text) ? title : text,
                        isError ? ToolTipIcon.Error : ToolTipIcon.Info);
                }
            });
        }
    }
}
