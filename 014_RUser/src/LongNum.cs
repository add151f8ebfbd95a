/*
 * Converts 32-bit values to and from base-32 text over a 32-symbol alphabet, most significant
 * digit first; GetNumberFrom7Code reverses what the four-byte GetCode produces.
 */
using System;

namespace RUser
{
	class LongNum
	{
		private const string enc = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

		public static string GetCode(uint inpNumber)
		{
			if (inpNumber < 32)
			{
				return enc.Substring((int)inpNumber,1);
			}

			long rem = 0;
			// Example: 100 gives quotient 3 and remainder 4, so the result is "56".
			long a1 = Math.DivRem(inpNumber, 32, out rem);

			return GetCode((uint)a1) + GetCode((uint)rem);
		}

		public static byte[] GetNumberFrom7Code(string inp)
		{
			if (inp.Length > 7)
			{
				throw new Exception("Invalid code length");
			}

			uint num = 0;

			for (int i = 0; i < inp.Length; i++)
			{
				// Reads from the rightmost symbol, so i is that symbol's power of 32; a symbol
				// outside the alphabet yields -1.
				long tmp = LookupNumber(inp[inp.Length-i-1].ToString());
				if (i == 0)
				{
					num = (uint)(num + tmp);
				}
				else
				{
					num = (uint)(num + (tmp * Math.Pow(32,i)));
				}
			}

			return BitConverter.GetBytes(num);
		}

		private static int LookupNumber(string s)
		{
			return enc.IndexOf(s, StringComparison.Ordinal);
		}

		public static string GetCode(byte inp1, byte inp2, byte inp3, byte inp4)
		{
			// Pads with '2', the zero digit, so every code is seven symbols, which is enough for
			// 32 bits.
			return GetCode(BitConverter.ToUInt32(new[]{inp1,inp2,inp3,inp4},0)).PadLeft(7,'2');
		}
	}
}
