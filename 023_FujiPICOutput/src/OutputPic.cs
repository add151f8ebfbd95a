/*
 * Builds a bracketed-section text order file ([ORDER], [NEG], [UNIT]) and passes source images
 * through an image processor. Callers add one NEG and UNIT pair per image with WriteImageData into
 * the shared builder, then call WriteOutput. WriteOutput puts the ORDER header at the front and
 * writes everything as UTF-8 without a byte-order mark. Failures come back as (ok, error) tuples
 * instead of exceptions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using BackPrint2;
using ImageInterfaces;
using ImageInterfaces.ColorConvert;

namespace FujiPICOutput
{
    public class OutputPic
    {
        private readonly IImageProcessor _imageProcessor;
        private readonly bool? _optimise;
        private readonly bool? _customerData;
        private readonly BackprintInputs _backprintInputs;
        /// <summary>
        /// Holds the image sections across WriteImageData calls, and the header is inserted at its
        /// start later. The builder is never cleared, so each WriteOutput call on the same instance
        /// inserts another header.
        /// </summary>
        private readonly StringBuilder sb = new StringBuilder();

        public OutputPic(BackprintInputs backprintInputs, bool? optimise, bool? customerData, IImageProcessor imageProcessor)
        {
            _optimise = optimise;
            _imageProcessor = imageProcessor;
            _customerData = customerData;
            _backprintInputs = backprintInputs;
        }

        /// <summary>
        /// The argument is used as the full output file path. Any existing file there is deleted
        /// first. Any exception from the delete, the header or the write returns the same fixed
        /// message and drops the detail.
        /// </summary>
        public (bool ok, string error) WriteOutput(string miscFolder)
        {
            try
            {
                if(File.Exists(miscFolder))
                    File.Delete(miscFolder);

                WriteHeader();

                File.WriteAllText(miscFolder, sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception)
            {
                return (false,"Failed to write file");
            }
            
            return (true, string.Empty);
        }

        /// <summary>
        /// destFile changes only when processing succeeds; on every failure path it keeps the
        /// caller's value. A ColorConvertException passes its own message through, other exceptions
        /// get fixed text, and success returns a null error, whereas WriteOutput returns an empty
        /// string.
        /// </summary>
        public (bool ok, string error) CopyFile(string sourceFile, ref string destFile, Size productSize, AdjustValuesEventArgs adjustValues)
        {
            var fileInfo = new FileInfo(sourceFile);
            if(!fileInfo.Exists)
                return (false, "Missing file:" +fileInfo.FullName);

            try
            {
                var fileData = _imageProcessor.ProcessImage(sourceFile, destFile, adjustValues);
                if (fileData == null || string.IsNullOrWhiteSpace(fileData.Filename))
                    return (false,"Copy image file error");

                // The processor may choose a different output name; the caller gets the one written.
                destFile = fileData.Filename;
            }
            catch (ColorConvertException e)
            {
                return (false, e.Message);
            }
            catch (Exception)
            {
                return (false, "Copy image file exception");
            }
            finally
            { fileInfo = null; }
            
            return (true, null);
        }

        private void WriteHeader()
        {
            // Inserting at index 0 places the order block before image sections that were appended
            // earlier.
            sb.Insert(0, Order(_backprintInputs.Ordernumber, _customerData, _backprintInputs.Customername, 
                _backprintInputs.Address, _backprintInputs.Phone, _backprintInputs.Email));
        }
        public void WriteImageData(string validfilename, string jobJobChannelChannel, int imgQuantity)
        {
            // The leading blank line separates this NEG block from whatever section precedes it.
            // The quantity uses the invariant culture, so the digits do not depend on the
            // machine's locale.
            sb.AppendLine();
            sb.Append(Neg(validfilename, _optimise));
            sb.AppendLine();
            sb.Append(Unit(jobJobChannelChannel, imgQuantity.ToString(CultureInfo.InvariantCulture)));
            sb.AppendLine();
        }

        private static string Order(string orderId, bool? customerdata, string customerName, string address, string phone, string email, string source = "Ralreno", int cd = 0)
        {
            StringBuilder strtmp = new StringBuilder();
            strtmp.AppendLine("[ORDER]");
            strtmp.AppendLine("OrderId=" + orderId);
            // A null customerData counts as false, which leaves only OrderId, Rush and TypeIn.
            // Source is written only with customer details and only when non-empty.
            if (customerdata.HasValue && customerdata.Value)
            {
                strtmp.AppendLine("CustomerName=" + customerName);
                strtmp.AppendLine("Address=" + address);
                strtmp.AppendLine("Phone=" + phone);
                strtmp.AppendLine("Email=" + email);
                if (!string.IsNullOrEmpty(source))
                {
                    strtmp.AppendLine("Source=" + source);
                }
            }
            strtmp.AppendLine("Rush=0");
            strtmp.AppendLine("TypeIn=Any");
            // With cd left at its default of 0, no CD line is written.
            if (cd > 0)
            {
                strtmp.AppendLine("CD=" + cd);
            }
            return strtmp.ToString();
        }

        private static string Neg(string negNumber, bool? optimise)
        {
            StringBuilder strtmp = new StringBuilder();
            strtmp.AppendLine("[NEG]");
            strtmp.AppendLine("NegNumber=" + negNumber);
            strtmp.AppendLine("Retouch=0");
            strtmp.AppendLine("Orient=0");
            strtmp.AppendLine("Crop=");
            // A null optimise omits the Optimize line entirely. True writes "y" and false writes
            // "n".
            if (optimise.HasValue)
            {
                if (optimise.Value)
                    strtmp.AppendLine("Optimize=y");
                else
                    strtmp.AppendLine("Optimize=n");
            }
            return strtmp.ToString();
        }
       
        private static string Unit(string code, string qty)
        {
            StringBuilder strtmp = new StringBuilder();
            strtmp.AppendLine("[UNIT]");
            strtmp.AppendLine("Code=" + code);
            strtmp.AppendLine("Qty=" + qty);
            strtmp.AppendLine("Color=C");
            return strtmp.ToString();
        }
    }
}
