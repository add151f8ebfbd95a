using System;
using ErrorReporter;

namespace EvveBex.Activation
{
	/// <summary>
	/// The user data sent with the program's web calls. ErrorReporter's error upload reads it from
	/// Errors, which nothing else fills.
	/// </summary>
	public static class WebUserActivate
	{
		/// <summary>
		/// A web GUID that does not parse is sent as an empty GUID.
		/// </summary>
		public static void SetUserData(string user, string lab, string webGuid, string version)
		{
			Guid.TryParse(webGuid, out var guid);
			Errors.UserName = user ?? string.Empty;
			Errors.LabName = lab ?? string.Empty;
			Errors.MyGuid = guid;
			Errors.FileVersion = version ?? string.Empty;
		}
	}
}
