using System;

namespace WinPrinterSetup
{
    /// <summary>
    /// One named page setup (a stored devmode) of a Windows printer output, as listed on the
    /// setup screen, with the layout flags of its WinPrinterMode.
    /// </summary>
    public class DevModeData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string PrinterName { get; set; }
        public int Schema { get; set; }
        public bool Invert { get; set; }
        public bool Fill { get; set; }
        public bool CropMarks { get; set; }
        public bool Centre { get; set; }
        public bool Collate { get; set; }
        public bool PageNumbers { get; set; }
    }
}
