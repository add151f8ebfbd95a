/*
 * Three distinct units; Inch and Inches equal In, and Points equals Pt.
 */
namespace PdfWrite
{
    public enum Units
    {
        Mm,
        In,
        Pt,
        Inch = In,
        Inches = In,
        Points = Pt
    }
}
