/*
 * Builds the [HDR] section of a DPOF order text and appends one [JOB] section per image, choosing
 * tag values by the Manufacturer given to the constructor. The header carries creator, timestamp
 * and vendor-region lines. Noritsu output adds customer name, order ID, auto-correct, email and
 * duplex set lines, while Epson output adds a comment line instead. Job sections come from
 * DpofJob, numbered in list order and marked duplex when DuplexQty is above zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OMInterfaces.Extensions;

namespace Output.Dpof
{
    public class DpofHdr
    {
        public DpofHdr(Manufacturer manufacture, string channel, string customerName, string email, string orderNumber, string comment, string imageFolder, string printSize, IList<DpofImage> dpofImages, bool? autocorrect, int? duplexQty)
        {
            Manufacture = manufacture;
            Channel = channel;
            CustomerName = customerName;
            Email = email;
            OrderNumber = orderNumber;
            Comment = comment;
            ImageFolder = imageFolder;
            PrintSize = printSize;
            DpofImages = dpofImages;
            DuplexQty = duplexQty;
            AutoCorrect = autocorrect;
        }

        private Manufacturer Manufacture { get; }
        private string Channel { get; }
        private string Comment { get; }
        private string CustomerName { get; }
        private string Email { get; }
        private string OrderNumber { get; }
        private string ImageFolder { get; }
        private string PrintSize { get; }
        private bool? AutoCorrect { get; set; }
        private int? DuplexQty { get; }
        private IList<DpofImage> DpofImages { get; }

        public string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("[HDR]");
            sb.AppendLine("GEN REV = 01.10");
            if(Manufacture == Manufacturer.Epson)
                sb.AppendLine("GEN CRT = \"SEIKO EPSON\" -01.10");
            else
                sb.AppendLine("GEN CRT = \"NORITSU KOKI\" -01.10");
            // Stamps the local time at the moment ToString runs, so two calls on the same object
            // can give different headers.
            sb.AppendLine($"GEN DTM = {DateTime.Now:yyyy:MM:dd:HH:mm:ss} ");

            if (Manufacture == Manufacturer.Noritsu)
            {
                if (!string.IsNullOrWhiteSpace(CustomerName))
                    sb.AppendLine("USR NAM = \"" + CustomerName + "\"");

                if (!string.IsNullOrWhiteSpace(OrderNumber))
                    sb.AppendLine("USR CID = \"" + OrderNumber + "\"");

                // A null AutoCorrect writes no line at all, leaving the setting out rather than
                // forcing it to 0.
                if (AutoCorrect != null)
                    sb.AppendLine(AutoCorrect == true ? "AUTO CORRECT = 1" : "AUTO CORRECT = 0");
            }


            sb.AppendLine("VUQ RGN = BGN");
            if (Manufacture == Manufacturer.Epson)            
                sb.AppendLine("VUQ VNM = \"SEIKO EPSON\" -ATR \"Print Info\"");            
            else
                sb.AppendLine("VUQ VNM = \"NORITSU KOKI\" -ATR \"QSSPrint\"");

            sb.AppendLine("VUQ VER = 01.00");

            if(Manufacture == Manufacturer.Noritsu && !string.IsNullOrEmpty(Email))
                sb.AppendLine("VUQ EML = \"" + Email + "\"");

            sb.AppendLine("PRT PSL = NML -PSIZE \"" + PrintSize + "\"");
            sb.AppendLine("PRT PCH = " + Channel);

            if(Manufacture == Manufacturer.Epson)
                sb.AppendLine("GEN INP = \"KIOSK\"");
            else
                sb.AppendLine("GEN INP = \"Other-M\"");

            if(Manufacture == Manufacturer.Epson)
            {
                // Comment and customer name are joined by a space and handed to the Truncate
                // extension with 40; with both empty the joined value is a single space.
                var outStr = Comment + " " + CustomerName;
                outStr = outStr.Truncate(40);
                sb.AppendLine("CFG DSC = \"" + outStr + "\" -ATR CMT");
            }

            if (Manufacture == Manufacturer.Noritsu)
            {
                // A null DuplexQty fails the check, and a positive value is padded to four digits,
                // so 3 is written as PRT SET = 0003.
                if(DuplexQty != null && DuplexQty > 0)
                    sb.AppendLine("PRT SET = " + $"{DuplexQty:0000}");
            }

            sb.AppendLine("VUQ RGN = END");

            // Pre-increment numbers the first image 1, which DpofJob writes as PID 001; DuplexQty
            // > 0 is false when DuplexQty is null, so those jobs are not duplex.
            int counter = 0;
            foreach (var image in DpofImages)
            {
                var dpof = new DpofJob(Manufacture, ImageFolder, image, ++counter, DuplexQty > 0, image.OrigImage);
                sb.Append(dpof.ToString());
            }

            return sb.ToString();
        }
    }
}
