using System;
using System.Linq;

namespace OMInterfaces
{
    /// <summary>
    /// Connection and image settings for remote ordering. The nullable fields stay null when a
    /// value was never set, so readers must handle null.
    /// </summary>
    public class RoesSettings
    {
        public string LabId;
        public bool? IsTest;
        public string ServerUrl;
        public string UserName;
        public string ImageUrl;
        public string ImageUser;
        public string ImagePassword;
        public string ImageLocal;
        public string TempFolder;
        public Guid? Backprintid;
        public bool? RalrenoImage;
        public string ServerPassword;
        public bool? IsRalrenoImage;

        public double? MaxImageSize;
    }

    public class FormatDisplay
    {
        public Guid MinilabChannel_id { get; set; }
        public Guid Format_id { get; set; }
        public System.Collections.Generic.Dictionary<string, string> SpecPair = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Keys are sorted, so the same pairs always give the same text in any insertion order.
        /// Each pair ends with a space: {b=2, a=1} gives "a=1 b=2 ". An empty dictionary gives "".
        /// </summary>
        public string SpecValues
        {
            get
            {
                var sb = new System.Text.StringBuilder();

                foreach (var pair in SpecPair.OrderBy(k => k.Key))
                {
                    sb.Append(pair.Key + "=" + pair.Value + " ");
                }

                return sb.ToString();
            }
        }

        public string Channel { get; set; }
        public string Minilab_name { get; set; }
        public string Minilab_type { get; set; }
        public bool InUse { get; set; }
    }

    public class OutputType
    {
        public string minilabName, mlType, channel;
        //other settings
        public byte? option;
        public Guid? indexPrintId;
        public string indexPrintName;
        public double? widthIn, lengthIn;
    }

#if GEN_A_COPY // older copy of OMInterfaces.BackPrint.BackprintList, left out of the build
    public class BackprintList
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
    }
#endif
}
