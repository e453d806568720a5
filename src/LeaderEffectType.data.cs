using UnityEngine;

/// <summary>
/// Values are implicit, so inserting a member renumbers the ones after it.
/// </summary>
public enum LeaderEffectType
{
	
    AURA, //on leader
	TAUNT, //on leader
	HIT_PARTICLES, //on units

}
