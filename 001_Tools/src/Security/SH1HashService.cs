using System.Security.Cryptography;

namespace Tools.Security
{
	public static class SH1HashService
	{
		/// <summary>
		/// SHA-1 odtlacok dat (20 bajtov).
		/// </summary>
		public static byte[] GetSH1Hash(byte[] data)
		{
			using (SHA1 sha1 = SHA1.Create())
				return sha1.ComputeHash(data);
		}
	}
}
