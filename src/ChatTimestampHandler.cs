using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Keeps, between sessions, the time at which the player last read the chat.
/// </summary>
internal sealed class ChatTimestampHandler
{
	private const string LastReadKey = "chat_last_read";

	/// <summary>
	/// When the chat was last closed (UTC); DateTime.MinValue when it never was.
	/// </summary>
	internal static DateTime LastRead { get; private set; }

	/// <summary>
	/// Loads the time of the last read from the saved settings; GameManager calls it when the chat
	/// is set up.
	/// </summary>
	internal static void LoadLastRead()
	{
		DateTime saved;
		string text = PlayerPrefs.GetString(LastReadKey, string.Empty);
		LastRead = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out saved) ? saved : DateTime.MinValue;
	}

	/// <summary>
	/// Records the chat as read now.
	/// </summary>
	internal static void MarkRead()
	{
		LastRead = NetworkManager.GetCurrentUTCTime();
		PlayerPrefs.SetString(LastReadKey, LastRead.ToString("o", CultureInfo.InvariantCulture));
	}
}
