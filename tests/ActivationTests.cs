using System;
using System.Linq;
using System.Threading.Tasks;
using EvveBex.Activation;
using Notify;
using OutputData;
using RUser;
using Xunit;
using Settings = EvveBex.Properties.Settings;

namespace Tests
{
	public class ActivationTests
	{
		/// <summary>
		/// The Registration dialog's path with a wrong key while the activation server (.example
		/// addresses) cannot be reached: nothing registers, no web GUID is kept, the failure is logged.
		/// </summary>
		[Fact]
		public async Task WrongKeyWithNoServerLeavesTheProgramUnregistered()
		{
			const string user = "Lab user";
			const string key = "23456789ABCDEF";
			Registration.Instance.IsRegistered = false;
			AppSettings.IsPro = false;
			var webGuid = Settings.Default.WebGuid;
			Assert.False(User.VerifyUser(user, key));

			var activation = WebActivate.WebActivation(user, "Lab", key, true, "1.0.0.0");
			Assert.Same(activation, await Task.WhenAny(activation, Task.Delay(TimeSpan.FromSeconds(30))));
			await activation;

			Assert.False(Registration.Instance.IsRegistered);
			Assert.False(AppSettings.IsPro);
			Assert.Equal(webGuid, Settings.Default.WebGuid);
			Assert.Contains(MessageLog.MessageLogInstance.Messages,
				m => m.Message != null && m.Message.Contains("activation server could not be reached"));
		}
	}
}
