/*
 * Applies server-sent settings, keeps the player's colony progress, loads PvE level rewards and XP
 * level thresholds, and resolves the player id before player data is requested. Colony state lives
 * in _colonyData. LoadColonies fills it through OnColoniesLoaded, GetColonyForSceneWithName finds
 * or adds entries, and PostNewStateOfColonyData pushes one entry back to the server. PvE and XP
 * tables come from DatasetLoader. If the dataset is not loaded yet, a one-shot OnFallback handler
 * waits for it and then requests the named set. XP data ends in CheckIfUserLevelUp, which queues
 * reached levels in availableLevelUps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Callback from server with new values for data table "fod"
    /// </summary>
    /// <param name="response"></param>
	void OnDatatableFod( string response )
	{
		// A destroyed MonoBehaviour compares equal to null in Unity, so a response that arrives
		// after this object is gone is dropped here.
		if(this == null)
            return;

        JSONObject json = new JSONObject(response);
        // The key must be present and the value present and not JSON null; any key not matched
        // below is ignored.
        if (json.HasField("key") && json.HasField("value") && !json["value"].IsNull)
        {
            if (json["key"].str == "1x1_WALLS")
            {
                // A value that is not a boolean falls back to false here, which turns 1x1 walls
                // off.
                BuildingManager.use1x1walls = json.GetBool("value", false);
            }
            else if (json["key"].str == "TOPLIST_BROWSE_PRICE_RUM")
            {
                json.GetField(ref this.topListBrowsePriceRum, "value");
            }
            else if (json["key"].str == "PEARL_REWARD_RAT")
            {
                json.GetField(ref this.pearlPerRat, "value");
            }
            else if (json["key"].str == "PEARL_REWARD_SEAGULL")
            {
                json.GetField(ref this.pearlPerSeagull, "value");
            }
            else if (json["key"].str == "PEARL_REWARD_CHEST")
            {
                json.GetField(ref this.pearlPerChest, "value");
            }
            else if (json["key"].str == "FRIEND_INV_POLL_TIME")
            {
                float pollTime = json["value"].f;
                // pollInterval stores what Yielders.Get returns for the float, not the raw number.
                this.pollInterval = Yielders.Get(pollTime);
            }
            else if (json["key"].str == "FACEBOOK_FRIEND_INVITE_IMAGE")
            {
                json.GetField(ref this.FacebookFriendInviteImage, "value");
            }
            else if (json["key"].str == "FACEBOOK_FRIEND_INVITE_URL")
            {
                json.GetField(ref this.FacebookFriendInviteUrl, "value");
            }
            else if (json["key"].str == "SFL")
            {
                json.GetField(ref this.screenFrequencyLow, "value");
            }
            else if (json["key"].str == "SFH")
            {
                json.GetField(ref this.screenFrequencyHigh, "value");
            }
        }
	}

    public void AddSocialIdToPlayer(string socialId)
    {
    }  
    
    public void DeclineSocialAccount(string socialId)
    {
    }

    /// <summary>
    /// Response to /colonies/player_ID
    /// </summary>
    /// <param name="response"></param>
    public void OnColoniesLoaded(string response)
    {
        // bail?
        JSONObject json = new JSONObject(response);
        // An unparsable or empty response returns before _colonyData.Clear(), so the colonies already
        // held stay in place.
        if (json == null || json.Count <= 0)
        {
            Debug.Log("Error parseing response in OnColoniesLoaded");
            return;
        }

        // get data
        JSONObject dataResponse = json.GetField("colonies");
        // An empty colonies array is treated as an error too, so a response listing no colonies
        // keeps the previous list rather than clearing it.
        if (!dataResponse || dataResponse.list == null || dataResponse.list.Count == 0)
        {
            Debug.Log("Error parsing colonies in OnColoniesLoaded");
            return;
        }

        // save colonies
        _colonyData.Clear();
        // Each entry builds a fresh ColonyData, and a field is copied only when GetField finds it.
        // A missing key leaves that property at its ColonyData default, not at the local defaults
        // below.
        for (int i = 0; i < dataResponse.list.Count; i++)
        {
            JSONObject value = dataResponse[i];
            if (!value)
            {
                continue;
            }

            // for readablility
            ColonyData colony = new ColonyData();
            string colonyId = string.Empty;
            string colonyDifficulty = string.Empty;
            int colonySceneId = 0;
            bool colonyConquered = false;
            bool colonyUnlocked = false;
            int colonyStars = 0;
            int colonyPercentageDone = 0;
            int colonyRumLooted = 0;
            int colonyGoldLooted = 0;
            int colonyTries = 0;

            // parse
            if (value.GetField(ref colonyId, "id"))
            {
                colony.ColonyId = colonyId;
            }
            if (value.GetField(ref colonyDifficulty, "difficulty"))
            {
                eColonyDifficulty colonyDifficultyEnum = eColonyDifficulty.EASY;
                // A difficulty string that does not parse leaves colony.Difficulty untouched, so
                // the default EASY local is never applied.
                if (ToolKit.TryParseEnum<eColonyDifficulty>(ref colonyDifficultyEnum, colonyDifficulty))
                {
                    colony.Difficulty = colonyDifficultyEnum;
                }
            }
            if (value.GetField(ref colonySceneId, "scene_id"))
            {
                colony.SceneId = colonySceneId;
            }
            if (value.GetField(ref colonyConquered, "conquered"))
            {
                colony.IsConquered = colonyConquered;

                // check if we conquered atleast a single level
                if (colony.IsConquered)
                {
                    // isConquerAward is only ever set to true here. One conquered colony anywhere
                    // in the response turns it on, and nothing in this method resets it.
                    isConquerAward = true;
                    // UnlockNextColony runs before this colony is added to _colonyData at the end
                    // of the loop.
                    UnlockNextColony(colony.ColonyId);
                }
            }
            if (value.GetField(ref colonyUnlocked, "unlocked"))
            {
                colony.IsUnlocked = colonyUnlocked;

                // if its unlocked unlocked next colony
                if (colony.IsUnlocked)
                {
                    // A colony that is both conquered and unlocked calls UnlockNextColony twice
                    // with the same id.
                    UnlockNextColony(colony.ColonyId);
                }
            }
            if (value.GetField(ref colonyStars, "stars"))
            {
                colony.Stars = colonyStars;
            }
            if (value.GetField(ref colonyPercentageDone, "percentage"))
            {
                colony.Percentage = colonyPercentageDone;
            }
            if (value.GetField(ref colonyRumLooted, "rum_looted"))
            {
                colony.RumLooted = colonyRumLooted;
            }
            if (value.GetField(ref colonyGoldLooted, "gold_looted"))
            {
                colony.GoldLooted = colonyGoldLooted;
            }
            if (value.GetField(ref colonyTries, "tries"))
            {
                colony.Tries = colonyTries;
            }

            // add it to our list
            _colonyData.Add(colony);
        }
    }

    /// <summary>
    /// Load colony data
    /// </summary>
    public void LoadColonies()
    {
        // The player id is part of the URL, and the response is handled by OnColoniesLoaded.
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/colonies/" + Instance.GetPlayerId(), null, OnColoniesLoaded));
    }

    /// <summary>
    /// Load level data
    /// </summary>
    /// <param name="response"></param>
    void LoadLevelData(string response)
    {
        JSONObject json = new JSONObject(response);
        if (json == null)
            return;

        JSONObject dataJ = json.GetField("data");
        // Entries are only ever added to _pveLevelsData, never removed. A failed or empty load
        // leaves earlier data in place.
        if (!dataJ || dataJ.list == null)
            return;

        for (int i = 0; i < dataJ.list.Count; i++)
        {
            JSONObject element = dataJ.list[i];
            if (!element) continue;

            JSONObject levelIdJ = element.GetField("level_id");

            // Only elements with a string level_id are stored; missing gold or rum amounts become
            // 0.
            if (levelIdJ && levelIdJ.IsString)
            {
                var pveLevelData = new PveLevelData();
                element.GetField(ref pveLevelData.goldAmount, "gold", 0);
                element.GetField (ref pveLevelData.rumAmount, "rum", 0);
                // The first entry seen for a level id wins, and later duplicates are skipped, even
                // across reloads.
                if (!_pveLevelsData.ContainsKey(levelIdJ.str))
                    _pveLevelsData.Add(levelIdJ.str, pveLevelData);
            }
        }
    }

    internal void LoadLevelConfig()
    {
        // When the dataset is ready the request goes out at once. Otherwise LoadPveDatasets waits
        // on OnFallback while a dataset load is started.
        if (DatasetLoader.IsLoaded)
        {
            LoadPveDatasets();
        }
        else
        {
            // something changes? wait for the dataset
            DatasetLoader.OnFallback += LoadPveDatasets;

            // make sure to load the dataset
            NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
        }
    }

    void LoadPveDatasets()
    {
        // The handler unsubscribes before requesting, so one OnFallback event leads to one
        // pve_data request per subscription made by LoadLevelConfig.
        DatasetLoader.OnFallback -= LoadPveDatasets;
        DatasetLoader.RequestDataset("pve_data", LoadLevelData);
    }

    internal PveLevelData GetLevelData ( string levelID )
    {
        // Returns null for unknown ids, and for every id until LoadLevelData has run, so callers
        // must check.
        if( _pveLevelsData.ContainsKey( levelID ) )
            return _pveLevelsData[ levelID ];
        else
            return null;
    }

    internal List<ColonyData> GetColonies()
    {
        // This is the live list, not a copy. ClearColonies and OnColoniesLoaded clear the same
        // list a caller may be holding.
        return _colonyData;
    }

    private int GetDifficultyInt(eColonyDifficulty difficulty , int weight)
    {
        int retursnVal = 3;
        // Maps EASY to 3, MEDIUM to 4 and HARD to 5; any other value keeps the starting 3.
        switch (difficulty)
        {
            case eColonyDifficulty.EASY:
                retursnVal = 3;
                break;
            case eColonyDifficulty.MEDIUM:
                retursnVal = 4;
                break;
            case eColonyDifficulty.HARD:
                retursnVal = 5;
                break;
            default:
                break;
        }
        return retursnVal;
    }

    private eColonyDifficulty GetDifficultyEnum(int value)
    {
        // Maps 0 to EASY, 1 to MEDIUM and 2 to HARD; any other number, negative included, also
        // gives EASY.
        switch (value)
        {
            case 0:
                return eColonyDifficulty.EASY;
            case 1:
                return eColonyDifficulty.MEDIUM;
            case 2:
                return eColonyDifficulty.HARD;
            default:
                break;
        }
        return eColonyDifficulty.EASY;
    }

    /// <summary>
    /// Example: colony "c1" stored with SceneId 4 and a scene whose build index is now 6. The
    /// stored object gets SceneId 6, is posted, and is returned.
    /// </summary>
    internal ColonyData GetColonyForSceneWithName(string sceneName, string colonyID , int difficulty , bool unlock)
    {
        int sceneIndex = BuildScenes.Instance.GetIndexOfLevel(sceneName);
        eColonyDifficulty colonyDifficulty = GetDifficultyEnum(difficulty);

        // get the colony
        var foundColony = from data in _colonyData
                          where data.ColonyId == colonyID
                          select data;

        // The LINQ query runs lazily here and returns on the first match. For an existing colony
        // the difficulty and unlock arguments are not applied.
        foreach (ColonyData data in foundColony)
        {
            if (data.SceneId != sceneIndex)
            {
                data.SceneId = sceneIndex;
                PostNewStateOfColonyData(data);
            }
            return data;
        }

        // return empty colony
        ColonyData colony = new ColonyData(colonyID, colonyDifficulty, sceneIndex, unlock, false, 0, 0, 0);

        // if unlock we want to save it
        if (unlock)
        {
            // The body uses the same keys that OnColoniesLoaded parses, with all progress values
            // at zero.
            JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
            jsonData.AddField("id", colonyID);
            jsonData.AddField("difficulty", colonyDifficulty.ToString());
            jsonData.AddField("scene_id", sceneIndex);
            jsonData.AddField("unlocked", unlock);
            jsonData.AddField("conquered", false);
            jsonData.AddField("percentage", 0);
            jsonData.AddField("stars", 0);
            jsonData.AddField("gold_looted", 0);
            jsonData.AddField("rum_looted", 0);
            jsonData.AddField("tries", 0);

            Hashtable postData = new Hashtable();
            postData.Add("id", Instance.GetPlayerId());
            postData.Add("data", jsonData.Print(false));
            // The player id and the compact JSON text travel as separate form entries.
            NetworkManager.Instance.BeginNetworkRequest(new CreateColonyRequest(postData, null, false));
        }

        // add colony to collection
        _colonyData.Add(colony);
        return colony;
    }

    /// <summary>
    /// Clear colonies
    /// </summary>
    internal void ClearColonies()
    {
        // Clears the shared list in place, so any reference from GetColonies sees it empty.
        _colonyData.Clear();
    }

    /// <summary>
    /// Post data to back end
    /// </summary>
    /// <param name="data"></param>
    internal void PostNewStateOfColonyData(ColonyData data)
    {
        // craft json
        JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
        // Sends the whole colony state, not just changed fields. Difficulty goes as its enum name,
        // which TryParseEnum in OnColoniesLoaded reads back.
        jsonData.AddField("id", data.ColonyId);
        jsonData.AddField("difficulty", data.Difficulty.ToString());
        jsonData.AddField("scene_id", data.SceneId);
        jsonData.AddField("unlocked", data.IsUnlocked);
        jsonData.AddField("conquered", data.IsConquered);
        jsonData.AddField("percentage", data.Percentage);
        jsonData.AddField("stars", data.Stars);
        jsonData.AddField("gold_looted", data.GoldLooted);
        jsonData.AddField("rum_looted", data.RumLooted);
        jsonData.AddField("tries", data.Tries);

        Hashtable postData = new Hashtable();
        postData.Add("id", Instance.GetPlayerId());
        postData.Add("data", jsonData.Print(false));
        NetworkManager.Instance.BeginNetworkRequest(new ColonyRequest(data.ColonyId, postData, null, false));
    }

    /// <summary>
    /// Load XP levels from the server
    /// </summary>
    internal void LoadXPLevelData()
    {
        // Same wait-then-request pattern as LoadLevelConfig, only with a different final
        // DatasetLoader argument.
        if (DatasetLoader.IsLoaded)
        {
            LoadXpLevelDatasets();
        }
        else
        {
            DatasetLoader.OnFallback += LoadXpLevelDatasets;
            NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 100000));
        }
    }

    private void LoadXpLevelDatasets()
    {
        // Unsubscribing first keeps later OnFallback events from requesting xplevels again.
        DatasetLoader.OnFallback -= LoadXpLevelDatasets;
        DatasetLoader.RequestDataset("xplevels", LoadXPLevelsFromString);
    }

    private void LoadXPLevelsFromString(string response)
    {
        LoadXPLevelsFromJSON(new JSONObject(response));
    }

    /// <summary>
    /// Load XP levels from JSON object
    /// </summary>
    /// <param name="response"></param>
    private void LoadXPLevelsFromJSON(JSONObject response)
    {
        if (response == null)
        {
            Debug.LogError(name + ".LoadXPLevelsFromJSON() got nothing");
            return;
        }
        JSONObject xplevels = response.GetField("xplevels");

        // A missing or empty xplevels field returns before the next-boundary update and the
        // level-up check.
        if (!xplevels || xplevels.Count <= 0)
        {
            return;
        }

        for (int i = 0; i < xplevels.list.Count; i++)
        {
            JSONObject element = xplevels.list[i];
            if (!element) continue;

            XpLevel singleLevel = new XpLevel();

            element.GetField(ref singleLevel.xplevel, "xplevel");
            element.GetField(ref singleLevel.requiredxp, "requiredxp");
            element.GetField(ref singleLevel.mansionlevel, "mansionlevel");
            element.GetField(ref singleLevel.rewardgold, "rewardgold");
            element.GetField(ref singleLevel.rewardrum, "rewardrum");
            element.GetField(ref singleLevel.rewardskulls, "rewardskulls");

            // Entries are keyed by their own xplevel, so a later duplicate overwrites an earlier
            // one. An element without xplevel is stored under XpLevel's default value.
            xpLevelInfo[singleLevel.xplevel] = singleLevel;
        }
        // Example: at player level 3 the boundary becomes requiredxp of entry 4. If entry 4 is
        // absent, the boundary is left as it was.
        if (xpLevelInfo.ContainsKey(GetPlayerLevel() + 1))
        {
            SetNextXpBoundary(xpLevelInfo[GetPlayerLevel() + 1].requiredxp);
        }
        // The check runs after the table is filled, because it walks xpLevelInfo.
        CheckIfUserLevelUp();
    }

    /// <summary>
    /// check if user is in a level
    /// </summary>
    internal void CheckIfUserLevelUp()
    {
        int currLevel = GetPlayerLevel();
        // Levels below 1 are treated as not yet set, and nothing is queued.
        if (currLevel < 1)
        {
            return;
        }

        int searchLevel = currLevel + 1;

        // The walk goes up one level at a time and stops at the first missing level or unmet
        // threshold. Example: level 2 with 500 XP, where levels 3, 4 and 5 need 300, 450 and 600,
        // queues 3 and 4 and stops at 5.
        while (true)
        {
            if (!xpLevelInfo.ContainsKey(searchLevel))
            {
                break;
            }
            if (xpLevelInfo[searchLevel].requiredxp > GetCurrentExperience())
            {
                break;
            }

            // check if we do not have a level up level already
            bool foundLevelInStorage = false;
            for (int i = 0; i < availableLevelUps.Count; i++)
            {
                if (availableLevelUps[i] == searchLevel)
                {
                    foundLevelInStorage = true;
                    break;
                }
            }

            // add it
            if (!foundLevelInStorage)
            {
                // A level already queued is not added again, and ShowUnitIntros runs once for each
                // newly added level.
                availableLevelUps.Add(searchLevel);

                // enable levelup icon
                ShowUnitIntros();
            }
            searchLevel++;
        }
    }

    private void ShowLevelUpWindow(XpLevel lvl)
    {
        UIPanel levelWindow = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.LEVEL_UP, true);
        if (levelWindow)
        {
            LevelUpWindow levelUpWindow = levelWindow.GetComponent<LevelUpWindow>();
	        if(levelUpWindow)
	        {
                // The heading shows GetPlayerLevel() at call time, not lvl.xplevel; only the
                // rewards come from lvl. If the panel or component is missing, nothing is shown
                // and no error is raised.
                levelUpWindow.SetLevelText(Language.Get("LEVEL_UP_LEVEL") + " " + GetPlayerLevel());
                levelUpWindow.SetRewardTexts(lvl.rewardgold, lvl.rewardrum, lvl.rewardskulls);
	        }
        }
    }

    /// <summary>
    /// Actually load player data goal is to know what to ask the server for within the new data system
    /// </summary>
    internal void LoadPlayerData()
    {
        // always save your own start
        SeedPlayerNamesWithOwnId(false);

        // A non-empty member key is recorded as the linked account before the player id is
        // resolved.
        if(!string.IsNullOrEmpty(NetworkManager.Instance.GetMemberKey()))
        {
            LocalPlayerData.SetLinkedAccountId( NetworkManager.Instance.GetMemberKey() );
        }
        
        string playerId = NetworkManager.Instance.PlayerId();
        if(NetworkManager.IsAValidPlayerId(playerId))
        {
            // If the network id matches the stored local id, the method returns with no loading
            // screen and no data request.
            if(LocalPlayerData.GetPlayerId() == playerId)
            {
                return;
            }
            
            if(LoadingScreen.instance)
            {
                LoadingScreen.instance.Begin("PlayerDataLoaded", 1f);
            }
            
            // Wraps the id in the same JSON shape as the cached file and the server response, so
            // OnPlayerIdReceived handles all three sources alike.
            OnPlayerIdReceived("{\"version\":" + 1 + ",\"playerid\":\"" + playerId + "\"}");
            return;
        }

        if(LoadingScreen.instance)
        {
            LoadingScreen.instance.Begin("PlayerDataLoaded", 1f);
        }
        
        Debug.LogError(name + ": Didn't get player id from network?!");
        
        // This is the file written by OnPlayerIdReceived; when it exists, the network request is
        // skipped.
        string fileName = Path.Combine(Application.persistentDataPath, "playerId.json");
        if(File.Exists(fileName))
        {
            OnPlayerIdReceived(File.ReadAllText(fileName));
        }
        else
        {
            NetworkManager.Instance.BeginNetworkRequest(new PlayerRequest(OnPlayerIdReceived, true));
        }
    }

    private void OnPlayerIdReceived(string response)
    {
        JSONObject json = new JSONObject(response);
        if (!json)
        {
            return;
        }
        
        JSONObject playerIdObj = json.GetField("playerid");
        // A response without a string playerid is dropped, and no player data is requested.
        if(!playerIdObj || !playerIdObj.IsString)
        {
            return;
        }

        string fileName = Path.Combine(Application.persistentDataPath, "playerId.json");
        // The file is written only when absent, so the first id saved is kept even when a
        // different id arrives later.
        if(!File.Exists(fileName))
        {
            File.WriteAllText(fileName, json.Print(false));
        }
        
        // Player data is always requested for the id just parsed, whatever the cached file holds.
        NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(playerIdObj.str, true, playerDataReceived));
    }
}
