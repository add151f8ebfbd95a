using System;
using System.IO;
using System.Runtime.InteropServices;
using IMAPI2.Interop;

namespace FileImage
{
    /// <summary>
    /// Writes the image stream of an IMAPI2FS result to an ISO file. Each time the data of a file in
    /// the image has been written it raises Update(progress item, fraction of the image written, 0 to 1);
    /// setting Cancel stops the copy, leaving a partial file.
    /// </summary>
    public class ISOFormatter : DiscFormat2Data_Events
    {
        private const int BlocksPerRead = 64;
        private readonly string _isoFile;

        public ISOFormatter(string isoFile)
        {
            _isoFile = isoFile;
        }

        public event DiscFormat2Data_EventsHandler Update;

        public bool Cancel { get; set; }

        public void CreateFullImage(IFileSystemImageResult result)
        {
            var image = result.ImageStream;
            var items = result.ProgressItems;
            long totalBlocks = result.TotalBlocks;
            int blockSize = result.BlockSize;
            var buffer = new byte[blockSize * BlocksPerRead];
            int itemIndex = 0;
            long written = 0;
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                using (var file = new FileStream(_isoFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    while (written < totalBlocks && !Cancel)
                    {
                        Marshal.WriteInt32(read, 0);
                        image.Read(buffer, buffer.Length, read);
                        int n = Marshal.ReadInt32(read);
                        if (n <= 0)
                            break;
                        file.Write(buffer, 0, n);
                        written += n / blockSize;
                        // Blocks 0 to written-1 are in the file: report each item that ends among them.
                        while (itemIndex < items.Count && items[itemIndex].LastBlock < written)
                        {
                            Update?.Invoke(items[itemIndex], (double)written / totalBlocks);
                            itemIndex++;
                        }
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
        }
    }
}
