/*
 * Holds a level's index and type and a player's id and name, and tells whether the level type is
 * one of the hostile ones.
 */
using UnityEngine;

public class LevelData
{
	/// <summary>
	/// Static, so the ViewMode property reads and writes one value shared by every LevelData.
	/// </summary>
	public static ViewMode viewMode;
	int levelIdx;
	LevelType eLevelType;

	string playerId;
	string playerName;

	public LevelData(int levelIdx_, LevelType eLevelType_, string playerId_, string playerName_)
	{
		LevelIdx = levelIdx_;
		LevelType = eLevelType_;
		PlayerId = playerId_;
		PlayerName = playerName_;
	}
	
	public int LevelIdx
	{
		get { return levelIdx; }
		set { levelIdx = value; }
	}

	public LevelType LevelType
	{
		get { return eLevelType; }
		set { eLevelType = value; }
	}

	public ViewMode ViewMode
	{
		get { return viewMode; }
		set { viewMode = value; }
	}

	public string PlayerId
	{
		get { return playerId; }
		set { playerId = value; }
	}

	public string PlayerName
	{
		get { return playerName; }
		set { playerName = value; }
	}

	/// <summary>
	/// Any level type other than these four counts as not hostile.
	/// </summary>
	public bool IsHostile()
	{
		return LevelType == LevelType.ENEMY_STRONGHOLD ||
			LevelType == LevelType.EVIL_PIRATE_CAMP ||
				LevelType == LevelType.NAVAL ||
					LevelType == LevelType.REPLAY;
	}
}
