using UnityEngine;

/// <summary>
/// The train button of a UnitTrainingPanel row.
/// </summary>
public class HireButton : MonoBehaviour
{
}
