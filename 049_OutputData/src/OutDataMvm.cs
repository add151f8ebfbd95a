namespace OutputData
{
	/// <summary>
	/// Output data shared by the settings screens.
	/// </summary>
	public static class OutDataMvm
	{
		/// <summary>
		/// The output type letters chosen in the output type window, one character per type (for
		/// example "NZA"). Kept in AppSettings.MinilabBrand, which the program saves with its
		/// settings; null reads as "".
		/// </summary>
		public static string MinilabTypes
		{
			get => AppSettings.MinilabBrand ?? string.Empty;
			set => AppSettings.MinilabBrand = value;
		}
	}
}
