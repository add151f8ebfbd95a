using System;
using Microsoft.Win32;

namespace OutputData.RegistryData
{
	/// <summary>
	/// The order folder as the ordering software records it in the Windows registry.
	/// </summary>
	public static class RalrenoRegistry
	{
		private const string KeyName = @"Software\Ralreno";
		private const string ValueName = "OrderFolder";

		/// <summary>
		/// Looks in the current user's key first, then the machine's. Null when neither holds the
		/// value or the registry cannot be read.
		/// </summary>
		public static string GetRalrenoFolder()
		{
			try
			{
				return GetValue(Registry.CurrentUser) ?? GetValue(Registry.LocalMachine);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static string GetValue(RegistryKey root)
		{
			using (var key = root.OpenSubKey(KeyName))
			{
				return key?.GetValue(ValueName) as string;
			}
		}
	}
}
