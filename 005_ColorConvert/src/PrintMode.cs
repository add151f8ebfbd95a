/*
 * Declares two plain enums: how an image is sized on the print, and which kind of printer is used.
 */
namespace ColorConvert
{
    public enum PrintMode
    {
        FixedSize,
        StretchToFit
    }

    public enum PrinterType
    {
        Minilab,
        D700,
        D800,
        P3,
        Fuji,
        Microlab,
        Noritsu
    }
}
