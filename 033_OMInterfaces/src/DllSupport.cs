/*
 * Asks the Windows color management library for the folder that holds installed color profiles. It
 * then checks whether an AdobeRGB1998.icc file sits in that folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace OMInterfaces {
    public static class DllSupport {
        [DllImport("mscms.dll", SetLastError=true)]
        static extern bool GetColorDirectory(string pMachineName, StringBuilder pBuffer, ref uint pdwSize);

        public static string GetColorDirectory() {
            StringBuilder buffer = new StringBuilder("", 128);
            uint size = 128;
            // When the native call returns false, null is returned rather than whatever is in the
            // buffer.
            if(GetColorDirectory(null, buffer, ref size)) {
                return buffer.ToString();
            }
            return null;
        }

        public static bool IsAdobeRGB() {
            // A null directory makes Path.Combine throw; the catch turns that, and any file-system
            // error, into false.
            try {
                var dirpath=Path.Combine(GetColorDirectory(), "AdobeRGB1998.icc");
                if(File.Exists(dirpath)) {
                    return true;
                }
                return false;
            }
            catch(Exception){
                return false;
            }
        }
    }
}
