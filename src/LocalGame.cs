/*
 * Holds the parsed game and app parameters as static JSON objects and offers lookups that fall
 * back to a logged JSON null on a missing key.
 */
using UnityEngine;

public class LocalGame
{
	internal static JSONObject gameParameters;

	internal static JSONObject gameConfig;

	/// <summary>
	/// The "app_parameters" of the authentication reply, one field per parameter id.
	/// </summary>
	internal static JSONObject appParameters;

	public static JSONObject GameParameters
	{
		get
		{
			return LocalGame.gameParameters;
		}
	}

	internal static bool HasGameParameter(string key)
	{
		// False while the parameters are not set, so lookups made before loading fall back instead
		// of throwing.
		return LocalGame.gameParameters != null && LocalGame.gameParameters.HasField(key);
	}

	/// <summary>
	/// A parameter that is missing is logged and read as a JSON null.
	/// </summary>
	internal static JSONObject GetGameParameterValue(string key)
	{
		if (LocalGame.HasGameParameter(key))
		{
			return LocalGame.gameParameters.GetField(key);
		}
		Debug.LogError("LocalGame.GetGameParameterValue NO PARAMETER " + key);
		return new JSONObject(JSONObject.Type.NULL);
	}

	internal static JSONObject GetAppParameterValue(string key)
	{
		// Missing app parameters get the same logged fallback; it is a fresh JSON null object each
		// time, never a null reference.
		if (LocalGame.appParameters != null && LocalGame.appParameters.HasField(key))
		{
			return LocalGame.appParameters.GetField(key);
		}
		Debug.LogError("LocalGame.GetAppParameterValue NO PARAMETER " + key);
		return new JSONObject(JSONObject.Type.NULL);
	}

	static LocalGame()
	{
	}
}
