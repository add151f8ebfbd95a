namespace Notify
{
    /// <summary>
    /// The main window's notifier (XAML resource "MessageNotify"): carries requests to cancel a
    /// running print. The job is passed as object because its type (MeldaNia.RalrenoJob) lives in a
    /// part above this one.
    /// </summary>
    public class MessageNotify
    {
        public delegate void CancelPrintHandler(object sender, object ralrenoJob);

        public event CancelPrintHandler cancelPrint;

        /// <summary>
        /// Asks the subscribers to cancel the printing of <paramref name="ralrenoJob"/>.
        /// </summary>
        public void CancelPrint(object ralrenoJob)
        {
            cancelPrint?.Invoke(this, ralrenoJob);
        }
    }
}
