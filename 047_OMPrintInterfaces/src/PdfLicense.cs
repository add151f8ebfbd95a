namespace OMPrintInterfaces
{
    /// <summary>
    /// The PDF library's licence key. No key ships with the source, so it stays empty.
    /// </summary>
    public static class PdfLicense
    {
        public static string License = "";
    }
}
