using IMAPI2.Interop;

namespace IMAPI2.MediaItem
{
    /// <summary>
    /// An entry of the burn list: where it comes from, the room it takes on the disc, whether it is
    /// checked for burning, and how it is added to the disc's file system.
    /// </summary>
    public interface IMediaItem
    {
        string Path { get; }

        /// <summary>Bytes taken on the disc, whole 2048-byte sectors.</summary>
        long SizeOnDisc { get; }

        bool IsSelected { get; set; }

        void AddToFileSystem(IFsiDirectoryItem rootItem);
    }
}
