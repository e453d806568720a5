/*
 * Scales the hit points of enemy walls and of enemy distillery, storage and raid camp buildings by
 * the fortify-walls and bolster-locks buff values, and shows a buff indicator for friend and enemy
 * shops. Start subscribes to buff and building-destroyed events, and enemy shops run a one-time
 * pass over all buildings on their first Update. On multiplayer enemy stronghold levels, later
 * buff changes apply or remove the scaling live. When the shop itself is destroyed, it divides
 * every boosted building back and disables buff shop outposts. m_fortifiedBuildings records which
 * buildings were multiplied, so each is scaled up once and divided back once.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingBuffShop : Building
{
	/// <summary>
	/// Stays false only for enemy shops, until their first Update runs the start-up pass; other
	/// shops set it in Start so Update returns at once.
	/// </summary>
	private bool buildingInitDone;
	/// <summary>
	/// Passed to GetBuffValue: false on enemy or friend stronghold levels, true in the player's
	/// stronghold.
	/// </summary>
	private bool m_bmInAttackOutpost;
	public Object indicatorPrefab;
	/// <summary>
	/// Buildings that currently hold multiplied hit points; this prevents double scaling and limits
	/// removal to buildings that were actually boosted.
	/// </summary>
	private List<Building> m_fortifiedBuildings = new List<Building>();

	public override void Start()
	{
		base.Start();

		BuffManager.OnBuffStateChanged += OnBuffActivated;
		BuildingManager.onBuildingDestroyed += OnBuildingDestroyed;

		if (!enemyBuilding)
		{
			//we don't want to use an update when not needed
			buildingInitDone = true;
		}
		else
		{
			// Only enemy shops listen for buff list changes, which toggle the indicator.
			BuffManager.OnBuffListChanged += OnBuffsChanged;
		}

		if (friendBuilding || enemyBuilding)
		{
			if (GUIManager.Instance != null
				&& BuffManager.Instance != null
				&& BuffManager.Instance.HasBuffCategoryActive(BuffCategory.BUFF_SHOP_STRONGHOLD)
				&& indicatorPrefab != null)
			{
				// The indicator is added only if the stronghold shop buff category is already
				// active at start.
				GUIManager.Instance.AddBuildingIndicator(this, ref indicatorPrefab, false);
			}
		}
	}

	private void OnBuffsChanged()
	{
		if (friendBuilding || enemyBuilding)
		{
			if (BuffManager.Instance != null)
			{
				// Keeps the indicator visible exactly while that category is active.
				NGUITools.SetActive(buildingIndicator, BuffManager.Instance.HasBuffCategoryActive(BuffCategory.BUFF_SHOP_STRONGHOLD));
				return;
			}
		}

		NGUITools.SetActive(buildingIndicator, false);
	}

	public override void OnDestroy()
	{
		// Once Destroyed is set, OnBuildingDestroyed has already unsubscribed these handlers.
		if (!Destroyed)
		{
			BuffManager.OnBuffStateChanged -= OnBuffActivated;
			BuildingManager.onBuildingDestroyed -= OnBuildingDestroyed;

			if (friendBuilding || enemyBuilding)
			{
				BuffManager.OnBuffListChanged -= OnBuffsChanged;
			}
		}

		if (enemyBuilding && BuffManager.Instance != null)
		{
			BuffManager.Instance.DisableBuffShopOutposts();
		}

		if (friendBuilding || enemyBuilding)
		{
			if (GUIManager.Instance != null && buildingIndicator != null)
			{
				GUIManager.Instance.HideBuildingIndicator(this);
			}
		}

		base.OnDestroy();
	}

	private void OnBuildingDestroyed(Building building)
	{
		if (building != this)
		{
			return;
		}

		BuffManager.OnBuffStateChanged -= OnBuffActivated;
		BuildingManager.onBuildingDestroyed -= OnBuildingDestroyed;

		if (friendBuilding || enemyBuilding)
		{
			BuffManager.OnBuffListChanged -= OnBuffsChanged;
		}

		if (enemyBuilding)
		{
			// Reverts each boosted enemy building by dividing with the current buff value.
			for (int i = 0; i < Building.AllInstances.Count; i++)
			{
				CheckForActiveBuff(Building.AllInstances[i], false);
			}

			if (BuffManager.Instance != null)
			{
				BuffManager.Instance.DisableBuffShopOutposts();
			}
		}
	}

	protected override void Update()
	{
		base.Update();

		if (buildingInitDone)
		{
			return;
		}

		// Set before the pass, so the pass runs only once.
		buildingInitDone = true;
		//check in attack or all base buildings
		ApplyFortifyOrBolsterOnStart();
	}

	private void ApplyFortifyOrBolsterOnStart()
	{
		// Any other level type returns without changing hit points.
		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD
		    || GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
		{
			m_bmInAttackOutpost = false;
		}
		else if (GameManager.Instance.IsInPlayerStronghold())
        {
			m_bmInAttackOutpost = true;
		}
		else
		{
			return;
		}

		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			CheckForActiveBuff(Building.AllInstances[i], true);
		}
	}

	private void OnBuffActivated(BuffID buffID, bool active, bool multiplayer)
	{
		// this == null is true for a Unity object that was already destroyed but is still
		// subscribed.
		if (this == null || (buffID != BuffID.BOLSTER_LOCKS && buffID != BuffID.FORTIFY_WALLS))
		{
			return;
		}

		// Only multiplayer buff changes on enemy stronghold levels are applied live.
		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD && multiplayer)
		{
			for (int i = 0, size = Building.AllInstances.Count; i < size; i++)
			{
				CheckForActiveBuff(Building.AllInstances[i], active);
			}
		}
	}

	//fortify walls, bolster locks

	internal void CheckForActiveBuff(Building building, bool isActive)
	{
		// Only live enemy buildings are scaled.
		if (building == null || building.enemyBuilding == false || building.Destroyed == true)
		{
			return;
		}

		// A multiplier of 1 means no buff, and both branches then leave the building unchanged.
		float mult = 1f;
		StaticBuff sb = new StaticBuff();

		if (GameManager.Instance != null)
		{
			if (building.buildingType == eBuildingType.WALL || building.buildingType == eBuildingType.WALL_CORNER)
			{
				mult = BuffManager.Instance.GetBuffValue(m_bmInAttackOutpost, BuffID.FORTIFY_WALLS);
				BuffManager.Instance.GetStaticBuffByID(BuffID.FORTIFY_WALLS, ref sb);
			}
			else if (building.buildingType == eBuildingType.DISTILLERY || building.buildingType == eBuildingType.RUM_STORAGE || building.buildingType == eBuildingType.GOLD_STORAGE || building.buildingType == eBuildingType.RAID_CAMP)
			{
				mult = BuffManager.Instance.GetBuffValue(m_bmInAttackOutpost, BuffID.BOLSTER_LOCKS);
				BuffManager.Instance.GetStaticBuffByID(BuffID.BOLSTER_LOCKS, ref sb);
			}
			else
			{
				return;	
			}

			if (isActive == false)
			{
				// Example: max 1000 and hp 600 with mult 1.5 become 1500 and 900 when applied;
				// removal divides them back to 1000 and 600.
				if (mult != 1f && m_fortifiedBuildings.Contains(building))
				{
					building.maxHitpoints = (int) (building.maxHitpoints / mult);
					building.Hitpoints = (int) (building.Hitpoints/mult);
					// Keeps hit points between 0 and the new maximum after the integer casts.
					building.Hitpoints = Mathf.Clamp(building.Hitpoints, 0, building.maxHitpoints);

					m_fortifiedBuildings.Remove(building);
				}
			}
			else
			{
				if (mult != 1f && m_fortifiedBuildings.Contains(building) == false)
				{
					m_fortifiedBuildings.Add(building);

					building.maxHitpoints = (int) (building.maxHitpoints * mult);
					building.Hitpoints = (int) (building.Hitpoints * mult);
					building.Hitpoints = Mathf.Clamp(building.Hitpoints, 0, building.maxHitpoints);
				}
			}
		}
	}
}
