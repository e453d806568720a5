using UnityEngine;

/// <summary>
/// A spot in the tavern where one figure of a trained unit stands. A spot takes one figure and
/// refuses more while it lives.
/// </summary>
public class StrongholdUnitSpawner : MonoBehaviour
{
	private GameObject spawnedUnit;

	/// <summary>
	/// Places a decorative figure of the unit here. False when the spot is taken or there is no
	/// prefab for the unit.
	/// </summary>
	public bool SpawnUnit(UnitTypes unit)
	{
		if (spawnedUnit != null || unit == UnitTypes.NONE || UnitManager.Instance == null)
		{
			return false;
		}
		Object prefab = UnitManager.Instance.GetPrefabForUnitType(unit, 0, true);
		if (prefab == null)
		{
			return false;
		}
		spawnedUnit = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
		if (spawnedUnit == null)
		{
			return false;
		}
		spawnedUnit.transform.parent = transform;
		return true;
	}
}
