using System;
using System.Threading.Tasks;
using Notify;
using OMInterfaces.Messages;
using OMPrintInterfaces;
using OMSqlite2020a;
using OMInterfaces.MinilabInterfaces;

namespace Output
{
    /// <summary>
    /// The start-up check of the outputs' connections: each stored output whose folder is set is
    /// looked up, and an output whose folder (often a share on the minilab's PC) cannot be reached
    /// is reported in the message log, so the lab knows before its first print.
    /// </summary>
    public static class CheckOutputs
    {
        /// <summary>
        /// Runs in the background and returns at once; a failure only skips the check.
        /// </summary>
        public static void RunCheckOutputConnections()
        {
            Task.Run(CheckOutputConnectionsAsync);
        }

        private static async Task CheckOutputConnectionsAsync()
        {
            try
            {
                IMinilab minilab = new MinilabData();
                var outputs = await minilab.MinilabOutputs(true).ConfigureAwait(false);
                if (outputs == null)
                {
                    return;
                }

                foreach (var output in outputs)
                {
                    // "I" is the Ignore output, which sends nothing anywhere.
                    if (output.MinilabType1 == "I")
                    {
                        continue;
                    }

                    var folder = minilab.GetFolder(output.MinilabId);
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        continue;
                    }

                    if (!await FileHelper.DirectoryExistsAsync(folder).ConfigureAwait(false))
                    {
                        MessageLog.MessageLogInstance.AddMessage(output.Name,
                            "Output folder cannot be reached: " + folder, MessageStatus.Warning);
                    }
                }
            }
            catch (Exception)
            {
                //
            }
        }
    }
}
