/*
 * Sort direction values, where SortReverse uses the same bit as MinilabOption.SortReverse.
 */
namespace OMInterfaces.Enums
	{
	public enum ImageSortingDirection
		{
		SortAscending = 0,
		SortReverse = 0x20,
		Ascending = SortAscending,
		NormalOrder = SortAscending,
		ReverseOrder = SortReverse
		}
	}
