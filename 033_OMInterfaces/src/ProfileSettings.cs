/*
 * Holds an ICC profile choice and resolves it against the file system on each read. UseIccProfile
 * reports None when a File choice has no existing file, and AddProfile and IsSet both follow that
 * resolved value.
 */
using System.IO;

namespace OMInterfaces
{
    public class ProfileSettings
    {
        public string IccProfileUri;
        private ProfileOption _useIccProfile;
        private bool _addProfile = false;

        public ProfileOption UseIccProfile
        {
            get
            {
                // A File choice with a blank or missing path reads as None, checked on every get;
                // any other stored option passes through unchanged.
                if (_useIccProfile == ProfileOption.File)
                {
                    if (string.IsNullOrWhiteSpace(IccProfileUri))
                        return ProfileOption.None;
                    if (!File.Exists(IccProfileUri))
                        return ProfileOption.None;
                }
                return _useIccProfile;
            }
            set { _useIccProfile = value; }
        }

        public bool AddProfile
        {
            get
            {
                if (UseIccProfile == ProfileOption.None)
                    return true;//these two are not related to each other. If icc profile then the icc profile settings are used, otherwise photoshop management is used
                return _addProfile;
            }
            set
            {
                _addProfile = value;
            }
        }

        /// <summary>
        /// Gives true for any resolved option other than None.
        /// </summary>
        public bool IsSet
        {
            get
            {
                if (UseIccProfile == ProfileOption.None)
                    return false;
                if (UseIccProfile == ProfileOption.File && IccProfileUri == null)
                    return false;
                return true;
            }
        }

        public string AdobeRGBUri
        {
            get
            {
                // Recomputed and checked on disk on every read; gives null when the file is
                // absent.
                var uri = Path.Combine(DllSupport.GetColorDirectory(), "AdobeRGB1998.icc");
                return File.Exists(uri) ? uri : null;
            }
        }
    }
}
