/*
 * Finds the Adobe RGB (1998) ICC profile file in the Windows color directory that mscms.dll
 * reports, and returns its full path. It returns null when the directory can't be read, when the
 * file is absent, or when anything throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ColorConvert
{
    public static class AdobeRGBFinder
    {
        [DllImport("mscms.dll", SetLastError = true)]
        private static extern bool GetColorDirectory(string pMachineName, StringBuilder pBuffer, ref uint pdwSize);

        private static string GetColorDirectory()
        {
            var size = 128U; // that's rough, but do note that the directory might be longer than MAX_PATH if it was substituted as network drive!
            var sb = new StringBuilder("", (int)size);
            // On success the native call fills sb and updates size. A false return yields null,
            // which GetAdobeRgbProfile treats as no profile.
            if (GetColorDirectory(null, sb, ref size))
            {
                return sb.ToString();
            }

            return null;
        }

        public static string GetAdobeRgbProfile()
        {
            try
            {
                var colorFolder = AdobeRGBFinder.GetColorDirectory();
                if (string.IsNullOrWhiteSpace(colorFolder))
                    return null;

                var profileFileName = Path.Combine(colorFolder, "AdobeRGB1998.icc");
                if (File.Exists(profileFileName))
                    return profileFileName;

                return null;
            }
            catch (Exception)
            {
                // Any exception, such as a failed DLL load or bad path characters, collapses to
                // null, so callers only need to test for null.
                return null;
            }
        }
    }
}
