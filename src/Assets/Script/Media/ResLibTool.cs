/*
 * Hashes a byte array with SHA-1 and returns it as 40 uppercase hex characters, the name the local
 * resource library stores content under.
 */
using System.Security.Cryptography;

namespace PRIBETRO.DraviRia
{
	public static class ResLibTool
	{
		//资源的hash：SHA1，大写16进制
		public static string ComputeHashString(byte[] data)
		{
			SHA1 sha1 = new SHA1Managed();
			byte[] hash = sha1.ComputeHash(data);
			string str = string.Empty;
			for (int i = 0; i < hash.Length; i++)
			{
				str += hash[i].ToString("X02");
			}
			return str;
		}
	}
}
