using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the "show me how" guides: Play starts the guide of a kind (one at a time) and Update
/// drives it each frame until it finishes or aborts. It also tells which guide fits a mission.
/// </summary>
public class ShowMeHowManager : MonoBehaviour
{
	public enum ShowMeHow
	{
		UpgradeBuilding,
		SuggestBuilding,
		TrainUnits,
		RaidPvE,
		RaidPvP,
		ShowBuilding,
		UpgradeCarpenter,
		UpgradeLeader,
		UpgradeUnits,
		BrewConsumables
	}

	private static ShowMeHowManager s_instance;

	private ShowMeHowBase m_current;

	/// <summary>
	/// The object the ShowBuilding guide points the camera and the highlight at.
	/// </summary>
	private GameObject m_target;

	public static ShowMeHowManager Instance
	{
		get { return s_instance; }
	}

	public GameObject Target
	{
		get { return m_target; }
		set { m_target = value; }
	}

	/// <summary>
	/// A random building of the player's that can be upgraded to its next level right now, or null.
	/// </summary>
	public Building RandomUpgradeableBuilding
	{
		get
		{
			if (BuildingManager.Instance == null)
			{
				return null;
			}
			List<Building> candidates = new List<Building>();
			List<Building> all = Building.AllInstances;
			for (int i = 0; i < all.Count; i++)
			{
				Building building = all[i];
				if (building == null || building.Destroyed || building.enemyBuilding || building.friendBuilding || building.Upgrading)
				{
					continue;
				}
				if (BuildingManager.Instance.CanUpgradeToLevel(building.buildingType, building.Level + 1))
				{
					candidates.Add(building);
				}
			}
			if (candidates.Count == 0)
			{
				return null;
			}
			return candidates[Random.Range(0, candidates.Count)];
		}
	}

	private void Awake()
	{
		if (s_instance != null && s_instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;
		ToolKit.DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	private void Update()
	{
		if (m_current == null)
		{
			return;
		}
		if (m_current._shouldAbort)
		{
			m_current = null;
			return;
		}
		m_current.Run();
	}

	/// <summary>
	/// Stops the running guide and starts one of the given kind; the caller may still fill in the
	/// returned guide's details (building, level) before its first step runs.
	/// </summary>
	public ShowMeHowBase Play(ShowMeHow type)
	{
		if (m_current != null && !m_current._shouldAbort)
		{
			if (TutorialsManager.Instance)
			{
				TutorialsManager.Instance.ClearHighlights();
			}
			m_current._shouldAbort = true;
		}
		m_current = Create(type);
		m_current.PrepareRun();
		return m_current;
	}

	private static ShowMeHowBase Create(ShowMeHow type)
	{
		switch (type)
		{
		case ShowMeHow.UpgradeBuilding:
			return new ShowMeHowUpgradeBuilding();
		case ShowMeHow.TrainUnits:
			return new ShowMeHowTrainUnits();
		case ShowMeHow.RaidPvE:
			return new ShowMeHowRaidPvE();
		case ShowMeHow.RaidPvP:
			return new ShowMeHowRaidPvP();
		case ShowMeHow.ShowBuilding:
			return new ShowMeHowShowBuilding();
		case ShowMeHow.UpgradeCarpenter:
			return new ShowMeHowUpgradeCarpenter();
		case ShowMeHow.UpgradeLeader:
			return new ShowMeHowUpgradeLeader();
		case ShowMeHow.UpgradeUnits:
			return new ShowMeHowUpgradeUnits();
		case ShowMeHow.BrewConsumables:
			return new ShowMeHowBrewConsumables();
		default:
			return new ShowMeHowSuggestBuilding();
		}
	}

	/// <summary>
	/// The guide that shows how to do what the mission asks. For the missions about a resource the
	/// building that makes or keeps it becomes the Target of the ShowBuilding guide.
	/// </summary>
	public ShowMeHow GetShowMeHowTypeOfMission(BaseQuest quest)
	{
		if (quest == null)
		{
			return ShowMeHow.SuggestBuilding;
		}
		switch (quest.QuestType)
		{
		case MissionManager.QuestTypes.UPGRADE_BUILDING:
			if (quest.Building == eBuildingType.CARPENTER)
			{
				return ShowMeHow.UpgradeCarpenter;
			}
			if (quest.Building == eBuildingType.LEADERS_LOUNGE)
			{
				return ShowMeHow.UpgradeLeader;
			}
			return ShowMeHow.UpgradeBuilding;
		case MissionManager.QuestTypes.UPGRADE_CARD:
			return ShowMeHow.UpgradeUnits;
		case MissionManager.QuestTypes.HEAL_CARD:
			return ShowMeHow.TrainUnits;
		case MissionManager.QuestTypes.USE_CONSUMABLES:
			return ShowMeHow.BrewConsumables;
		case MissionManager.QuestTypes.RAID_PVE:
			return ShowMeHow.RaidPvE;
		case MissionManager.QuestTypes.RAID_PLAYERS:
		case MissionManager.QuestTypes.LOOT_GOLD:
		case MissionManager.QuestTypes.LOOT_RUM:
		case MissionManager.QuestTypes.DESTROY_BUILDING:
			return ShowMeHow.RaidPvP;
		case MissionManager.QuestTypes.REPAIR_LIGHTHOUSE:
			return ShowBuildingOf(eBuildingType.LIGHTHOUSE);
		case MissionManager.QuestTypes.COLLECT_GOLD:
		case MissionManager.QuestTypes.HAVE_GOLD:
			return ShowBuildingOf(eBuildingType.GOLD_STORAGE);
		case MissionManager.QuestTypes.COLLECT_RUM:
		case MissionManager.QuestTypes.HAVE_RUM:
			return ShowBuildingOf(eBuildingType.DISTILLERY);
		default:
			return ShowMeHow.SuggestBuilding;
		}
	}

	private ShowMeHow ShowBuildingOf(eBuildingType type)
	{
		Building building = Building.GetBuilding(type);
		if (building == null)
		{
			return ShowMeHow.SuggestBuilding;
		}
		m_target = building.gameObject;
		return ShowMeHow.ShowBuilding;
	}
}
