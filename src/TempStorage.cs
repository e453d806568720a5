using System.Collections.Generic;

/// <summary>
/// Holds values across a scene load under string keys. PopData hands a value out once and
/// forgets it.
/// </summary>
public static class TempStorage
{
	/// <summary>
	/// The player's buildings as the JSON text of a list of saved buildings, kept while the
	/// player's stronghold scene loads.
	/// </summary>
	public const string KEY_PLAYER_BUILDINGS_STRING = "player_buildings_string";

	private static Dictionary<string, object> data = new Dictionary<string, object>();

	public static void PushData(string key, object value)
	{
		data[key] = value;
	}

	/// <summary>
	/// Returns the value kept under key and removes it; null when nothing is kept.
	/// </summary>
	public static object PopData(string key)
	{
		object value;
		if (!data.TryGetValue(key, out value))
		{
			return null;
		}
		data.Remove(key);
		return value;
	}
}
