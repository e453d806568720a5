using UnityEngine;

/// <summary>
/// The panel from which a unit upgrade is cancelled; UnitManager.CancelUpgrading takes it.
/// </summary>
public class UpgradeUnitPanel : MonoBehaviour
{
}
