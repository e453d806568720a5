using System.IO;
using UnityEngine;

/// <summary>
/// The player of this device: the id that authentication gave, or before that the id kept in
/// persistentDataPath/playerId.json from an earlier run.
/// </summary>
internal static class LocalPlayer
{
	private static string storedPlayerId = string.Empty;

	/// <summary>Reads the id that an earlier run stored on the device.</summary>
	internal static void Initialize()
	{
		storedPlayerId = string.Empty;
		string fileName = Path.Combine(Application.persistentDataPath, "playerId.json");
		if (!File.Exists(fileName))
		{
			return;
		}
		JSONObject json = new JSONObject(File.ReadAllText(fileName));
		if (json && json.HasField("playerid") && json["playerid"].IsString)
		{
			storedPlayerId = json["playerid"].str;
		}
	}

	internal static string GetPlayerId()
	{
		if (NetworkManager.Instance != null && !string.IsNullOrEmpty(NetworkManager.Instance.PlayerId()))
		{
			return NetworkManager.Instance.PlayerId();
		}
		return storedPlayerId;
	}
}
