/// <summary>
/// Store sections, numbered implicitly from PREMIUM_CURRENCY at 0 to CARDS at 8.
/// </summary>
public enum StoreCategory
{
	PREMIUM_CURRENCY, 
	SOFT_CURRENCY, 
	SHIELD, 
	DECORATIVE_BUILDINGS,
	UNIT_CHEAT,
	EVENT,
    EVENT_EASTER,
    PEARL,
	CARDS
}
