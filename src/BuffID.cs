/// <summary>
/// Three enums that each reserve zero for NONE: shop categories, individual buff IDs and the stat
/// types a buff can change.
/// </summary>
public enum BuffCategory
{
    NONE = 0,
    BUFF_SHOP_STRONGHOLD, 
    BUFF_SHOP_UNITS,
    BUFF_SHOP_TACTICS,
    OFFERS
}

public enum BuffID
{
	//leave id 0 empty!
	NONE = 0,

	BOLSTER_LOCKS,
    FORTIFY_WALLS,
	ADJUST_SIGHTS,
	KELPLAR_VESTS,
	SHARPEN_SWORDS,
	CLEVER_ACCOUNTING,
	WATER_IT_DOWN,
	HIDDEN_STASH,
	
	/// <summary>
	/// The offer entries follow the eight shop buffs, so they take the values 9 and 10.
	/// </summary>
	OFFER_GOLD_BOOST,
	OFFER_RUM_BOOST
}

public enum BuffTypes
{
    NONE = 0,
    LEADER_XP,
    POP_CAP,
    SCALLYWAG_DAMAGE,
    SCOUNDREL_DAMAGE,
    CANNONEER_DAMAGE,
    CLUBBER_HITPOINTS,
    UNIT_SPEED,
    RUM_STORAGE,
    GOLD_STORAGE
}
