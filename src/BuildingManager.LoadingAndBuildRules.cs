using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using UnityEngine;

public partial class BuildingManager : MonoBehaviour
{
    void SpawnStatue(JSONObject data)
    {
        if (GameManager.Instance.CurrentLevel == null)
        {
            return;
        }

        // load level data
	    statueLevel = 0;
        if(data != null && data.type != JSONObject.Type.NULL)
	    {
            data.GetField(ref statueLevel, "brawl_lvl");
	    }

        Vector3 pos = Vector3.zero;
        Vector3 scale = Vector3.one;
        Quaternion rot = Quaternion.identity;

        if (DefaultBuildingLocation.GetDefaultTransformFor(eBuildingType.BRAWL_MERMAID, ref pos, ref rot, ref scale, false))
        {
	        GameObject statue =
	            (GameObject)GameObject.Instantiate(Resources.Load("Slots/BrawlMermaid"));
	        if(statue != null)
	        {
	        	statue.transform.position = pos;
		        statue.transform.rotation = rot;
		        statue.transform.localScale = scale;
	        }

	        BuildingBrawlMermaid building = statue == null ? null : statue.GetComponent<BuildingBrawlMermaid>();
	        if(building != null)
	        {
	        	building.Placed = true;
	        	building.InitLevel = statueLevel+1;
	    	    building.statueLevel = statueLevel;
	    	    building.canMove = false;
	    	    building.Init();
	    	}
	    }
	    else
	    {
	    	Debug.LogError( "No default position for mermaid found in the scene!" );
	    }
    }

    public void OnBuildingsLoaded(bool success)
    {
        bool isEvil = GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP;
        if (success && isEvil)
        {
            // We actually load buildings async'ly for EVIL, we're screwed without this callback?
            StartLoadingEvilBuildings();
        }

        // I belive this is required. otherwise the optimizer could end up leaving new buildings "built out" until the timer ticks down to it even having a chance to run.
        if (iMaxBuildingsInOptimizer > 0)
        {
            StartCoroutine(RunOptimizer());
        }

        // Initialize replay record with this building layout
#if UNITY_EDITOR || UNITY_IPHONE || UNITY_ANDROID
        // On desktop we don't need this
        if (ReplayManager.Instance.NewRecordingExists())
        {
            for (int i = 0, iend = Building.AllInstances.Count; i < iend; i++)
            {
                Building b = Building.AllInstances[i];
                ReplayManager.Instance.RecordEvent(
                    new SpawnBuildingEvent(b.cachedGameObject, b.buildingType, b.Level, b.cachedTransform.position, b.cachedTransform.rotation));
            }
        }
#endif
    }

    public bool optimizerRunning
    {
        get { return isOptimizerRunning; }
    }

    void SetOptimizerRunning(bool value)
    {
        isOptimizerRunning = value;

        if (LoadingScreen.instance)
        {
            if (isOptimizerRunning)
            {
                LoadingScreen.instance.Begin("BuildingsOptimizing", 1);
            }
            else
            {
                LoadingScreen.instance.Finish("BuildingsOptimizing");
            }
        }
    }

    IEnumerator RunOptimizer()
    {
        yield break;
    }

    void LoadBuildingDataFromList(ref List<BuildingData> dataListToUse, JSONObject jsonobj)
    {
        buildingsFlags = BuildingsFlags.None;

        int buildingsDataVersion = 0;
        JSONObject buildings = null;
       

        bool bIsMainBuildingData = dataListToUse == dataList;

        if(jsonobj != null)
        {
            buildingsDataVersion = jsonobj.GetInt("version");

            buildings = jsonobj.GetField("buildings");
        }

        // make sure there is always barracks level 1 at least
        BuildingData barracks = null;

        List<eCardName> unitsList = new List<eCardName>();
        DateTime minNextTime = DateTime.MaxValue;


        List<eBuildingType> foundSpecialBuildings = new List<eBuildingType>();
        
        List<BuildingData> foundUnitQueueBuildings = new List<BuildingData>();

        int iMax = (buildings != null) ? buildings.Count : 0;

        for(int i = 0; i < iMax; i++)
        {
            JSONObject buildingObj = buildings.list[i];
            if(!buildingObj)
            {
                continue;
            }

            eBuildingType buildingType = (eBuildingType)buildingObj.GetInt("type");
            if(buildingType == eBuildingType.NONE)
            {
                Debug.LogWarning("Failed to parse building type from json string, moving on!");
                continue;
            }


            // We don't want to replace buildings we're loading in the main export, otherwise our special buildings will get visually wiped.
            if (bIsMainBuildingData)
            {
                switch (buildingType)
                {
                    case eBuildingType.TAVERN:
                    case eBuildingType.BRAWL_MERMAID:
                    case eBuildingType.SPECIAL_SHOP:
                        foundSpecialBuildings.Add(buildingType);
                        continue;
                }
            }
            else if(buildingType == eBuildingType.GIFT_BARREL ||
                buildingType == eBuildingType.GIFT_SIGN ||
                buildingType == eBuildingType.SPECIAL_GIFT ||
                buildingType == eBuildingType.BRAWL_MERMAID)
            {
                continue;
            }

            BuildingData data = new BuildingData();
            data.Type = buildingType;

            if(buildingObj.HasField("id"))
            {
                data.Id = buildingObj.GetString("id");
            }


            // backwards compatibility with data coming from server
            if (buildingObj.HasField("_id"))
            {
                data.Id = buildingObj.GetField("_id").str;
            }

            if (data.Type == eBuildingType.BASIC_BARRACKS && barracks == null)
            {
                barracks = data;
            }

            if (data.Type == eBuildingType.WALL)
            {
                data.Type = eBuildingType.WALL_CORNER;
            }

            if (data.Type == eBuildingType.LIGHTHOUSE)
            {
                buildingsFlags |= BuildingsFlags.Lighthouse;
            }

            if (data.Type == eBuildingType.CARPENTER)
            {
                buildingsFlags |= BuildingsFlags.Carpenter;
            }

            if (data.Type == eBuildingType.MANSION)
            {
                buildingsFlags |= BuildingsFlags.Mansion;
            }

            if (data.Type == eBuildingType.DISTILLERY)
            {
                buildingsFlags |= BuildingsFlags.Distillery;
            }

            if (data.Type == eBuildingType.BASIC_BARRACKS)
            {
                buildingsFlags |= BuildingsFlags.Barracks;
            }

            if (data.Type == eBuildingType.BRAWL_MERMAID)
            {
                buildingsFlags |= BuildingsFlags.Mermaid;
            }

            if (buildingObj.HasField("level"))
            {
                data.Level = (int)buildingObj.GetField("level").n;
            }

            if (data.Type == eBuildingType.LEPRECHAUN_STATUE)
            {
                GameManager.Instance._statueLevel = data.Level;
            }

            JSONObject dataPosition = buildingObj.GetField("position");
            if (dataPosition)
            {
                Vector3 pos = Vector3.zero;
                pos.x = dataPosition.GetFloat("x");
                pos.y = dataPosition.GetFloat("y");
                pos.z = dataPosition.GetFloat("z");

                data.Position = pos;
            }
            else
            {
                data.Position = new Vector3(3.713f, 12.05f, 15.279f);
            }

            buildingObj.GetField(ref data.forceToGrid, "forceToGrid");

            if(data.Type == eBuildingType.WALL ||
                data.Type == eBuildingType.WALL_CORNER ||
                data.Type == eBuildingType.SPECIAL_SHOP ||
                data.Type == eBuildingType.BRAWL_MERMAID)
            {
                data.forceToGrid = true;
            }

            JSONObject dataRotation = buildingObj.GetField("rotation");
            if(dataRotation)
            {
                Quaternion rot = Quaternion.identity;

                if (data.Type == eBuildingType.WALL_CORNER)
                {
                    rot.x = dataRotation.GetFloat("x");
                    rot.y = dataRotation.GetFloat("y");
                    rot.z = dataRotation.GetFloat("z");
                    rot.w = dataRotation.GetFloat("w");
                }

                // On the evil camp we override the walls to be rotated to 90degrees for some reason, but somewhere in the process
                // we go sucks for us and 90 degree north is buggered.  It looks fine there but sure as shit doesn't look like it in the rest of the maps.
                // To fix this we're forcing rotations to only have up or 90 degrees north, and fixing the client to only allow them to be
                // placed that way.
                if ((data.Type == eBuildingType.WALL))
                {
                    float angleFromUp = Mathf.Abs(Quaternion.Angle(rot, Quaternion.identity));
                    float angleFrom90 = Mathf.Abs(Quaternion.Angle(rot, Quaternion.Euler(0, 90, 0)));
                    
                    if (angleFromUp > 0.1f && angleFrom90 > 0.1f)
                    {
                        bool bIsUpRotation = true;

                        // if we're at 45 - 135 degrees, pick the 90 rotation instead
                        if (angleFromUp > 45f && angleFromUp < 135f)
                        {
                            bIsUpRotation = false;
                        }

                        rot = (bIsUpRotation)
                            ? Quaternion.identity : Quaternion.Euler(0, 90, 0);
                    }
                }

                data.Rotation = rot;
            }

            data.RotationOffset = buildingObj.GetFloat("rotationoffset");

            data.HitPoints = buildingObj.GetInt("hitpoints", 100);

            BuildingLevel buildingLevelData = GetBuildingLevelDataFor(data.Type, data.Level);
            if (buildingLevelData != null)
            {
                data.GoldStorageSpace = buildingLevelData.storage1;
                data.RumStorageSpace = buildingLevelData.storage2;
            }
            else
            {
                data.GoldStorageSpace = 0;
                data.RumStorageSpace = 0;
            }

            int goldAmount = buildingObj.GetInt("goldamount");
            data.SetGoldAmount(goldAmount);

            int rumAmount = buildingObj.GetInt("rumamount");
            data.SetRumAmount(rumAmount);
            
            data.messageAuthor = buildingObj.GetString("messageauthor");
            data.messageAuthorName = buildingObj.GetString("messageauthorname");
            data.messageText = NetworkManager.SanitizeText(buildingObj.GetString("messagetext"));

            string amounts = buildingObj.GetString("giftamounts");
            if (!string.IsNullOrEmpty(amounts))
            {
                string[] buildingGiftAmounts = amounts.Split('|');
                if (buildingGiftAmounts.Length > 0)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int amount;
                        if (buildingGiftAmounts.Length > k && int.TryParse(buildingGiftAmounts[k], out amount))
                        {
                            switch ((RewardType)k)
                            {
                                case RewardType.Gold: data.giftGoldAmount = amount; break;
                                case RewardType.Rum: data.giftRumAmount = amount; break;
                                case RewardType.Coin: data.giftSkullsAmount = amount; break;
                            }
                        }
                    }
                }
            }

            data.Upgrading = buildingObj.GetBool("upgrading");
            
            if (buildingObj.HasField("construction_started"))
            {
                DateTime constructionStart = DateTime.MinValue;

                if (DateTime.TryParse(buildingObj["construction_started"].str, new System.Globalization.CultureInfo("fi-FI"), DateTimeStyles.None, out constructionStart))
                { 
                    data.ConstructionStarted = constructionStart;
                }
                else
                {
                    Debug.LogError("FAILED TO LOAD CONSTRUCTION START TIME, SHIT WILL HIT THE FAN! Saved value was: " + buildingObj["construction_started"].str);
                    data.ConstructionStarted = NetworkManager.GetCurrentUTCTime();
                }
            }
            else
            {
                data.ConstructionStarted = NetworkManager.GetCurrentUTCTime();
            }

            #region NEW ITEM DATA DECODING
            data.ItemStorageSpace = buildingObj.GetInt("item_storage_space",0);
            float itemAmount = buildingObj.GetFloat("item_amount",0f);
            data.SetItemAmount(itemAmount);

            if(buildingObj.HasField("item_collected_time"))
            {
                DateTime itemCollectTime = DateTime.MinValue;
                if(DateTime.TryParse(buildingObj["item_collected_time"].str, new System.Globalization.CultureInfo("fi-FI"), DateTimeStyles.None, out itemCollectTime))
                {
                    data.ItemCollectedTime = itemCollectTime;
                }
                else    
                {
                    data.ItemCollectedTime = NetworkManager.GetCurrentUTCTime();
                }
            }

            if(buildingObj.HasField("item_gen_next_time"))
            {
                DateTime itemGenTime = DateTime.MinValue;
                if(DateTime.TryParse(buildingObj["item_gen_next_time"].str, new System.Globalization.CultureInfo("fi-FI"), DateTimeStyles.None, out itemGenTime))
                {
                    data.ItemGenNextTime = itemGenTime;
                }
                else    
                {
                    data.ItemGenNextTime = NetworkManager.GetCurrentUTCTime().AddSeconds(1);
                }
            }
            #endregion

            JSONObject unitsQueue = buildingObj.GetField("unit_queue_list");
            if (unitsQueue)
            {
                for (int k = 0; k < unitsQueue.Count; k++)
                {
                    JSONObject element = unitsQueue.list[k];
                    if (element == null)
                    {
                        continue;
                    }

                    eCardName unitName = element.GetEnum<eCardName>("unit_type");
                    if (unitName != eCardName.NONE)
                    {
                        unitsList.Add(unitName);
                    }
                }

                // Support next queue time
                if (unitsQueue.Count > 0)
                {
                    JSONObject queueNextTime = buildingObj.GetField("unit_queue_next_time");
                    if (queueNextTime)
                    {
                        DateTime nextTime = DateTime.MaxValue;

                        if (DateTime.TryParse(queueNextTime.str, new CultureInfo("fi-FI"), DateTimeStyles.None, out nextTime))
                        { 
                            if (minNextTime >= nextTime)
                            {
                                minNextTime = nextTime;
                            }
                        }
                    }

                    foundUnitQueueBuildings.Add(data);
                }
            }

            // this is a hack -- I don't want to write a hack like this but screw it
            JSONObject raidMission = buildingObj.GetField("raidmission");
            if (raidMission != null && !raidMission.IsNull)
            {
                data.ActiveRaidMission = new BuildingData.RaidMission();

                DateTime endTime = DateTime.MinValue;

                if (raidMission["end_time"] && DateTime.TryParse(raidMission["end_time"].str, new System.Globalization.CultureInfo("fi-FI"), DateTimeStyles.None, out endTime))
                {
                    data.ActiveRaidMission.missionEndTime = endTime;
                }
                else
                {
                    data.ActiveRaidMission.missionEndTime = NetworkManager.GetCurrentUTCTime();
                }

                string missionID = raidMission.GetString("id");
                data.ActiveRaidMission.id = missionID;

                MissionManager.RaidCampMission rm = MissionManager.Instance.RaidCampMissions.Find(delegate (MissionManager.RaidCampMission m)
                {
                    return string.Equals(m.Id, missionID, StringComparison.Ordinal);
                });

                data.ActiveRaidMission.data = rm;
            }

            data.wallConnectionID = buildingObj.GetString("wall_connection_id");

            dataListToUse.Add(data);
        }

        if (barracks != null)
        {
            barracks.CreateTrainingQueue();

            for (int i = 0; i < unitsList.Count; i++)
            {
                barracks.AddToQueueWhenLoading(unitsList[i]);
            }


            if (unitsList.Count > 0)
            {
                if (minNextTime != DateTime.MaxValue)
                {
                    barracks.UnitQueueNextTime = minNextTime;
                }
                else
                {
                    barracks.UnitQueueNextTime = NetworkManager.GetCurrentUTCTime();
                }
            
                if (!foundUnitQueueBuildings.Contains(barracks))
                {
                    foundUnitQueueBuildings.Add(barracks);
                }
            }     
        }

        for (int i = 0; i < foundUnitQueueBuildings.Count; i++)
        {
            BuildingData item = foundUnitQueueBuildings[i];

            SetBuildingData(item, null);
        }
    }


    public void ResetData()
    {
        dataList.Clear();
    }

    public void LevelLoadStarted(LevelType type)
    {
        // We need this after Login is complete.
        if (GameManager.Instance && GameManager.Instance.CurrentLevel == null)
        {
            return;
        }
        // set before we try and load with buildings I hope 
        playerStrongholdIsLoaded = false;
        strongholdSceneLoaded = false;

        if (type == LevelType.PLAYER_STRONGHOLD)
        {
            OnOwnStrongholdLoadStarted();
        }
    }

    public void LevelLoaded(LevelData level)
    {
        // Only stop optimizer if we have started it
        if (optimizerRunning)
        {
            StopCoroutine(RunOptimizer());
            SetOptimizerRunning(false);
        }

        if (level.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            SceneScript ss = (SceneScript)FindObjectOfType(typeof(SceneScript));
            if (ss != null && ss.sceneId == 0)
            {      
                strongholdSceneLoaded = true;
                StartCoroutine(InitPlayerBuildings());
            }
        }
        else if (level.LevelType == LevelType.FRIEND_STRONGHOLD)
        {
            SpawnFriendBuildings(level.PlayerId);
        }
        else if (level.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            SpawnEnemyBuildings(level.PlayerId);
        }
        else if (level.LevelType == LevelType.EVIL_PIRATE_CAMP)
        {
            SetReceivedEvilBuildings(false);

            // Call Start Loading only if Conditions are correct (Player's FIRST evil level + not RAID TARGETED)
            if (level.LevelIdx == 1 && string.IsNullOrEmpty(level.PlayerId) && string.IsNullOrEmpty(level.PlayerName))
            {          
                StartLoadingEvilBuildings();
            }        
            else
            {
                // The camp keeps no buildings of its own: its loaded callback starts the loading of the scene's.
                StartCoroutine(spawnBuildings(new List<BuildingData>()));
            }
        }
        else if (level.LevelType == LevelType.REPLAY && ReplayManager.Instance.ReplayDataExists())
        {
            ReplayRecord record = ReplayManager.Instance.GetReplayRecord();
            if (record != null && record.m_LevelType == LevelType.EVIL_PIRATE_CAMP)
            {
                SetReceivedEvilBuildings(false);
                StartLoadingEvilBuildings();
            }
        }
    }

    public bool EvilCampBuildingsReceived
    {
        get { return evilCampBuildingsReceived; }
    }

    void SetReceivedEvilBuildings(bool value)
    {
        evilCampBuildingsReceived = value;

        if (LoadingScreen.instance)
        {
            if (!evilCampBuildingsReceived)
            {
                LoadingScreen.instance.Begin("EvilBuildingsLoaded", 1);
            }
            else
            {
                LoadingScreen.instance.Finish("EvilBuildingsLoaded");
            }
        }
    }

    void StartLoadingEvilBuildings()
    {
        if (GameManager.Instance.CurrentLevel == null)
        {
            return;
        }

        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.EVIL_PIRATE_CAMP)
        {
            return;
        }

        SetReceivedEvilBuildings(false);
        StartCoroutine(StartingLoadEvilBuildings());
    }

    IEnumerator StartingLoadEvilBuildings()
    {
        while (LevelLoader.instance && !LevelLoader.instance.done)
        {
            yield return null;
        }
        do
        {
            yield return null;
        }
        while (optimizerRunning);
        yield return null;
        yield return null;

        if (TutorialBuildings.instance)
        {
            TutorialBuildings.instance.Init();
        }

        // The buildings that the level's scene places are replaced by the camp's, of their level.
        foreach (Building b in FindObjectsOfType<Building>())
        {
            if (!ReplayManager.Instance.IsReplaying())
            {
                CodeSpawnBuilding(b.buildingType, b.Level, b.transform.position, b.transform.rotation, b.transform.localScale, b.buildingClass, b.LoadFromAssetBundle);
            }
            DestroyImmediate(b.gameObject);
        }
        SetReceivedEvilBuildings(true);
    }

    void CodeSpawnBuilding(eBuildingType type, int level, Vector3 pos, Quaternion rot, Vector3 scale, eBuildingClass buildingClass, bool loadFromAssetBundle)
    {
        if (GameManager.Instance.CurrentLevel == null)
        {
            return;
        }

        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.EVIL_PIRATE_CAMP)
        {
            return;
        }

        GameObject node = CreateBuilding(type);
       
        if(node != null)
        {
            node.transform.position = pos;
            node.transform.rotation = rot;
            node.transform.localScale = scale;

            Building building = node.GetComponentInChildren<Building>();
            if(building)
            {
                building.LoadFromAssetBundle = loadFromAssetBundle;

                // Fresh tuts spawn as enemy instead of "Evil",  The buildings are seen from 
                // everyones perspective so they can't make em evil team.
                if(TutorialsManager.Instance.FreshBeginning)
                {
                    building.SetEnemy();
                }
                else
                {
                    building.SetEvil();
                }

                BuildingData data = new BuildingData();
                data.Id = Guid.NewGuid().ToString();
                data.Type = type;
                data.Level = level;
                data.Position = pos;
                data.Rotation = rot;

                building.InitLevel = level;
                building.Data = data;
                building.buildingClass = buildingClass;
                building.ReloadLevelData();

                if (ReplayManager.Instance.NewRecordingExists())
                {
                    ReplayManager.Instance.RecordEvent(new SpawnBuildingEvent(node, type, level, node.transform.position, node.transform.rotation));
                }
            }
        }
    }

    // mansion level ===========================================
    public void InvalidateMansionLevel()
    {
        invalidateMansionLevel = true;
    }

    public int GetMansionLevel()
    {
        if (invalidateMansionLevel)
        {
            cachedMansionLevel = GetBuildingLevel(eBuildingType.MANSION);
            if (cachedMansionLevel <= 0)
            {
                cachedMansionLevel = 1;
            }
            
            invalidateMansionLevel = false;
            
            GameManager.CacheUpdateFrame = Time.frameCount;
        }
        return cachedMansionLevel;
    }

    public void InvalidateCarpenterLevel()
    {
        invalidateMaxCarpenters = true;
    }

    public int GetCarpenterLevel()
    {
        if (invalidateMaxCarpenters)
        {
            cachedMaxCarpenters = GetBuildingLevel(eBuildingType.CARPENTER);
            if (cachedMaxCarpenters <= 0)
            {
                cachedMaxCarpenters = 1;
            }

            invalidateMaxCarpenters = false;

            GameManager.CacheUpdateFrame = Time.frameCount;
        }
        return cachedMaxCarpenters;
    }

    // calculate level based on spawned buildings
    public int GetBuildingLevel(eBuildingType type)
    {
        int level = 0;
        for(int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if(data == null) continue;
            if(data.Type == type && data.Level > level)
            {
                level = data.Level;
            }
        }
        return level;
    }

    public int GetBuildingAmountByLevel(eBuildingType type, int minLevel)
    {
        int amount = 0;
        for (int i = 0; i < dataList.Count; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;

            if (data.BuildingType != type) continue;
            if (data.Level < minLevel) continue;
            amount++;
        }
        return amount;
    }

    public bool CanBuild(eBuildingType type, int level)
    {
        if (type == eBuildingType.BRAWL_MERMAID || type == eBuildingType.SPECIAL_SHOP)
            return false;

        BuildingBaseData building = buildings.GetBuildingByType(type);
        string t = string.Empty;
        return CanBuild(building, level, ref t, false);
    }

    public bool CanBuild(BuildingBaseData building, int level)
    {
        eBuildingType type = building.BuildingType;

        if (type == eBuildingType.BRAWL_MERMAID || type == eBuildingType.SPECIAL_SHOP)
            return false;

        string t = string.Empty;
        return CanBuild(building, level, ref t, false);
    }

    public bool CanBuild(eBuildingType type, int level, ref string reason, bool translate)
    {
        BuildingBaseData building = buildings.GetBuildingByType(type);
        return CanBuild(building, level, ref reason, translate);
    }

    public bool CanBuild(BuildingBaseData building, int level, ref string reason, bool translate)
    {
        if (building == null)
            return false;

        eBuildingType type = building.BuildingType;

        if (!TutorialsManager.Instance.AllowConstruction(type, level))
        {
            if (translate)
            {
                if (type == eBuildingType.LIGHTHOUSE)
                    reason = Language.Get("TUTORIAL_FINISH_FIRST", "Tutorial");
            }
            return false;
        }

        if (type == eBuildingType.LIGHTHOUSE && !NetworkManager.LighthouseEnabled)
        {
            if (translate)
            {
                reason = Language.Get("ERROR_DISABLED", "Errors");
            }
            return false;
        }

        List<BuildingRequirement> requirements = buildings.GetBuildingRequirements(building, level);
        if (requirements == null)
            return false;

        int buildingCount = GetBuildingCount(type);
        int mansionLevel = GetMansionLevel();

        for (int i = 0; i < requirements.Count; i++)
        {
            BuildingRequirement requirement = requirements[i];
            eBuildingRequirementType t = requirement.RequirementType;
            if (t == eBuildingRequirementType.MAX_AMOUNT)
            {
                if (buildingCount >= requirement.RequirementValue)
                {
                    if (translate)
                    {
                        int x = requirement.RequirementValue;
                        reason = Language.Get("MAX_BUILT", "Sheet1").Replace("{X}", x.ToString());
                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.MANSION_LEVEL)
            {
                if (mansionLevel < requirement.RequirementValue)
                {
                    if (translate)
                    {
                        if (level <= 0)
                        {
                            int x = requirement.RequirementValue;
                            reason = Language.Get("MANSION_LEVEL_NOT_MET_BUILD", "Sheet1").Replace("{X}", x.ToString());
                        }
                        else
                        {
                            string x = Language.Get("MANSION_LEVEL_NOT_MET_UPGRADE", "Sheet1");
                            reason = x.Replace("{X}", requirement.RequirementValue.ToString());
                        }

                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.PLAYER_LEVEL)
            {
                if (GameManager.Instance.GetPlayerLevel() < requirement.RequirementValue)
                {
                    if (translate)
                    {
                        reason = Language.Get("PLAYER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.ANTI_AIR_TOWER_LEVEL)
            {
                if(!CheckBuildingLevel(eBuildingType.ANTI_AIR_TOWER, requirement.RequirementValue))
                {
                    if (translate)
                    {
                        reason = Language.Get("ANTI_AIR_TOWER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.ARCHER_TOWER_LEVEL)
            {
                if(!CheckBuildingLevel(eBuildingType.ARCHER_TOWER, requirement.RequirementValue))
                {
                    if (translate)
                    {
                        reason = Language.Get("ARCHER_TOWER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.BARRACKS_LEVEL)
            {
                if(!CheckBuildingLevel(eBuildingType.BASIC_BARRACKS, requirement.RequirementValue))
                {
                    if (translate)
                    {
                        reason = Language.Get("BARRACKS_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.CANNON_TOWER_LEVEL)
            {
                if(!CheckBuildingLevel(eBuildingType.CANNON_TOWER, requirement.RequirementValue))
                {
                    if (translate)
                    {
                        reason = Language.Get("CANNON_TOWER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.VOODOO_TOWER_LEVEL)
            {
                if (!CheckBuildingLevel(eBuildingType.VOODOO_TOWER, requirement.RequirementValue))
                {
                    if (translate)
                    {
                        reason = Language.Get("VOODOO_TOWER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL)
            {
                if (!CheckBuildingMaxAmountByMansionLevel(type, buildingCount, mansionLevel))
                {
                    if (translate)
                    {
                        reason = Language.Get("MAX_BUILT", "Sheet1").Replace("{X}", buildingCount.ToString());
                    }
                    return false;
                }
            }
            else if (t == eBuildingRequirementType.IMPOSSIBLE)
            {
                if (translate)
                {
                    reason = Language.Get("MAX_BUILDING_LEVEL_REACHED", "Sheet1");
                }
                return false;
            }
        } // end for requirements

        if (type == eBuildingType.LIGHTHOUSE)
        {
            if(!NetworkManager.Instance.InternetReachable())
            {
                if (translate)
                {
                    reason = Language.Get("LIGHTHOUSE_REQUIRES_INTERNET", "Buildings");
                }
                return false;
            }
        }

        if(!GameManager.Instance.IsPremiumBuildingValid(type))
        {
            if (translate)
            {
                reason = Language.Get("NOT_AVAILABLE", "CardGame");
            }
            return false;
        }

        return true;
    }

    int GetBuildingCount(eBuildingType type)
    {
        if (buildingCountCacheFrame < Time.frameCount)
        {
            UpdateBuildingAmounts();
        }

        int amount;
        if (!buildingCountCache.TryGetValue(type, out amount))
        {
            return 0;
        }

        return amount;
    }

    void UpdateBuildingAmounts()
    {
        buildingCountCacheFrame = Time.frameCount;
        buildingCountCache.Clear();

        for (int i = 0, iend = dataList.Count; i < iend; i++)
        {
            BuildingData data = dataList[i];
            if (data == null) continue;

            eBuildingType type = data.Type;

            if(!buildingCountCache.ContainsKey(type))
            {
                buildingCountCache.Add(type, 1);
            }
            else
            {
                buildingCountCache[type] += 1;
            }
        }
    }

    bool CheckBuildingMaxAmountByMansionLevel(eBuildingType type, int buildings, int mansionLevel)
    {
        int max = this.buildings.GetBuildingMaxAmountByMansionLevel(type, mansionLevel);
        return buildings < max;
    }

    public bool CheckBuildingLevel(eBuildingType type, int requiredLevel)
    {
        // loop through every instance also found not placed yet
        for (int i = 0, iend = dataList.Count; i < iend; i++)
        {
            BuildingData data = dataList[i];
            if (data == null)
                continue;

            if (data.Type != type)
                continue;
        
            if (data.Level >= requiredLevel)
                return true;
        }

        return false;
    }

    public bool CanUpgradeToLevel(eBuildingType type, int level)
    {
        if (!TutorialsManager.Instance.AllowConstruction(type, level))
            return false;

        List<BuildingRequirement> requirements = buildings.GetBuildingRequirements(type, level);
        if (requirements == null)
            return false;

        for (int i = 0; i < requirements.Count; i++)
        {
            BuildingRequirement requirement = requirements[i];
            if (requirement == null)
                continue;

            eBuildingRequirementType t = requirement.RequirementType;

            // max level buildings
            if (t == eBuildingRequirementType.IMPOSSIBLE)
            {
                return false;
            }
        }
        return true;
    }

    public int AddGoldToStorages(int goldAmount)
    {
        InvalidateGoldAmount();

        int resultAmount = goldAmount;

        foreach (var d in dataList.Where(x => (x.GetGoldStorageSpace(true) > 0)))
        {
            if (d.GetGoldStorageSpace(true) > 0)
            {
                int tempAmount = d.AddGold(resultAmount);
                if (tempAmount != resultAmount )
                {
                    SetBuildingData(d);
                }
                resultAmount = tempAmount;
                if (resultAmount <= 0)
                {
                    break;
                }
            }
        }

        if (resultAmount > 0)
        {
            for (int i = 0; i < dataList.Count; i++ )
            {
                BuildingData d = dataList[i];
                if (d == null)
                        continue;

                if (d.Type == eBuildingType.MANSION)
                    continue;

                if (d.GetGoldStorageSpace(true) > 0)
                {
                    int tempAmount = d.AddGold(resultAmount);
                    if (tempAmount != resultAmount)
                    {
                        SetBuildingData(d);
                    }
                    resultAmount = tempAmount;

                    if (resultAmount <= 0)
                    {
                        break;
                    }
                }
            }
        }

        return resultAmount;
    }

    public void RemoveGoldFromStorages(int goldAmount)
    {
        InvalidateGoldAmount();

        int leftToRemove = goldAmount;

        for(int i = 0; i < dataList.Count; i++)
        {
            BuildingData d = dataList[i];
            if (d == null)
                continue;

            if (d.Type == eBuildingType.MANSION)
                continue;

            if (d.GoldAmount > 0)
            {
                int tempAmount = leftToRemove;
                leftToRemove = d.RemoveGold(leftToRemove);
                if (tempAmount != leftToRemove )
                {
                    SetBuildingData(d);
                }

                if (leftToRemove <= 0)
                {
                    break;
                }
            }
        }

        if (leftToRemove > 0)
        {
            foreach (var d in dataList.Where(x => (x.GoldAmount > 0)))
            {
                if (d.GoldAmount > 0)
                {
                    int tempAmount = leftToRemove;
                    leftToRemove = d.RemoveGold(leftToRemove);
                    if (tempAmount != leftToRemove)
                    {
                        SetBuildingData(d);
                    }
                    if (leftToRemove <= 0)
                    {
                        break;
                    }
                }
            }
        }
    }


    public void InvalidateGoldAmount()
    {
        invalidateGoldAmount = true;
    }

}
