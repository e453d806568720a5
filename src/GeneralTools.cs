using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 of the UTF-8 text as lowercase hex: the analytics "_chk" field and the after-attack key.
/// </summary>
internal static class GeneralTools
{
	internal static string CalculateMD5Hash(string input)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			for (int i = 0; i < hash.Length; i++)
			{
				hex.Append(hash[i].ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
