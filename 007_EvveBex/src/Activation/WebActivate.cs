using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using ErrorReporter;
using Notify;
using OutputData;
using RUser;
using Settings = EvveBex.Properties.Settings;

namespace EvveBex.Activation
{
	/// <summary>
	/// Web activation through ErrorReporter.ActivateOmApi. Only the server's answer that the
	/// activation succeeded (Success and Activated) sets Registration.IsRegistered and
	/// AppSettings.IsPro; a refusal clears both; no answer (null or a network error) changes
	/// neither. Message boxes are shown only from ShowMessage, so the paths that show none load no
	/// WPF.
	/// </summary>
	public static class WebActivate
	{
		private const string Title = "Activation";

		/// <summary>
		/// After the Registration dialog, which has checked the name and key. With reset the server
		/// is first asked to free the licences this user has in use.
		/// Declared before the Window overloads: Mono finds a called overload by reading the
		/// signatures in declaration order, and reading a Window one needs WPF.
		/// </summary>
		public static Task WebActivation(string user, string lab, string key, bool reset, string version)
		{
			return ActivateAsync(null, user, lab, key, reset, version, true);
		}

		/// <summary>
		/// The 2-day timer: activates the stored name and key again when they pass the offline
		/// check. Without them there is nothing to activate; the startup check has told the user.
		/// </summary>
		public static Task WebActivation(Window owner, string version)
		{
			var user = Settings.Default.UserName;
			var key = Settings.Default.Key;
			if (string.IsNullOrEmpty(user) || !User.VerifyUser(user, key))
			{
				return Task.CompletedTask;
			}
			return ActivateAsync(owner, user, Settings.Default.LabName, key, false, version, false);
		}

		/// <summary>
		/// At startup, after the name and key passed the offline check.
		/// </summary>
		public static Task WebActivation(Window owner, string user, string lab, string key, string version)
		{
			return ActivateAsync(owner, user, lab, key, false, version, false);
		}

		/// <summary>
		/// Frees the licence on the server, then deactivates here whatever the server answered.
		/// </summary>
		public static async Task DeactivateNow(string user, Guid webId, string msg)
		{
			bool done;
			try
			{
				done = await new ActivateOmApi().DeActivate(user, webId);
			}
			catch (Exception)
			{
				done = false;
			}

			if (!done)
			{
				MessageLog.MessageLogInstance.AddMessage(Title,
					"Web deactivation failed: the activation server could not be reached.", true);
			}
			DeactivateNow(msg);
		}

		/// <summary>
		/// Deactivates here: unregistered, no Pro features; the message is logged and shown.
		/// </summary>
		public static void DeactivateNow(string msg)
		{
			Registration.Instance.IsRegistered = false;
			Registration.Instance.IsEnabled = true;
			AppSettings.IsPro = false;
			MessageLog.MessageLogInstance.AddMessage(Title, msg, false);
			ShowMessage(null, msg, false);
		}

		/// <param name="owner">The window for message boxes (a Window, or null); typed object so
		/// that this method needs no WPF.</param>
		/// <param name="asked">The user asked for this activation: a missing answer is also raised as
		/// an alert and a success is also shown in a message box.</param>
		private static async Task ActivateAsync(object owner, string user, string lab, string key, bool reset,
			string version, bool asked)
		{
			// The web GUID is stored only once an activation succeeds (an empty one makes the
			// Registration dialog offer activation); until then each attempt sends a new one.
			if (!Guid.TryParse(Settings.Default.WebGuid, out var guid))
			{
				guid = Guid.NewGuid();
			}

			AlertEventArgs result;
			try
			{
				var api = new ActivateOmApi();
				if (reset && !await api.ResetAll(user, guid))
				{
					MessageLog.MessageLogInstance.AddMessage(Title, "The licences in use could not be reset.", true);
				}
				// The minilab brand is sent as the outputs in use.
				result = await api.Activate(user, lab, key, guid, version, (byte)Settings.Default.Type,
					Settings.Default.Expiry, Settings.Default.MinilabBrand, reset);
			}
			catch (Exception ex)
			{
				// Activate reads the Windows version (ntdll) before its own try.
				MessageLog.MessageLogInstance.AddMessage(ex, Title);
				result = null;
			}

			if (result == null)
			{
				const string noAnswer =
					"The activation server could not be reached; the registration is unchanged.";
				MessageLog.MessageLogInstance.AddMessage(Title, noAnswer, true);
				if (asked)
				{
					MessageLog.MessageLogInstance.AddAlertMessage(Title, noAnswer, true);
				}
				return;
			}

			// All licences in use: the Registration dialog then offers Activate and Reset.
			Settings.Default.UserUsed = result.LicensedUsed;

			if (result.Success && result.Activated)
			{
				Registration.Instance.IsRegistered = true;
				AppSettings.IsPro = result.Type == Option.Pro;
				AppSettings.WebId = guid;
				Settings.Default.WebGuid = guid.ToString();
				Settings.Default.Type = (int)result.Type;
				// No expiry from the server means none (MaxValue).
				Settings.Default.Expiry = result.Expiry ?? DateTime.MaxValue;
				Settings.Default.LastDate = DateTime.Now;
				Settings.Default.Save();
				WebUserActivate.SetUserData(user, lab, Settings.Default.WebGuid, version);

				var activated = string.IsNullOrEmpty(result.Message) ? "Activated." : result.Message;
				MessageLog.MessageLogInstance.AddMessage(Title, activated, false);
				if (asked)
				{
					ShowMessage(owner, activated, false);
				}
				return;
			}

			Registration.Instance.IsRegistered = false;
			AppSettings.IsPro = false;
			Settings.Default.Save();

			var refused = (string.IsNullOrEmpty(result.Message) ? "The activation was refused." : result.Message) +
			              "\r\nThis application is not registered and will not print orders.";
			MessageLog.MessageLogInstance.AddMessage(Title, refused, true);
			ShowMessage(owner, refused, true);
		}

		/// <summary>
		/// Kept apart so that only this method needs PresentationFramework.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ShowMessage(object owner, string text, bool isError)
		{
			var image = isError ? MessageBoxImage.Exclamation : MessageBoxImage.Information;
			if (owner is Window window)
			{
				MessageBox.Show(window, text, Title, MessageBoxButton.OK, image);
			}
			else
			{
				MessageBox.Show(text, Title, MessageBoxButton.OK, image);
			}
		}
	}
}
