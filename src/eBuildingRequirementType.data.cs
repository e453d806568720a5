/// <summary>
/// Building requirement kinds, numbered implicitly from NONE at 0 to IMPOSSIBLE at 12.
/// </summary>
public enum eBuildingRequirementType
{
	NONE,
	MANSION_LEVEL,
	PLAYER_LEVEL,
	SHIPYARD_LEVEL,
	BARRACKS_LEVEL,
	ARCHER_TOWER_LEVEL,
	CANNON_TOWER_LEVEL,
	VOODOO_TOWER_LEVEL,
	ANTI_AIR_TOWER_LEVEL,
	MAX_AMOUNT,
	MAX_AMOUNT_BY_MANSION_LEVEL,
	BRANCHING_BUILDING,
	IMPOSSIBLE
}
