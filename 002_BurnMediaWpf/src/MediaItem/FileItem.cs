using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IMAPI2.Interop;

namespace IMAPI2.MediaItem
{
    /// <summary>
    /// A file to burn, written to the root of the disc under its own name.
    /// </summary>
    public class FileItem : IMediaItem, INotifyPropertyChanged
    {
        private const long SectorSize = 2048;
        private const uint STGM_READ = 0x0;
        private const uint STGM_SHARE_DENY_WRITE = 0x20;

        private readonly long _length;
        private bool _isSelected;

        public FileItem(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The file added to the list was not found", path);
            Path = path;
            var fileInfo = new FileInfo(path);
            DisplayName = fileInfo.Name;
            _length = fileInfo.Length;
        }

        public string Path { get; }

        public string DisplayName { get; }

        public long SizeOnDisc => (_length + SectorSize - 1) / SectorSize * SectorSize;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// Hands the file to the image as a COM stream on the file; the image reads it while the disc
        /// is written, so the stream is left to the image.
        /// </summary>
        public void AddToFileSystem(IFsiDirectoryItem rootItem)
        {
            Marshal.ThrowExceptionForHR(SHCreateStreamOnFile(Path, STGM_READ | STGM_SHARE_DENY_WRITE, out IStream stream));
            rootItem.AddFile(DisplayName, stream);
        }

        [DllImport("shlwapi.dll", EntryPoint = "SHCreateStreamOnFileW", CharSet = CharSet.Unicode)]
        private static extern int SHCreateStreamOnFile(string pszFile, uint grfMode, out IStream ppstm);

        public override string ToString() => DisplayName;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
