/*
 * Sends one print order to an output folder as DPOF files and reports progress through
 * PrintStatusEvent. PrintJobAsync runs the stages in order: shorten the order number, apply
 * backprints, create folders, copy images, optionally render an index print, and write the order
 * text. It then either writes a trigger file or waits for the receiving side to pick the order up.
 * Each stage raises a Processing message first; a failing stage raises Failed and returns at once,
 * so later stages never run. The Manufacturer chosen at construction drives folder layout and the
 * DpofPrint helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ColorConvert;
using ImageInterfaces.ColorConvert;
using OMInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;

namespace Output.Dpof
{
    public sealed class DpofOutput
    {
        private readonly IImageProcessor _imageProcessor;
        private readonly bool _extendedOrder;
        private readonly string _outFolder;
        private readonly bool? _clearFolder;
        private readonly bool _verifyPrinted;
        private readonly bool _triggerTxt;
        private readonly bool? _autoCorrect;
        private readonly Manufacturer _mlType;

        /// <summary>
        /// Reassigned on each PrintJobAsync call and read when the receipt check runs.
        /// </summary>
        private System.Threading.CancellationToken _token;

        private void RaiseMessageEvent(SuccessStatus successStatus, string msg, Exception ex = null)
        {
            var args = new PrintingSuccess()
            {
                Message = msg,
                Status = successStatus,
                ExceptionError = ex
            };
            // With no subscribers the message is dropped; handlers run synchronously on the
            // calling thread.
            PrintStatusEvent?.Invoke(this, args);
        }

        public event EventHandler<PrintingSuccess> PrintStatusEvent;

        public DpofOutput(string outfolder, IImageProcessor imageProcessor, bool extendedOrder, bool? clearFolder,
            bool verifyPrinted, bool triggerTxt, bool? autoCorrect, bool isNoritsu)
        {
            _outFolder = outfolder;
            _extendedOrder = extendedOrder;
            _clearFolder = clearFolder;
            _verifyPrinted = verifyPrinted;
            _triggerTxt = triggerTxt;
            _imageProcessor = imageProcessor;
            _autoCorrect = autoCorrect;
            // The bool picks between only two manufacturers; false means Epson.
            _mlType = isNoritsu ? Manufacturer.Noritsu : Manufacturer.Epson;
        }

        public async Task<SuccessStatus> PrintJobAsync(PrintOrder printOrder, BackPrint2.BackprintInputs backprintInputs,
            Guid? backprintid,
            OrderIndexEnum orderIndexEnum, bool isDuplex, CancellationToken token)
        {
            _token = token;
            // 45000 ms is the wait handed to the receipt check; zero skips verification further
            // down.
            int wait = _verifyPrinted ? 45000 : 0;

            int orderLen = printOrder.OrderNumber.Length;
            // Keeps only the last six characters and changes the caller's order object, so
            // 12345678 becomes 345678; shorter numbers are left alone.
            if (orderLen > 6)
            {
                int a = orderLen - 6;
                printOrder.OrderNumber = printOrder.OrderNumber.Substring(a);
            }

            // Backprints are applied only to non-duplex orders that name a backprint id, matching
            // DpofJob, which omits backprint lines for duplex jobs.
            if (!isDuplex)
            {
                if (backprintid != null) Print2Output.SetBackprints(printOrder.PrintJobs, backprintid.Value, printOrder.Printsize, backprintInputs);
            }

            var dpofPrint = new DpofPrint(_outFolder, _imageProcessor, _clearFolder, _extendedOrder, _mlType);

            RaiseMessageEvent(SuccessStatus.Processing, "Creating folders...");

            // Noritsu orders get no image subfolder, while Epson orders use IMAGE.
            var subDir = _mlType == Manufacturer.Noritsu ? "" : "IMAGE";
            var createStatus = await dpofPrint.CreateFolder(printOrder, subDir);
            if (!createStatus.OK)
            {
                RaiseMessageEvent(SuccessStatus.Failed, createStatus.Msg);
                return SuccessStatus.Failed;
            }

            RaiseMessageEvent(SuccessStatus.Processing, "Copying files...");
            try
            {
                // Copying runs on the thread pool; the separate catches only change the message
                // text, and every path returns Failed.
                var copyStatus = await Task.Run(() => dpofPrint.CopyFiles(printOrder));
                if (!copyStatus.OK)
                {
                    RaiseMessageEvent(SuccessStatus.Failed, "Copy files error");
                    return SuccessStatus.Failed;
                }
            }
            catch (ColorConvertException ex)
            {
                RaiseMessageEvent(SuccessStatus.Failed, ex.Message, ex);
                return SuccessStatus.Failed;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                RaiseMessageEvent(SuccessStatus.Failed, ex.Message, ex);
                return SuccessStatus.Failed;
            }
            catch (Exception ex)
            {
                RaiseMessageEvent(SuccessStatus.Failed, "Copy files", ex);
                return SuccessStatus.Failed;
            }


            try
            {
                // No index print is made when the enum is None.
                if (orderIndexEnum != OrderIndexEnum.None)
                {
                    RaiseMessageEvent(SuccessStatus.Processing, "Index print...");
                    await IndexPrint.OrderPrint.GetIndexPrint(printOrder, orderIndexEnum, backprintInputs.Labname, printOrder.Channel, dpofPrint.OrderFolderPath.ImageFolder, PrinterType.Noritsu);
                }
            }
            catch (Exception ex)
            {
                RaiseMessageEvent(SuccessStatus.Failed, "Index print error", ex);
                return SuccessStatus.Failed;
            }

            RaiseMessageEvent(SuccessStatus.Processing, "Writing text...");
            // The token is given to Task.Run, which can only stop the job before it starts;
            // WriteJob itself is not passed it.
            var writeJob = await Task.Run(() => dpofPrint.WriteJob(printOrder, _autoCorrect), token);
            if (!writeJob.OK)
            {
                RaiseMessageEvent(SuccessStatus.Failed, writeJob.Msg ?? "");
                return SuccessStatus.Failed;
            }

            SuccessStatus lsStatus;

            // When a trigger file is requested, it replaces the receipt wait entirely, even if
            // verification is enabled.
            if (_triggerTxt)
            {
                RaiseMessageEvent(SuccessStatus.Processing, "Verifying QuickServer process...");
                lsStatus = QuickServer.WriteTriggerTxtFile(dpofPrint.OrderFolderPath.OrderFolder, 5).Status;
            }
            else
            {
                if (wait > 0)
                {
                    RaiseMessageEvent(SuccessStatus.Processing, "Verifying...");
                    string directory = System.IO.Path.GetFileName(dpofPrint.OrderFolderPath.OrderFolder);
                    var (qssStatus, msg) = await dpofPrint.VerifyQssReceivedAsync(_outFolder, directory, wait, _token);

                    switch (qssStatus)
                    {
                        case DpofPrint.QssStatus.Ok:
                            lsStatus = SuccessStatus.Success;
                            // On success msg is used as a folder path to delete; other statuses
                            // keep the folder and may replace the message.
                            DeleteFolder(msg);
                            break;
                        case DpofPrint.QssStatus.NoResponse:
                            lsStatus = SuccessStatus.NoResponce;
                            break;
                        case DpofPrint.QssStatus.Invalid:
                            lsStatus = SuccessStatus.Failed;
                            writeJob.Msg = "Invalid response";
                            break;
                        default:
                            lsStatus = SuccessStatus.Failed;
                            writeJob.Msg = "Error";
                            break;
                    }
                }
                else
                {
                    lsStatus = SuccessStatus.Success;
                }
            }

            RaiseMessageEvent(lsStatus, writeJob.Msg ?? "");
            return lsStatus;
        }

        private void DeleteFolder(string dir)
        {
            // Null or missing paths are ignored and delete errors are swallowed, so cleanup never
            // fails the order.
            if (dir == null) return;
            if (!System.IO.Directory.Exists(dir)) return;
            try
            {
                System.IO.Directory.Delete(dir, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
