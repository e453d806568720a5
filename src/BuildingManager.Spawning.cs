/*
 * Loads building stats, spawns buildings from saved data for the player's own stronghold and for
 * friend and enemy strongholds, saves building changes to the server and removes buildings again.
 * Awake makes the manager a single persisting instance. Start wires the game and network events,
 * and these events start both the stats load and the request for the player's building list. The
 * shared list dataList holds the player's building data. The dataLoaded flag gates reading that
 * list until stats are in, and the dirty and saveAgain flags on each BuildingData keep a single
 * save of a building in flight at a time. The player's finished list is either spawned in the
 * loaded stronghold scene or parked in TempStorage for it, while friend and enemy lists are
 * spawned directly and then tagged as friend or enemy buildings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public partial class BuildingManager : MonoBehaviour
{
    /// <summary>
    /// When an instance already exists, the new one destroys its own GameObject and returns before
    /// any preload, so only the first instance persists and preloads. The first instance is kept
    /// across scene loads and registered as instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        ToolKit.DontDestroyOnLoad(gameObject);
        instance = this;

        isOptimizerRunning = false;
        // Each asset path is preloaded with no completion callback.
        ResourceManager.Preload("Particles/Explosions/Explosion03_Prefab", null);
        ResourceManager.Preload("Particles/BuildingUpgradeFinishedParticle", null);
        ResourceManager.Preload("Particles/Construction", null);
        ResourceManager.Preload("Particles/ConstructionLarge", null);
        ResourceManager.Preload("Materials/Tower_Range", null);
        ResourceManager.Preload("Misc/Plane_Rigged", null);
        ResourceManager.Preload("Misc/Move_Arrow", null);
    }

    /// <summary>
    /// Runs from RegisterEvents when the network is already initialized and again on every
    /// onAuthenticated event, so InitBuildingManager can run more than once, each time requesting
    /// the stats anew.
    /// </summary>
    private void DoOnBuildingStatsLoaded()
    {
        InitBuildingManager();
    }

    /// <summary>
    /// Returns true only when a bundle under the key "buildings" is in
    /// AssetBundleRequest.allLoadedBundles; the bundle itself is not read.
    /// </summary>
    private bool AreBuildingStatsLoaded()
    {
        AssetBundle buildingsBundle;
        if (AssetBundleRequest.allLoadedBundles.TryGetValue("buildings", out buildingsBundle))
            return true;
        return false;
    }

    void Start()
    {
        // Registration comes first because it can already start the stats load and the player
        // building request when the network and player are ready.
        RegisterEvents();
        // The coroutine only polls dataLoaded once per frame and ends in the frame it turns true.
        StartCoroutine(WaitForPlayerData());
    }

    private void InitBuildingManager()
    {
        // Loading is skipped entirely when buildings is null, so dataLoaded then stays false and
        // WaitForPlayerData never ends.
        if (buildings != null)
        {
            // Cleared before the request so InitPlayerBuildings waits for this new load rather
            // than using stats from an earlier one.
            dataLoaded = false;
            if (DatasetLoader.IsLoaded)
            {
                FetchBuildingStats();
            }
            else
            {
                // The handler is attached before the dataset request begins so a fallback raised
                // by that request reaches it; FetchBuildingStats detaches it again.
                DatasetLoader.OnFallback += FetchBuildingStats;
                NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
            }
        }
    }

    private void FetchBuildingStats()
    {
        // Detaching first means a later OnFallback does not start a second stats request; the
        // result arrives in OnBuildingStatsReady.
        DatasetLoader.OnFallback -= FetchBuildingStats;
        DatasetLoader.RequestDataset("buildings", this.OnBuildingStatsReady);
    }

    public void OnBuildingStatsReady(string buildingsString)
    {
        // dataLoaded is set only after Load returns, so code waiting on it sees parsed stats; if
        // Load throws, the flag stays false.
        buildings.Load(buildingsString);
        dataLoaded = true;
    }

    private void RegisterEvents()
    {
        GameManager.OnLevelLoaded += LevelLoaded;
        GameManager.OnLevelLoadRequested += LevelLoadStarted;

        // Catch-up pattern: if initialization already happened before this subscription, the
        // handler runs now, and the subscription below covers later authentications.
        if (NetworkManager.m_Initialized)
        {
            DoOnBuildingStatsLoaded();
        }
        NetworkManager.onAuthenticated += DoOnBuildingStatsLoaded;
        GameManager.onPlayerLoaded += OnPlayerLoaded;
        // Same catch-up for the player: a player already loaded gets its buildings requested
        // immediately.
        if (GameManager.PlayerLoaded)
            OnPlayerLoaded();
        // Destruction and upgrade events of this class are forwarded to PirateEventCreator
        // handlers, and both are removed in UnRegisterEvents.
        BuildingManager.onBuildingsLoaded += OnBuildingsLoaded;
        BuildingManager.onBuildingDestroyed += PirateEventCreator.BuildingDestroyed;
        BuildingManager.onBuildingUpgraded += PirateEventCreator.DefensePlaced;
    }

    private void UnRegisterEvents()
    {
        // Mirrors RegisterEvents and also detaches FetchBuildingStats from OnFallback, covering
        // the case where the dataset fallback never fired.
        BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;
        NetworkManager.onAuthenticated -= DoOnBuildingStatsLoaded;
        GameManager.onPlayerLoaded -= OnPlayerLoaded;
        GameManager.OnLevelLoaded -= LevelLoaded;
        GameManager.OnLevelLoadRequested -= LevelLoadStarted;
        DatasetLoader.OnFallback -= FetchBuildingStats;
        BuildingManager.onBuildingDestroyed -= PirateEventCreator.BuildingDestroyed;
        BuildingManager.onBuildingUpgraded -= PirateEventCreator.DefensePlaced;
    }

    private IEnumerator WaitForPlayerData()
    {
        while (!dataLoaded)
            yield return null;
    }

    public void DestroyBuilding(Building building)
    {
        // The construction count is marked for recomputation before the null check, so even a call
        // with null marks it.
        InvalidateConstructionCount();
        if (building == null)
            return;
        
        // A building without data is only taken out of the scene: merged buildings are parked at
        // -10000 on every axis instead of being destroyed, and no server request or wall update
        // follows.
        if (building.Data == null)
        {
            if (!building.merged)
                Destroy(building.gameObject);
            else
                building.cachedTransform.position = Vector3.one * -10000f;
            return;
        }

        // The grid cells are freed only for a placed, grid-bound building that is not among the
        // moved buildings.
        if (BlockerManager.Instance != null && !IsBuildingBeingMoved(building) && building.Placed && building.Data.forceToGrid)
            BlockerManager.Instance.MarkBuildingAreaAsFree(building);

        building.gameObject.SetActive(false);

        if (building.Data != null)
        {
            // Removing the entry keeps ContainsData, FindData and AreDataSpawned from finding this
            // building afterwards.
            dataList.Remove(building.Data);

            // Gift barrels and special gifts are removed through their own endpoints with only the
            // id; every other type goes through RemoveBuildingRequest with the player's id.
            if (building.Data.Type == eBuildingType.GIFT_BARREL)
            {
                Hashtable pars = new Hashtable();
                pars.Add("id", building.Data.Id);

                NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/removegiftbarrel", pars, null, false, 0));
            }
            else if (building.Data.Type == eBuildingType.SPECIAL_GIFT)
            {
                Hashtable pars = new Hashtable();
                pars.Add("id", building.Data.Id);

                NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/removespecialgift", pars, null, false, 0));
            }
            else
            {
                Hashtable pars = new Hashtable();
                pars.Add("id", building.Data.Id);
                NetworkManager.Instance.BeginNetworkRequest(new RemoveBuildingRequest(GameManager.Instance.GetPlayerId(), pars, null, false));
            }
        }

        if (building.merged)
            building.cachedTransform.position = Vector3.one * -10000f;
        else
            Destroy(building.gameObject);

        // Wall corners recompute their links after every removal of a building with data.
        BuildingWallCorner.UpdateAllConnections();
    }

    private void LateUpdate()
    {
        // While a building is held the camera is frozen each frame; the hold ends on the first
        // frame with no touches.
        if (isBuildingHeld && RtsCamera.instance)
            RtsCamera.instance.FreezeForThisFrame = true;
        if (Input.touchCount == 0)
            isBuildingHeld = false;
        // Wall connections marked dirty anywhere are recomputed at most once per frame here.
        if (BuildingWallCorner.connectionsDirty)
            BuildingWallCorner.UpdateAllConnections();
    }

    public GameObject RequestBuilding(eBuildingType buildingType, ref Vector3 position, ref Quaternion rotation, ref Vector3 scale)
    {
        // While a move is in progress nothing is created: the first live moved building of the
        // requested type is returned, or null when none matches.
        if (IsBuildingBeingMoved())
        {
            // do not create a new building, just point to the movable one
            for (int i = 0; i < movedBuildings.Count; i++)
            {
                var building = movedBuildings[i];
                // Unity's bool conversion also skips moved buildings whose objects were destroyed.
                if (!building)
                    continue;
                if (building.buildingType == buildingType)
                    return building.cachedGameObject;
            }
            return null;
        }
        // A new building needs a Building component; an object without one is destroyed and null
        // is returned.
        GameObject buildingGo = CreateBuilding(buildingType);
        if (!buildingGo)
            return null;

        Building building2 = buildingGo.GetComponent<Building>();
        if (!building2)
        {
            Destroy(buildingGo);
            return null;
        }

        building2.cachedTransform.position = position;
        building2.cachedTransform.rotation = rotation;
        building2.cachedTransform.localScale = scale;
        building2.position = position;

        // The new data has a fresh GUID id, level 1 and full hit points; it is attached to the
        // building but not added to dataList here, which callers such as CreateDefaultBuilding do.
        BuildingData buildingData = new BuildingData();
        buildingData.Id = Guid.NewGuid().ToString();
        buildingData.Type = buildingType;
        buildingData.Level = 1;
        buildingData.Position = position;
        buildingData.Rotation = rotation;
        buildingData.RotationOffset = building2.rotationOffset;
        buildingData.HitPoints = building2.maxHitpoints;

        building2.Data = buildingData;

        return building2.cachedGameObject;
    }

    public GameObject RequestBuilding(BuildingData data)
    {
        // Spawns a building from saved data: the building is handed to MoveBuilding before setup
        // and to RemoveFromMovedBuilding after PlaceBuilding at the end, and null is returned when
        // the prefab cannot be created or has no Building component.
        GameObject buildingGo = CreateBuilding(data.Type);
        if (!buildingGo)
            return null;
        Building building = buildingGo.GetComponent<Building>();
        if (!building)
        {
            Destroy(buildingGo);
            return null;
        }

        MoveBuilding(building);

        building.InitLevel = data.Level;
        building.Data = data;
        building.buildingStarted = true;

        #region Place Building

        // place building on the ground
        Vector3 pos = data.Position;
        // Snapping uses only the collider's x size for both axes: width 2 is even, so (3.7, y,
        // 5.2) becomes (3, y, 5); width 3 is odd, so it becomes (3.5, y, 5.5).
        if (building.cachedCollider)
        {
            Vector3 colSize = building.cachedCollider.bounds.size;
            bool blockPivot = Mathf.RoundToInt(colSize.x) % 2 == 0;
            if (blockPivot)
            {
                pos.x = Mathf.FloorToInt(pos.x);
                pos.z = Mathf.FloorToInt(pos.z);
            }
            else
            {
                pos.x = Mathf.FloorToInt(pos.x) + .5f;
                pos.z = Mathf.FloorToInt(pos.z) + .5f;
            }
        }
        ToolKit.DropToGround(ref pos, 100f, 0.025f);
        building.cachedTransform.position = pos;
        // These three types never use the grid, whatever the save says, and the change is written
        // into data itself.
        if (data.Type == eBuildingType.BRAWL_MERMAID || data.Type == eBuildingType.SPECIAL_SHOP || data.Type == eBuildingType.GIFT_BARREL)
            data.forceToGrid = false;
        // During a replay the free-position search and occupancy marking are skipped and the
        // snapped position is kept.
        if (data.forceToGrid && !ReplayManager.Instance.IsReplaying())
        {
            Collider col = building.cachedCollider;
            if (col)
            {
                // The offset is the collider's center relative to the pivot, less the center
                // anchor's local position when there is one, and it is passed with the footprint
                // width and depth (twice the extents) to find free cells near pos.
                Vector3 colOffset = col.bounds.center - building.cachedTransform.position;
                if (building.centerAnchor)
                    colOffset -= building.centerAnchor.localPosition;
                Vector3 freePosition = Vector3.zero;
                bool foundFreePosition = BlockerManager.Instance.GetFreePositionFor(ref freePosition, col.bounds.extents.x*2, col.bounds.extents.z*2, colOffset, pos, building);
                if (foundFreePosition)
                {
                    ToolKit.DropToGround(ref freePosition, 100f, 0.025f);
                    building.MoveTo(freePosition, false, true, false);
                }
                else
                {
                    // Without a free position the building stays at its snapped position, and its
                    // area is still marked as occupied below.
                    Debug.LogWarning("No free position for building " + data.Type, building);
                }
                BlockerManager.Instance.MarkBuildingAreaAsOccupied(building);
            }
        }

        #endregion

        building.cachedTransform.rotation = data.Rotation;
        building.rotationOffset = data.RotationOffset;
        // Saved hit points come first; when level stats exist, the maximum comes from them and the
        // current value is capped: saved 900 with a level maximum of 750 gives 750, saved 500
        // keeps 500.
        int hitPoints = data.HitPoints;
        building.Hitpoints = hitPoints;
        building.maxHitpoints = hitPoints;
        BuildingLevel blevel = GetBuildingLevelDataFor(data.Type, data.Level);
        if (blevel != null)
        {
            building.maxHitpoints = blevel.hitpoints;
            building.Hitpoints = System.Math.Min(building.maxHitpoints, building.Hitpoints);
        }

        building.Upgrading = data.Upgrading;
        // The ready time is the start plus the next level's building time, or 1 second when the
        // next level has no stats; a start plus 3600 seconds gives a ready time one hour later.
        if (data.Upgrading)
        {
            float buildingTime = 1;
            building.ConstructionStarted = data.ConstructionStarted;
            BuildingLevel nextlevel = GetBuildingLevelDataFor(data.Type, data.Level + 1);
            if (nextlevel != null)
                buildingTime = nextlevel.buildingtime;
            building.BuildingTime = buildingTime;
            building.ConstructionReady = building.ConstructionStarted.AddSeconds(buildingTime);
        }

        building.Data.ItemStorageSpace = data.ItemStorageSpace;
        building.Data.SetItemAmount(data.ItemAmount);
        building.Data.ItemCollectedTime = data.ItemCollectedTime;
        building.Data.ItemGenNextTime = data.ItemGenNextTime;
        // The level's combat stats (towers and traps) come with the level, as hit points do.
        building.Data.SetDamage(blevel != null ? blevel.damage : data.GetDamage(UnitTypes.NONE));
        building.Data.Range = blevel != null ? blevel.range : data.Range;
        building.Data.FireRate = blevel != null ? blevel.attackspeed : data.FireRate;
        building.Data.DamageFalloff = blevel != null ? blevel.damageFalloff : data.DamageFalloff;
        building.Data.RangeFalloff = blevel != null ? blevel.rangeFalloff : data.RangeFalloff;
        building.Data.wallConnectionID = data.wallConnectionID;
        // Placement runs only after every stat and timer has been applied.
        building.PlaceBuilding(false, false);

        // Storage caches are marked for recomputation, and the amount caches only when something
        // is actually stored.
        if (building.HasRumStorageSpace())
        {
            invalidateRumStorageSpace = true;
            if (building.GetRumAmountInStorage() > 0)
                invalidateRumAmount = true;
        }

        if (building.HasGoldStorageSpace())
        {
            invalidateGoldStorageSpace = true;
            if (building.GetGoldAmountInStorage() > 0)
                invalidateGoldAmount = true;
        }

        // A mansion or carpenter changes the cached level of that type, so only that cache is
        // invalidated.
        if (data.Type == eBuildingType.MANSION)
            InvalidateMansionLevel();
        else if (data.Type == eBuildingType.CARPENTER)
            InvalidateCarpenterLevel();

        RemoveFromMovedBuilding(building);
        return building.cachedGameObject;
    }

    public void AddBuildingDataToBackEnd(BuildingData data)
    {
        // Null data, the mermaid, the special shop and any id already in dataList are ignored;
        // nothing is added or sent for them.
        if (data == null)
            return;

        if (data.Type == eBuildingType.BRAWL_MERMAID)
            return;
        if (data.Type == eBuildingType.SPECIAL_SHOP)
            return;

        if (ContainsData(data))
            return;

        dataList.Add(data);
        InvalidateStorages();
        invalidateCarpenterCount = true;
        if (onNewBuildingDataAdded != null)
            onNewBuildingDataAdded(data);
        // SetBuildingData replies run UpdateBuilding only while isSending is true, so clearing it
        // here stops a reply still in flight from doing so.
        isSending = false;
        if (GameManager.Instance.CurrentLevel != null)
        {
            // set mansion and lighthouse - we need them
            if(GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                // In the player's own stronghold the game's mansion and lighthouse levels follow
                // this data, and are set only when they differ.
                if (data.Type == eBuildingType.MANSION && GameManager.Instance.GetMansionLevel() != data.Level)
                    GameManager.Instance.SetMansionLevel(data.Level);
                else if (data.Type == eBuildingType.LIGHTHOUSE && GameManager.Instance.GetLighthouseLevel() != data.Level)
                    GameManager.Instance.SetLighthouseLevel(data.Level);
            }
        }

        string id = GameManager.Instance.GetPlayerId();
        // Gift types belong to the owner of the level being viewed, not to the local player, so
        // they are saved under that player's id; before any level (the start loading the player's
        // own buildings) they are the player's.
        if ((data.Type == eBuildingType.GIFT_SIGN || data.Type == eBuildingType.GIFT_BARREL || data.Type == eBuildingType.SPECIAL_GIFT) && GameManager.Instance.CurrentLevel != null)
            id = GameManager.Instance.CurrentLevel.PlayerId;

        var json = data.ToJson();

        // Marked before sending so a SetBuildingData call meanwhile only records saveAgain instead
        // of sending a second save.
        data.dirty = true;
        NetworkManager.Instance.BeginNetworkRequest(new BuildingsRequest(data, new Hashtable {{"id",id}, {"data", json.Print(false)}}, delegate(string buildingString, BuildingData building)
        {
            // Unity's null check: if the manager was destroyed before the reply, the callback does
            // nothing.
            if (this == null)
                return;
            if (building == null)
                return;
            // The pending state ends and a queued change is sent through SetBuildingData before
            // the reply is checked, so this happens for error replies too.
            building.dirty = false;
            if (building.saveAgain)
            {
                building.saveAgain = false;
                SetBuildingData(building);
            }
            
            JSONObject result = new JSONObject(buildingString, -2, false, false);
            if (!result || result.HasField("error"))
            {
                // basic building error
                return;
            }
            if (ContainsData(building))
                return;
        }, true));
    }

    public bool ContainsData(BuildingData data)
    {
        // Matches by Id with a linear scan, skipping null entries; data itself must not be null,
        // as its Id is read.
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData dat = dataList[i];
            if (dat == null)
                continue;
            if (dat.Id == data.Id)
                return true;
        }
        return false;
    }

    public void SetBuildingData(BuildingData data, Action<BuildingData> onBuildingChangedDelegate = null)
    {
        if (data == null)
            return;

        // The special shop and mermaid are never saved through here, matching
        // AddBuildingDataToBackEnd.
        if (data.Type == eBuildingType.SPECIAL_SHOP || data.Type == eBuildingType.BRAWL_MERMAID)
            return;

        // One save of a building at a time: a change made while one is on its way is sent, in its
        // latest state, when that reply is in, so a later state is never overwritten by an earlier.
        if (data.dirty)
        {
            data.saveAgain = true;
            return;
        }

        JSONObject json = data.ToJson();
        // Gift types are saved under the current level's owner, so CurrentLevel must be set for
        // them; other types use the local player's id.
        if (data.Type == eBuildingType.GIFT_SIGN || data.Type == eBuildingType.GIFT_BARREL || data.Type == eBuildingType.SPECIAL_GIFT)
            json.AddField("playerid", GameManager.Instance.CurrentLevel.PlayerId);
        else
            json.AddField("playerid", GameManager.Instance.GetPlayerId());

        data.dirty = true;

        // The request carries the id, the compact JSON and the same player id read back from the
        // JSON; for example, save A goes out and marks dirty, a change B then only sets saveAgain,
        // and A's reply clears dirty and sends the latest state.
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/buildings", new Hashtable {{"id",data.Id}, {"data", json.Print(false) }, { "plrId", json["playerid"].str }}, (buildingString) =>
            {
                // Any reply ends the pending state, so callers waiting on dirty go on.
                data.dirty = false;
                if (data.saveAgain)
                {
                    data.saveAgain = false;
                    SetBuildingData(data);
                }
                // UpdateBuilding runs only while isSending is true and the reply is not empty, and
                // isSending is cleared after it.
                if (!isSending)
                    return;
                if (string.IsNullOrEmpty(buildingString))
                {
                    return;
                }
                UpdateBuilding(buildingString, data);
                isSending = false;
            }, false));
    }

    private BuildingData UpdateBuilding(string buildingString, BuildingData building)
    {
        // building set successful. update building data
        if (GameManager.Instance.CurrentLevel != null)
        {
            // set mansion and lighthouse - we need them
            if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                if (building.Type == eBuildingType.MANSION && GameManager.Instance.GetMansionLevel() != building.Level)
                    GameManager.Instance.SetMansionLevel(building.Level);
                else if (building.Type == eBuildingType.LIGHTHOUSE && GameManager.Instance.GetLighthouseLevel() != building.Level)
                    GameManager.Instance.SetLighthouseLevel(building.Level);
            }
        }
        BuildingData buildingData = FindData(building.Id);
        if (buildingData != null)
        {
            buildingData.Id = building.Id;
            buildingData.Type = building.Type;
            buildingData.BuildingType = building.BuildingType;
            buildingData.wallConnectionID = building.wallConnectionID;
            buildingData.Level = building.Level;
            buildingData.Position = building.Position;
            buildingData.Rotation = building.Rotation;
            buildingData.RotationOffset = building.RotationOffset;
            buildingData.forceToGrid = building.forceToGrid;
            buildingData.HitPoints = building.HitPoints;
            buildingData.GoldStorageSpace = building.GetGoldStorageSpace(false);
            buildingData.SetGoldAmount(building.GoldAmount);
            buildingData.RumStorageSpace = building.RumStorageSpace;
            buildingData.SetRumAmount(building.RumAmount);
            buildingData.ConstructionStarted = building.ConstructionStarted;
            buildingData.Upgrading = building.Upgrading;
            buildingData.ItemStorageSpace = building.ItemStorageSpace;
            buildingData.SetItemAmount(building.ItemAmount);
            buildingData.ItemCollectedTime = building.ItemCollectedTime;
            buildingData.ItemGenNextTime = building.ItemGenNextTime;
            buildingData.UnitQueueNextTime = building.UnitQueueNextTime;
            buildingData.SetUnitQueue(building.GetUnitQueue());
            buildingData.SetDamage(building.GetDamage(UnitTypes.NONE));
            buildingData.Range = building.Range;
            buildingData.FireRate = building.FireRate;
            buildingData.DamageFalloff = building.DamageFalloff;
            buildingData.RangeFalloff = building.RangeFalloff;
            buildingData.ActiveRaidMission = building.ActiveRaidMission;
            buildingData.messageText = building.messageText;
            buildingData.messageAuthor = building.messageAuthor;
            buildingData.messageAuthorName = building.messageAuthorName;
        }
        return buildingData;
    }

    public BuildingData FindData(string id)
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null)
                continue;
            if (data.Id == id)
                return data;
        }
        return null;
    }

    /// <summary>
    /// Comparison for List.Sort that orders by descending importance, with a null a placed first;
    /// for a mansion and a wall, 7.CompareTo(999) is negative, so the mansion comes first.
    /// </summary>
    public static int SortByImportance(BuildingData a, BuildingData b)
    {
        if (a == null)
            return -1;
        if (b == null)
            return 1;
        int valueA = GetDefaultImportanceValueFor(a.BuildingType);
        int valueB = GetDefaultImportanceValueFor(b.BuildingType);
        return valueB.CompareTo(valueA);
    }

    private static int GetDefaultImportanceValueFor(eBuildingType type)
    {
        // Only the relative order of these values matters to SortByImportance: mansion, then the
        // barracks-like group, storages, distillery and raid camp, walls, carpenter and
        // lighthouse, towers, the rest, and defensive units last.
        switch (type)
        {
            case eBuildingType.WALL_CORNER:
            case eBuildingType.WALL:
                return 7;
            case eBuildingType.BASIC_BARRACKS:
            case eBuildingType.SHOOTING_RANGE:
            case eBuildingType.TAVERN:
            case eBuildingType.BLACKSMITH:
            case eBuildingType.MAD_ALCHEMIST:
            case eBuildingType.OUTPOST:
            case eBuildingType.BUFF_SHOP:
            case eBuildingType.LEADERS_LOUNGE:
                return 10;
            case eBuildingType.GOLD_STORAGE:
            case eBuildingType.RUM_STORAGE:
                return 9;
            case eBuildingType.DISTILLERY:
            case eBuildingType.RAID_CAMP:
                return 8;
            case eBuildingType.CARPENTER:
            case eBuildingType.LIGHTHOUSE:
                return 5;
            case eBuildingType.ARCHER_TOWER:
            case eBuildingType.CANNON_TOWER:
            case eBuildingType.DUAL_PISTOL_TOWER:
            case eBuildingType.ANTI_AIR_TOWER:
            case eBuildingType.VOODOO_TOWER:
                return 3;
            case eBuildingType.MANSION:
                return 999;
            case eBuildingType.DEFENSIVE_UNIT_SCALLYWAG:
            case eBuildingType.DEFENSIVE_UNIT_SCOUNDREL:
            case eBuildingType.DEFENSIVE_UNIT_CLUBBER:
            case eBuildingType.DEFENSIVE_UNIT_SEADOG:
                return -1000;
            default:
                return 0;
        }
    }

    private IEnumerator SpawnBuildingFriend(List<BuildingData> playerBuildings)
    {
        for (int i = 0; i < playerBuildings.Count; i++)
        {
            BuildingData building = playerBuildings[i];
            BuildingData data = building;
            // A start later than the server's current UTC time is replaced by one hour from the
            // local time.
            if (IsDateInFuture(data.ConstructionStarted))
                data.ConstructionStarted = DateTime.Now.AddHours(1f);
            // Each entry waits for the pacing coroutine before it is handled, including entries
            // skipped below.
            yield return StartCoroutine(SpawnBuildingDatasSequenced());
            // Walls with no defense left are not spawned.
            if (data.Type == eBuildingType.WALL && data.GetDefense(true) <= 0)
                continue;
            if (IsDefenseBuilding(data.Type))
            {
                // The scan starts at i, so it includes the entry itself and later ones: cannon
                // towers at 800, 600 and 700 become 600, 600 and 700, since the last one sees only
                // itself.
                for (int j = i; j < playerBuildings.Count; j++)
                {
                    BuildingData test = playerBuildings[j];
                    if (test.Type == data.Type)
                        data.HitPoints = Math.Min(data.HitPoints, test.HitPoints);
                }
            }
            // RequestBuilding does not add to dataList, so this check only stops ids already in
            // the player's list.
            if (!ContainsData(data))
            {
                RequestBuilding(data);
            }
            else
            {
                Debug.LogWarning(string.Format("Trying to spawn already spawned Building with id : {0}", data.Id));
            }
        }
        // set walls
        if (AreDataSpawned())
            WallLevelCalculator.OnBuildingsLoaded();
        else
            StartCoroutine(DoAfterBuildingSpawn(WallLevelCalculator.OnBuildingsLoaded));
    }

    private void OnPlayerLoaded()
    {
        // Unity's null check guards against a destroyed manager still subscribed to the static
        // event.
        if (this == null)
            return;
        RequestAndSpawnPlayerBuildings();
    }

    private void RequestAndSpawnPlayerBuildings()
    {
        // The received flag drops and listeners are told before the request, so waiters see a
        // fresh load in progress.
        EnablePlayerBuildingsReceived(false);
        if (onBuildingsRequested != null)
            onBuildingsRequested();
        
        int reqId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/buildings/" + GameManager.Instance.GetPlayerId(), null, delegate(string deviceResult)
        {
            if (this == null)
                return;
            // An empty reply counts as received with nothing spawned; any other reply is parsed
            // and spawned once stats are loaded.
            if (string.IsNullOrEmpty(deviceResult))
            {
                EnablePlayerBuildingsReceived(true);
            }
            else
            {
                StartCoroutine(InitPlayerBuildings(new JSONObject(deviceResult, -2, false, false)));
            }
        }, false, 20000));

        // The loading screen follows this request by its id under the key PlayerBuildingsLoaded.
        if (LoadingScreen.instance)
            LoadingScreen.instance.TrackNetworkRequest("PlayerBuildingsLoaded", reqId, 2.0f);
    }

    public IEnumerator InitPlayerBuildings()
    {
        // Pops the list StorePlayerBuildings pushed, so it can be read once; with no stored list
        // only a warning is logged and PlayerBuildingsReceived stays as it was.
        string playerBuildingsString = (string)TempStorage.PopData(TempStorage.KEY_PLAYER_BUILDINGS_STRING);
        if (!string.IsNullOrEmpty(playerBuildingsString))
        {
            yield return StartCoroutine(InitPlayerBuildings(new JSONObject(playerBuildingsString, -2, false, false)));
            yield break;
        }
        Debug.LogWarning("CRITICAL-PLAYER-BUILDINGS-EMPTY: TempStorage.KEY_PLAYER_BUILDINGS_STRING = " + playerBuildingsString);
        yield break;
    }

    public bool PlayerBuildingsReceived
    {
        get { return playerBuildingsReceived; }
    }

    private void EnablePlayerBuildingsReceived(bool value)
    {
        playerBuildingsReceived = value;
    }

    private IEnumerator InitPlayerBuildings(JSONObject buildingList)
    {
        // The building stats give each level's storages, so the list is read once they are in.
        while (!dataLoaded)
            yield return null;
        // An empty list goes straight to FinishPlayerBuildingTreeCreation, which still sets the
        // received flag.
        if (buildingList.Count > 0)
        {
            bool buildingsValid = true;
            // All entries are checked before any is added, so one entry without a building or
            // level field, or with an unknown type name, rejects the whole list.
            for (int i = 0; i < buildingList.list.Count; i++)
            {
                JSONObject data = buildingList.list[i] as JSONObject;
                if (data.HasField("building") == false || data.HasField("level") == false)
                {
                    buildingsValid = false;
                    break;
                }
                else
                {
                    eBuildingType type = (eBuildingType)(-1);
                    // A type name not in the enum leaves type at -1.
                    ToolKit.TryParseEnum(ref type, data["building"].str);
                    if ((int)type == -1)
                    {
                        buildingsValid = false;
                        break;
                    }
                }
            }
            if (buildingsValid == false)
            {
                // received faulty buildings
                Chat.Instance._AddMessage(new ChatMessage(null, "SYSTEM encountered an error while loading your level. Please try again in a few minutes.", true, "FAILED_NEWBIE_BRAWL", "SYSTEM"));
                // After a rejected list FinishPlayerBuildingTreeCreation does not run, so
                // PlayerBuildingsReceived stays false.
                yield break;
            }

            for (int i = 0; i < buildingList.list.Count; i++)
            {
                JSONObject data = buildingList.list[i] as JSONObject;
                BuildingData buildingData = new BuildingData(data);
                if (buildingData == null)
                    continue;
                buildingData.Type = (eBuildingType)Enum.Parse(typeof(eBuildingType), data["building"].str, true);
                // The level comes as a JSON number and is truncated to int, so 3.0 gives 3.
                buildingData.Level = (int)data["level"].n;
                // The storage fields are applied only when present in the entry.
                if (data.HasField("ruminstorage"))
                    buildingData.RumStorageSpace = (int)data["ruminstorage"].n;
                if (data.HasField("goldinstorage"))
                    buildingData.GoldStorageSpace = (int)data["goldinstorage"].n;

                // Each entry with a new id is added to dataList and also sent back to the server
                // by AddBuildingDataToBackEnd.
                AddBuildingDataToBackEnd(buildingData);
                yield return StartCoroutine(SpawnBuildingDatasSequenced());
            }
        }
        FinishPlayerBuildingTreeCreation();
        yield break;
    }

    private void SpecialShopResult(string jsonReult)
    {
        // Skipped while main tutorials remain or when the reply is empty or has no value field.
        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            return;
        if (string.IsNullOrEmpty(jsonReult))
            return;
        JSONObject data = new JSONObject(jsonReult, -2, false, false);
        if (!data.HasField("value"))
            return;
        // The flag stores the server's answer; only a true value creates the shop, which is not
        // movable and is marked placed.
        GameManager.Instance.specialShopCreated = data["value"].b;
        if (data["value"].b == true)
            CreateDefaultBuilding(eBuildingType.SPECIAL_SHOP, false, false, false, true);
    }

    public Building CreateDefaultBuilding(eBuildingType buildingType, bool setDefaultStats = false, bool setDefaultStorages = false, bool canMove = true, bool placeBuilding = true)
    {
        // Returns null for NONE or when no default transform exists; otherwise returns the
        // building, which is null if RequestBuilding failed.
        if (buildingType == eBuildingType.NONE)
            return null;

        Vector3 pos = new Vector3();
        Vector3 scale = new Vector3(1f, 1f, 1f);
        Quaternion rot = Quaternion.identity;
        if (DefaultBuildingLocation.GetDefaultTransformFor(buildingType, ref pos, ref rot, ref scale, false))
        {
            // While a move is in progress this returns the moved building of that type, which is
            // then set up as a default building too.
            GameObject buildingGo = RequestBuilding(buildingType, ref pos, ref rot, ref scale);
            Building building = buildingGo != null ? buildingGo.GetComponent<Building>() : null;
            if (building != null)
            {
                building.MoveTo(pos, true, true, true);
                building.buildingStarted = true;
                // With placeBuilding the building is only flagged placed at level 1; otherwise
                // PlaceBuilding runs between MoveBuilding(building) and MoveBuilding(null).
                if (placeBuilding)
                {
                    building.Placed = true;
                    building.InitLevel = 1;
                }
                else
                {
                    MoveBuilding(building);
                    building.PlaceBuilding(false, true);
                    MoveBuilding(null);
                }
                if (building.Data != null)
                {
                    building.Data.HitPoints = building.maxHitpoints;
                    if (building.cachedCollider != null)
                        if(BlockerManager.Instance != null)
                            BlockerManager.Instance.MarkBuildingAreaAsOccupied(building);
                }
                building.canMove = canMove;
                // Default stats use level 1: storage1 becomes gold space and storage2 rum space;
                // without level stats both storages are zero and hit points are set to the
                // maximum.
                if (setDefaultStats)
                {
                    BuildingLevel blevel = GetBuildingLevelDataFor(buildingType, 1);
                    if (blevel != null)
                    {
                        if (building.Data != null)
                        {
                            building.Data.GoldStorageSpace = blevel.storage1;
                            building.Data.RumStorageSpace = blevel.storage2;
                        }
                        building.maxHitpoints = blevel.hitpoints;
                        building.Hitpoints = blevel.hitpoints;
                    }
                    else
                    {
                        if (building.Data != null)
                        {
                            building.Data.GoldStorageSpace = 0;
                            building.Data.RumStorageSpace = 0;
                        }
                        building.Hitpoints = building.maxHitpoints;
                    }
                }
                if (building.Data != null)
                {
                    // Data already in dataList is refreshed through UpdateData; new data is added
                    // and saved through AddBuildingDataToBackEnd.
                    if (ContainsData(building.Data))
                        building.UpdateData(setDefaultStorages, false);
                    else
                        AddBuildingDataToBackEnd(building.Data);
                }
            }
            return building;
        }
        return null;
    }

    public void SpawnFriendBuildings(string playerID)
    {
        // Works only while the current level is a friend's stronghold; the lore stage request is
        // sent only when no main tutorials remain.
        if (GameManager.Instance.CurrentLevel == null)
            return;
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD)
            return;
        EnableFriendBuildingsReceived(false);
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/buildings/" + playerID, null, OnReceiveFriendBuildings, false, 4000));
        if (!TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            NetworkManager.Instance.BeginNetworkRequest(new OptionQueueElement(playerID, GetCurrentLoreStageResult, null, false));
    }

    public bool FriendBuildingsReceived
    {
        get { return friendBuildingsReceived; }
    }

    private void EnableFriendBuildingsReceived(bool flag)
    {
        // The loading screen marker SpawningBuildings begins when the flag goes false and finishes
        // when it goes true.
        friendBuildingsReceived = flag;
        if (LoadingScreen.instance)
        {
            if (!friendBuildingsReceived)
                LoadingScreen.instance.Begin("SpawningBuildings", 1);
            else
                LoadingScreen.instance.Finish("SpawningBuildings");
        }
    }

    private void OnReceiveFriendBuildings(string friendBuildingString)
    {
        // The level type is checked again on the reply, so a reply arriving after leaving the
        // friend's level is ignored.
        if (GameManager.Instance.CurrentLevel == null)
            return;
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD)
            return;
        StartCoroutine(InitFriendBuildings(new JSONObject(friendBuildingString, -2, false, false)));
    }

    private IEnumerator InitFriendBuildings(JSONObject buildingList)
    {
        // Parses all entries first, then spawns them, so the hit-point adjustment sees the whole
        // list before anything is built.
        List<BuildingData> buildingDatas = new List<BuildingData>();
        for (int i = 0; i < buildingList.list.Count; i++)
        {
            JSONObject data = buildingList.list[i] as JSONObject;
            BuildingData buildingData = new BuildingData(data);
            buildingData.Type = (eBuildingType)Enum.Parse(typeof(eBuildingType), data["building"].str, true);
            buildingData.Level = (int)data["level"].n;
            // Unlike the player list, these entries are not validated. A missing building name or
            // level field is read directly.
            buildingData.wallConnectionID = data.GetString("wall_connection_id");
            buildingDatas.Add(buildingData);
            if (IsDefenseBuilding(buildingData.Type))
            {
                // Each new defense entry lowers every entry of its type, itself included, to the
                // lower hit points: towers at 800, 600 and 700 end as 600, 600 and 700.
                BuildingData lastData = buildingDatas[buildingDatas.Count - 1];
                for (int j = buildingDatas.Count - 1; j >= 0; j--)
                {
                    BuildingData other = buildingDatas[j];
                    if (other == null)
                    {
                        continue;
                    }
                    if (lastData.Type == other.Type)
                    {
                        other.HitPoints = Math.Min(other.HitPoints, lastData.HitPoints);
                    }
                }
            }
        }
        // These buildings are spawned from the list without being added to dataList; walls spawn
        // without waiting, other types are paced.
        for (int i = 0; i < buildingDatas.Count; i++)
        {
            BuildingData data = buildingDatas[i];
            RequestBuilding(data);
            if (IsBuilding(data.Type))
                yield return StartCoroutine(SpawnBuildingDatasSequenced());
        }
        // The visit is ready: every building is the friend's, and the loading screen goes.
        foreach (Building building in Building.AllInstances)
            building.SetFriend();
        EnableFriendBuildingsReceived(true);
        // The argument false tells listeners this was a friend's level.
        if (onBuildingsLoaded != null)
            onBuildingsLoaded(false);
        GUIManager.Instance.HideLoadingScreen();
    }

    public void SpawnEnemyBuildings(string playerID)
    {
        // Works only in an enemy stronghold; unlike the friend case, the lore stage request is
        // always sent, before the building request.
        if (GameManager.Instance.CurrentLevel == null)
            return;
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
            return;
        EnableEnemyBuildingsReceived(false);
        NetworkManager.Instance.BeginNetworkRequest(new OptionQueueElement(playerID, GetCurrentLoreStageResult, null, false));
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/buildings/" + playerID, null, OnReceiveEnemyBuildings, false, 4000));
    }

    public bool EnemyBuildingsReceived
    {
        get { return enemyBuildingsReceived; }
    }

    private void EnableEnemyBuildingsReceived(bool flag)
    {
        // The loading screen marker here is EnemyBuildingsLoaded.
        enemyBuildingsReceived = flag;
        if (LoadingScreen.instance)
        {
            if (!enemyBuildingsReceived)
                LoadingScreen.instance.Begin("EnemyBuildingsLoaded", 1);
            else
                LoadingScreen.instance.Finish("EnemyBuildingsLoaded");
        }
    }

    private void OnReceiveEnemyBuildings(string enemyBuildingString)
    {
        // Unlike the friend reply, this one also checks for a destroyed manager.
        if (this == null)
            return;
        if (GameManager.Instance.CurrentLevel == null)
            return;
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
            return;
        StartCoroutine(InitEnemyBuildings(new JSONObject(enemyBuildingString, -2, false, false)));
    }

    private IEnumerator InitEnemyBuildings(JSONObject buildingList)
    {
        // Same two passes as InitFriendBuildings, including the hit-point adjustment per defense
        // type.
        List<BuildingData> buildingDatas = new List<BuildingData>();
        for (int i = 0; i < buildingList.list.Count; i++)
        {
            JSONObject data = buildingList.list[i] as JSONObject;
            BuildingData buildingData = new BuildingData(data);
            buildingData.Type = (eBuildingType)Enum.Parse(typeof(eBuildingType), data["building"].str, true);
            buildingData.Level = (int)data["level"].n;
            buildingData.wallConnectionID = data.GetString("wall_connection_id");
            buildingDatas.Add(buildingData);
            if (IsDefenseBuilding(buildingData.Type))
            {
                BuildingData lastData = buildingDatas[buildingDatas.Count - 1];
                for (int j = buildingDatas.Count - 1; j >= 0; j--)
                {
                    BuildingData other = buildingDatas[j];
                    if (other == null)
                    {
                        continue;
                    }
                    if (lastData.Type == other.Type)
                    {
                        other.HitPoints = Math.Min(other.HitPoints, lastData.HitPoints);
                    }
                }
            }
        }
        for (int i = 0; i < buildingDatas.Count; i++)
        {
            BuildingData data = buildingDatas[i];
            RequestBuilding(data);
            if (IsBuilding(data.Type))
                yield return StartCoroutine(SpawnBuildingDatasSequenced());
        }
        // Every instance is tagged as enemy, and listeners receive true for an enemy level.
        foreach (Building building in Building.AllInstances)
            building.SetEnemy();
        EnableEnemyBuildingsReceived(true);
        if (onBuildingsLoaded != null)
            onBuildingsLoaded(true);
        GUIManager.Instance.HideLoadingScreen();
    }

    private void GetCurrentLoreStageResult(string jsonResult)
    {
        // The statue is spawned from the parsed reply only while the manager exists and a level is
        // loaded.
        if (this == null)
            return;
        if (GameManager.Instance.CurrentLevel == null)
            return;
        SpawnStatue(new JSONObject(jsonResult, -2, false, false));
    }

    /// <summary>
    /// Towers, traps and defensive units: every type of the DEFENCE class.
    /// </summary>
    private bool IsDefenseBuilding(eBuildingType type)
    {
        return GetBuildingClassFor(type) == eBuildingClass.DEFENCE;
    }

    /// <summary>
    /// Walls are many small pieces; everything else counts as a building whose spawn is paced.
    /// </summary>
    private bool IsBuilding(eBuildingType type)
    {
        return type != eBuildingType.WALL && type != eBuildingType.WALL_CORNER && GetBuildingClassFor(type) != eBuildingClass.WALL;
    }

    private bool IsDateInFuture(DateTime date)
    {
        // Strictly later than the server's current UTC time.
        return date > NetworkManager.GetCurrentUTCTime();
    }

    /// <summary>
    /// Paces spawning: waits a frame, then until every active building spawned so far has
    /// started.
    /// </summary>
    private IEnumerator SpawnBuildingDatasSequenced()
    {
        // The first yield means the wait always lasts at least one frame.
        yield return null;
        bool waiting = true;
        while (waiting)
        {
            waiting = false;
            // Each frame rescans from the start; null, inactive or disabled buildings are ignored,
            // so only an active building not yet initialized keeps the wait going.
            for (int i = 0; i < Building.AllInstances.Count; i++)
            {
                Building building = Building.AllInstances[i];
                if (building != null && building.isActiveAndEnabled && !building.Initialized)
                {
                    waiting = true;
                    break;
                }
            }
            if (waiting)
                yield return null;
        }
    }

    /// <summary>
    /// True when every building of dataList stands in the level.
    /// </summary>
    private bool AreDataSpawned()
    {
        // Matching is by == on the data object, not by Id, for every dataList entry against every
        // instance; an empty or all-null list counts as spawned.
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null)
                continue;
            bool spawned = false;
            for (int j = 0; j < Building.AllInstances.Count; j++)
            {
                Building building = Building.AllInstances[j];
                if (building != null && building.Data == data)
                {
                    spawned = true;
                    break;
                }
            }
            if (!spawned)
                return false;
        }
        return true;
    }

    private IEnumerator DoAfterBuildingSpawn(Action action)
    {
        // Polls each frame for as long as any entry has no building, then runs the action once if
        // it is not null.
        while (!AreDataSpawned())
            yield return null;
        if (action != null)
            action();
    }

    /// <summary>
    /// The player's buildings are known: the default-building flags and the caches follow the new
    /// list. In the player's stronghold the buildings are spawned now; before that scene has
    /// loaded they are kept in TempStorage for it.
    /// </summary>
    private void FinishPlayerBuildingTreeCreation()
    {
        // Flags are rebuilt from scratch each call, so a type no longer in dataList loses its
        // flag.
        buildingsFlags = BuildingsFlags.None;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null)
                continue;
            switch (data.Type)
            {
                case eBuildingType.LIGHTHOUSE: buildingsFlags |= BuildingsFlags.Lighthouse; break;
                case eBuildingType.CARPENTER: buildingsFlags |= BuildingsFlags.Carpenter; break;
                case eBuildingType.MANSION: buildingsFlags |= BuildingsFlags.Mansion; break;
                case eBuildingType.DISTILLERY: buildingsFlags |= BuildingsFlags.Distillery; break;
                case eBuildingType.BASIC_BARRACKS:
                    // The first barracks holds the training queue, also when the save has none.
                    if ((buildingsFlags & BuildingsFlags.Barracks) == 0 && !data.HasTrainingQueue())
                        data.CreateTrainingQueue();
                    buildingsFlags |= BuildingsFlags.Barracks;
                    break;
                case eBuildingType.BRAWL_MERMAID: buildingsFlags |= BuildingsFlags.Mermaid; break;
            }
        }
        // Caches are invalidated after the flags and training queue are settled, so recomputation
        // sees them.
        InvalidateStorages();
        InvalidateMansionLevel();
        InvalidateCarpenterLevel();
        InvalidateConstructionCount();
        // Back home, the barracks standing again holds the training queue (not the one of the
        // level left).
        foreach (Building building in Building.AllInstances)
        {
            if (building != null && building.Data != null && building.Data.Type == eBuildingType.BASIC_BARRACKS && building.Data.HasTrainingQueue())
            {
                // The first barracks instance with a queue becomes mainBarracks; if none has one,
                // mainBarracks is left as it was.
                mainBarracks = building;
                break;
            }
        }
        // Received is set before deciding between storing and spawning, so waiters go on in either
        // case.
        EnablePlayerBuildingsReceived(true);

        if (!strongholdSceneLoaded)
        {
            StorePlayerBuildings();
            return;
        }
        // One spawn per load of the stronghold scene.
        if (buildingsRequested)
            return;
        buildingsRequested = true;
        // The coroutine rebuildBuildings does the spawning in the loaded stronghold scene.
        StartCoroutine(rebuildBuildings());
    }

    /// <summary>
    /// Keeps the player's buildings, as the list of their saved data, in TempStorage until the
    /// stronghold scene has loaded.
    /// </summary>
    private void StorePlayerBuildings()
    {
        // Null entries are left out of the stored array.
        JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < dataList.Count; i++)
        {
            if (dataList[i] != null)
                list.Add(dataList[i].ToJson());
        }
        // Stored under the same key that InitPlayerBuildings() pops.
        TempStorage.PushData(TempStorage.KEY_PLAYER_BUILDINGS_STRING, list.Print(false));
    }

    /// <summary>
    /// The player's own stronghold is about to load: its buildings pass through TempStorage to
    /// the new scene, which spawns them once more.
    /// </summary>
    private void OnOwnStrongholdLoadStarted()
    {
        // Reset so FinishPlayerBuildingTreeCreation may spawn again in the newly loading scene.
        buildingsRequested = false;
        // A gift the player left on another's island (he is its author) is that player's building.
        dataList.RemoveAll(d => d != null && d.messageAuthor == GameManager.Instance.GetPlayerId());
        // The list is stored only once it has been received, so no partial list is pushed.
        if (PlayerBuildingsReceived)
            StorePlayerBuildings();
    }
}
