using UnityEngine;

/// <summary>
/// One stat bar of a UnitTrainingPanel row.
/// </summary>
public class BarracksStatsBar : MonoBehaviour
{
}
