using System;
using System.Text;

/// <summary>
/// Encodes a dataset table (UTF-8 text) as base64, the form in which the unit manager keeps a copy
/// of the tables it loaded.
/// </summary>
internal static class DataCoder
{
	internal static string Encode(string data)
	{
		if (data == null)
		{
			return null;
		}
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
	}
}
