/// <summary>
/// Used to organstisze items in the shop to categories. We can give as many categories and place them in the shops under using the associated building rules (place ids)
/// </summary>
public enum eBuildingShopCategory
{
	/// <summary>
	/// Values are implicit, so inserting a category renumbers all later ones.
	/// </summary>
	NONE,
	ATTACK,
	DEFENSE,
	PRODUCTION,
	DECORATIVE,
	CURRENCY,
	IMMUNITY,
    SKULLS,
    PEARLSHOP,
    CHEST
}
