/*
 * A two-way choice where Archive, as value zero, is the default.
 */
namespace PdfWrite
{
    public enum SaveSetting
    {
        Archive,
        Delete
    }
}
