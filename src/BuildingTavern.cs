/*
 * Adds a card indicator above a stronghold building and passes spawned units on to its child
 * spawners. Start launches a coroutine that waits for draws, loaded cards and the HUD before
 * creating the indicator. LateUpdate then keeps the indicator pinned above the building each
 * frame, or destroys it once the player leaves the stronghold, and OnDestroy removes it.
 * SwitchModel refreshes the spawner array that both UnitSpawned overloads walk.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingTavern : Building
{
	private GameObject cardIndicator;

	private StrongholdUnitSpawner[] strongholdUnitSpawners;

	public override void Start()
	{
		base.Start();
		// The indicator is set up only in level type 0, once no main tutorials remain and a
		// lighthouse exists; all three managers must exist before these checks run.
		if ((bool)GameManager.Instance && (bool)TutorialsManager.Instance && (bool)BuildingManager.Instance && (int)GameManager.Instance.CurrentLevel.LevelType == 0 && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo() && BuildingManager.Instance.HasLighthouse())
		{
			StartCoroutine(SetUpCardIndicator());
		}
	}

	private IEnumerator SetUpCardIndicator()
	{
		while (!GameManager.Instance.drawsReceived)
		{
			yield return null;
		}
		if (!CardManager.CardsLoaded || !GameManager.Instance.IsInPlayerStronghold())
		{
			yield break;
		}
		// Polls each frame until a HUD panel exists and the building is not being moved.
		while (!(HUDPanel.instance != null) || BuildingManager.Instance.IsBuildingBeingMoved(this))
		{
			yield return null;
		}
		cardIndicator = GUIManager.Instance.AddCardIndicator();
	}

	protected override void SwitchModel(int id)
	{
		base.SwitchModel(id);
		// The array belongs to the current model's children, so it is rebuilt on every swap; until
		// this first runs, both UnitSpawned overloads do nothing.
		strongholdUnitSpawners = GetComponentsInChildren<StrongholdUnitSpawner>();
	}

	public override void UnitSpawned(UnitTypes unit)
	{
		if (strongholdUnitSpawners == null)
		{
			return;
		}
		StrongholdUnitSpawner[] array = strongholdUnitSpawners;
		// The unit goes to the first non-null spawner whose SpawnUnit accepts it.
		foreach (StrongholdUnitSpawner strongholdUnitSpawner in array)
		{
			if (!(strongholdUnitSpawner == null) && strongholdUnitSpawner.SpawnUnit(unit))
			{
				break;
			}
		}
	}

	public override void UnitSpawned(Dictionary<UnitTypes, int> unitCounts)
	{
		if (strongholdUnitSpawners == null)
		{
			return;
		}
		StrongholdUnitSpawner[] array = strongholdUnitSpawners;
		foreach (StrongholdUnitSpawner strongholdUnitSpawner in array)
		{
			if (!(strongholdUnitSpawner == null))
			{
				// The counts are ignored and the whole call returns after the first accepted unit
				// type, so at most one unit is spawned per call.
				foreach (KeyValuePair<UnitTypes, int> unitCount in unitCounts)
				{
					if (strongholdUnitSpawner.SpawnUnit(unitCount.Key))
					{
						return;
					}
				}
			}
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if ((bool)cardIndicator)
		{
			Object.Destroy(cardIndicator);
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (!(cardIndicator != null))
		{
			return;
		}
		if (!GameManager.Instance.IsInPlayerStronghold())
		{
			Object.Destroy(cardIndicator);
			cardIndicator = null;
			return;
		}
		// The indicator sits 3.5 units above the building, using the screen x and y with z forced
		// to 0.
		Vector3 position = cachedTransform.position + Vector3.up * 3.5f;
		Vector3 positionOnScreen = ToolKit.GetPositionOnScreen(position);
		cardIndicator.transform.localPosition = new Vector3(positionOnScreen.x, positionOnScreen.y, 0f);
	}
}
