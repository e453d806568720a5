using System.Security.Cryptography;
using System.Text;

/// <summary>
/// SHA-1 of the UTF-8 text as lowercase hex, the key that attack requests and deck hashes carry.
/// </summary>
internal static class SecurityManager
{
	internal static string SHA(string text)
	{
		using (SHA1 sha1 = SHA1.Create())
		{
			byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			for (int i = 0; i < hash.Length; i++)
			{
				hex.Append(hash[i].ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
