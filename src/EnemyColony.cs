using System.Collections;
using UnityEngine;

/// <summary>
/// Marks the owner object of the enemy colony in a loaded raid level; RaidManager adds one when the
/// level's buildings are loaded and none exists yet. In a pirate camp it starts the raid on the
/// camp's buildings once they stand, unless a raid is already running.
/// </summary>
public class EnemyColony : MonoBehaviour
{
	private IEnumerator Start()
	{
		if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.EVIL_PIRATE_CAMP)
		{
			yield break;
		}
		while (!BuildingManager.Instance.EvilCampBuildingsReceived)
		{
			yield return null;
		}
		if (RaidManager.Instance != null && !RaidManager.Instance.IsRaidInProgress())
		{
			RaidManager.Instance.FindRaidableBuildings();
		}
	}
}
