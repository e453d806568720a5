/// <summary>
/// Building categories, numbered explicitly from NONE at 0 to PEARLSHOP at 11.
/// </summary>
public enum eBuildingCategory
{
	NONE	   = 0, 
	ECONOMY    = 1,
	MILITARY   = 2,
	DEFENSIVE  = 3,
	SUPPORT	   = 4,
	DECORATION = 5,
	CUSTOMIZE  = 6,
	GOLD_RUM   = 7,
    IMMUNITY   = 8,
    SKULLS     = 9,
    INVALID    = 10,
    PEARLSHOP  = 11
}
