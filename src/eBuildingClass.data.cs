/// <summary>
/// Building classes, numbered explicitly from NONE at 0 through EVENT at 7.
/// </summary>
public enum eBuildingClass
{
	NONE		= 0,
	GENERIC     = 1,
	RESOURCE	= 2,
	DEFENCE		= 3,
	WALL		= 4,
	CONSTRUCTION = 5,
	IMPORTANT	= 6,
	EVENT		= 7
}
