/*
 * Plain record of one upgrade level: its type, XP gain, time, amount and price.
 */
using UnityEngine;

public class UpgradeStat
{
	public UpgradeType type;
	public int level;
	public int xpIncrease;
	public int upgradingTime;
	public int amount;
	public PriceData price = new PriceData();
}
