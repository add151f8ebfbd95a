namespace EvveBex.Activation
{
	/// <summary>
	/// The program's registration state. IsRegistered gates autoprint and the preview; it is set by
	/// the startup check (a name and key that pass RUser.User.VerifyUser) and by a successful web
	/// activation, and cleared by a refusal, an expired registration or a deactivation.
	/// </summary>
	public sealed class Registration
	{
		private Registration()
		{
		}

		public static Registration Instance { get; } = new Registration();

		public bool IsRegistered { get; set; }

		/// <summary>
		/// Set by the main window together with IsRegistered when it deactivates.
		/// </summary>
		public bool IsEnabled { get; set; }
	}
}
