/// <summary>
/// The stats of one level of a consumable, as UnitManager reads them from the powerup table: what
/// it does, what it costs to brew and to upgrade to, how long both take, and the level it needs.
/// </summary>
public class PowerUpStat
{
	public PowerupType type = PowerupType.LAST_ITEM;

	public PowerupCategory category = PowerupCategory.NONE;

	/// <summary>
	/// The main value: damage, or healing when negative, or the strength of the effect.
	/// </summary>
	public int effect;

	public int specialEffect;

	/// <summary>
	/// The mansion level needed before this level can be brewed or upgraded to.
	/// </summary>
	public int levelReq;

	/// <summary>
	/// Rum paid to upgrade to this level.
	/// </summary>
	public int upgradeCost;

	/// <summary>
	/// Rum paid to brew one.
	/// </summary>
	public int price;

	public int brewtimeInSec;

	public int upgradeToInMin;

	public float areaOfEffect;

	public float duration;

	public int priority;

	public int cooldown;
}
