/// <summary>
/// Upgrade kinds: NONE at 0, then level, stat and damage upgrades.
/// </summary>
public enum UpgradeType
{
	NONE,
	Level,
	Hitpoints,
	Damage,
	MovementSpeed,
	SpecialPassive,
	SpecialActive,
	BuildingDamage,
	UnitDamage
}
