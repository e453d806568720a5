/// <summary>
/// Numbering is mixed: an unnumbered member is one more than the line above it, so moving or
/// inserting a line shifts later ids.
/// </summary>
public enum eBuildingType
{
    NONE,
    MANSION,
    DOCKS,
    SHIPYARD,
    BASIC_BARRACKS,
    SHOOTING_RANGE,
    TAVERN,
    GOLD_STORAGE,
    RUM_STORAGE,
    CARPENTER,
    ARCHER_TOWER,
    CANNON_TOWER,
    DISTILLERY,
    BROKEN_LIGHTHOUSE,
    LIVING_QUARTERS,
    WALL,
    SICK_HOUSE,
    WELL,
    FORTRESS,
    VOLCANO,
    LIGHTHOUSE,
    WORKSHOP,
    BLACKSMITH,
    RIFLE_TOWER,
    DUAL_PISTOL_TOWER,
    ANTI_AIR_TOWER,
    HARPOON_TOWER,
    COCONUT_CANNON,
    TRISKULLER_TOWER,
    MORTAR_TOWER,
    VOODOO_TOWER,
    SLOWDOWN_TOWER,
    HEALING_TOWER,
    TORCH,
    FLAG,
    STATUE,
    MAD_ALCHEMIST,
    WALL_CORNER,

    OUTPOST = 89, // defensive tower for evil pirate camp

    BUFF_SHOP = 92,
    /// <summary>
    /// Counting resumes at 38 right after WALL_CORNER = 37, so CRATE_BARREL_PILE is 39 and
    /// MINIATURE_SHIP is 40.
    /// </summary>
    GALLOWS = 38,
    CRATE_BARREL_PILE,
    MINIATURE_SHIP,
    MINIATURE_SHIP2 = 90,   /// !!!!!!!!! Do not change these ids. Removing or adding one to the end of miniship list into enum causes problems when loading buildings!!!!!!!!
    MINIATURE_SHIP3 = 91,
    /// <summary>
    /// Resumes after MINIATURE_SHIP = 40, and the members after it count up to PREMIUM_BUDDHA = 73.
    /// </summary>
    CROWS_NEST = 41,
    BIG_RED_X,
    HOLE_WITH_CHEST,
    TREE_CAGES,
    BIG_ANCHOR,
    FIGUREHEAD,
    COLONY_WOODEN_WALL,
    COLONY_STONE_WALL,
    COLONY_UBER_WALL,
    COLONY_HOUSE,
    COLONY_BANK,
    COLONY_BARRACKS,
    COLONY_TOWNHALL,
    COLONY_TAVERN,
    COLONY_TOWER,
    LEADERS_LOUNGE,
    MINE,
    PIRATE_TRAP,
    DEFENSIVE_UNIT_SCALLYWAG,
    DEFENSIVE_UNIT_SCOUNDREL,
    DEFENSIVE_UNIT_CLUBBER,
    DEFENSIVE_UNIT_SEADOG,
    BUFF_TOTEM,
    BOMB_O_CLOCK,
    RAID_CAMP,  

    GIFT_SIGN, /// Dock structures & types 
    GIFT_BARREL,
    OPEN_TREASURE_CHEST,

    PREMIUM_SPHINX,
    PREMIUM_STATUE_OF_LIBERTY,
    PREMIUM_MOAI,
    PREMIUM_THINKER_OF_RODIN,
    PREMIUM_BUDDHA,
	/// <summary>
	/// 83 to 87 fill the gap after LEPRECHAUN_STATUE = 82.
	/// </summary>
	PREMIUM_FLAG = 83,
	PREMIUM_PARROT = 84,
	PREMIUM_PLANT = 85,
	PREMIUM_KRAKEN = 86,
	PREMIUM_UMBRELLA = 87,

    /// <summary>
    /// Follows PREMIUM_BUDDHA = 73; the lines after it run from 75 to 82.
    /// </summary>
    BRAWL_MERMAID = 74,

    DECOY_ARCHER_TOWER,
    DECOY_CANNON_TOWER,
    DECOY_ANTI_AIR_TOWER,
    DECOY_VOODOO_TOWER,

    SPECIAL_GIFT,
    SPECIAL_SHOP,

    VALENTINE_POND,
    LEPRECHAUN_STATUE,

    EASTER_DECORATIVE = 88,

    BARRICADE_HORIZONTAL = 100, // explosive barricades mass productable defensive item 
    BARRICADE_VERTICAL,     // explosive barricades mass productable defensive item
 
    TARPIT = 150,  // mass productable defensive building, bought from strongholds 

	/// <summary>
	/// MAX is 93, one above BUFF_SHOP = 92. The barricades and TARPIT sit above it at 100, 101 and
	/// 150.
	/// </summary>
	MAX = 93
}
