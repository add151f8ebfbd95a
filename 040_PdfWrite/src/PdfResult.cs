/*
 * Pairs a System.Drawing bitmap with its size as float dimensions.
 */
using System.Drawing;

namespace PdfWrite
{
    public class PdfResult
    {
        public Bitmap Image;
        public SizeF Dimensions;
    }
}
