/*
 * Wraps the Windows colour management call that returns the system colour directory, and checks
 * whether an AdobeRGB1998.icc profile is present there.
 */
using System.Text;
using System.Runtime.InteropServices;
using System;
using System.IO;

namespace OMInterfaces.IccProfiles {
	public static class DllSupport {
		[DllImport("mscms.dll", SetLastError = true)]
		static extern bool GetColorDirectory(
			string pMachineName,
			StringBuilder pBuffer,
			ref uint pdwSize
			);

		static public string GetColorDirectory() {
			// Buffer and size both start at 128; a failed call returns null instead of throwing.
			StringBuilder pcchSize = new StringBuilder("", 128);
			uint size = 128;

			bool result = GetColorDirectory(
				pMachineName: null,
				pBuffer: pcchSize,
				pdwSize: ref size
				);
			if (result) {
				return pcchSize.ToString();
			} else {
				return null;
			}
		}

		static public bool IsAdobeRGB() {
			// A null directory makes Path.Combine throw, and the catch turns that into false.
			try {
				var profileDir = GetColorDirectory();
				var filename = Path.Combine(profileDir, "AdobeRGB1998.icc");
				if (File.Exists(filename)) {
					return true;
				} else {
					return false;
				}
			} catch (Exception) {
				return false;
			}
		}
	}
}
