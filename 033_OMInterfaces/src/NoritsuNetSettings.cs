/*
 * Holds output settings for a printer as public fields. The nullable fields can be in a not-set
 * state that differs from false or zero.
 */
using System;

namespace OMInterfaces {
    public class NoritsuNetSettings {
        public string Name;
        public Guid? Backprintid;
        public int OrderNumber;
        public bool ExtendedOrder;
        public bool? Customerinfo;
        public bool IsDuplex;
        public double? MaxFileSize;
        public bool? ClearOutput;
        public bool VerifyPrinted;
        public bool TriggerTxt;
        public bool? Autoprint;
    }
}
