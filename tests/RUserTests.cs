/*
 * Checks that User.VerifyUser refuses two keys for one user name.
 */
using RUser;
using Xunit;

namespace Tests
{
	public class RUserTests
	{
		[Fact]
		public void VerifyUserRefusesWrongKeys()
		{
			Assert.False(User.VerifyUser("Lab user", "23456789ABCDEF"));
			Assert.False(User.VerifyUser("Lab user", "short"));
		}
	}
}
