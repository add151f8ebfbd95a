/*
 * Serves a file to IMAPI2 as a read-only COM IStream. Open creates the FileStream on first use at
 * the saved _position, Read fills the buffer and closes the stream once the end is reached, and
 * Seek moves _position and the open stream with it, so reads resume at the right place after a
 * close and reopen. Writing and resizing fail with access denied; the other members do nothing or
 * throw.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace FileImage
{
    /// <summary>
    /// A read-only COM IStream over a file, as IFsiDirectoryItem.AddFile takes it. The file is opened
    /// only when read and closed again at its end, so an image of many files holds few handles.
    /// </summary>
    internal sealed class FileIStream : IStream
    {
        private const int STGTY_STREAM = 2;
        private const int STG_E_ACCESSDENIED = unchecked((int)0x80030005);
        private readonly string _path;
        private readonly long _length;
        private FileStream _stream;
        private long _position;

        public FileIStream(string path)
        {
            _path = path;
            // The length is read once here for Stat, Read and end-relative seeks; a missing file
            // throws at construction.
            _length = new FileInfo(path).Length;
        }

        private FileStream Open()
        {
            if (_stream == null)
            {
                _stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                _stream.Position = _position;
            }
            return _stream;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            var stream = Open();
            int total = 0;
            int n;
            // FileStream.Read may return fewer bytes than asked, so this loops until cb bytes are
            // read or the file ends.
            while (total < cb && (n = stream.Read(pv, total, cb - total)) > 0)
                total += n;
            _position = stream.Position;
            // Closing at the end frees the handle; a later Read reopens at _position.
            if (_position >= _length)
            {
                _stream.Dispose();
                _stream = null;
            }
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, total);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // dwOrigin 0 seeks from the start, 1 from the current position, any other value from
            // the end: on a 100-byte file, origin 2 with -10 gives 90.
            long basePosition = dwOrigin == 0 ? 0 : dwOrigin == 1 ? _position : _length;
            _position = basePosition + dlibMove;
            if (_stream != null)
                _stream.Position = _position;
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, _position);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // A grfStatFlag of 1 asks for no name, so pwcsName stays null.
            pstatstg = new STATSTG { type = STGTY_STREAM, cbSize = _length, pwcsName = grfStatFlag == 1 ? null : Path.GetFileName(_path) };
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten) =>
            throw new COMException("The file stream is read-only.", STG_E_ACCESSDENIED);

        public void SetSize(long libNewSize) =>
            throw new COMException("The file stream is read-only.", STG_E_ACCESSDENIED);

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();

        public void Clone(out IStream ppstm) => throw new NotSupportedException();

        public void Commit(int grfCommitFlags)
        {
        }

        public void Revert()
        {
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
        }
    }
}
