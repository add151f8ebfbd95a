// Stand-in for the IMAPI2FS COM interop (imapi2fs.dll): MsftFileSystemImage with its root IFsiDirectoryItem,
// IFileSystemImageResult and the progress items, the members 002_BurnMediaWpf and 003_CdUserControl call.
// The image is real: CreateResultImage hands the collected files and folders to DiscUtils.Iso9660 (CDBuilder)
// and returns the ISO 9660 image it builds. DiscUtils writes ISO 9660 with Joliet but no UDF, so a request
// for UDF is met with Joliet, which keeps the long file names UDF would carry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using DiscUtils.Iso9660;

namespace IMAPI2.Interop
{
    public interface IFsiDirectoryItem
    {
        /// <summary>The path of this directory in the image ("\" for the root).</summary>
        string FullPath { get; }

        /// <summary>Adds a file, named by its path relative to this directory, whose data is read from fileData.</summary>
        void AddFile(string path, IStream fileData);

        /// <summary>Adds the files and folders below sourceDirectory, inside a folder of its name when includeBaseDirectory.</summary>
        void AddTree(string sourceDirectory, bool includeBaseDirectory);
    }

    public interface IProgressItem
    {
        string Description { get; }
        uint FirstBlock { get; }
        uint LastBlock { get; }
        uint BlockCount { get; }
    }

    public interface IProgressItems : IEnumerable
    {
        int Count { get; }
        IProgressItem this[int index] { get; }
        IProgressItem ProgressItemFromBlock(uint block);
    }

    public interface IFileSystemImageResult
    {
        IStream ImageStream { get; }
        IProgressItems ProgressItems { get; }
        int TotalBlocks { get; }
        int BlockSize { get; }
        string DiscId { get; }
    }

    /// <summary>Collects files and folders and builds the ISO image of them.</summary>
    public class MsftFileSystemImage
    {
        internal const int SectorSize = 2048;

        // Source of each file in the image, keyed by its path there (case-insensitive, as IMAPI2FS names are).
        private readonly Dictionary<string, Func<Stream>> _files = new Dictionary<string, Func<Stream>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _directories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private long _dataBlocks;

        public MsftFileSystemImage()
        {
            Root = new FsiDirectoryItem(this, "");
        }

        public IFsiDirectoryItem Root { get; }

        public FsiFileSystems FileSystemsToCreate { get; set; } =
            FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet;

        public string VolumeName { get; set; }

        /// <summary>The most blocks the image may have; 0 sets no limit.</summary>
        public int FreeMediaBlocks { get; set; }

        public object[] MultisessionInterfaces { get; set; }

        /// <summary>Sets the file systems and the size limit for a blank disc of the given type.</summary>
        public void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE value)
        {
            switch (value)
            {
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDROM:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDRW:
                    FreeMediaBlocks = 359846; // 80 minutes, about 703 MB
                    FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet;
                    break;
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR_DUALLAYER:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR_DUALLAYER:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW_DUALLAYER:
                    FreeMediaBlocks = 4173824; // 8.5 GB
                    FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet | FsiFileSystems.FsiFileSystemUDF;
                    break;
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDROM:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDRAM:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDPLUSRW:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_DVDDASHRW:
                    FreeMediaBlocks = 2295104; // 4.7 GB
                    FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet | FsiFileSystems.FsiFileSystemUDF;
                    break;
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDROM:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_HDDVDRAM:
                    FreeMediaBlocks = 7323648; // 15 GB
                    FileSystemsToCreate = FsiFileSystems.FsiFileSystemUDF;
                    break;
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDROM:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDR:
                case IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_BDRE:
                    FreeMediaBlocks = 12219392; // 25 GB
                    FileSystemsToCreate = FsiFileSystems.FsiFileSystemUDF;
                    break;
                default:
                    FreeMediaBlocks = 0;
                    break;
            }
        }

        /// <summary>Takes the defaults from the media in a recorder: there is no recorder here.</summary>
        public void ChooseImageDefaults(IDiscRecorder2 discRecorder) => throw HResults.NoRecorder();

        /// <summary>Imports the file system of the disc given by MultisessionInterfaces: there is no disc here.</summary>
        public void ImportFileSystem() => throw HResults.NoRecorder();

        internal void AddDirectory(string path)
        {
            if (path.Length == 0)
                return;
            AddDirectory(ParentOf(path));
            _directories.Add(path);
        }

        internal void AddFile(string path, long length, Func<Stream> open)
        {
            if (_files.ContainsKey(path) || _directories.Contains(path))
                throw new COMException($"'{path}' name already exists.", HResults.IMAPI_E_DUP_NAME);
            long blocks = (length + SectorSize - 1) / SectorSize;
            if (FreeMediaBlocks > 0 && _dataBlocks + blocks > FreeMediaBlocks)
                throw new COMException($"Adding '{path}' would result in a result image having a size larger than the current configured limit.",
                    HResults.IMAPI_E_IMAGE_SIZE_LIMIT);
            AddDirectory(ParentOf(path));
            _files.Add(path, open);
            _dataBlocks += blocks;
        }

        private static string ParentOf(string path)
        {
            int slash = path.LastIndexOf('\\');
            return slash < 0 ? "" : path.Substring(0, slash);
        }

        /// <summary>Builds the ISO image of everything added so far.</summary>
        public IFileSystemImageResult CreateResultImage()
        {
            bool joliet = (FileSystemsToCreate & (FsiFileSystems.FsiFileSystemJoliet | FsiFileSystems.FsiFileSystemUDF)) != 0;
            var builder = new CDBuilder
            {
                UseJoliet = joliet,
                VolumeIdentifier = IsoVolumeIdentifier(VolumeName)
            };
            foreach (var directory in _directories.OrderBy(d => d.Length))
                builder.AddDirectory(directory);
            foreach (var file in _files)
                builder.AddFile(file.Key, file.Value());
            Stream image = builder.Build();
            long totalBlocks = image.Length / SectorSize;
            if (FreeMediaBlocks > 0 && totalBlocks > FreeMediaBlocks)
                throw new COMException("The result image would be larger than the current configured limit.",
                    HResults.IMAPI_E_IMAGE_SIZE_LIMIT);
            var items = ReadProgressItems(image, joliet);
            image.Position = 0;
            return new FileSystemImageResult(new ReadOnlyComStream(image), items, (int)totalBlocks);
        }

        /// <summary>One progress item per file, over the blocks its data takes in the image, in block order.</summary>
        private static ProgressItems ReadProgressItems(Stream image, bool joliet)
        {
            var reader = new CDReader(image, joliet);
            var items = new List<ProgressItem>();
            foreach (var file in reader.GetFiles(reader.Root.FullName, "*.*", SearchOption.AllDirectories))
            {
                var extent = reader.PathToExtents(file).FirstOrDefault();
                if (extent == null || extent.Length == 0)
                    continue;
                uint first = (uint)(extent.Start / SectorSize);
                uint count = (uint)((extent.Length + SectorSize - 1) / SectorSize);
                items.Add(new ProgressItem(file, first, first + count - 1));
            }
            return new ProgressItems(items.OrderBy(i => i.FirstBlock).ToList<IProgressItem>());
        }

        /// <summary>An ISO 9660 volume identifier holds at most 32 of A-Z, 0-9 and _; without a name one is made from the time.</summary>
        private static string IsoVolumeIdentifier(string volumeName)
        {
            if (string.IsNullOrWhiteSpace(volumeName))
                volumeName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var id = new StringBuilder();
            foreach (char c in volumeName.Trim().ToUpperInvariant())
                id.Append((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ? c : '_');
            return id.Length > 32 ? id.ToString(0, 32) : id.ToString();
        }

        private sealed class FsiDirectoryItem : IFsiDirectoryItem
        {
            private readonly MsftFileSystemImage _image;
            private readonly string _path;

            public FsiDirectoryItem(MsftFileSystemImage image, string path)
            {
                _image = image;
                _path = path;
            }

            public string FullPath => "\\" + _path;

            private string Combine(string name) =>
                _path.Length == 0 ? name.Trim('\\') : _path + "\\" + name.Trim('\\');

            public void AddFile(string path, IStream fileData)
            {
                if (fileData == null)
                    throw new COMException($"Cannot read data from stream supplied for file '{path}'.", HResults.IMAPI_E_DATA_STREAM_READ_FAILURE);
                var data = new ComStreamReader(fileData);
                _image.AddFile(Combine(path.Replace('/', '\\')), data.Length, () =>
                {
                    data.Position = 0;
                    return data;
                });
            }

            public void AddTree(string sourceDirectory, bool includeBaseDirectory)
            {
                var source = new DirectoryInfo(sourceDirectory);
                if (!source.Exists)
                    throw new DirectoryNotFoundException(sourceDirectory);
                string target = includeBaseDirectory ? Combine(source.Name) : _path;
                _image.AddDirectory(target);
                int skip = source.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1;
                foreach (var directory in source.GetDirectories("*", SearchOption.AllDirectories))
                    _image.AddDirectory(Join(target, directory.FullName.Substring(skip)));
                foreach (var file in source.GetFiles("*", SearchOption.AllDirectories))
                {
                    string sourceFile = file.FullName;
                    _image.AddFile(Join(target, sourceFile.Substring(skip)), file.Length,
                        () => new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read));
                }
            }

            private static string Join(string directory, string relative)
            {
                relative = relative.Replace(Path.DirectorySeparatorChar, '\\');
                return directory.Length == 0 ? relative : directory + "\\" + relative;
            }
        }

        private sealed class ProgressItem : IProgressItem
        {
            public ProgressItem(string description, uint firstBlock, uint lastBlock)
            {
                Description = description;
                FirstBlock = firstBlock;
                LastBlock = lastBlock;
            }

            public string Description { get; }
            public uint FirstBlock { get; }
            public uint LastBlock { get; }
            public uint BlockCount => LastBlock - FirstBlock + 1;
        }

        private sealed class ProgressItems : IProgressItems
        {
            private readonly List<IProgressItem> _items;

            public ProgressItems(List<IProgressItem> items)
            {
                _items = items;
            }

            public int Count => _items.Count;
            public IProgressItem this[int index] => _items[index];
            public IEnumerator GetEnumerator() => _items.GetEnumerator();

            public IProgressItem ProgressItemFromBlock(uint block) =>
                _items.FirstOrDefault(i => i.FirstBlock <= block && block <= i.LastBlock)
                ?? throw new COMException($"No progress item holds block {block}.", HResults.E_INVALIDARG);
        }

        private sealed class FileSystemImageResult : IFileSystemImageResult
        {
            public FileSystemImageResult(IStream imageStream, IProgressItems progressItems, int totalBlocks)
            {
                ImageStream = imageStream;
                ProgressItems = progressItems;
                TotalBlocks = totalBlocks;
            }

            public IStream ImageStream { get; }
            public IProgressItems ProgressItems { get; }
            public int TotalBlocks { get; }
            public int BlockSize => SectorSize;
            public string DiscId => null;
        }
    }
}
