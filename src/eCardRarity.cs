/// <summary>
/// Card rarities, numbered explicitly from NONE at 0 up to LEGENDARY at 5.
/// </summary>
public enum eCardRarity
{
    NONE = 0,
    COMMON = 1,
    UNCOMMON = 2,
    RARE = 3,
    EPIC = 4,
    LEGENDARY = 5,
}
