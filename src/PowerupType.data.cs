/*
 * Lists the powerup kinds from 0; LAST_ITEM equals their count, 15, and NONE shares that value.
 */
using UnityEngine;

public enum PowerupType
{
	BottleOfGrog,
	FoofPowder,
	ShipSupport,
    InsultingSword,
	FogInJar,
	Repair,
    EnchantedPowder,
	TarPotion,
    GrenadeBomb,
	EnragePotion,
	ControlBomb,
	GangBottleOfGrog,
	GangBombardment,
	GangClusterBomb,
	GangClusterBombPiece,
    LAST_ITEM,
    NONE = LAST_ITEM
}
