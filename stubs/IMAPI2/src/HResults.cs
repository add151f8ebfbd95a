// Stand-in for the IMAPI2 / IMAPI2FS COM interop: the HRESULTs (imapi2error.h, imapi2fserror.h) that the
// stand-in raises as COMException, as the real COM objects do.
using System.Runtime.InteropServices;

namespace IMAPI2.Interop
{
    internal static class HResults
    {
        public const int E_IMAPI_RECORDER_REQUIRED = unchecked((int)0xC0AA0003);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int IMAPI_E_DUP_NAME = unchecked((int)0xC0AAB112);
        public const int IMAPI_E_IMAGE_SIZE_LIMIT = unchecked((int)0xC0AAB120);
        public const int IMAPI_E_DATA_STREAM_READ_FAILURE = unchecked((int)0xC0AAB129);

        public static COMException NoRecorder() =>
            new COMException("The request requires a current disc recorder to be selected.", E_IMAPI_RECORDER_REQUIRED);
    }
}
