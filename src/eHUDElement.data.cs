/// <summary>
/// More to use with GetScreen function. Do not add any enums in between, always add the last
/// </summary>
public enum eHUDElement
{
    NONE,
    CARPENTERS,
    CHAT,
    CONSTRUCTION,
    GOLD,
    LEADER_XP,
    MAP,
    POPULATION,
    RUM,
    SKULLS,
    XP,
    LEADER_INFO,
    CONSUMABLES,
    GRADIENT_BG,
    LOOT,
    PROGRESS,
    SKULLS_RAID,
    SQUAD_BUILDER,
    UNIT_LEADER,
    UNIT_SCALLYWAG,
    UNIT_SCOUNDRELL,
    UNIT_CLUBBER,
    UNIT_SEADOG,
    UNIT_ZEPPELIN,
    UNIT_CANNON,
    SWITCH,
    BUILDING_MOVE,
    BUILDING_PLACE,
    BUILDING_CANCEL,
    IMMUNITY,
    SETTINGS,
    BLACK_MARKET,
    BATTLE_LOG,
    BATTLE_MENU,
    FRIENDS,
    TOPLIST,
    RETREAT_LABEL,
    DEFENSIVE_POINTS,
    NOTORIETY,
    SHOW_ME_HOW,
    /// <summary>
    /// These units sit here rather than beside the other UNIT_ entries, which keeps earlier values
    /// fixed.
    /// </summary>
    UNIT_SAPPER,
    UNIT_MAID,
    UNIT_KONG,
    SOCIAL_HUB,
    PEARL_SHOP,
    PLAYER_NAME,
    GANG,
    SPECIAL_OFFERS,
    RADIAL_MENU_UPGRADE,
    OPEN_CHEST,
    GET_CHEST,
    /// <summary>
    /// ALL is 51; adding a member before it changes ALL's value.
    /// </summary>
    ALL,
    UPKEEP
}
