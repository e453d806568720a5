/*
 * Pairs a leader XP level with its required XP and skill point reward.
 */
using UnityEngine;

public class LeaderXPLevelData
{
	public int xplevel;
	public int requiredxp;
	public int rewardskillpoints;
}
