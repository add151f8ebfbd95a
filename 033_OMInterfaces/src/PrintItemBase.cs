/*
 * Carries the per-output minilab settings used for printing, such as the folder, options, the
 * index print choice and the ICC profile settings.
 */
using System;
using ImageInterfaces.IccProfiles;
using OMInterfaces.Enums;

namespace OMInterfaces
{
    /// <summary>
    ///  Output specific minilab properties &amp; settings
    /// </summary>
    public class PrintItemBase
    {
        public string MinilabName { get; set; }

        public string MinilabType;

        public Guid MinilabId;

        public string OutFolder;

        public bool IsPhotoFactory;

        public CheckOption? Options;

        public Guid? IndexPrintId;
        public bool IsIndexPrint;

        public OrderIndexEnum? IndexEnum;

        /// <summary>
        /// Starts as a new instance, so it stays non-null until null is assigned.
        /// </summary>
        public ProfileSettings Profilesettings { get; set; } = new ProfileSettings();
    }
}
