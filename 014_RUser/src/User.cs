using System;
using System.Security.Cryptography;
using System.Text;

namespace RUser
{
	public static class User
	{
#if USER_KEY_GENERATION // key generation: kept out of the build
		/// <summary>
		/// Convert a username to a 14 character activation key.
		/// </summary>
		public static string ToUserKey(string username)
		{
			byte[] hashResult = GetHash(username.Trim());
			var sb = new StringBuilder();
			for (int i = 0; i < hashResult.Length - 8; i += 4)
			{
				string code = LongNum.GetCode(hashResult[i], hashResult[i+1], hashResult[i+2], hashResult[i+3]);

				sb.Append(code);
			}

			return sb.ToString();
		}
#endif


		public static bool VerifyUser(string username, string key)
		{
			return VerifyUser("TALTEVEL", username, key);
		}

		public static bool VerifyUser(string appname, string username, string key)
		{
			byte[] hashResult = GetHash(appname + username.Trim());

			byte[] hashFromKey = new byte[4 * key.Length / 7];

			int pos = 0;
			for (int i = 0; i < key.Length - 1; i += 7)
			{
				byte[] tmp;
				try
				{
					tmp = LongNum.GetNumberFrom7Code(key.Substring(i, 7));
				}
				catch (Exception)
				{
					return false;
				}

				hashFromKey[pos] = tmp[0];
				hashFromKey[pos+1] = tmp[1];
				hashFromKey[pos+2] = tmp[2];
				hashFromKey[pos+3] = tmp[3];

				pos += 4;
			}

			if (hashResult.Length/2 != hashFromKey.Length)
			{
				return false;
			}

			for (int i = 0; i < hashFromKey.Length; i++)
			{
				if (hashResult[i] != hashFromKey[i])
				{
					return false;
				}
			}

			return true;
		}

		private static byte[] GetHash(string username)
		{
			using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
			{
				byte[] toBytes = Encoding.ASCII.GetBytes(username);
				byte[] hashed = md5.ComputeHash(toBytes);
				md5.Clear();
				return hashed;
			}
		}
	}
}
