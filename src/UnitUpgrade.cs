/*
 * Stores upgrade state for one unit type and stat; levels of -1 and DateTime.MinValue mark unset
 * values.
 */
using System;

public class UnitUpgrade {
	
	public UnitTypes unitType = UnitTypes.NONE;
	public UpgradeType upgradeType = UpgradeType.Hitpoints;
	public int level = -1;
	public int maxLevel = -1;
	public float upgradeTime;
	public DateTime UpgradingComplete = DateTime.MinValue;

	public UnitUpgrade() {}
}
