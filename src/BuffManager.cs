/*
 * Keeps one persistent instance that loads the catalogue of static buffs from the server and
 * tracks two sets of active buffs: the local player's and those of the player whose level is
 * loaded (the friend container). Awake waits for the player to load. Once BuildingManager exists
 * it subscribes to building and active-buff events. When buildings load and a lighthouse exists it
 * requests "/buffstats", and the parsed catalogue then triggers the player's active-buff request.
 * The returned ticket is matched in ActiveBuffsReceived, which starts a one-second coroutine that
 * drops expired player buffs. The query methods return neutral values (1, false, a fresh
 * ActiveBuff) when a container is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Object = UnityEngine.Object;

public class BuffManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to pass PreInit; later copies destroy themselves instead of
    /// replacing it.
    /// </summary>
    private static BuffManager instance;

    internal static Action OnBuffListChanged;
    internal static Action<BuffID, bool, bool> OnBuffStateChanged;

    /// <summary>
    /// Filled once by buffStatsCallback. BuffShop sorts this same list in place, so its order can
    /// change after loading.
    /// </summary>
    internal List <StaticBuff> _staticBuffList = new List<StaticBuff>();

    /// <summary>
    /// Set after parsing; it is cleared again only when the follow-up request for the player's
    /// active buffs reports failure.
    /// </summary>
    internal bool StaticBuffListReceived = false;

    private ActiveBuffContainer playerActiveBuffs = new ActiveBuffContainer();
    private ActiveBuffContainer friendActiveBuffs = new ActiveBuffContainer();

    /// <summary>
    /// -1 means no request is pending. RequestActiveBuffs writes the ticket through ref, and
    /// ActiveBuffsReceived compares it and resets it to -1.
    /// </summary>
    private int playerActiveBuffContainerTicket = -1;
    private int friendActiveBuffContainerTicket = -1;

    /// <summary>
    /// Guards Timer so that at most one expiry coroutine runs.
    /// </summary>
    private bool isCoroutineRunning = false;

    private GameObject atlasObject;
    private GameObject guiAtlasObject;
    private GameObject marketAtlasObject;

    private UIAtlas atlas;
    private UIAtlas guiAtlas;
    private UIAtlas marketAtlas;

    /// <summary>
    /// Held in a field and reused on every tick of Timer.
    /// </summary>
    private WaitForSeconds coroutineUpdateTimer = Yielders.Get(1f);

    public static BuffManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Returns false for a duplicate so that Awake stops before subscribing to any event.
    /// </summary>
    private bool PreInit()
    {
        if (instance != null)
        {
            Destroy(gameObject);

            return false;
        }

        ToolKit.DontDestroyOnLoad(gameObject);

        instance = this;

        return true;
    }

    private void Awake()
    {
        if (!PreInit())
            return;

        // Subscribes first and then checks PlayerLoaded, so a player that finished loading before
        // Awake is still handled.
        GameManager.onPlayerLoaded += OnPlayerLoaded;

        if (GameManager.PlayerLoaded)
            OnPlayerLoaded();

        // Each atlas may fail to load; SetActiveBuffIcon does nothing unless all three were found.
        atlasObject = Resources.Load("Atlas/GUIAtlasNew") as GameObject;
        guiAtlasObject = Resources.Load("Atlas/MiscAtlas") as GameObject;
        marketAtlasObject = Resources.Load("Atlas/Market") as GameObject;

        if (atlasObject != null)
        {
            atlas = atlasObject.GetComponent<UIAtlas>();
        }
        if (guiAtlasObject != null)
        {
            guiAtlas = guiAtlasObject.GetComponent<UIAtlas>();
        }
        if (marketAtlasObject != null)
        {
            marketAtlas = marketAtlasObject.GetComponent<UIAtlas>();
        }
    }

    private void OnPlayerLoaded()
    {
        StartCoroutine(LateLoadBuff());
    }

    /// <summary>
    /// Polls one frame at a time until BuildingManager.Instance is non-null, because
    /// BuildingsLoaded calls HasLighthouse on it. The containers are then recreated, which discards
    /// any earlier buff state.
    /// </summary>
    IEnumerator LateLoadBuff()
    {
        while (BuildingManager.Instance == null)
            yield return null;

        ActiveBuffContainer.OnActiveBuffsReceived += ActiveBuffsReceived;
        BuildingManager.onBuildingsLoaded += BuildingsLoaded;

        playerActiveBuffs = new ActiveBuffContainer();
        friendActiveBuffs = new ActiveBuffContainer();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            GameManager.onPlayerLoaded -= OnPlayerLoaded;
            if (!StaticBuffListReceived)
            {
                ActiveBuffContainer.OnActiveBuffsReceived -= ActiveBuffsReceived;
            }
            BuildingManager.onBuildingsLoaded -= BuildingsLoaded;
        }
    }

    /// <summary>
    /// Without a lighthouse it stays subscribed, so a later building load tries again. With one, it
    /// sends the stats request once and unsubscribes.
    /// </summary>
    private void BuildingsLoaded(bool success)
    {
        if (!BuildingManager.Instance.HasLighthouse())
            return;

        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/buffstats", null,
            buffStatsCallback, false, 0));

        BuildingManager.onBuildingsLoaded -= BuildingsLoaded;
    }

    private void buffStatsCallback(string result)
    {
        // The "this == null" check catches a destroyed Unity object when the callback arrives
        // late. A response without a list of entries is dropped.
        if (this == null || StaticBuffListReceived || result == null)
            return;

        JSONObject rootNode = new JSONObject(result);
        var dataList = rootNode.list;
        if (dataList == null || dataList.Count == 0)
            return;

        // An entry whose ID, category, yield type or currency fails to parse is skipped whole.
        // Missing numeric fields become 0 through GetInt, and missing strings become empty through
        // GetString.
        for (int i = 0; i < dataList.Count; i++)
        {
            StaticBuff staticBuff = new StaticBuff();
            staticBuff.Init();

            if (!ToolKit.TryParseEnum(ref staticBuff.buffId, GetString(dataList[i], "ID")))
            {
                LogError("BuffID");
                continue;
            }
            if (!ToolKit.TryParseEnum(ref staticBuff.buffCategory, GetString(dataList[i], "category")))
            {
                LogError("BuffCategory");
                continue;
            }
            if (!ToolKit.TryParseEnum(ref staticBuff.yieldType, GetString(dataList[i], "yield_type")))
            {
                LogError("buffYieldType");
                continue;
            }
            if (!ToolKit.TryParseEnum(ref staticBuff.resourceType, GetString(dataList[i], "currency")))
            {
                LogError("InGameCurrency");
                continue;
            }
            staticBuff.buffYield = GetInt(dataList[i], "yield");
            staticBuff.buffPriceResource = GetInt(dataList[i], "price");
            staticBuff.buffDuration = GetInt(dataList[i], "duration");
            staticBuff.buffNameLocalizationId = GetString(dataList[i], "LOCALIZATION");
            staticBuff.buffPriority = GetInt(dataList[i], "priority");
            staticBuff.levelReq = GetInt(dataList[i], "level_req");

            if (_staticBuffList != null)
            {
                _staticBuffList.Add(staticBuff);
            }
        }

        StaticBuffListReceived = true;

        // The player's active buffs are requested only when at least one entry parsed. If all
        // entries failed, the list stays empty and the flag stays true.
        if (_staticBuffList != null && _staticBuffList.Count > 0 && GameManager.Instance != null &&
            playerActiveBuffs != null &&
            !playerActiveBuffs.RequestActiveBuffs(GameManager.Instance.GetPlayerId(), ref playerActiveBuffContainerTicket))
        {
            StaticBuffListReceived = false;
        }
    }

    /// <summary>
    /// A ticket can match the player container, the friend container or neither. Only a player
    /// reply starts the expiry timer.
    /// </summary>
    private void ActiveBuffsReceived(int ticket)
    {
        if (playerActiveBuffContainerTicket == ticket)
        {
            playerActiveBuffContainerTicket = -1;
            ShowCooldownTimer();
        }
        if (friendActiveBuffContainerTicket == ticket)
        {
            friendActiveBuffContainerTicket = -1;
        }
    }

    internal void ShowCooldownTimer()
    {
        if (!isCoroutineRunning)
            StartCoroutine(Timer());
    }

    /// <summary>
    /// The flag is set inside the coroutine, so it stays false if the container is null and the
    /// coroutine exits at once. After that, the loop checks the player's buffs once per second.
    /// </summary>
    IEnumerator Timer()
    {
        if (playerActiveBuffs == null)
            yield break;

        isCoroutineRunning = true;

        while (isCoroutineRunning)
        {
            yield return coroutineUpdateTimer;

            for (int i = 0; i < playerActiveBuffs.activeBuffs.Count; i++)
            {
                ActiveBuff activeBuff = playerActiveBuffs.activeBuffs[i];
                // Compares each buff's end time with NetworkManager's UTC clock and removes the
                // buff once that time has passed.
                if (activeBuff.endTime < NetworkManager.GetCurrentUTCTime())
                {
                    playerActiveBuffs.RemoveBuff(playerActiveBuffs.activeBuffs[i].buff, true, true);
                }
            }
        }
    }

    /// <summary>
    /// Requests the friend container for GameManager's CurrentLevel.PlayerId, and only after the
    /// catalogue has loaded.
    /// </summary>
    internal void RequestActiveBuffsForPlayer(string playerID)
    {
        if (_staticBuffList != null && _staticBuffList.Count > 0 && GameManager.Instance != null &&
            friendActiveBuffs != null && GameManager.Instance.CurrentLevel != null)
        {
            friendActiveBuffs.RequestActiveBuffs(GameManager.Instance.CurrentLevel.PlayerId, ref friendActiveBuffContainerTicket);
        }
    }

    /// <summary>
    /// Looks only at the friend container, not at the player's own buffs.
    /// </summary>
    internal bool HasBuffCategoryActive(BuffCategory cat)
    {
        if (friendActiveBuffs != null)
        {
            return friendActiveBuffs.HasBuffInCategory(cat);
        }
        return false;
    }

    #region Get

    /// <summary>
    /// Returns the friend or player container's multiplier for one buff, or 1 when the chosen
    /// container is null.
    /// </summary>
    internal float GetBuffValue(bool isPlayer, BuffID buffId)
    {
        if (isPlayer)
        {
            if (playerActiveBuffs != null)
            {
                return playerActiveBuffs.GetBuffMultiplier(buffId);
            }
        }
        else if (friendActiveBuffs != null)
        {
            return friendActiveBuffs.GetBuffMultiplier(buffId);
        }
        return 1f;
    }

    /// <summary>
    /// Starts from 1 and adds the container's excess over 1. A yield multiplier of 1.25 gives 1 +
    /// 0.25 = 1.25, and a null container leaves it at 1.
    /// </summary>
    internal float GetBuffMultiplier(bool isPlayer, buffYieldType buffId)
    {
        float multiplier = 1f;

        if (isPlayer)
        {
            if (playerActiveBuffs != null)
            {
                multiplier += playerActiveBuffs.GetYieldMultiplier(buffId) - 1f;
            }
        }
        else if (friendActiveBuffs != null)
        {
            multiplier += friendActiveBuffs.GetYieldMultiplier(buffId) - 1f;
        }

        return multiplier;
    }

    internal bool GetIsBuffActive(bool isPlayer, BuffID buffId)
    {
        if (isPlayer)
        {
            if (playerActiveBuffs != null)
            {
                return playerActiveBuffs.IsBuffActive(buffId);
            }
        }
        else if (friendActiveBuffs != null)
        {
            return friendActiveBuffs.IsBuffActive(buffId);
        }
        return false;
    }

    /// <summary>
    /// When the chosen container is null, it returns a freshly initialised ActiveBuff instead of
    /// null, so callers can read fields without a null check.
    /// </summary>
    internal ActiveBuff GetActiveBuff(bool isPlayer, BuffID buffId)
    {
        ActiveBuff activeBuff;

        if (isPlayer)
        {
            if (playerActiveBuffs != null)
            {
                return playerActiveBuffs.GetActiveBuff(buffId);
            }
        }
        else if (friendActiveBuffs != null)
        {
            return friendActiveBuffs.GetActiveBuff(buffId);
        }

        activeBuff = new ActiveBuff();
        activeBuff.Init();
        return activeBuff;
    }
    #endregion

    /// <summary>
    /// Calls ResetCoolDown without an expiry time; the overload below passes one explicitly.
    /// </summary>
    internal void StartCooldownOnBuffType(BuffID buffID)
    {
        if (playerActiveBuffs != null)
        {
            playerActiveBuffs.ResetCoolDown(buffID);
        }
    }

    internal void ResetCooldownOnBuffType(BuffID buffID, int cooldownExpires)
    {
        if (playerActiveBuffs != null)
        {
            playerActiveBuffs.ResetCoolDown(buffID, cooldownExpires);
        }
    }

    /// <summary>
    /// Linear search that returns the first catalogue entry with a matching buffId. On a miss, or
    /// when the list is null, the ref argument is left unchanged and the result is false.
    /// </summary>
    internal bool GetStaticBuffByID(BuffID buffID, ref StaticBuff staticBuff)
    {
        StaticBuff newBuff = new StaticBuff();

        if (_staticBuffList == null)
            return false;

        foreach (StaticBuff data in _staticBuffList)
        {
            newBuff = data;

            if (newBuff.buffId != buffID)
                continue;

            staticBuff = newBuff;
            return true;
        }
        return false;
    }

    internal void RefreshFriendBuffList()
    {
        if (friendActiveBuffs == null)
            return;

        if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null)
        {
            friendActiveBuffs.RequestActiveBuffs(GameManager.Instance.CurrentLevel.PlayerId, ref friendActiveBuffContainerTicket);
        }
    }

    /// <summary>
    /// Returns the live container, not a copy of its list.
    /// </summary>
    internal ActiveBuffContainer GetPlayerActiveBuffs()
    {
        return playerActiveBuffs;
    }

    /// <summary>
    /// Gives the player a boost for the given hours (offers).
    /// </summary>
    internal void AddBuff(BuffID buffID, int hours)
    {
        if (playerActiveBuffs != null)
        {
            // Restarts the expiry timer if it is not running, so the added buff is removed when it
            // ends.
            playerActiveBuffs.AddBuff(buffID, hours);
            ShowCooldownTimer();
        }
    }

    /// <summary>
    /// A boost bought in the buff shop: it runs for its own duration and its cooldown starts.
    /// </summary>
    internal void AddBoughtBuffItem(BuffID buffID)
    {
        if (playerActiveBuffs == null)
            return;

        // Adds the buff, then starts its cooldown, then ensures the expiry timer is running.
        playerActiveBuffs.AddBuff(buffID);
        StartCooldownOnBuffType(buffID);
        ShowCooldownTimer();
    }

    /// <summary>
    /// The attacked player's buff shop is gone: the boosts it gave that player's buildings end,
    /// locally only.
    /// </summary>
    internal void DisableBuffShopOutposts()
    {
        if (friendActiveBuffs == null)
            return;

        // Walks from the last entry down, so if RemoveBuff shortens activeBuffs, the entries still
        // to be visited keep their indices.
        for (int i = friendActiveBuffs.activeBuffs.Count - 1; i >= 0; i--)
        {
            StaticBuff buff = friendActiveBuffs.activeBuffs[i].buff;
            if (buff.buffCategory == BuffCategory.BUFF_SHOP_STRONGHOLD || buff.buffCategory == BuffCategory.BUFF_SHOP_TACTICS || buff.buffCategory == BuffCategory.BUFF_SHOP_UNITS)
            {
                friendActiveBuffs.RemoveBuff(buff, true, false);
            }
        }
    }

    /// <summary>
    /// Whether the buff shop has boosts of the category on offer.
    /// </summary>
    internal bool IsAvaliableBuffShop(BuffCategory category)
    {
        // Always false until the catalogue has been parsed.
        if (!StaticBuffListReceived || _staticBuffList == null)
            return false;

        for (int i = 0; i < _staticBuffList.Count; i++)
        {
            if (_staticBuffList[i].buffCategory == category)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A missing key gives an empty string, which the enum parsing in buffStatsCallback then
    /// rejects.
    /// </summary>
    protected string GetString(JSONObject json, string input)
    {
        if (json[input] != null)
        {
            return json[input].str;
        }

        return string.Empty;
    }

    /// <summary>
    /// The JSON number is cast to int, which truncates toward zero: 2.9 becomes 2. A missing key
    /// gives 0.
    /// </summary>
    private int GetInt(JSONObject json, string input)
    {
        if (json[input] != null)
        {
            return (int) json[input].n;
        }

        return 0;
    }

    /// <summary>
    /// A missing key gives false.
    /// </summary>
    private bool GetBool(JSONObject json, string input)
    {
        if (json[input] != null)
        {
            return json[input].b;
        }

        return false;
    }

    private void LogError(string type)
    {
    }

    /// <summary>
    /// Returns localised label text for the category, not a sprite name. NONE and any other
    /// category give an empty string.
    /// </summary>
    internal string GetCategoryIcon(BuffCategory buff)
    {
        switch (buff)
        {
            case BuffCategory.BUFF_SHOP_STRONGHOLD:
                return(Language.Get("STRONGHOLD", "Text"));
            case BuffCategory.BUFF_SHOP_TACTICS:
                return(Language.Get("TACTICS", "Text"));
            case BuffCategory.BUFF_SHOP_UNITS:
                return(Language.Get("TAB_UNITS", "Buildings"));
            default:
            case BuffCategory.NONE:
                return string.Empty;
        }
    }

    /// <summary>
    /// Sets buff icon
    /// </summary>
    /// <param name="buff">Buff type</param>
    /// <param name="active">If you want the icon for a debuff or buff. True for buff, false for debuff</param>
    internal void SetActiveBuffIcon(buffYieldType buff, UISprite icon, bool active)
    {
        // Needs all three atlases and a sprite; otherwise the icon is left untouched.
        if (atlas == null || guiAtlas == null || marketAtlas == null)
            return;

        if (icon == null)
            return;
        
        // Buffs map to specific sprites. In the inactive branch, every listed type except
        // RESOURCES_LOST shares Green_Plus. NONE clears only the sprite name and keeps the atlas.
        // Types not listed leave the icon as it was.
        if (active)
        {
            switch (buff)
            {
                case buffYieldType.RESOURCE_HEALTH:
                case buffYieldType.WALLS_HEALTH:
                case buffYieldType.UNIT_HEALTH:
                    icon.atlas = atlas;
                    icon.spriteName = "heart_icon";
                    break;
                case buffYieldType.RAID_GOLD:
                    icon.atlas = marketAtlas;
                    icon.spriteName = "market_gold_2";
                    break;
                case buffYieldType.RAID_RUM:
                    icon.atlas = marketAtlas;
                    icon.spriteName = "market_rum_2";
                    break;
                case buffYieldType.DEFENSIVE_TOWER_DAMAGE:
                case buffYieldType.UNIT_DAMAGE:
                    icon.atlas = atlas;
                    icon.spriteName = "damage_icon";
                    break;
                case buffYieldType.RESOURCES_LOST:
                    icon.atlas = atlas;
                    icon.spriteName = "economy_icon";
                    break;
                case buffYieldType.NONE:
                    icon.spriteName = string.Empty;
                    break;
            }
        }
        else
        {
            switch (buff)
            {
                case buffYieldType.RESOURCE_HEALTH:
                case buffYieldType.WALLS_HEALTH:
                case buffYieldType.DEFENSIVE_TOWER_DAMAGE:
                case buffYieldType.UNIT_HEALTH:
                case buffYieldType.UNIT_DAMAGE:
                case buffYieldType.RAID_GOLD:
                case buffYieldType.RAID_RUM:
                    icon.atlas = guiAtlas;
                    icon.spriteName = "Green_Plus";
                    break;
                case buffYieldType.RESOURCES_LOST:
                    icon.atlas = atlas;
                    icon.spriteName = "defense_points_icon";
                    break;
                case buffYieldType.NONE:
                    icon.spriteName = string.Empty;
                    break;
            }
        }
    }
}
