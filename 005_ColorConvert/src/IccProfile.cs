using System;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;

namespace ColorConvert
{
    public class IccProfile
    {
        // Byte offsets in header
        private const int SizeOffset = 0;
        private const int SizeLen = 4;
        private const int CmmOffset = 4;
        private const int CmmLen = 4;
        private const int VersionOffset = 8;
        private const int VersionLen = 4;
        private const int DeviceOffset = 12;
        private const int DeviceLen = 4;
        private const int InputSpaceOffset = 16;
        private const int InputSpaceLen = 4;
        private const int OutputSpaceOffset = 20;
        private const int OutputSpaceLen = 4;
        private const int DateTimeOffset = 24;
        private const int DateTimeLen = 12;
        private const int SignatureOffset = 36;
        private const int SignatureLen = 4;
        private const int PlatformOffset = 40;
        private const int PlatformLen = 4;
        private const int OptionsOffset = 44;
        private const int OptionsLen = 4;
        private const int DevMfrOffset = 48;
        private const int DevMfrLen = 4;
        private const int DevModelOffset = 52;
        private const int DevModelLen = 4;
        private const int DevAttrOffset = 56;
        private const int DevAttrLen = 8;
        private const int DefIntentOffset = 64;
        private const int DefIntentLen = 4;
        private const int IlluminantLen = 4;
        private const int IlluminantOffset = 68;

        private const int CreatorLen = 14;
        private const int CreatorOffset = 80;
        /// <summary>
        /// Header parameters that is extracted from an ICC profile
        /// </summary>
        public struct ProfileHeader
        {
            /// <summary>
            /// Total size of profile in bytes
            /// </summary>
            public uint Size;
            /// <summary>
            /// Preferred CMM type
            /// </summary>
            public string Cmm;
            /// <summary>
            /// Profile version on format x.y.z.0
            /// </summary>
            public string Version;
            /// <summary>
            /// Device model class
            /// </summary>
            public string Device;
            /// <summary>
            /// Input color space type
            /// </summary>
            public string InputSpace;
            /// <summary>
            /// Output color space
            /// </summary>
            public string OutputSpace;
            /// <summary>
            /// Date and time when the profile was created
            /// </summary>
            public string DateTime;
            /// <summary>
            /// Should be 'acsp' as in ASCII Color Space Profile
            /// </summary>
            public string Signature;
            /// <summary>
            /// The target primary platform officially supporting this profile
            /// </summary>
            public string Platform;
            /// <summary>
            /// Various bit settings related to the embedded CMM
            /// </summary>
            public string Options;
            /// <summary>
            /// Device manufacturer
            /// </summary>
            public string DevMfr;
            /// <summary>
            /// Device model
            /// </summary>
            public string DevModel;
            /// <summary>
            /// Attributes such as reflective or transparency and paper or film
            /// </summary>
            public string DevAttr;
            /// <summary>
            /// Rendering intent
            /// </summary>
            public string DefIntent;
            /// <summary>
            /// Illuminant
            /// </summary>
            public string Illuminant;
            /// <summary>
            /// Profile creator
            /// </summary>
            public string Creator;
        }
        /// <summary>
        /// Get header params from an ICC profile inside a JPG or TIFF file
        /// </summary>
        /// <param name="myBitmapFrame">The BitmapFrame to extract profile header params from (from WPF)</param>
        /// <returns>ProfileHeader with the header params</returns>
        public static ProfileHeader GetHeaderParams(BitmapFrame myBitmapFrame)

        {
            // A frame without colour contexts gives a default header with null strings and Size 0.
            if (myBitmapFrame.ColorContexts != null && myBitmapFrame.ColorContexts.Count > 0)
            {
                // Only the first colour context is read.
                return GetHeaderParams(GetProfile(myBitmapFrame));
            }

            return new ProfileHeader();
        }

        /// <summary>
        /// Get header params from an ICC profile
        /// </summary>
        /// <param name="header">The header from an ICC profile</param>
        /// <returns>ProfileHeader with the header params</returns>
        private static ProfileHeader GetHeaderParams(byte[] header)

        {
            ProfileHeader param = new ProfileHeader();
            // Fetch data from array

            byte[] size = GetSubArray(header, SizeOffset, SizeLen);

            // The size field is stored big-endian. Reversing it before BitConverter gives the
            // right value only on little-endian machines.
            Array.Reverse(size);

            param.Size = BitConverter.ToUInt32(size, 0);

            // Encoding.Default is the system ANSI code page, so non-ASCII bytes may decode
            // differently on different machines. Creator is the only field decoded as ASCII.
            param.Cmm = Encoding.Default.GetString(GetSubArray(header, CmmOffset, CmmLen));

            // Version and DateTime are binary fields, so decoding them as text gives raw
            // characters, not a readable number or date.
            param.Version = Encoding.Default.GetString(GetSubArray(header, VersionOffset, VersionLen));

            // Only some fields have trailing zero bytes trimmed. Cmm, Version, the colour spaces,
            // DateTime, DefIntent and Illuminant keep any embedded NULs.
            param.Device = Encoding.Default.GetString(GetSubArray(header, DeviceOffset, DeviceLen)).Trim('\0');

            param.InputSpace = Encoding.Default.GetString(GetSubArray(header, InputSpaceOffset, InputSpaceLen));

            param.OutputSpace = Encoding.Default.GetString(GetSubArray(header, OutputSpaceOffset, OutputSpaceLen));

            param.DateTime = Encoding.Default.GetString(GetSubArray(header, DateTimeOffset, DateTimeLen));

            param.Signature = Encoding.Default.GetString(GetSubArray(header, SignatureOffset, SignatureLen)).Trim('\0');

            param.Platform = Encoding.Default.GetString(GetSubArray(header, PlatformOffset, PlatformLen)).Trim('\0');

            param.Options = Encoding.Default.GetString(GetSubArray(header, OptionsOffset, OptionsLen)).Trim('\0');

            param.DevMfr = Encoding.Default.GetString(GetSubArray(header, DevMfrOffset, DevMfrLen)).Trim('\0');

            param.DevModel = Encoding.Default.GetString(GetSubArray(header, DevModelOffset, DevModelLen)).Trim('\0');

            param.DevAttr = Encoding.Default.GetString(GetSubArray(header, DevAttrOffset, DevAttrLen)).Trim('\0');

            param.DefIntent = Encoding.Default.GetString(GetSubArray(header, DefIntentOffset, DefIntentLen));

            param.Illuminant = Encoding.Default.GetString(GetSubArray(header, IlluminantOffset, IlluminantLen));

            // Creator is read as 14 bytes, so it runs past a 4-byte field into the bytes after it.
            param.Creator = Encoding.ASCII.GetString(GetSubArray(header, CreatorOffset, CreatorLen)).Trim('\0');

            return param;

        }

        /// <summary>
        /// Throws ArgumentException if the profile is shorter than offset plus len, so a truncated
        /// profile fails here.
        /// </summary>
        private static byte[] GetSubArray(byte[] array, int offset, int len)
        {
            byte[] res = new byte[len];

            Array.Copy(array, offset, res, 0, len);

            return res;
        }
        /// <summary>
        /// Get Profile from a JPEG or TIFF file
        /// </summary>
        /// <param name="myBitmapFrame">The BitmapFrame to extract profile header params from (from WPF)</param>
        /// <returns>Profile as byte array</returns>
        private static byte[] GetProfile(BitmapFrame myBitmapFrame)
        {

            Stream profile = myBitmapFrame.ColorContexts[0].OpenProfileStream();

            long size = profile.Length;

            byte[] profileBuffer = new byte[size];

            profile.Position = 0;

            // A single Read may return fewer bytes than asked for, which would leave the rest of
            // the buffer as zeros. The cast to int limits the profile size to 2 GB.
            profile.Read(profileBuffer, 0, (int)size);

            // The stream is not closed if Read throws.
            profile.Close();

            return profileBuffer;
        }

        private static string GetHeader(byte[] profile)

        {
            // Throws if the profile is shorter than 128 bytes.
            byte[] header = new byte[128];

            Array.Copy(profile, 0, header, 0, 128);
            return Encoding.Default.GetString(header);
        }
    }
}
