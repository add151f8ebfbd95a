/*
 * Adds or removes MinilabOption bits in place through the ref argument. OR sets the bits, and AND
 * with the complement clears them, so 0101 with 0100 removed leaves 0001.
 */
using OMInterfaces.Enums;

namespace OMInterfaces
{
    public static class OptionSetter
    {
        public static void SetOption(ref MinilabOption curentMinilabOption, MinilabOption minilabOption)
        {
            curentMinilabOption = curentMinilabOption | minilabOption;
        }

        public static void RemoveOption(ref MinilabOption curentMinilabOption, MinilabOption minilabOption)
        {
            curentMinilabOption = curentMinilabOption & ~minilabOption;
        }
    }
}
