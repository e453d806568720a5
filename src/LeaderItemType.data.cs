/*
 * Lists the four leader item kinds, WEAPON at 0 through ACCESSORY at 3.
 */
using UnityEngine;

public enum LeaderItemType
{
	
	WEAPON,
	ARMOR,
	HEADGEAR,
	ACCESSORY
}
