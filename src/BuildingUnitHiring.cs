/*
 * Adds a heal prompt and unit-creation effects to a training building. Start subscribes
 * EvaluteHealIndicator to card health changes so an indicator appears while a card is damaged, and
 * OnDestroy unsubscribes it. LateUpdate keeps that indicator above the building, or hides it while
 * the building is moved or upgraded. Each CreatedUnit call queues unit types, and a single
 * coroutine guarded by isCoroutineActive drains the queue. For each queued type it spawns a
 * temporary upgraded unit model that plays its animation and is destroyed when the clip ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuildingUnitHiring : Building
{
	public string UnitCreationAnimation = string.Empty;

	public string UnitAnimation = string.Empty;

	public Transform UnitSpawnLocation;

	public GameObject UnitInstaFinishParticle;

	/// <summary>
	/// Unit types waiting for their creation effect, consumed first-in first-out by
	/// CreateUnitCoroutine.
	/// </summary>
	private Queue<UnitTypes> createdUnits = new Queue<UnitTypes>();

	public Object healIndicatorPrefab;

	protected bool showHealIndicator;

	/// <summary>
	/// True while CreateUnitCoroutine runs, so further CreatedUnit calls only add to the queue
	/// instead of starting a second drain.
	/// </summary>
	private bool isCoroutineActive;

	protected override void Update()
	{
		base.Update();
		if (!LevelModelLoaded)
		{
			return;
		}
		if (!UnitManager.Instance.IsDataLoadedFromBackend())
		{
			return;
		}
		// CanHealCards returns true in this class, so the queue check and training animation run
		// whenever the building data reports training.
		if (CanHealCards() && data.IsTraining())
		{
			CheckUnitQueuePool();
			PlayAnimation(animTraining);
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		// Nothing happens unless a damaged card has turned the heal indicator on and the indicator
		// exists.
		if (!showHealIndicator || !(buildingIndicator != null))
		{
			return;
		}
		if (BuildingManager.Instance.IsBuildingBeingMoved(this) || Upgrading)
		{
			if (NGUITools.GetActive(buildingIndicator))
			{
				NGUITools.SetActive(buildingIndicator, false);
			}
			return;
		}
		if (!NGUITools.GetActive(buildingIndicator))
		{
			NGUITools.SetActive(buildingIndicator, true);
		}
		buildingIndicator.transform.localPosition = ToolKit.GetPositionOnScreen(cachedTransform.position + Vector3.up * 3f);
	}

	private void EvaluteHealIndicator()
	{
		// Unity's overloaded equality makes a destroyed building compare equal to null, which this
		// check catches when the static event fires.
		if (this == null || healIndicatorPrefab == null)
		{
			return;
		}
		if (!GameManager.Instance || !GameManager.Instance.IsInPlayerStronghold())
		{
			return;
		}
		if ((bool)TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			return;
		}
		if (CardManager.IsCardDamaged())
		{
			if (buildingIndicator == null)
			{
				// The next line reads buildingIndicator, so this call must leave it set.
				GUIManager.Instance.AddBuildingIndicator(this, ref healIndicatorPrefab);
				buildingIndicator.transform.localPosition = ToolKit.GetPositionOnScreen(cachedTransform.position + Vector3.up * 3f);
			}
			if (!NGUITools.GetActive(buildingIndicator))
			{
				NGUITools.SetActive(buildingIndicator, true);
			}
			showHealIndicator = true;
		}
		else
		{
			if (NGUITools.GetActive(buildingIndicator))
			{
				NGUITools.SetActive(buildingIndicator, false);
			}
			showHealIndicator = false;
		}
	}

	public override bool CanHealCards()
	{
		return true;
	}

	public override void Start()
	{
		base.Start();
		StartCoroutine(WaitForUnitManagerDataToLoad());
		if ((bool)GameManager.Instance && GameManager.Instance.IsInPlayerStronghold())
		{
			CardManager.OnCardHealthChanged += EvaluteHealIndicator;
			EvaluteHealIndicator();
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		CardManager.OnCardHealthChanged -= EvaluteHealIndicator;
	}

	private IEnumerator WaitForUnitManagerDataToLoad()
	{
		while (!UnitManager.Instance.IsDataLoadedFromBackend())
		{
			yield return null;
		}
	}

	public override void CreatedUnit(UnitTypes unit)
	{
		createdUnits.Enqueue(unit);
		// The unit is queued even when either animation name is empty, but no coroutine is started
		// in that case.
		if (UnitAnimation == string.Empty || UnitCreationAnimation == string.Empty || isCoroutineActive)
		{
			return;
		}
		StartCoroutine(CreateUnitCoroutine());
	}

	public override void CreatedUnit(Dictionary<UnitTypes, int> dict)
	{
		foreach (KeyValuePair<UnitTypes, int> item in dict)
		{
			// Each type is queued once per count; for example, a count of 3 for one type queues
			// that type three times.
			for (int i = 0; i < item.Value; i++)
			{
				createdUnits.Enqueue(item.Key);
			}
		}
		if (UnitAnimation == string.Empty || UnitCreationAnimation == string.Empty)
		{
			return;
		}
		if (isCoroutineActive)
		{
			return;
		}
		StartCoroutine(CreateUnitCoroutine());
	}

	public override void PlayInstaFinishParticles()
	{
		if ((bool)UnitInstaFinishParticle)
		{
			GameObject gameObject = Object.Instantiate(UnitInstaFinishParticle);
			if ((bool)gameObject)
			{
				gameObject.transform.parent = base.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
			}
		}
	}

	private IEnumerator CreateUnitCoroutine()
	{
		isCoroutineActive = true;
		// Waits one second before the first unit, then waits for backend data if a UnitManager
		// exists.
		yield return Yielders.Get(1f);
		while ((bool)UnitManager.Instance && !UnitManager.Instance.IsDataLoadedFromBackend())
		{
			yield return null;
		}
		while (isCoroutineActive)
		{
			if (createdUnits.Count <= 0)
			{
				isCoroutineActive = false;
				break;
			}
			UnitTypes unitType = createdUnits.Dequeue();
			Dictionary<UnitTypes, Dictionary<UpgradeType, int>> playerUpgrades = UnitManager.Instance.PlayerUpgrades;
			PlayAnimation(UnitCreationAnimation, false);
			int damageLevel = 0;
			int hitpointsLevel = 0;
			// A missing upgrade entry leaves its level at 0. The hitpoints level selects the
			// prefab and the damage level selects the attached weapon.
			if (playerUpgrades != null && playerUpgrades.ContainsKey(unitType))
			{
				if (playerUpgrades[unitType].ContainsKey(UpgradeType.Damage))
				{
					damageLevel = playerUpgrades[unitType][UpgradeType.Damage];
				}
				if (playerUpgrades[unitType].ContainsKey(UpgradeType.Hitpoints))
				{
					hitpointsLevel = playerUpgrades[unitType][UpgradeType.Hitpoints];
				}
			}
			Object prefabForUnitType = UnitManager.Instance.GetPrefabForUnitType(unitType, hitpointsLevel, true);
			float clipLength = 0f;
			if (prefabForUnitType != null)
			{
				// Spawns at UnitSpawnLocation when one is set, otherwise at the building's own
				// transform.
				GameObject gameObject = ((!(UnitSpawnLocation == null)) ? (Object.Instantiate(prefabForUnitType, UnitSpawnLocation.position, UnitSpawnLocation.rotation) as GameObject) : (Object.Instantiate(prefabForUnitType, base.transform.position, base.transform.rotation) as GameObject));
				gameObject.transform.parent = base.transform;
				UnitManager.Instance.AttachWeaponPrefabForUnitType(unitType, gameObject, damageLevel);
				Animation animation = gameObject.GetComponent<Animation>();
				if (!animation)
				{
					animation = gameObject.GetComponentInChildren<Animation>();
				}
				if ((bool)animation && animation.GetClip(UnitAnimation) != null)
				{
					animation.Play(UnitAnimation);
					clipLength = animation.GetClip(UnitAnimation).length;
				}
				// With no animation or no matching clip, clipLength stays 0, so the model is
				// destroyed with no delay and the wait before the next unit is 0.
				Object.Destroy(gameObject, clipLength);
			}
			yield return Yielders.Get(clipLength);
		}
		// Reached after the queue empties, which returns the building to its Idle animation.
		PlayAnimation("Idle");
		isCoroutineActive = false;
	}

	public override BuildingPanel OpenBuildingPanel(int index = -1)
	{
		// Any explicit index uses the base panel. The default -1 marks this building active, opens
		// the production screen and returns null.
		if (index != -1)
		{
			return base.OpenBuildingPanel(index);
		}
		BuildingManager instance = BuildingManager.Instance;
		if ((bool)instance)
		{
			instance.activeBuilding = cachedGameObject;
		}
		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.PRODUCTION_SCREEN);
		return null;
	}
}
