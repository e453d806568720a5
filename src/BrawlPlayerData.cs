/*
 * Plain data holder, not a component, pairing a player ID and name with a points total.
 */
using UnityEngine;

public class BrawlPlayerData
{
	public string playerID; 
	public string playerName;
	public int brawlPoints;
}
