using System.Globalization;
using System.Text;

/// <summary>
/// Appends numbers to a StringBuilder, optionally with thousands separators.
/// </summary>
public static class StringBuilderExtension
{
	/// <summary>
	/// Appends the number; with thousandSeparator set, groups of three digits are separated by
	/// commas (12,345). Returns the builder for chaining.
	/// </summary>
	public static StringBuilder AppendNumber(this StringBuilder sb, int number, bool thousandSeparator = false)
	{
		if (thousandSeparator)
		{
			return sb.Append(number.ToString("N0", CultureInfo.InvariantCulture));
		}
		return sb.Append(number.ToString(CultureInfo.InvariantCulture));
	}
}
