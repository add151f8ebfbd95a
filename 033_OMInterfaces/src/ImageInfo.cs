/*
 * Carries what was read from a bitmap: pixel format and size, color contexts, metadata, and the
 * date-taken and camera strings. An image counts as landscape only when its width strictly exceeds
 * its height.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OMInterfaces
{
    public struct ImageInfo
    {
        public PixelFormat Format;
        public int PixelWidth;
        public int PixelHeight;
        public IList<ColorContext> Contexts;
        public BitmapMetadata Metadata;

        public string DateTaken;

        public string CameraModel;

        public bool IsLandscape()
        {
            return this.PixelWidth > this.PixelHeight;
        }
    }
}
