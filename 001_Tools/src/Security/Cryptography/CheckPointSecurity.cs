/*
 * Encodes a string by XORing each character with a rolling key and writing each result as two
 * uppercase hex digits. The key starts at 255 and grows by 17 modulo 256 for each character.
 * DecryptCode reverses this by reading hex pairs and applying the same key sequence.
 */
using System;

namespace Tools.Security.Cryptography
{
	public class CheckPointSecurity
	{
		private static char[] HexDigits = {
                                        '0', '1', '2', '3', '4', '5',
                                        '6', '7', '8', '9', 'A', 'B',
                                        'C', 'D', 'E', 'F'
                                    };

		public static String DecryptCode(String code)
		{
			if (code == null)
			{
				return null;
			}
			String resultValue = "";
			String code_tmp = code.Trim();
			if (code_tmp.Length > 0)
			{
				int modulo = 255;
				modulo = modulo % 256;
				// The input is trimmed and read two digits at a time, so an odd trailing digit is
				// ignored. The keys run 255, 16, 33, and so on.
				for (int j = 0; j < (code_tmp.Length / 2); j++)
				{
					char c = (char)(int.Parse(code_tmp.Substring(j * 2, 2), System.Globalization.NumberStyles.HexNumber) ^ modulo);
					resultValue += c.ToString();
					modulo = (modulo + 17) % 256;
				}
			}
			return resultValue;
		}

		public static String CryptCode(String cryptCode)
		{
			if (cryptCode == null)
			{
				return null;
			}
			String resultValue = "";
			String cryptValue = cryptCode;
			if (cryptValue.Length > 0)
			{
				int modulo = 255;
				modulo = modulo % 256;
				// For example, 'A' (65) XOR 255 gives 190, written as BE.
				for (int i = 0; i < (cryptValue.Length); i++)
				{
					int c = cryptValue[i] ^ modulo;
					resultValue += ConvertToHexString(c);
					modulo = (modulo + 17) % 256;
				}
			}
			return resultValue;
		}

		/// <summary>
		/// Accepts only 0 to 255, because i &gt;&gt; 4 must stay below 16 to index the table. For
		/// example, 190 gives B and E.
		/// </summary>
		public static String ConvertToHexString(int i)
		{
			return HexDigits[i >> 4] + "" + HexDigits[i & 15];
		}
	}
}
