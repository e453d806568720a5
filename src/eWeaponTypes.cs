/// <summary>
/// Weapon kinds: NONE at 0, then SWORD, CANNON, ARROW and VOODOO_BOTTLE.
/// </summary>
public enum eWeaponTypes
{
    NONE,
    SWORD,
    CANNON,
    ARROW,
    VOODOO_BOTTLE
}
