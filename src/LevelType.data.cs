/// <summary>
/// Level types that are in the game.
/// For instance: Some level features depend on on these e.g. fog etc.
/// </summary>
public enum LevelType
{
	// the main player stronghold
	PLAYER_STRONGHOLD,
	
	// player friend's stronghold
	FRIEND_STRONGHOLD,
	ENEMY_STRONGHOLD,
	
	EVIL_PIRATE_CAMP, // any of the evil pirate camps

	NAVAL, // all the naval levels
	
	MAP, // the map level
	
	REPLAY, // replay mode
	
	/// <summary>
	/// NONE is last rather than 0, so an unassigned LevelType reads as PLAYER_STRONGHOLD.
	/// </summary>
	NONE   // no level
}
