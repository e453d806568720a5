/// <summary>
/// Only HEALTH gets an explicit value, 1, and each later member counts up by one, so GUNPOWDER is
/// 23 and an insertion would shift every member after it.
/// </summary>
public enum TalentTypes
{
    NONE = 0,
    HEALTH = 1,
    DAMAGE,
    SPEED,
    BUCKSHOT,
    TRUE_SHOT,
    QUICKEN,
    SNIPER,
    SMASH,
    STUN,
    WEAPON_TRAINING,
    ARMORED,
    GROGSHOT,
    SHIELD_OTHERS,
    AND_GROG_FOR_ALL,
    TACTICIAN,
    ZOMBIE_POWDER,
    CURSED_SOIL,
    FEAST_OF_SOULS,
    FEAST_OF_VITALITY,
    FRUIT_BASKET,
    IRONBEARD,
    BOMBSUIT,
    GUNPOWDER,
}
