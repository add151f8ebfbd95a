/*
 * Defines three correction modes whose underlying values are 3, 6 and 9.
 */
namespace OMInterfaces
{
    public enum CorrectionMode
    {
        Small = 3,
        Normal = 6,
        Large = 9
    }
}
