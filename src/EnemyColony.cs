using UnityEngine;

/// <summary>
/// Marks the owner object of the enemy colony in a loaded raid level; RaidManager adds one when the
/// level's buildings are loaded and none exists yet.
/// </summary>
public class EnemyColony : MonoBehaviour
{
}
