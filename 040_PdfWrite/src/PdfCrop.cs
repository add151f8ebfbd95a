/*
 * Names the four PDF page boundary boxes; MediaBox is the default zero value.
 */
namespace PdfWrite
{
    public enum PdfCrop
    {
        MediaBox,
        TrimBox,
        BleedBox,
        CropBox
    }
}
