/*
 * Defines three correction levels whose underlying integer values rise in steps of three.
 */
namespace ColorAdjustment
{
    public enum CorrectionMode
    {
        Small = 3,
        Normal = 6,
        Large = 9,
    }
}
