/*
 * Groups powerups as Offensive, Defensive or Gang, with NONE last at 3.
 */
using UnityEngine;

public enum PowerupCategory
{
	
	Offensive,
	Defensive,
	Gang,
	NONE
}
