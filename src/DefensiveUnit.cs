using UnityEngine;

/// <summary>
/// A defensive slot that guards with a soldier: like a trap it waits hidden for player units, and
/// when it triggers the soldier it holds steps out at its place (with the armour model and weapon of
/// the given levels) and the slot is removed.
/// </summary>
public class DefensiveUnit : DefensiveBuilding
{
	public UnitTypes UnitToSpawn = UnitTypes.NONE;

	public int playerArmorLevel;

	public int playerWeaponLevel;

	protected override void Activated(SquadMemberAI unitTriggering)
	{
		SpawnUnit();
		base.Activated(unitTriggering);
	}

	/// <summary>
	/// The soldier takes the slot owner's side, so it registers as an enemy unit in an enemy
	/// stronghold when it starts.
	/// </summary>
	private void SpawnUnit()
	{
		GameObject prefab = UnitManager.Instance.GetPrefabForUnitType(UnitToSpawn, playerArmorLevel) as GameObject;
		if (prefab == null)
		{
			return;
		}

		GameObject unitObject = Instantiate(prefab, cachedTransform.position, cachedTransform.rotation) as GameObject;
		if (unitObject == null)
		{
			return;
		}

		UnitManager.Instance.AttachWeaponPrefabForUnitType(UnitToSpawn, unitObject, playerWeaponLevel);

		BaseSoldierAI soldier = unitObject.GetComponent<BaseSoldierAI>();
		if (soldier != null)
		{
			soldier.SetEnemy(enemyBuilding);
		}
	}
}
