using IMAPI2.Interop;

namespace FileImage
{
    /// <summary>
    /// The file-system image as CdWorker sets it up: the IMAPI2FS settings it uses, plus RootOnly, which
    /// says whether folders are added with their own name or their contents go straight into the root.
    /// </summary>
    public interface IFileSystemImage
    {
        bool RootOnly { get; set; }
        FsiFileSystems FileSystemsToCreate { get; set; }
        string VolumeName { get; set; }
        void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE value);
        IFileSystemImageResult CreateResultImage();
    }
}
