/// <summary>
/// Explicitly numbered building anchor requirements: NONE 0, WATER 1, GROUND 2.
/// </summary>
public enum eBuildingAnchorRequirement
{
	NONE	= 0,
	WATER	= 1,
	GROUND	= 2	
}
