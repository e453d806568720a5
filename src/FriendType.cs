using UnityEngine;

/// <summary>
/// Declares friend sources, with UNKNOWN as zero so a default value reads as unknown.
/// </summary>
public enum FriendType
{
	UNKNOWN = 0,
	IN_GAME,
	FACEBOOK,
	GAME_CENTER
}
