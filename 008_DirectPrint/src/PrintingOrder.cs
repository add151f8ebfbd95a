/*
 * Models print orders as XML. PrintingOrderDX100 and PrintingOrderD700 share TaskID and a list of
 * Print entries, and differ in root element name and D700's three extra settings. Members marked
 * [XmlIgnore] stay in memory only, and Id gets a new Guid on every construction, including
 * deserialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace DirectPrint
{
    public enum MediaSurface : System.Int16
    {
        Unknown = 0,
        Glossy = 700,
        Lustre = 701,
        Matte = 702
    }

    public abstract class PrintingOrder
    {
        public String TaskID { get; set; }
        [XmlIgnore] public Guid Id { get; set; } = Guid.NewGuid();
        [XmlIgnore]
        public bool prepare = true;
        /// <summary>
        /// Has no setter; XmlSerializer fills a read-only list by adding to the one the initializer
        /// made.
        /// </summary>
        public List<Print> Prints { get; } = new List<Print>();
    }

    [Serializable]
    [XmlRoot(ElementName = "DX100")]
    public class PrintingOrderDX100 : PrintingOrder
    {
    }

    [Serializable]
    [XmlRoot(ElementName = "D700")]
    public class PrintingOrderD700 : PrintingOrder
    {
        public int ColorManage { get; set; }
        public int IndexPrint { get; set; }
        public int Sorted { get; set; }
    }

    [Serializable]
    public class Print
    {
        [XmlIgnore] public bool Fit;

        public string File { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int Qty { get; set; }

        public int Border { get; set; }
        public int Surface { get; set; }

        [XmlIgnore]
        public string OriginalImage
        {
            get
            {
                try
                {
                    string shortenedImg;
                    string fileNameWithExt = Path.GetFileName(File);
                    string extension = Path.GetExtension(File);
                    string filenameNoExt = Path.GetFileNameWithoutExtension(File);

                    // A filename looks like Filename-imageNumber-printNumber.jpg
                    int firstIndexOfDash = filenameNoExt.IndexOf('-');
                    if (firstIndexOfDash < 0)
                        return fileNameWithExt;
                    int nextIndextOfdash = filenameNoExt.IndexOf('-', firstIndexOfDash + 1);
                    if (nextIndextOfdash < 0)
                        return fileNameWithExt;

                    // We get what's between the 2 dashes
                    int lengthWithoutDashes = nextIndextOfdash - firstIndexOfDash - 1;
                    if (lengthWithoutDashes >= filenameNoExt.Length)
                        return fileNameWithExt;
                    try
                    {
                        // Example: File C:\x\Holiday-Beach-3.jpg gives Holiday-Beach-3. Dashes at
                        // 7 and 13 give a length of 5, and Substring(8, 5) is Beach, so the result
                        // is Beach.jpg.
                        shortenedImg = filenameNoExt.Substring(firstIndexOfDash + 1, lengthWithoutDashes);
                    }
                    catch (Exception ex)
                    {
                        return "image";
                    }
                    // Longer middle parts are cut to 20 characters plus "...", so at most 23
                    // characters precede the extension.
                    if (shortenedImg.Length > 20)
                        shortenedImg = shortenedImg.Substring(0, 20) + "...";

                    return shortenedImg + extension;
                }
                catch (Exception ex)
                {
                    // A null File ends here: the Path methods return null and IndexOf then throws,
                    // so the result is an empty string.
                    return String.Empty;
                }
            }
        }

        [XmlIgnore]
        public MachineSpec machineSpec = new MachineSpec();
    }

    public class MachineSpec
    {
        public string machineId;
        public double widMm;
        public int surf;
        public bool rotate;
    }
}
