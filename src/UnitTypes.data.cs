public enum UnitTypes: int
{
	NONE = 0,

	// Main
	SCALLYWAG = 1, //must keep this value for now...
	SCOUNDRELL = 2,
	/// <summary>
	/// Same value 2 as SCOUNDRELL, so the two names compare equal.
	/// </summary>
	SCOUNDREL = 2,
	CLUBBER = 3,
	CRAZY_CANNONEER = 4,
	COLONIAL_MELEE = 5,
	COLONIAL_RANGED = 6,
	LEADER_WALKER_LE_PLANC = 7,
	LEADER_CAPTAIN_JACK_BARREL = 8,
	CANNON_UNIT = 9,
	CATAPULT_UNIT = 10,
	ZEPPELIN = 11,
	
	// Villains
	EVIL_SCALLYWAG = 30, //must keep these values to avoid migration problems for old users since their ship counts are saved using these values
	EVIL_SCOUNDREL = 31,
	EVIL_CLUBBER = 32,
	EVIL_SEADOG = 33,
	EVIL_CANNON = 34,
	
	LEADER_BREWMASTER_BOB = 35,
    LEADER_MADAME_JUJU = 36,
    LEADER_MAXWELL = 37,
    SAPPER = 38,
    FIRST_MAID = 39,
    CALICO_KONG = 40,
	DEFENSIVE_SCALLYWAG = 41,
	DEFENSIVE_SCOUNDRELL = 42,
	DEFENSIVE_CLUBBER = 43,
	DEFENSIVE_CRAZY_CANNONEER = 44,
	/// <summary>
	/// 45 is one past the highest unit, not a count, since values 12 to 29 are unused.
	/// </summary>
	LAST_ITEM = 45
}
