using System.Collections.Generic;
using System.IO;
using System.Linq;
using IMAPI2.Interop;

namespace FileImage
{
    /// <summary>
    /// Collects the files and folders of one volume and adds them to an IMAPI2FS file-system image,
    /// raising Update(name, size) after each item, so progress can be shown as ActualSize against
    /// SizeBeforeFormatting.
    /// </summary>
    public class ImageRepository : IFileSystemImage
    {
        private readonly MsftFileSystemImage _fileSystemImage = new MsftFileSystemImage();

        /// <summary>Raised after each item is added: (string name, long size in bytes).</summary>
        public DiscFormat2Data_EventsHandler Update;

        public List<FileSystemInfo> Items { get; } = new List<FileSystemInfo>();

        /// <summary>Bytes of all items, set by CalculateSizeBeforeFormatting.</summary>
        public long SizeBeforeFormatting { get; private set; }

        /// <summary>Bytes added to the image so far.</summary>
        public long ActualSize { get; private set; }

        public bool RootOnly { get; set; }

        public FsiFileSystems FileSystemsToCreate
        {
            get => _fileSystemImage.FileSystemsToCreate;
            set => _fileSystemImage.FileSystemsToCreate = value;
        }

        public string VolumeName
        {
            get => _fileSystemImage.VolumeName;
            set => _fileSystemImage.VolumeName = value;
        }

        public void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE value)
        {
            _fileSystemImage.ChooseImageDefaultsForMediaType(value);
        }

        public void CalculateSizeBeforeFormatting()
        {
            SizeBeforeFormatting = Items.Sum(SizeOf);
        }

        private static long SizeOf(FileSystemInfo item)
        {
            if (item is DirectoryInfo directory)
                return directory.GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            return ((FileInfo)item).Length;
        }

        /// <summary>
        /// Adds every item (files by name to the root; folders whole, or only their contents when
        /// RootOnly) and builds the image.
        /// </summary>
        public IFileSystemImageResult CreateResultImage()
        {
            ActualSize = 0;
            foreach (var item in Items)
            {
                if (item is DirectoryInfo directory)
                    _fileSystemImage.Root.AddTree(directory.FullName, !RootOnly);
                else
                    _fileSystemImage.Root.AddFile(item.Name, new FileIStream(item.FullName));
                long size = SizeOf(item);
                ActualSize += size;
                Update?.Invoke(item.Name, size);
            }
            return _fileSystemImage.CreateResultImage();
        }
    }
}
