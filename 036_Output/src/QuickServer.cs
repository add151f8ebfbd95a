/*
 * Creates an empty trigger.txt in a folder and returns its path, retrying after a one-second pause
 * each time creation throws.
 */
using OMPrintInterfaces;
using System;
using System.IO;
using System.Threading;

namespace Output
{
    public static class QuickServer
    {
        public static (SuccessStatus Status, string Message) WriteTriggerTxtFile(string folder, int count = 5)
        {
            // With the default count of 5, tries run at counts 5 through 0, six in all; count -1
            // returns the error.
            if (count < 0)
            {
                return (SuccessStatus.Error, "Cannot write trigger.txt");
            }

            var fn = Path.Combine(folder, "trigger.txt");
            try
            {
                var f = File.Create(fn);
                f.Dispose();
                return (SuccessStatus.Success, fn);
            }
            catch (Exception)
            {
                Thread.Sleep(1_000);
                return WriteTriggerTxtFile(folder, --count);
            }
        }
    }
}
