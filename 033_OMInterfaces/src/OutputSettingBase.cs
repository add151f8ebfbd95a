using System;
using System.Collections.Generic;
using OMInterfaces.Channels;
using OMInterfaces.Enums;
using OMInterfaces.IndexPrint;

namespace OMInterfaces
{
#if GEN_A_COPY // older data-class form of OutputSetting (OutputSetting.cs), left out of the build
    /// <summary>
    /// Equality compares the base fields plus the output text, names, folder, type, minilab id and
    /// index print fields. IccProfileUri, AdobeRGBUri and both job id sets are not compared.
    /// </summary>
    public class OutputSetting : OutputSettingBase, IEquatable<OutputSetting>
    {
        public string FinalOutputText;

        public string MinilabName;

        public string PrintFolder { get; set; }

        public string PrintType { get; set; }

        public string IccProfileUri { get; set; }
        public string AdobeRGBUri { get; set; }

        public string MinilabType { get; set; }

        public Guid MinilabId { get; set; }

        public HashSet<Guid> JobIdsText { get; set; }
        public HashSet<Guid> JobIdsImage { get; set; }

        // ReSharper disable once InconsistentNaming
        public byte? IPOption { get; set; }

        public string IndexPrintName { get; set; }

        protected bool Equals(OutputSetting other)
        {
            // base.Equals(other) resolves to the base's IEquatable<OutputSetting> overload, which
            // compares channel, channel text, index print setting and both check states.
            return base.Equals(other) && string.Equals(FinalOutputText, other.FinalOutputText) &&
                   string.Equals(MinilabName, other.MinilabName) && string.Equals(PrintFolder, other.PrintFolder) &&
                   string.Equals(PrintType, other.PrintType) && string.Equals(MinilabType, other.MinilabType) &&
                   MinilabId.Equals(other.MinilabId) &&
                   IPOption.Equals(other.IPOption) && string.Equals(IndexPrintName, other.IndexPrintName);
        }

        bool IEquatable<OutputSetting>.Equals(OutputSetting other)
        {
            return Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check, so an instance never equals an object of a derived type.
            if (obj.GetType() != GetType()) return false;
            return Equals((OutputSetting)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing.
            unchecked
            {
                // Only this class's own fields are hashed. This stays consistent with Equals,
                // because equal objects also match on these fields.
                var hashCode = (FinalOutputText != null ? FinalOutputText.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MinilabName != null ? MinilabName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PrintFolder != null ? PrintFolder.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PrintType != null ? PrintType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MinilabType != null ? MinilabType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ MinilabId.GetHashCode();
                hashCode = (hashCode * 397) ^ IPOption.GetHashCode();
                hashCode = (hashCode * 397) ^ (IndexPrintName != null ? IndexPrintName.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Copies the base fields only; the fields of this class start at their defaults.
        /// </summary>
        public OutputSetting(OutputSettingBase outputBase) : base(outputBase)
        {
        }

        public OutputSetting() : base()
        {
        }
    }
#endif

    /// <summary>
    /// Equals(object) here accepts only OutputSetting instances. Two plain OutputSettingBase
    /// objects are equal only when they are the same reference.
    /// </summary>
    public class OutputSettingBase : IEquatable<OutputSetting>
    {
        public ChData SelectedChData { get; set; }
        public string SelectedChannelText { get; set; }

        public IndexPrintSetting SelectedIndexPrintSetting { get; set; }

        public bool IndexChecked { get; set; }

        public bool IsChecked { get; set; }

        public bool Equals(OutputSetting other)
        {
            // A null argument gives false.
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // The two-argument Equals is the static object.Equals. It handles null on either side,
            // then defers to the instance's own Equals.
            return Equals(SelectedChData, other.SelectedChData) &&
                string.Equals(SelectedChannelText, other.SelectedChannelText) && IndexChecked == other.IndexChecked &&
                IsChecked == other.IsChecked && Equals(SelectedIndexPrintSetting, other.SelectedIndexPrintSetting);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            var oObj = obj as OutputSetting;
            if (oObj is null)
                return false;
            return Equals(oObj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = SelectedChData != null ? SelectedChData.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (SelectedChannelText != null ? SelectedChannelText.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IndexChecked.GetHashCode();
                hashCode = (hashCode * 397) ^ IsChecked.GetHashCode();
                hashCode = (hashCode * 397) ^
                            (SelectedIndexPrintSetting != null ? SelectedIndexPrintSetting.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// The five fields are copied by assignment. A null argument throws NullReferenceException.
        /// </summary>
        public OutputSettingBase(OutputSettingBase outputSetting)
        {
            SelectedChData = outputSetting.SelectedChData;
            SelectedChannelText = outputSetting.SelectedChannelText;
            SelectedIndexPrintSetting = outputSetting.SelectedIndexPrintSetting;
            IndexChecked = outputSetting.IndexChecked;
            IsChecked = outputSetting.IsChecked;
        }

        public OutputSettingBase()
        {
        }
    }

    public class ChannelEventArgs : EventArgs
    {
        public string MlName { get; set; }
        public string MlType { get; set; }
        public Guid MlId { get; set; }

        public string Channel { get; set; }

        public OrderIndexEnum IndexEnum { get; set; }

        // ReSharper disable once InconsistentNaming
        public Guid? indexprintId { get; set; }
        public string indexPrintName { get; set; }
        public CheckOption Option { get; set; }

        public double? Width { get; set; }

        public double? Height { get; set; }
    }
}
