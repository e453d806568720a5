/*
 * Manages the stronghold's buildings through one component whose live object is read from the
 * static Instance. The storage capacity properties sum over dataList only when their invalidate
 * flags are set, and they raise GameManager's change events each time they recompute.
 * BuildBuilding checks move state, build rules, carpenters and cost, then spawns a prefab at the
 * screen center and hands it to MoveBuilding. The movedBuildings list drives move mode: the first
 * addition raises onMoveBuildingStart, and clearing the list raises onMoveBuildingEnd.
 * PreloadBuilding and CreateBuilding share one mapping from building type to prefab path under
 * "Slots/", so both must be kept in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class BuildingManager : MonoBehaviour
{
	#region Delegates/Events 
	/// <summary>
	/// Chooses which wall corner prefab path PreloadBuilding and CreateBuilding use:
	/// "Slots/WallCorner_1x1" when set, "Slots/WallCorner" otherwise.
	/// </summary>
	public static bool use1x1walls = false;
	public bool isSending = false;
	
	private int	portalLevel;
	
	/// <summary>
	/// Raised by MoveBuilding when the moved list goes from empty to one entry; the end event is
	/// raised only when MoveBuilding(null) clears the list.
	/// </summary>
	public static System.Action onMoveBuildingStart;
	public static System.Action onMoveBuildingEnd;
	
	public static System.Action<Building>  onBuildingDestroyed = null;
	public static System.Action<Building>  onBuildingUpgraded = null;
	public static System.Action<BuildingData>	onNewBuildingDataAdded = null;
	public static System.Action onBuildingsRequested = null;
	
	public static System.Action<Building> onBuildingFinished = null;
	public static System.Action<bool> onBuildingsLoaded = null;

	public static Building mainBarracks;
	#endregion
	#region Properties / Fields
	private static BuildingManager instance = null;
	/// <summary>
	/// Returns the static field as it stands. OnDestroy runs the static teardown only when the
	/// destroyed component is the object held there.
	/// </summary>
	public static BuildingManager Instance
	{
		get { return instance; }
	}

	public static float gridSize = 1f;
	
	private Buildings buildings = new Buildings();
	
	public bool isBuildingHeld = false;
	public bool playerStrongholdIsLoaded = false;
	
	public List<BuildingData> dataList = new List<BuildingData>();

	private bool dataLoaded = false; 

	public Vector3 originalPosition = Vector3.zero; 
	/// <summary>
	/// Holds four entries of 1.0 until ParseBarracksBoost replaces the whole array with one sized
	/// to the received list.
	/// </summary>
	public float[] barracksTrainingBoost = new float[]{1.0f, 1.0f, 1.0f, 1.0f};

	[HideInInspector]
	public int statueLevel; // The statue's level is used to get different colored stars

	private BuildingManager.BuildingsFlags buildingsFlags;

	public eBuildingType startedBuilding;

	private bool isGridOverlayVisible;
	private bool isOptimizerDirty;
	private bool isLoadingBuildings;
	private bool buildingsCreated;
	private bool buildingsRequested;

	private int cachedCarpenterCount = 1;
	private bool invalidateCarpenterCount = true;
	private int cachedMaxCarpenters = 1;
	private bool invalidateMaxCarpenters = true;
	/// <summary>
	/// Keys are compared through BuildingTypeComparer.Instance instead of the default comparer for
	/// the enum.
	/// </summary>
	private Dictionary<eBuildingType, int> buildingCountCache = new Dictionary<eBuildingType, int>(BuildingTypeComparer.Instance);
	private int cachedMansionLevel = -1;
	private bool invalidateMansionLevel = true;
	private int cachedArmySpace;
	private bool invalidateArmySpace = true;
	private int cachedTrainingCapacity;
	private int cachedDefenseCount;
	private bool invalidateDefenseCount = true;
	private int cachedBuildingCount;
	private int lastAvailableCarpenters;
	private bool playerBuildingsReceived;
	private bool friendBuildingsReceived;
	private bool enemyBuildingsReceived;
	private bool isOptimizerRunning;
	private bool evilCampBuildingsReceived;
	private int buildingCountCacheFrame = -1;
	private bool invalidateGoldAmount = true;
	private int cachedGoldAmount;
	private bool invalidateRumAmount = true;
	private int cachedRumAmount;
	private int busyCarpenterCount;
	private bool strongholdSceneLoaded;

	/// <summary>
	/// Set while the moved building stands where it cannot be placed.
	/// </summary>
	public bool buildingInvalidPlacement = false;
	/// <summary>
	/// Set once a moved building has been dragged away from where its move began.
	/// </summary>
	public bool buildingHasBeenMoved = false;
		
	/// <summary>
	/// Reads a JSON object and acts only when its "key" string equals "BARRACKS_TRAINING_BOOST";
	/// any other key, or a missing one (read as empty), returns without changes. Each element of
	/// the "value" list has its numeric field n cast to float, in list order. For example, a value
	/// list of [1.0, 1.25, 1.5] gives an array of length 3 with those numbers.
	/// </summary>
	private void ParseBarracksBoost(string json)
	{
		JSONObject jBarracksBoost = new JSONObject(json);
		
		string key = jBarracksBoost.GetString("key", string.Empty);
		if (key != "BARRACKS_TRAINING_BOOST")
			return;
		
		JSONObject jFields = jBarracksBoost.GetField("value");
		// A missing "value" field leaves the current boost array as it was.
		if (jFields)
		{
			// An empty list also keeps the old array, so the array is never replaced by a
			// zero-length one.
			if (jFields.Count > 0)
			{
				barracksTrainingBoost = new float[jFields.Count];
				for (int a = 0, aCount = jFields.Count; a < aCount; a++)
				{
					JSONObject jEntry = jFields.list[a];
					
					barracksTrainingBoost[a] = (float)(jEntry.n);
				} // for
			} // if
		} // if
	} // func
	
	#endregion

	#region Members 
	/// <summary>
	/// Level 1 counts as having no lighthouse: level 1 gives false and level 2 gives true.
	/// </summary>
	public bool HasLighthouse()
	{
		return (GameManager.Instance.GetLighthouseLevel() > 1) ? true : false;
	} // func
	
	private bool invalidateGoldStorageSpace = true;
	private int cachedGoldStorage = 0;
	/// <summary>
	/// Returns floor(sqrt(amount) * 1.5). For example, 100 gold gives sqrt 10, times 1.5 is 15, so
	/// 15 XP; 50 gold gives about 7.07 * 1.5 = 10.6, which floors to 10.
	/// </summary>
	public int GetXPGained(float fixedGoldAmount)
	{
		float amount = fixedGoldAmount;
		
		return Mathf.FloorToInt(Mathf.Sqrt(amount) * 1.5f);
	}
	
	/// <summary>
	/// Computes the value lazily: while the flag is set, it sums GetGoldStorageSpace(true) over
	/// every non-null entry in dataList, clears the flag and stamps GameManager.CacheUpdateFrame.
	/// The stored sum is returned until InvalidateStorages sets the flag again. Reading this
	/// property can therefore raise onGoldChanged, but only on the read that recomputes.
	/// </summary>
	public int GoldStorageSpace
	{
		get
		{
			if (invalidateGoldStorageSpace)
			{
				cachedGoldStorage = 0;
				foreach (BuildingData bd in dataList)
				{
					if (bd == null)
						continue;
						
					cachedGoldStorage += bd.GetGoldStorageSpace(true);
				} // foreach
				invalidateGoldStorageSpace = false;
				GameManager.CacheUpdateFrame = Time.frameCount;
				
				if(GameManager.onGoldChanged != null) GameManager.onGoldChanged();
			} // if

			return cachedGoldStorage;
		} // get
	}
	
	private bool invalidateRumStorageSpace = true;
	private int cachedRumStorage = 0;
	/// <summary>
	/// Works like GoldStorageSpace but sums each entry's RumStorageSpace, and on recompute raises
	/// onRumChanged.
	/// </summary>
	public int RumStorageSpace
	{
		get
		{
			if (invalidateRumStorageSpace)
			{
				cachedRumStorage = 0;
				foreach (BuildingData bd in dataList)
				{
					if (bd == null)
						continue;
					
					cachedRumStorage += bd.RumStorageSpace;
				} // foreach
				invalidateRumStorageSpace = false;
				GameManager.CacheUpdateFrame = Time.frameCount;
				
				if(GameManager.onRumChanged != null) GameManager.onRumChanged();
			} // if
			return cachedRumStorage;
		} // get
	}
	
	/// <summary>
	/// Marks both storage sums stale. Nothing is summed here; the next read of each property does
	/// the work and raises its change event.
	/// </summary>
	public void InvalidateStorages()
	{
		invalidateRumStorageSpace = true;
		invalidateGoldStorageSpace = true;
	} // func

	void OnDestroy()
	{
		if (instance == this)
			OnDestroyStatic();
	} // func

	/// <summary>
	/// Collects every building that is not placed and destroys it when the application quits. The
	/// candidates are first copied into a separate list, so the foreach over Building.AllInstances
	/// is finished before any DestroyBuilding call runs.
	/// </summary>
	void OnApplicationQuit()
	{
		List<Building> allInstances = new List<Building>();
		foreach (Building building in Building.AllInstances)
		{
			if (building.Placed == false)
			{
				allInstances.Add(building);
			} // if
		} // foreach

		for (int a = 0; a < allInstances.Count; ++a)
		{
			DestroyBuilding(allInstances[a], false);
		} // for
		allInstances.Clear();
	} // func

	private Building previouslyPlacedWall = null;
	public Building PreviouslyPlacedWall
	{
		get { return previouslyPlacedWall; }
		set { previouslyPlacedWall = value; }
	} // func

	/// <summary>
	/// Returns null without spawning anything when any building is already being moved, when
	/// CanBuild fails (its error label is shown if it is not empty), or when no carpenter is free.
	/// It also returns null without a main camera, when no object comes back, or when the type
	/// cannot be afforded. With forceLevel, the given position, rotation and scale are used instead
	/// of the raycast result, and the building is taken back out of move mode after payment.
	/// </summary>
	public Building BuildBuilding(eBuildingType buildingType, bool buying = false, bool forceLevel = false, Vector3 position = new Vector3(), Quaternion rotation = new Quaternion(), Vector3 scale = new Vector3())
	{
		if (IsBuildingBeingMoved())
			return null;

		Building newBuilding = null;

		string errorLabel = string.Empty;
		if (!CanBuild(buildingType, 0, ref errorLabel, true))
		{
			if (errorLabel.Length > 0)
				GUIManager.Instance.ShowImportantMessage(errorLabel);
			return null;
		} // if
		
		if(!Instance.IsCarpenterAvailable(buildingType))
		{
			GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
			GUIManager.Instance.ShowNotEnoughCarpentersDialog ();
			return null;
		}
		// The center uses integer division of the screen size: a 1920x1080 screen gives (960, 540,
		// 0).
		Vector3 cameraCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0);

		if (Camera.main != null)
		{
			
			// The current in-game panel is hidden only when buying is false.
			if (!buying == true)
			{
				GUIManager.Instance.HideCurrentInGamePanel();
			}
			Ray cameraRay = Camera.main.ScreenPointToRay(cameraCenter);
			RaycastHit hitInfo;

			
			Vector3 centerPos;

			// Uses the point where the center ray hits geometry. If the ray hits nothing, it falls
			// back to ScreenToWorldPoint of the center at depth 0.
			if (Physics.Raycast(cameraRay, out hitInfo, Mathf.Infinity))
			{
				centerPos = hitInfo.point;
			}
			else // not hitting geometry
			{
				centerPos = Camera.main.ScreenToWorldPoint(cameraCenter);
			}

			Quaternion rot = Quaternion.identity;
			Vector3 scale2 = Vector3.one;
			if (forceLevel)
			{
				centerPos = position;

				rot = rotation;
				scale2 = scale;
			}
			// The position, rotation and scale are passed by ref, so RequestBuilding can change
			// them before centerPos is used by MoveTo.
			GameObject newBuildingObject = RequestBuilding(buildingType, ref centerPos, ref rot, ref scale2);
			
			if (newBuildingObject)
			{
				newBuilding = newBuildingObject.GetComponent<Building>();
				if (newBuilding != null)
				{
					// New buildings start with full hit points for level 1 of their type.
					int maxHp = GetBuildingHitPointsMax(buildingType, 1);
					newBuilding.Hitpoints = newBuilding.maxHitpoints = maxHp;

					// Cost is checked only after the object has been spawned. If the type can't be
					// afforded, the spawned building is destroyed and the method falls through to
					// return null.
					if (CanAfford(buildingType, 1))
					{
						newBuilding.gameObject.transform.Rotate(new Vector3(0, newBuilding.rotationOffset, 0)); // ensure it is rotated properly using offset

						// Puts the building into move mode before it is positioned, so it records
						// an originalPosition and raises the start event if no other building is
						// moving.
						MoveBuilding(newBuilding);

						if (!forceLevel)
						{
							Debug.LogError("centerPos: " + centerPos);
							newBuilding.MoveTo(centerPos, false, true, true);
						}
						newBuilding.UpdateData(true, true);

						// Payment happens before the method returns, and the building is recorded
						// in paidNewBuildings.
						PayForBuilding(buildingType, 1);
						paidNewBuildings.Add(newBuilding);

						// A forced build stays at its given transform. Removing it empties the
						// moved list, which runs MoveBuilding(null) and ends move mode.
						if (forceLevel)
							RemoveFromMovedBuilding(newBuilding);

						return newBuilding;
					}
					else
					{
						// Destroys the unaffordable building through DestroyBuilding instead of
						// only destroying its GameObject.
						DestroyBuilding(newBuilding, false);
					}
				}
				else
				{
					// The spawned object has no Building component, so only the bare GameObject is
					// destroyed.
					Destroy(newBuildingObject);
				}
			}

		} // if

		return null;
	}

	private List<Building> movedBuildings = new List<Building>();
	public List<Building> MovedBuildings
	{
		get { return movedBuildings; }
	}

	
	private BuildingMoved movedBuildingHelperObject = null;
	/// <summary>
	/// Creates a child GameObject named "BuildingMoved" with a BuildingMoved component on first
	/// access. MoveBuilding creates it the same way, so whichever runs first makes the only one.
	/// </summary>
	public BuildingMoved movedBuildingHelper
	{
		get
		{
			if (movedBuildingHelperObject == null)
			{
				// add the helper object to the scene
				GameObject movedBuilding = new GameObject("BuildingMoved");
				movedBuilding.transform.parent = this.transform;
				movedBuildingHelperObject = movedBuilding.AddComponent<BuildingMoved>();
			}

			return movedBuildingHelperObject;
		}
	}

	public GameObject activeBuilding;
	public bool IsBuildingBeingMoved()
	{
		return (movedBuildings.Count > 0);
	}

	/// <summary>
	/// Checks membership with a linear scan using the == operator.
	/// </summary>
	public bool IsBuildingBeingMoved(Building building)
	{
		for (int a = 0, aCount = movedBuildings.Count; a < aCount; a++)
		{
			if (movedBuildings[a] == building)
				return true;
		} // foreach
		
		return false;
	}
	
	/// <summary>
	/// Passing null ends every move: each non-null moved building is unhighlighted, the list is
	/// cleared, and the end event is raised. It also clears the wall corner selection, hides the
	/// grid overlay and range indicators, and sets the global _VisualizerAlpha to 0. A non-null
	/// building is added to the set, and its current position is recorded as originalPosition.
	/// </summary>
	public void MoveBuilding(Building building)
	{
		if (building == null)
		{
			foreach (Building mBuilding in  movedBuildings)
			{
				if (mBuilding != null)
				{
					mBuilding.Highlight(Building.HighlightStatus.OFF);
				}
			}
			movedBuildings.Clear();
			
			if (onMoveBuildingEnd != null)
				onMoveBuildingEnd();
			BuildingWallCorner.ClearSelected();
			Instance.ToggleGridOverlay(false);
			Building.SetRangeIndicatorActive(false);

			Shader.SetGlobalFloat("_VisualizerAlpha", 0.0f);

			return;
		} // if
		
		// check if we are already moving the building
		if (movedBuildings.Contains(building))
			return;

		// Sets the global shader value to 1 while any move is active; the null branch sets it back
		// to 0.
		Shader.SetGlobalFloat("_VisualizerAlpha", 1.0f);

		movedBuildings.Add(building);

		building.originalPosition = building.position;
		building.MoveMode = eBuildingMoveMode.MOVE;
		ForestIndicator.RemoveAllIndicators();
		
		Instance.ToggleGridOverlay(true);

		// The start event fires only for the first building in a move session, not for later
		// additions.
		if (movedBuildings.Count == 1 && onMoveBuildingStart != null)
			onMoveBuildingStart();

		if (movedBuildingHelperObject == null)
		{
			// add the helper object to the scene
			GameObject movedBuilding = new GameObject("BuildingMoved");
			movedBuilding.transform.parent = this.transform;
			movedBuildingHelperObject = movedBuilding.AddComponent<BuildingMoved>();
		} // if

		// Range indicators turn on only inside the player's own stronghold and never for a gift
		// barrel.
		if ((GameManager.Instance != null) && GameManager.Instance.IsInPlayerStronghold()
			&& (building.buildingType != eBuildingType.GIFT_BARREL))
		{
			Building.SetRangeIndicatorActive(true);
		} // if
	} // func
	
	/// <summary>
	/// Unhighlights the building and drops it from the moved list. When it was the last one,
	/// MoveBuilding(null) runs the end-of-move teardown and raises onMoveBuildingEnd.
	/// </summary>
	public void RemoveFromMovedBuilding(Building building)
	{
		movedBuildings.Remove(building);
		building.Highlight(Building.HighlightStatus.OFF);
		
		if (movedBuildings.Count == 0)
		{
			MoveBuilding(null);
		} // if
	} // func

	private List<GameObject> with3DModels = new List<GameObject>();
	public int iMaxBuildingsInOptimizer = 1000;
	
	/// <summary>
	/// Starts an asynchronous preload of the prefab for the given type and returns the operation;
	/// unmapped types return null. Some types load a prefab whose name differs from the enum, for
	/// example RAID_CAMP uses "Slots/Coin_Press" and PIRATE_TRAP uses "Slots/FreezeTrap". Any
	/// change to a path here must also be made in CreateBuilding.
	/// </summary>
	public UnityEngine.AsyncOperation PreloadBuilding(eBuildingType buildingType)
	{
		UnityEngine.AsyncOperation propUnit = null;
		switch (buildingType)
		{
		case eBuildingType.ANTI_AIR_TOWER:
			propUnit = ResourceManager.Preload("Slots/AerialTower");
			break;
		case eBuildingType.ARCHER_TOWER:
			propUnit = ResourceManager.Preload("Slots/PistolTower");
			break;
		case eBuildingType.BASIC_BARRACKS:
			propUnit = ResourceManager.Preload("Slots/Barracks");
			break;
		case eBuildingType.CANNON_TOWER:
			propUnit = ResourceManager.Preload("Slots/CannonTower");
			break;
		case eBuildingType.CARPENTER:
			propUnit = ResourceManager.Preload("Slots/Carpenter");
			break;
		case eBuildingType.DISTILLERY:
			propUnit = ResourceManager.Preload("Slots/Distillery");
			break;
		case eBuildingType.GOLD_STORAGE:
			propUnit = ResourceManager.Preload("Slots/GoldStorage");
			break;
		case eBuildingType.MANSION:
			propUnit = ResourceManager.Preload("Slots/Mansion");
			break;
		case eBuildingType.RUM_STORAGE:
			propUnit = ResourceManager.Preload("Slots/RumStorage");
			break;
		case eBuildingType.SHOOTING_RANGE:
			propUnit = ResourceManager.Preload("Slots/ShootingRange");
			break;
		case eBuildingType.TAVERN:
			propUnit = ResourceManager.Preload("Slots/Tavern");
			break;
		case eBuildingType.WALL:
			propUnit = ResourceManager.Preload("Slots/Wall");
			break;
		case eBuildingType.WALL_CORNER:
			propUnit = ResourceManager.Preload(use1x1walls ? "Slots/WallCorner_1x1" : "Slots/WallCorner");
			break;
		case eBuildingType.BARRICADE_HORIZONTAL:
			propUnit = ResourceManager.Preload("Slots/BarricadeHorizontal");
			break;
		case eBuildingType.BARRICADE_VERTICAL:
			propUnit = ResourceManager.Preload("Slots/BarricadeVertical");
			break;
		case eBuildingType.WELL:
			propUnit = ResourceManager.Preload("Slots/Well");
			// Preloading WELL, TORCH, FLAG and STATUE also records the type in startedBuilding; no
			// other type changes that field.
			startedBuilding = eBuildingType.WELL;
			break;
		case eBuildingType.WORKSHOP:
			propUnit = ResourceManager.Preload("Slots/Workshop");
			break;
		case eBuildingType.BLACKSMITH:
			propUnit = ResourceManager.Preload("Slots/Blacksmith");
			break;
		case eBuildingType.TORCH:
			propUnit = ResourceManager.Preload("Slots/Torch");
			startedBuilding = eBuildingType.TORCH;
			break;
		case eBuildingType.FLAG:
			propUnit = ResourceManager.Preload("Slots/Flag");
			startedBuilding = eBuildingType.FLAG;
			break;
		case eBuildingType.STATUE:
			propUnit = ResourceManager.Preload("Slots/Statue");
			startedBuilding = eBuildingType.STATUE;
			break;
		case eBuildingType.MAD_ALCHEMIST:
			propUnit = ResourceManager.Preload("Slots/MadAlchemist");
			break;
		case eBuildingType.VOODOO_TOWER:
			propUnit = ResourceManager.Preload("Slots/VoodooTower");
			break;
		case eBuildingType.LEADERS_LOUNGE:
			propUnit = ResourceManager.Preload("Slots/LeadersLounge");
			break;
		case eBuildingType.RAID_CAMP:
			propUnit = ResourceManager.Preload("Slots/Coin_Press");
			break;
		case eBuildingType.LIGHTHOUSE:
			propUnit = ResourceManager.Preload("Slots/Lighthouse");
			break;
		case eBuildingType.GIFT_SIGN:
			propUnit = ResourceManager.Preload("Slots/GiftSign");
			break;
		case eBuildingType.GIFT_BARREL:
			propUnit = ResourceManager.Preload("Slots/GiftBarrel");
			break;
		case eBuildingType.SPECIAL_GIFT:
			propUnit = ResourceManager.Preload("Slots/SpecialGift");
			break;
		case eBuildingType.SPECIAL_SHOP:
			propUnit = ResourceManager.Preload("Slots/SpecialShop");
			break;
		case eBuildingType.OUTPOST:
			propUnit = ResourceManager.Preload("Slots/Outpost");
			break;
		case eBuildingType.MINE:
			propUnit = ResourceManager.Preload("Slots/Mine");
			break;
		case eBuildingType.PIRATE_TRAP:
			propUnit = ResourceManager.Preload("Slots/FreezeTrap");
			break;
		case eBuildingType.DEFENSIVE_UNIT_SCALLYWAG:
			propUnit = ResourceManager.Preload("Slots/DefensiveUnitScallywag");
			break;
		case eBuildingType.DEFENSIVE_UNIT_SCOUNDREL:
			propUnit = ResourceManager.Preload("Slots/DefensiveUnitScoundrel");
			break;
		case eBuildingType.DEFENSIVE_UNIT_CLUBBER:
			propUnit = ResourceManager.Preload("Slots/DefensiveUnitClubber");
			break;
		case eBuildingType.DEFENSIVE_UNIT_SEADOG:
			propUnit = ResourceManager.Preload("Slots/DefensiveUnitSeadog");
			break;
		case eBuildingType.BUFF_TOTEM:
			propUnit = ResourceManager.Preload("Slots/BuffTotem");
			break;
		case eBuildingType.BOMB_O_CLOCK:
			propUnit = ResourceManager.Preload("Slots/BombOClock");
			break;
		case eBuildingType.BIG_ANCHOR:
			propUnit = ResourceManager.Preload("Slots/BigAnchor");
			break;
		case eBuildingType.GALLOWS:
			propUnit = ResourceManager.Preload("Slots/Gallows");
			break;
		case eBuildingType.MINIATURE_SHIP:
			propUnit = ResourceManager.Preload("Slots/MiniatureShip");
			break;
		case eBuildingType.FIGUREHEAD:
			propUnit = ResourceManager.Preload("Slots/Figurehead");
			break;
		case eBuildingType.TREE_CAGES:
			propUnit = ResourceManager.Preload("Slots/TreeCages");
			break;
		case eBuildingType.OPEN_TREASURE_CHEST:
			propUnit = ResourceManager.Preload("Slots/OpenTreasureChest");
			break;
		case eBuildingType.PREMIUM_SPHINX:
			propUnit = ResourceManager.Preload("Slots/PremiumSphinx");
			break;
		case eBuildingType.PREMIUM_STATUE_OF_LIBERTY:
			propUnit = ResourceManager.Preload("Slots/PremiumStatueOfLiberty");
			break;
		case eBuildingType.PREMIUM_MOAI:
			propUnit = ResourceManager.Preload("Slots/PremiumMoai");
			break;
		case eBuildingType.PREMIUM_THINKER_OF_RODIN:
			propUnit = ResourceManager.Preload("Slots/PremiumThinkerOfRodin");
			break;
		case eBuildingType.PREMIUM_BUDDHA:
			propUnit = ResourceManager.Preload("Slots/PremiumBuddha");
			break;
		case eBuildingType.PREMIUM_FLAG:
			propUnit = ResourceManager.Preload("Slots/PremiumPirateFlag");
			break;
		case eBuildingType.PREMIUM_KRAKEN:
			propUnit = ResourceManager.Preload("Slots/PremiumKraken");
			break;
		case eBuildingType.PREMIUM_PARROT:
			propUnit = ResourceManager.Preload("Slots/PremiumParrot");
			break;
		case eBuildingType.PREMIUM_PLANT:
			propUnit = ResourceManager.Preload("Slots/PremiumPlant");
			break;
		case eBuildingType.PREMIUM_UMBRELLA:
			propUnit = ResourceManager.Preload("Slots/PremiumUmbrella");
			break;
		case eBuildingType.BRAWL_MERMAID:
			propUnit = ResourceManager.Preload("Slots/BrawlMermaid");
			break;
		case eBuildingType.VALENTINE_POND:
			propUnit = ResourceManager.Preload("Slots/ValentinePond");
			break;
		case eBuildingType.LEPRECHAUN_STATUE:
			propUnit = ResourceManager.Preload("Slots/LeprechaunStatue");
			break;
		case eBuildingType.EASTER_DECORATIVE:
			propUnit = ResourceManager.Preload("Slots/EasterDecorative");
			break;
		case eBuildingType.MINIATURE_SHIP2:
			propUnit = ResourceManager.Preload("Slots/MiniatureShip02");
			break;
		case eBuildingType.MINIATURE_SHIP3:
			propUnit = ResourceManager.Preload("Slots/MiniatureShip03");
			break;
		case eBuildingType.TARPIT:
			propUnit = ResourceManager.Preload("Slots/Tarpit");
			break;
		case eBuildingType.BUFF_SHOP:
			propUnit = ResourceManager.Preload("Slots/BuffShop");
			break;

		// Types without a case fall through with propUnit still null.
		default:
			break;
		} // switch

		return propUnit;
	} // func

	/// <summary>
	/// Loads the prefab for the given type, using the same paths as PreloadBuilding, and
	/// instantiates it. The clone is renamed by replacing "(Clone)" with "_" and appending an owner
	/// label. For example, "Wall(Clone)" becomes "Wall_" followed by the player id in the player's
	/// own stronghold, or followed by the current level's PlayerName anywhere else. Unmapped types
	/// log an error and return null.
	/// </summary>
	public GameObject CreateBuilding(eBuildingType buildingType)
	{
		UnityEngine.Object prop = null;

		switch (buildingType)
		{
			case eBuildingType.ANTI_AIR_TOWER:
				prop = ResourceManager.Load("Slots/AerialTower");
				break;
			case eBuildingType.ARCHER_TOWER:
				prop = ResourceManager.Load("Slots/PistolTower");
				break;
			case eBuildingType.BASIC_BARRACKS:
				prop = ResourceManager.Load("Slots/Barracks");
				break;
			case eBuildingType.CANNON_TOWER:
				prop = ResourceManager.Load("Slots/CannonTower");
				break;
			case eBuildingType.CARPENTER:
				prop = ResourceManager.Load("Slots/Carpenter");
				break;
			case eBuildingType.DISTILLERY:
				prop = ResourceManager.Load("Slots/Distillery");
				break;
			case eBuildingType.GOLD_STORAGE:
				prop = ResourceManager.Load("Slots/GoldStorage");
				break;
			case eBuildingType.MANSION:
				prop = ResourceManager.Load("Slots/Mansion");
				break;
			case eBuildingType.RUM_STORAGE:
				prop = ResourceManager.Load("Slots/RumStorage");
				break;
			case eBuildingType.SHOOTING_RANGE:
				prop = ResourceManager.Load("Slots/ShootingRange");
				break;
			case eBuildingType.TAVERN:
				prop = ResourceManager.Load("Slots/Tavern");
				break;
			case eBuildingType.WALL:
				prop = ResourceManager.Load("Slots/Wall");
				break;
			case eBuildingType.WALL_CORNER:
				prop = ResourceManager.Load(use1x1walls ? "Slots/WallCorner_1x1" : "Slots/WallCorner");
				break;
			case eBuildingType.BARRICADE_HORIZONTAL:
				prop = ResourceManager.Load("Slots/BarricadeHorizontal");
				break;
			case eBuildingType.BARRICADE_VERTICAL:
				prop = ResourceManager.Load("Slots/BarricadeVertical");
				break;
			case eBuildingType.WELL:
				prop = ResourceManager.Load("Slots/Well");
				// Like PreloadBuilding, this records startedBuilding only for WELL, TORCH, FLAG
				// and STATUE.
				startedBuilding = eBuildingType.WELL;
				break;
			case eBuildingType.WORKSHOP:
				prop = ResourceManager.Load("Slots/Workshop");
				break;
			case eBuildingType.BLACKSMITH:
				prop = ResourceManager.Load("Slots/Blacksmith");
				break;
			case eBuildingType.TORCH:
				prop = ResourceManager.Load("Slots/Torch");
				startedBuilding = eBuildingType.TORCH;
				break;
			case eBuildingType.FLAG:
				prop = ResourceManager.Load("Slots/Flag");
				startedBuilding = eBuildingType.FLAG;
				break;
			case eBuildingType.STATUE:
				prop = ResourceManager.Load("Slots/Statue");
				startedBuilding = eBuildingType.STATUE;
				break;
			case eBuildingType.MAD_ALCHEMIST:
				prop = ResourceManager.Load("Slots/MadAlchemist");
				break;
			case eBuildingType.VOODOO_TOWER:
				prop = ResourceManager.Load("Slots/VoodooTower");
				break;
			case eBuildingType.LEADERS_LOUNGE:
				prop = ResourceManager.Load("Slots/LeadersLounge");
				break;
			case eBuildingType.RAID_CAMP:
				prop = ResourceManager.Load("Slots/Coin_Press");
				break;
			case eBuildingType.LIGHTHOUSE:
				prop = ResourceManager.Load("Slots/Lighthouse");
				break;
			case eBuildingType.GIFT_SIGN:
				prop = ResourceManager.Load("Slots/GiftSign");
				break;
			case eBuildingType.GIFT_BARREL:
				prop = ResourceManager.Load("Slots/GiftBarrel");
				break;
			case eBuildingType.SPECIAL_GIFT:
				prop = ResourceManager.Load("Slots/SpecialGift");
				break;
			case eBuildingType.SPECIAL_SHOP:
				prop = ResourceManager.Load("Slots/SpecialShop");
				break;
			case eBuildingType.OUTPOST:
				prop = ResourceManager.Load("Slots/Outpost");
				break;
			case eBuildingType.MINE:
				prop = ResourceManager.Load("Slots/Mine");
				break;
			case eBuildingType.PIRATE_TRAP:
				prop = ResourceManager.Load("Slots/FreezeTrap");
				break;
			case eBuildingType.DEFENSIVE_UNIT_SCALLYWAG:
				prop = ResourceManager.Load("Slots/DefensiveUnitScallywag");
				break;
			case eBuildingType.DEFENSIVE_UNIT_SCOUNDREL:
				prop = ResourceManager.Load("Slots/DefensiveUnitScoundrel");
				break;
			case eBuildingType.DEFENSIVE_UNIT_CLUBBER:
				prop = ResourceManager.Load("Slots/DefensiveUnitClubber");
				break;
			case eBuildingType.DEFENSIVE_UNIT_SEADOG:
				prop = ResourceManager.Load("Slots/DefensiveUnitSeadog");
				break;
			case eBuildingType.BUFF_TOTEM:
				prop = ResourceManager.Load("Slots/BuffTotem");
				break;
			case eBuildingType.BOMB_O_CLOCK:
				prop = ResourceManager.Load("Slots/BombOClock");
				break;
			case eBuildingType.BIG_ANCHOR:
				prop = ResourceManager.Load("Slots/BigAnchor");
				break;
			case eBuildingType.GALLOWS:
				prop = ResourceManager.Load("Slots/Gallows");
				break;
			case eBuildingType.MINIATURE_SHIP:
				prop = ResourceManager.Load("Slots/MiniatureShip");
				break;
			case eBuildingType.FIGUREHEAD:
				prop = ResourceManager.Load("Slots/Figurehead");
				break;
			case eBuildingType.TREE_CAGES:
				prop = ResourceManager.Load("Slots/TreeCages");
				break;
			case eBuildingType.OPEN_TREASURE_CHEST:
				prop = ResourceManager.Load("Slots/OpenTreasureChest");
				break;
			case eBuildingType.PREMIUM_SPHINX:
				prop = ResourceManager.Load("Slots/PremiumSphinx");
				break;
			case eBuildingType.PREMIUM_STATUE_OF_LIBERTY:
				prop = ResourceManager.Load("Slots/PremiumStatueOfLiberty");
				break;
			case eBuildingType.PREMIUM_MOAI:
				prop = ResourceManager.Load("Slots/PremiumMoai");
				break;
			case eBuildingType.PREMIUM_THINKER_OF_RODIN:
				prop = ResourceManager.Load("Slots/PremiumThinkerOfRodin");
				break;
			case eBuildingType.PREMIUM_BUDDHA:
				prop = ResourceManager.Load("Slots/PremiumBuddha");
				break;
			case eBuildingType.PREMIUM_FLAG:
				prop = ResourceManager.Load("Slots/PremiumPirateFlag");
				break;
			case eBuildingType.PREMIUM_KRAKEN:
				prop = ResourceManager.Load("Slots/PremiumKraken");
				break;
			case eBuildingType.PREMIUM_PARROT:
				prop = ResourceManager.Load("Slots/PremiumParrot");
				break;
			case eBuildingType.PREMIUM_PLANT:
				prop = ResourceManager.Load("Slots/PremiumPlant");
				break;
			case eBuildingType.PREMIUM_UMBRELLA:
				prop = ResourceManager.Load("Slots/PremiumUmbrella");
				break;
			case eBuildingType.BRAWL_MERMAID:
				prop = ResourceManager.Load("Slots/BrawlMermaid");
				break;
			case eBuildingType.VALENTINE_POND:
				prop = ResourceManager.Load("Slots/ValentinePond");
				break;
			case eBuildingType.LEPRECHAUN_STATUE:
				prop = ResourceManager.Load("Slots/LeprechaunStatue");
				break;
			case eBuildingType.EASTER_DECORATIVE:
				prop = ResourceManager.Load("Slots/EasterDecorative");
				break;
			case eBuildingType.MINIATURE_SHIP2:
				prop = ResourceManager.Load("Slots/MiniatureShip02");
				break;
			case eBuildingType.MINIATURE_SHIP3:
				prop = ResourceManager.Load("Slots/MiniatureShip03");
				break;
			case eBuildingType.TARPIT:
				prop = ResourceManager.Load("Slots/Tarpit");
				break;
			case eBuildingType.BUFF_SHOP:
				prop = ResourceManager.Load("Slots/BuffShop");
                break;
		} // switch

		// Returns null when no resource was loaded, or when the loaded object is not a GameObject,
		// because the "as" cast then yields null.
		GameObject newBuilding = (prop) ? UnityEngine.Object.Instantiate(prop) as GameObject : null;
		if (newBuilding == null)
		{
			Debug.LogError("Can't find resource for type " + buildingType);
		} // if
		else
		{
			newBuilding.name = newBuilding.name.Replace("(Clone)", "_");
			// The owner label depends on the level type: the local player's id in their own
			// stronghold, or the name stored on the current level anywhere else.
			if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
			{
				newBuilding.name += GameManager.Instance.GetPlayerId();
			} // if
			else
			{
				newBuilding.name += GameManager.Instance.CurrentLevel.PlayerName;
			} // if
		} // else

		return newBuilding;
	} // func
	#endregion
} // class
