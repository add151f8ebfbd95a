/*
 * Three named modes with the fixed underlying values 3, 6 and 9.
 */
namespace ImageInterfaces {
	public enum CorrectionMode { Small = 3, Normal = 6, Large = 9 };
}
