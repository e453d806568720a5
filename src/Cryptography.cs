using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Hashes the protocol signs with: base26sha1 is the SHA-1 of the UTF-8 text, written as a number
/// in base 26 with the digits 'a' (0) to 'z' (25), most significant digit first.
/// </summary>
internal static class Cryptography
{
	internal static string base26sha1(string text)
	{
		byte[] hash;
		using (SHA1 sha1 = SHA1.Create())
		{
			hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
		}

		// Repeated division of the 160-bit big-endian number by 26; the remainders are the digits.
		StringBuilder digits = new StringBuilder();
		byte[] number = (byte[])hash.Clone();
		bool nonZero = true;
		while (nonZero)
		{
			int remainder = 0;
			nonZero = false;
			for (int i = 0; i < number.Length; i++)
			{
				int value = (remainder << 8) | number[i];
				number[i] = (byte)(value / 26);
				remainder = value % 26;
				if (number[i] != 0)
				{
					nonZero = true;
				}
			}
			digits.Insert(0, (char)('a' + remainder));
		}
		return digits.ToString();
	}
}
