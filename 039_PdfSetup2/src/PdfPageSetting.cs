using System;

namespace PdfSetup2
{
    /// <summary>
    /// The page mode chosen with the radio buttons: no page sizes, the Ralreno page (the
    /// dakispage option) or the custom pages ticked in the list (Usepages).
    /// </summary>
    [Flags]
    public enum PdfPageSetting
    {
        none = 0,
        ralreno = 1,
        custom = 2
    }
}
