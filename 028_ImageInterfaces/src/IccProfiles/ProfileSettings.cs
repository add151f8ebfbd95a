/*
 * Holds the ICC profile choice and checks whether it can be used: a File choice reads as None
 * unless IccProfileUri names an existing file, and the other properties use that checked value. It
 * also looks for the AdobeRGB profile in the system colour directory.
 */
using System.IO;
using OMInterfaces.IccProfiles;

namespace ImageInterfaces.IccProfiles {
	public class ProfileSettings {
		public string IccProfileUri = null;
		bool _addProfile = false;
		ProfileOption _useIccProfile;

		public ProfileOption UseIccProfile {
			get {
				if (_useIccProfile == ProfileOption.File) {
					if (string.IsNullOrWhiteSpace(IccProfileUri)) {
						return ProfileOption.None;
					} else if (!File.Exists(IccProfileUri)) {
						return ProfileOption.None;
					}
				}
				return _useIccProfile;
			}
			set {
				_useIccProfile = value;
			}
		}

		public bool AddProfile {
			get {
				// With no usable profile AddProfile reads true, whatever value was set.
				if(UseIccProfile == ProfileOption.None) { return true;}
				else { return _addProfile; }
			}
			set {
				_addProfile = value;
			}
		}
		public bool IsSet {
			get {
				if (UseIccProfile == ProfileOption.None) { return false; }
				else if (UseIccProfile == ProfileOption.File && IccProfileUri == null) { return false; }
				else { return true; }
			}
		}

		public string AdobeRGBUri {
			get {
				var profileDir = DllSupport.GetColorDirectory();
				var filename = Path.Combine(profileDir, "AdobeRGB1998.icc");
				if (File.Exists(filename)) {
					return filename;
				} else {
					return null;
				}
			}
		}
	}
	public enum ProfileOption {
		None, sRgb, AdobeRgb, File, Printer
	}
}
