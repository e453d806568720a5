using System.Collections.Generic;

/// <summary>
/// Null-or-empty checks for arrays and lists.
/// </summary>
public static class ArrayUtility
{
	public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
	{
		return collection == null || collection.Count == 0;
	}
}
