namespace OMPrintInterfaces
{
    public static class ErrorMessages
    {
        /// <summary>
        /// The message shown to the user, with the code that tells support where it came from,
        /// e.g. ("Folder is missing", "J-10054") gives "Folder is missing (J-10054)".
        /// </summary>
        public static string GetMessage(string text, string code)
        {
            return $"{text} ({code})";
        }
    }
}
