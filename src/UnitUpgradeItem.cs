/*
 * Inspector data pairing a unit type with an upgrade type, hitpoints by default.
 */
using UnityEngine;

public class UnitUpgradeItem : MonoBehaviour {
	
	public UnitTypes unitType;
	
	public UpgradeType upgradeType = UpgradeType.Hitpoints;
}
