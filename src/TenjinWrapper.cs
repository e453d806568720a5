using UnityEngine;

/// <summary>
/// The game's entry to the Tenjin attribution backend: picks the platform's backend once, then
/// reports the few events the game sends there.
/// </summary>
public static class TenjinWrapper
{
	private const string ApiKey = "YOUR_TENJIN_API_KEY";

	private static BaseTenjin instance;

	/// <summary>Creates and connects the backend of this platform; later calls keep the first one.</summary>
	public static void Init()
	{
		if (instance != null)
		{
			return;
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			instance = ScriptableObject.CreateInstance<IosTenjin>();
		}
		else
		{
			instance = ScriptableObject.CreateInstance<DebugTenjin>();
		}
		instance.Init(ApiKey);
		instance.Connect();
	}

	/// <summary>A PvE camp attacked for the first time; the event name carries the camp's map code.</summary>
	public static void SendEventPVE(string battlePosition)
	{
		SendEvent("pve_battle_" + battlePosition);
	}

	public static void RecordTutorialComplete()
	{
		SendEvent("tutorial_complete");
	}

	/// <summary>The player accepted the account-lock warning and the game restarts.</summary>
	public static void bannedWarning()
	{
		SendEvent("banned_warning");
	}

	private static void SendEvent(string eventName)
	{
		if (instance == null)
		{
			Init();
		}
		instance.SendEvent(eventName);
	}
}
