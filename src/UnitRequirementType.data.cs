/// <summary>
/// Unit requirement kinds: NONE, IMPOSSILE, or a building level, numbered 0 to 2.
/// </summary>
public enum UnitRequirementType
{
	NONE,
	IMPOSSILE,
	BUILDING_LEVEL
}
