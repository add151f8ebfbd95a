using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Notify
{
    /// <summary>
    /// Runs changes to bound lists on the WPF dispatcher when the program has one; without one
    /// (tests, Mono, where WPF is missing) it runs them on the calling thread.
    /// </summary>
    internal static class UiThread
    {
        private static bool _noWpf;

        public static void Run(Action action)
        {
            if (!_noWpf)
            {
                try
                {
                    if (Queue(action))
                    {
                        return;
                    }
                }
                catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is TypeLoadException)
                {
                    _noWpf = true;
                }
            }
            action();
        }

        /// <summary>
        /// Queues the action on the application's dispatcher if called from another thread. Kept
        /// apart so that only this method needs PresentationFramework.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Queue(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                return false;
            }
            dispatcher.BeginInvoke(action);
            return true;
        }
    }
}
