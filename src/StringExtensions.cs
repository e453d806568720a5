using System;

/// <summary>
/// Checks on the shape of strings.
/// </summary>
public static class StringExtensions
{
	/// <summary>
	/// True for a non-empty string of decimal digits only, such as a numeric social id.
	/// </summary>
	public static bool IsNumber(this string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return false;
		}
		for (int i = 0; i < s.Length; i++)
		{
			if (s[i] < '0' || s[i] > '9')
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True when the string (white space around it ignored) is valid base64: a non-empty multiple of
	/// four characters that decodes.
	/// </summary>
	public static bool IsBase64String(this string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return false;
		}
		s = s.Trim();
		if (s.Length == 0 || s.Length % 4 != 0)
		{
			return false;
		}
		Span<byte> buffer = new byte[s.Length];
		int written;
		return Convert.TryFromBase64String(s, buffer, out written);
	}
}
