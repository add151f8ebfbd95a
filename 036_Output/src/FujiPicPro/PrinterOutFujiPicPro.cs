/*
 * Sends jobs to a Fuji PicPro system one at a time through a single OutputPicPro instance. For
 * each job it converts the job to a print order, sets backprints when an id is given, writes the
 * order file, waits for the connection, copies the images and, when configured, releases the
 * order. Progress reported by OutputPicPro is forwarded as status events. The first failing step
 * stops the run, and jobs handled before it stay sent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MeldaNia;
using Output.IndexPrint;
using ColorConvert;
using Converter;
using FujiPicProOutput;
using OMInterfaces;
using OMInterfaces.MinilabInterfaces;
using OMPrintInterfaces;
using OMPrintInterfaces.Order;
using OMSqlite2020a;
using BackPrint2;
using ImageInterfaces.ColorConvert;
using ImageInterfaces.IccProfiles;

namespace Output.FujiPicPro
{
    class PrinterOutFujiPicPro
    {
        public event EventHandler<PrintingSuccess>? PrintStatusEvent;
        private readonly OutputPicPro _outputPicPro;
        private Guid? _backprintid;
        private readonly bool _release;
        private string _minilabname;

        public PrinterOutFujiPicPro(string version, Guid? backprintid, ProfileSettings profilesettings, string orderFolder, string mergeFolder, string diginFolder, string tempFolder, bool release,  string minilabname)
        {
            _release = release;
            // The processor is created with a maximum size of 0 and is shared by every order sent
            // through this instance.
            IImageProcessor imageProcessor =  new ImageProcessor(profilesettings, 0);
            _outputPicPro = new OutputPicPro(orderFolder, imageProcessor, mergeFolder, diginFolder, tempFolder, version);
            _backprintid = backprintid;
            _minilabname = minilabname;
            // With this empty handler attached, PrintStatusEvent always has at least one
            // subscriber.
            PrintStatusEvent += PrinterOutFujiPicPro_PrintStatusEvent;
        }

        private void PrinterOutFujiPicPro_PrintStatusEvent(object? sender, PrintingSuccess e)
        {
        }

        private void OnPrintStatusEvent(SuccessStatus successStatus, string msg, Exception? ex = null)
        {
            var onPrintEvent = new PrintingSuccess()
            {
                Message = msg,
                Status = successStatus,
                ExceptionError = ex
            };
            PrintStatusEvent?.Invoke(this, onPrintEvent);
        }
        
        public SuccessStatus PrintJobList(List<RalrenoJob> jobs, string outFolder, BackprintInputs backprintInputs, CancellationToken token)
        {
            // Maps PicPro progress to status events. Success messages become Info, and failures
            // become Failed, with the exception attached when one is given.
            _outputPicPro.PicProProgress += (sender, picProEventArgs) =>
            {
                if (picProEventArgs.Ok)
                {
                    OnPrintStatusEvent(SuccessStatus.Info, picProEventArgs.Message);
                }
                else
                {
                    if (picProEventArgs.Exception == null)
                    {
                        OnPrintStatusEvent(SuccessStatus.Failed, picProEventArgs.Message);
                    }
                    else
                    {
                        OnPrintStatusEvent(SuccessStatus.Failed, picProEventArgs.Message, picProEventArgs.Exception);
                    }
                }
                return;
            };
            foreach (RalrenoJob job in jobs)
            {
                var printOrder = ConvertRalreno2PrintOrder.GetPrintOrder(job);
                // The source order's comment is copied onto each print order as it is.
                printOrder.Comment = job.RalrenoOrder.Comment;
                if (_backprintid != null)
                {
                    Print2Output.SetBackprints(printOrder.PrintJobs, _backprintid.Value, job.Name, backprintInputs);
                }

                // The order file is written before the wait and before the images are copied; its
                // failure message carries the code O-000091.
                var writeOutput = _outputPicPro.WriteOutput(printOrder);
                if (!writeOutput.Item1)
                {
                    OnPrintStatusEvent(SuccessStatus.Failed, "Unable to write order file: " + writeOutput.Item2 + " (O-000091)");
                    return SuccessStatus.Failed;
                }

                // A false result from WaitForCon counts as a cancellation only when the token was
                // cancelled; otherwise it is reported as no response from the IC.
                if (!_outputPicPro.WaitForCon(token))
                {
                    if (token.IsCancellationRequested)
                    {
                        OnPrintStatusEvent(SuccessStatus.Cancelled, "cancelled");
                        return SuccessStatus.Cancelled;
                    }

                    OnPrintStatusEvent(SuccessStatus.Failed, "The Fuji IC did not respond " + writeOutput.Item2 + " (O-000101)");
                    return SuccessStatus.Failed;
                    
                }

                if (!_outputPicPro.CopyFiles(printOrder.PrintJobs))
                {
                    OnPrintStatusEvent(SuccessStatus.Failed, "The image files were not copied (O-000113)");
                    return SuccessStatus.Failed;
                }

                // Release is tried only when it was enabled in the constructor, and it also
                // observes the token.
                if (_release && !_outputPicPro.ReleaseOrder(token))
                {
                    OnPrintStatusEvent(SuccessStatus.Failed, "The order was not released");
                    return SuccessStatus.Failed;
                }

                // Set only after every step for this job has succeeded.
                job.JobStatusProperty.UrlString = outFolder;
            }
            
            OnPrintStatusEvent(SuccessStatus.Printed, "Sent to " + _minilabname);
            return SuccessStatus.Printed;
        }

        /// <summary>
        /// Removes line feeds and carriage returns, so "a\r\nb" becomes "ab".
        /// </summary>
        private string CleanComment(string comment)
        {
            comment = comment.Replace("\n", "");
            comment = comment.Replace("\r", "");
            return comment;
        }
    }
}
