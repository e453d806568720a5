using UnityEngine;

/// <summary>
/// The barracks panel that holds the UnitTrainingPanel rows.
/// </summary>
public class BuildingBarracksPanel : MonoBehaviour
{
}
