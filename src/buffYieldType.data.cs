/// <summary>
/// Buff yield kinds, numbered implicitly from NONE at 0 to DAMAGE_REDUCTION at 11.
/// </summary>
public enum buffYieldType 
{
	NONE,
	RESOURCE_HEALTH,
	WALLS_HEALTH,
	DEFENSIVE_TOWER_DAMAGE,
	UNIT_HEALTH,
	UNIT_DAMAGE,
	RAID_GOLD,
	RAID_RUM,
	RESOURCES_LOST,
	GOLD_PRODUCTION_BOOST,
	RUM_PRODUCTION_BOOST,
    DAMAGE_REDUCTION,
}
