/*
 * Adds an effect type to the leader item fields it inherits.
 */
using UnityEngine;

public class LeaderEffectItem : LeaderItem
{
    public LeaderEffectType effectType;
	
}
