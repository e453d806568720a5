using UnityEngine;

public class LocalGame
{
	internal static JSONObject gameParameters;

	internal static JSONObject gameConfig;

	public static JSONObject GameParameters
	{
		get
		{
			return LocalGame.gameParameters;
		}
	}

	static LocalGame()
	{
	}
}
