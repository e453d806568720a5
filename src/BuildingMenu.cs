/*
 * Drives a building and store menu: an overview of category buttons with lock states and count
 * badges, and, once a category is chosen, a scrollable grid of item rows built either from the
 * buildings of that shop category or from store data the game manager has loaded. A category
 * request goes through SetExpectedCategory, and Update applies it with SetCategory only after
 * store data has loaded. SetCategory destroys the previous rows with CleanUp before refilling, so
 * shopItems holds only rows created for the current category. ClearCategories recomputes the
 * unlocked list that both SetExpectedCategory and SetCategory consult. The static daily chest and
 * queue flags are shared by every instance, and the static onStoreRefresh event lets outside code
 * refresh prices and immunity timers on the rows already shown.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;


public class BuildingMenu : MonoBehaviour
{
	/// <summary>
	/// Large category buttons shown on the overview; each one gets its Locked flag from
	/// ClearCategories and its badge count from storeIndicatorAmount.
	/// </summary>
	public BuildMenuCategory _attack;
	public BuildMenuCategory _defense;
	public BuildMenuCategory _production;
	public BuildMenuCategory _decorative;
	public BuildMenuCategory _currency;
	public BuildMenuCategory _immunity;
	public BuildMenuCategory _skulls;
	public BuildMenuCategory _chest;
	public GameObject _settings;
	/// <summary>
	/// Small counterparts shown while a category is open; they mirror the large buttons' lock state
	/// and badges, carry the highlight set by SetActiveCategory, and their Selected flags answer
	/// ActiveCategory.
	/// </summary>
	public BuildMenuCategory _attackSmall, _defenseSmall, _productionSmall, _decorativeSmall, _currencySmall, _immunitySmall, _skullsSmall, _chestSmall;
	/// <summary>
	/// Shown only for the SKULLS category when no skull rows could be listed; every other path
	/// through SetCategory hides it.
	/// </summary>
	public UILabel LoginToStoreLabel;
	public BuildMenuCategory _backButton;


	/// <summary>
	/// Parent for every row created by the two populate methods; it is repositioned without
	/// animation after each fill.
	/// </summary>
	public UIGrid _buildingListGrid;
	public UIDraggablePanel _buildingScrollPanel;
	/// <summary>
	/// Default row prefab; the chest, skull and immunity prefabs below fall back to it when left
	/// unassigned, and building rows always use it.
	/// </summary>
	public GameObject _shopItemPrefab;
    public GameObject _chestItemPrefab;
	public GameObject _skullItemPrefab;
	public GameObject _immunityItemPrefab;
    public UILabel _title;
    /// <summary>
    /// Chosen per row by GetAtlas: chest and immunity items draw from _uiAtlas, every other store
    /// item from _blackMarketAtlas.
    /// </summary>
    public UIAtlas _blackMarketAtlas;
    public UIAtlas _uiAtlas;

	/// <summary>
	/// Starting local x of a row and the spacing between rows; the n-th shown row, counting from
	/// zero, is placed at _startX + _stepsX * n, so with the defaults rows go to -550, -25, 500 and
	/// so on before the grid is repositioned.
	/// </summary>
	public int _startX = -550;
	public int _stepsX = 525;

	/// <summary>
	/// Captured from the scroll panel's local position in Start.
	/// </summary>
	Vector3 lerpTarget = Vector3.zero;

    /// <summary>
    /// Category whose rows are currently built; it changes only inside SetCategory, after the
    /// unlock check there has passed.
    /// </summary>
    public eBuildingShopCategory _currentCategory = eBuildingShopCategory.NONE;
    /// <summary>
    /// Category the menu should show next; SetExpectedCategory sets it only for unlocked
    /// categories, and Update compares it against _currentCategory every frame.
    /// </summary>
    public eBuildingShopCategory _expectedCategory { get; private set; }

    /// <summary>
    /// Last row turned into a free bundle by PopulateBuyPremiumPanel; Update_buyPremiumItems turns
    /// it back into a priced row once the purchase-used flag on the local player data is set.
    /// </summary>
    protected ShopItem SF;

    /// <summary>
    /// Static refresh hook; each menu adds Update_buyPremiumItems in Start and removes it in
    /// OnDestroy, so invoking it refreshes the rows of live menus.
    /// </summary>
    internal static Action onStoreRefresh;

	/// <summary>
	/// Row objects instantiated by this menu; CleanUp detaches and destroys every one and then
	/// empties the list.
	/// </summary>
	List<GameObject> shopItems = new List<GameObject>();

	/// <summary>
	/// Categories that were not locked at the last ClearCategories call; IsUnlockedCategory
	/// searches this list.
	/// </summary>
	List<eBuildingShopCategory> unlockedCategories = new List<eBuildingShopCategory>();

    /// <summary>
    /// Shared by all instances: whether the last daily chest response reported a chest as
    /// available, plus that response's JSON, which is kept only while it is available so rows can
    /// be filled without another request.
    /// </summary>
    protected static bool _dailyChestAvailable = false;
    protected static string _dailyChestJSON = string.Empty;
    /// <summary>
    /// Banderoll tints are picked by a row's shown position; positions beyond the end reuse the
    /// last entry, so with three chest colors the fourth and fifth shown chests both take the third
    /// color.
    /// </summary>
    public static readonly Color32[] banderollColorsChest = { new Color32(133, 133, 133, 255), new Color32(105, 157, 56, 255), new Color32(  0, 141, 213, 255) };
    /// <summary>
    /// With a single entry, every skull row gets this same color.
    /// </summary>
    public static readonly Color32[] banderollColorsSkulls = { new Color32(205, 106, 255, 255) };

	/// <summary>
	/// Records a category request instead of building rows; the switch itself happens in Update.
	/// Nothing happens when cat is already shown. ClearCategories runs first so the unlock test
	/// uses current tutorial and lighthouse state. A locked request leaves _expectedCategory
	/// unchanged, and for IMMUNITY without a lighthouse the player is also shown a message.
	/// </summary>
	public void SetExpectedCategory(eBuildingShopCategory cat)
	{
		if(cat == _currentCategory)
			return;

		ClearCategories();

		if(!IsUnlockedCategory(cat))
		{
			if(cat == eBuildingShopCategory.IMMUNITY && !BuildingManager.Instance.HasLighthouse())
				GUIManager.Instance.ShowImportantMessage(Language.Get("REPAIR_LIGHTHOUSE", "DailyMissions"));
		}
		else
		{
			_expectedCategory = cat;
		}
	}

	/// <summary>
	/// _expectedCategory starts at NONE, matching the initial _currentCategory, so Update does
	/// nothing until a category is requested.
	/// </summary>
	void Awake()
	{
		_expectedCategory = eBuildingShopCategory.NONE;
	}

	// Use this for initialization
	void Start()
	{
		// The HUD stays hidden while the menu is open; OnDisable shows it again.
		HUDElement.HideHud(false);

        ClearCategories();

		// Falls back to a panel found among the children when the inspector field is empty,
		// because the lines below need a panel.
		if (_buildingScrollPanel==null)
			_buildingScrollPanel = GetComponentInChildren < UIDraggablePanel >();

		lerpTarget = _buildingScrollPanel.transform.localPosition;

        // The static event holds this handler until OnDestroy removes it again.
        onStoreRefresh += Update_buyPremiumItems;
		_buildingScrollPanel.ResetPosition();
    }

    void Update()
    {
        // Freezes the RTS camera for every frame in which this component updates, if a camera
        // instance exists.
        RtsCamera cam = RtsCamera.instance;
        if (cam) cam.FreezeForThisFrame = true;

		// A pending category is applied only after the store data has loaded, because the premium
		// panels read GameManager.Instance.StoreDatas; until then the request stays pending and is
		// retried each frame.
		if(_currentCategory != _expectedCategory && GameManager.Instance.isStoreDataLoaded)
        {
            SetCategory(_expectedCategory);

        }


    }

	void OnDisable()
	{
		// Restores the HUD that Start hid.
		HUDElement.ShowHud();

    }

	void OnDestroy()
	{
		// During application quit both the unsubscribe and the row cleanup are skipped.
		if(GameManager.ApplicationIsQuitting)
		{
			return;
		}

		// Removes the handler added in Start, then destroys the rows.
		onStoreRefresh -= Update_buyPremiumItems;

		CleanUp();
	}

	/// <summary>
	/// Rebuilds unlockedCategories from the tutorial manager, applies the same lock flag to the
	/// large and small button of each category, and refreshes the badges. Both callers of
	/// IsUnlockedCategory run this first, so the unlock test never lags behind tutorial progress or
	/// the lighthouse.
	/// </summary>
	void ClearCategories()
	{
		TutorialsManager tm = TutorialsManager.Instance;

		unlockedCategories.Clear();

		bool attackLocked = tm.IsBuildingShopCategoryLocked(eBuildingShopCategory.ATTACK);
		bool defenseLocked = tm.IsBuildingShopCategoryLocked(eBuildingShopCategory.DEFENSE);
		bool productionLocked = tm.IsBuildingShopCategoryLocked(eBuildingShopCategory.PRODUCTION);
		bool decorativeLocked = tm.IsBuildingShopCategoryLocked(eBuildingShopCategory.DECORATIVE);
		bool currencyLocked = tm.IsBuildingShopCategoryLocked(eBuildingShopCategory.CURRENCY);
		// IMMUNITY is also locked while the player has no lighthouse, whatever the tutorial state.
		bool immunityLocked = !BuildingManager.Instance.HasLighthouse() || tm.IsBuildingShopCategoryLocked(eBuildingShopCategory.IMMUNITY);
		bool skullsLocked = tm.IsBuildingShopCategoryLocked(eBuildingShopCategory.SKULLS);
		bool chestLocked = tm.IsBuildingShopCategoryLocked(eBuildingShopCategory.CHEST);

		// The order of the adds only sets the list order; IsUnlockedCategory tests membership
		// alone.
		if(!attackLocked)
			unlockedCategories.Add(eBuildingShopCategory.ATTACK);

		if(!defenseLocked)
			unlockedCategories.Add(eBuildingShopCategory.DEFENSE);

		if(!productionLocked)
			unlockedCategories.Add(eBuildingShopCategory.PRODUCTION);

		if(!decorativeLocked)
			unlockedCategories.Add(eBuildingShopCategory.DECORATIVE);

		if(!currencyLocked)
			unlockedCategories.Add(eBuildingShopCategory.CURRENCY);

		if(!immunityLocked)
			unlockedCategories.Add(eBuildingShopCategory.IMMUNITY);

		if(!skullsLocked)
			unlockedCategories.Add(eBuildingShopCategory.SKULLS);

		if(!chestLocked)
			unlockedCategories.Add(eBuildingShopCategory.CHEST);

		_attack.Locked = attackLocked;
		_defense.Locked = defenseLocked;
		_production.Locked = productionLocked;
		_decorative.Locked = decorativeLocked;
		_currency.Locked = currencyLocked;
		_immunity.Locked = immunityLocked;
		_skulls.Locked = skullsLocked;
		_chest.Locked = chestLocked;		

		_attackSmall.Locked = attackLocked;
		_defenseSmall.Locked = defenseLocked;
		_productionSmall.Locked = productionLocked;
		_decorativeSmall.Locked = decorativeLocked;
		_currencySmall.Locked = currencyLocked;
		_immunitySmall.Locked = immunityLocked;
		_skullsSmall.Locked = skullsLocked;
		_chestSmall.Locked = chestLocked;
        // Badges are recomputed together with the lock flags on every call.
        storeIndicatorAmount();
    }

	/// <summary>
	/// Counts, per category, the buildings the player could start right now and writes those counts
	/// as badges on both button sets. A building is skipped when it is null, priced in skulls,
	/// blocked by the tutorial or unaffordable, or when no carpenter is free; because the carpenter
	/// test is global, zero free carpenters makes every building count zero. Only ATTACK, DEFENSE,
	/// PRODUCTION and CHEST can show a nonzero badge.
	/// </summary>
	public void storeIndicatorAmount()
	{
		List<BuildingBaseData> allBuildings = BuildingManager.Instance.GetAllBuildings();
        int resourceCounter = 0;
        int walletCounter = 0;
        int immunityCounter = 0;

        for (int i = 0; i < allBuildings.Count; i++)
        {
            BuildingBaseData building = allBuildings[i];
            if (building == null)
                continue;

            // Skull-priced buildings never add to a badge.
            InGameCurrency currency = BuildingManager.Instance.GetActualCurrencyFor(building.BuildingType);
            if (currency == InGameCurrency.SKULLS)
            {
                continue;
            }

            int currentAmount = BuildingManager.Instance.GetAmountOfBuilding(building.BuildingType);
            int buildingCap = BuildingManager.Instance.GetMaxAmountOfBuilding(building.BuildingType);
		
            bool userCanAffordBuilding = BuildingManager.Instance.CanBuild(building.BuildingType, 0);

            if (!TutorialsManager.Instance.AllowConstruction(building.BuildingType, 1))
            {
                continue;
            }
            if (!userCanAffordBuilding || BuildingManager.Instance.GetAvailableCarpenters() <= 0)
            {
                continue;
            }
            // immunityCounter counts PRODUCTION buildings below their cap and feeds the production
            // badges; walletCounter does the same for ATTACK and resourceCounter for DEFENSE.
            if (building.BuildingShopCategory == eBuildingShopCategory.PRODUCTION && currentAmount < buildingCap)
            {
                immunityCounter++;
            }
            if (building.BuildingShopCategory == eBuildingShopCategory.ATTACK && currentAmount < buildingCap)
            {
                walletCounter++;
            }
            if (building.BuildingShopCategory == eBuildingShopCategory.DEFENSE && currentAmount < buildingCap)
            {
                // Walls, wall corners and the four decoy towers never raise the defense badge,
                // even when buildable.
                if (building.BuildingType != eBuildingType.WALL &&
                    building.BuildingType != eBuildingType.WALL_CORNER && 
                    building.BuildingType != eBuildingType.DECOY_ARCHER_TOWER &&
                    building.BuildingType != eBuildingType.DECOY_ANTI_AIR_TOWER &&
                    building.BuildingType != eBuildingType.DECOY_CANNON_TOWER &&
                    building.BuildingType != eBuildingType.DECOY_VOODOO_TOWER)
                {
                    resourceCounter++;
                }
            }
        }

        int chestCounter = 0;
        // The chest badge is 1 only when the cached daily chest flag is set and no main tutorial
        // is left; with a chest available but a tutorial still pending it stays 0.
        if (TutorialsManager.Instance != null && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            chestCounter = (_dailyChestAvailable ? 1 : 0);

		
		// Decorative, currency, immunity and skull badges are fixed at 0 on both button sets.
		_attack.SetBuildsAvailable(walletCounter);
		_defense.SetBuildsAvailable(resourceCounter);
		_production.SetBuildsAvailable(immunityCounter);
		_decorative.SetBuildsAvailable(0);
		_currency.SetBuildsAvailable(0);
		_immunity.SetBuildsAvailable(0);
		_skulls.SetBuildsAvailable(0);
		_chest.SetBuildsAvailable(chestCounter);
		_attackSmall.SetBuildsAvailable(walletCounter);
		_defenseSmall.SetBuildsAvailable(resourceCounter);
		_productionSmall.SetBuildsAvailable(immunityCounter);
		_decorativeSmall.SetBuildsAvailable(0);
		_currencySmall.SetBuildsAvailable(0);
		_immunitySmall.SetBuildsAvailable(0);
		_skullsSmall.SetBuildsAvailable(0);
		_chestSmall.SetBuildsAvailable(chestCounter);
	}

	/// <summary>
	/// Builds the rows for cat. Lock state is refreshed first; a locked cat only hides the login
	/// label and leaves _currentCategory as it was. Time tracking for the old category is stopped
	/// before _currentCategory is overwritten, and CleanUp runs before any population so old rows
	/// never mix with new ones.
	/// </summary>
	void SetCategory(eBuildingShopCategory cat)
	{
		ClearCategories();

		if(!IsUnlockedCategory(cat))
		{
			if (LoginToStoreLabel.GetActive())
				LoginToStoreLabel.cachedGameObject.SetActive(false);

			return;
		}
		// Uses the outgoing _currentCategory; new tracking starts only for SKULLS, DECORATIVE and
		// CURRENCY.
		PirateEventCreator.StopTimetrack(_currentCategory);
        if (cat == eBuildingShopCategory.SKULLS) PirateEventCreator.StartTimetrack("skulls");
        if (cat == eBuildingShopCategory.DECORATIVE) PirateEventCreator.StartTimetrack("premium_item");
        if (cat == eBuildingShopCategory.CURRENCY) PirateEventCreator.StartTimetrack("soft_currency");

        // Tutorial checkpoints are reported only while main tutorials remain and the running
        // tutorial matches the chosen category: FTUE_Storages with PRODUCTION, FTUE_Tavern with
        // ATTACK.
        if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            if (TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_Storages && cat == eBuildingShopCategory.PRODUCTION)
			{
				PirateEventCreator.FirstTimeExperience((int)PirateEventCreator.FTUECheckpoint.FTUE_STEP_G_UNLOCK_STORAGES);
			}

            if (TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.FTUE_Tavern && cat == eBuildingShopCategory.ATTACK)
			{
				PirateEventCreator.FirstTimeExperience((int)PirateEventCreator.FTUECheckpoint.FTUE_STEP_U_BUY_GOLD);
			}
        }

		bool showBuildings;

		// Removes the previous category's rows and resets the scroll before the new rows are
		// placed.
		CleanUp();

		_buildingScrollPanel.ResetPosition();

		_currentCategory = cat;

		// NONE returns to the overview: the title is set, the large buttons are shown and no rows
		// are built.
		if(cat == eBuildingShopCategory.NONE)
		{
			if(_title != null)
				_title.text = Language.Get("BUILD_MENU", "Store");
			
			SetStorePanel(true);
			if (LoginToStoreLabel.GetActive())
				LoginToStoreLabel.cachedGameObject.SetActive(false);
				
			return;
		}

		SetActiveCategory(cat);

		// Maps the category to a key in the Store table; any category not listed falls to MARKET,
		// while NONE has already returned above.
		if(_title != null)
		{
			string leaderboardLocKey;
			switch(cat)
			{
			case eBuildingShopCategory.ATTACK:
				leaderboardLocKey = "MILITARY";
				break;
			case eBuildingShopCategory.DEFENSE:
				leaderboardLocKey = "DEFENSIVE";
				break;
			case eBuildingShopCategory.PRODUCTION:
				leaderboardLocKey = "ECONOMY";
				break;
			case eBuildingShopCategory.DECORATIVE:
				leaderboardLocKey = "DECORATION";
				break;
			case eBuildingShopCategory.CURRENCY:
				leaderboardLocKey = "GOLD_RUM";
				break;
			case eBuildingShopCategory.IMMUNITY:
				leaderboardLocKey = "IMMUNITY";
				break;
			case eBuildingShopCategory.SKULLS:
				leaderboardLocKey = "SKULLS";
				break;
            case eBuildingShopCategory.PEARLSHOP:
                leaderboardLocKey = "PEARLSHOP_TITLE";
                break;
			case eBuildingShopCategory.CHEST:
				leaderboardLocKey = "CHEST_TITLE";
				break;
			default:
                leaderboardLocKey = "MARKET";
				break;
			}
			_title.text = Language.Get(leaderboardLocKey, "Store");
		}

		SetStorePanel(false);

		// CURRENCY, IMMUNITY, SKULLS and CHEST are built from store data; every other category,
		// DECORATIVE and PEARLSHOP included, lists buildings.
		if(cat != eBuildingShopCategory.CURRENCY && cat != eBuildingShopCategory.IMMUNITY && cat != eBuildingShopCategory.SKULLS && cat != eBuildingShopCategory.CHEST)
		{
			UpdateShowBuildings(cat);
            if (LoginToStoreLabel.GetActive())
                LoginToStoreLabel.cachedGameObject.SetActive(false);
		}
		else
		{
			// True only when at least one row was created, since CleanUp emptied shopItems earlier
			// in this call.
			showBuildings = PopulateBuyPremiumPanel(cat);

            //add special login-msg for skulls
            if (cat == eBuildingShopCategory.SKULLS)
            {
                if (LoginToStoreLabel)
                {
                    LoginToStoreLabel.cachedGameObject.SetActive(!showBuildings);
                    if (!showBuildings)
                    {
                        Debug.Log("Not logged in to store");
                        // The label key is built from the store type's name in upper case, so a
                        // type named X gives "LOGIN_TO_X"; with StoreType.NONE the label keeps its
                        // existing text.
                        if (Config.GetStoreType() != StoreType.NONE)
                            LoginToStoreLabel.text = Language.Get("LOGIN_TO_" + Config.GetStoreType().ToString().ToUpper(), "Store");
                    }
                }
            }
            else
            {
                if (LoginToStoreLabel.GetActive())
                    LoginToStoreLabel.cachedGameObject.SetActive(false);
            }
		}

	}

    /// <summary>
    /// Fills a daily chest row from a daily chest JSON and returns without change when it parses to
    /// null. When "available" is true, the row becomes a pulsing free button with a
    /// BuyPremiumButton; otherwise "nextDailyChest" is parsed as a date, converted to UTC, and the
    /// time left by the network clock goes to UpdateRewardDate. It is called with a fresh network
    /// response or with the cached _dailyChestJSON.
    /// </summary>
    void refreshDailyChest(string json, ShopItem si)
    {
        var N = new JSONObject(json);
        if (N == null || N.IsNull)
            return;

        bool available = false;
        available = N.GetField("available").b;
        if (available)
        {
            si.Free.text = Language.Get("LEADER_SELECT_FREE");
            si.Free.color = Color.white;

            // The tween pulses the free label between scale 1 and 1.25 over one second, back and
            // forth.
            TweenScale t = si.Free.cachedGameObject.AddComponent<TweenScale>();
            t.from = new Vector3(1, 1, 1);
            t.to = new Vector3(1.25f, 1.25f, 1.25f);
            t.duration = 1f;
            t.style = UITweener.Style.PingPong;
            t.method = UITweener.Method.EaseInOut;
            t.ResetToBeginning();
            t.enabled = true;
            t.PlayForward();
            NGUITools.SetActive(si.Free.cachedGameObject, true);
            NGUITools.SetActive(si.Price.cachedGameObject, false);
            NGUITools.SetActive(si._currencyIcon.cachedGameObject, false);
            si._buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
            // Re-enables the build button that PopulateBuyPremiumPanel hid for daily chest rows.
            NGUITools.SetActive(si._buildButton, true);
            if (si._buildButton != null)
            {
                BuyPremiumButton bp = si._buildButton.AddComponent<BuyPremiumButton>();
            }

            if (si!=null)
                si.RefreshButton();
        }
        else
        {
            DateTime nextDailyChest;
            string nextField = N.GetField("nextDailyChest").str;
            nextDailyChest = DateTime.Parse(nextField).ToUniversalTime();

            DateTime currentTime = NetworkManager.GetCurrentUTCTime();

            // A next chest at 18:00 UTC with network time 16:30 UTC gives a span of 1 h 30 min; a
            // time already past gives a negative span.
            TimeSpan remainingTime = nextDailyChest.Subtract(currentTime);
            si.UpdateRewardDate(remainingTime, nextDailyChest);
        }
    }

    /// <summary>
    /// Asks the server for the player's daily chest state; the response goes to
    /// OnNewDailyChestReceived with the same broadcast flag.
    /// </summary>
    internal static void RequestDailyChest(bool broadcast)
    {
        NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/dailychest/" + GameManager.Instance.GetPlayerId(), null, (string json) => OnNewDailyChestReceived(json, broadcast), false, 1000));
    }

    /// <summary>
    /// Updates the shared daily chest cache from a response. A non-null JSON resets the flag to
    /// false and sets it only from an "available" field that is present, and the JSON text is kept
    /// only while a chest is available. The HUD chest notification is updated only when broadcast
    /// is set and no main tutorial remains; a null response leaves the cache untouched but can
    /// still trigger that update.
    /// </summary>
    protected static void OnNewDailyChestReceived(string json, bool broadcast)
    {
        var N = new JSONObject(json);
        if (N != null)
        {
            if (!N.IsNull)
            {
                _dailyChestAvailable = false;

                if (N.HasField("available"))
                    _dailyChestAvailable = N.GetField("available").b;

                if (_dailyChestAvailable)
                    _dailyChestJSON = json;
                else
                    _dailyChestJSON = string.Empty;
            }
        }

        if (TutorialsManager.Instance && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            if (broadcast)
                HUDPanel.instance.UpdateGotNewChestsNotification();
        }
    }

    internal static bool dailyChestAvailable()
    {
        return _dailyChestAvailable;
    }

    /// <summary>
    /// Whether every carpenter was busy at the last check of the main construction queue.
    /// </summary>
    protected static bool _mainQueueFull = false;

    /// <summary>
    /// Checks the main construction queue now from the free carpenters; with updateIndicator the
    /// HUD badge follows the result.
    /// </summary>
    internal static void SetMainQueueFreeFast(bool updateIndicator)
    {
        // The flag stays false while the building manager is missing or the player's buildings
        // have not arrived, so the queue is never reported full before that data exists.
        _mainQueueFull = BuildingManager.Instance != null && BuildingManager.Instance.PlayerBuildingsReceived && BuildingManager.Instance.GetAvailableCarpenters() <= 0;
        if (updateIndicator && HUDPanel.instance != null)
            HUDPanel.instance.UpdateQueueShopIndicator();
    }

    /// <summary>
    /// Returns the flag cached by the last SetMainQueueFreeFast call; carpenters are not checked
    /// here.
    /// </summary>
    internal static bool IsQueueShopFull()
    {
        return _mainQueueFull;
    }

    /// <summary>
    /// Builds rows for the store-data categories. cat maps to a StoreCategory, with PEARLSHOP and
    /// any unmapped category keeping PREMIUM_CURRENCY; that category's list is sorted in place by
    /// priority, and each shown item gets a row whose label, icon, price, badges and button depend
    /// on category and currency. Returns false when the prefab or the store data is missing,
    /// otherwise whether shopItems ended up non-empty.
    /// </summary>
    internal bool PopulateBuyPremiumPanel(eBuildingShopCategory cat)
	{
        if (_shopItemPrefab == null)
        {
            return false;
        }

        StoreCategory category = StoreCategory.PREMIUM_CURRENCY;

        switch(cat)
        {
            case eBuildingShopCategory.CURRENCY:
                category = StoreCategory.SOFT_CURRENCY;
                break;
            case eBuildingShopCategory.IMMUNITY:
                category = StoreCategory.SHIELD;
                break;
            case eBuildingShopCategory.SKULLS:
                category = StoreCategory.PREMIUM_CURRENCY;
                break;
            case eBuildingShopCategory.CHEST:
                category = StoreCategory.CARDS;
                break;
            case eBuildingShopCategory.PEARLSHOP:
                break;
        }

        if (!GameManager.Instance.StoreDatas.ContainsKey(category))
        {
            Debug.LogError("Store data not found " + category, this);
            return false;
        }

        List<StoreData> storeItems = GameManager.Instance.StoreDatas[category];

        // The sort acts on the list held in GameManager.Instance.StoreDatas, so the stored order
        // changes for every later reader as well.
        storeItems.Sort(CompareStoreItems);

		float bestPriceBang = float.MaxValue;
		// bestPriceBang starts at float.MaxValue so the helper can lower it to the cheapest
		// qualifying price; the ratio it returns drives the SKULLS bonus below.
		float bestPricePerFiveMinutes = GetBestPricePerFiveMinutes(storeItems, ref bestPriceBang);

        // Counts only the items hidden through showInStore; it is subtracted from i for row
        // positions and banderoll colors.
        int storeItemsNotShown = 0;
		if(_buildingScrollPanel)
		{
			_buildingScrollPanel.ResetPosition();
		}
		for (int i = 0; i < storeItems.Count; i++)
		{
			StoreData s = storeItems[i];

            // Real-money items with a negative price are skipped without being counted as hidden.
            if (s.currency == StoreCurrency.MONEY && s.price < 0f)
            {
                continue;
            }

            if (!s.showInStore)
            {
                storeItemsNotShown++;
                continue;
            }

			GameObject buildingItem;
			if(cat == eBuildingShopCategory.SKULLS)
			{
				// Each special category uses its own prefab when one is assigned and the default
				// one otherwise.
				buildingItem = (GameObject)GameObject.Instantiate(_skullItemPrefab != null ? _skullItemPrefab : _shopItemPrefab);
			}
            else if (cat == eBuildingShopCategory.CHEST)
            {
                buildingItem = (GameObject)GameObject.Instantiate(_chestItemPrefab != null ? _chestItemPrefab : _shopItemPrefab);
            }
			else if(cat == eBuildingShopCategory.IMMUNITY)
			{
				buildingItem = (GameObject)GameObject.Instantiate(_immunityItemPrefab != null ? _immunityItemPrefab : _shopItemPrefab);
			}
			else
			{
				buildingItem = (GameObject)GameObject.Instantiate(_shopItemPrefab);
			}
			
			// Rows are parented to the grid when one is set, and their scale is reset after
			// parenting.
			buildingItem.transform.parent = _buildingListGrid != null ? _buildingListGrid.transform : null;
			buildingItem.transform.localScale = Vector3.one;
            buildingItem.transform.localPosition = new Vector3(_startX + _stepsX * (i - storeItemsNotShown), 0, 0);
			
			ShopItem shopItem = buildingItem.GetComponent<ShopItem>();
            if (buildingItem != null && shopItem != null)
			{
				NGUITools.SetActive(shopItem._durationContainer, false);
				NGUITools.SetActive(shopItem._buildButton, true);
				NGUITools.SetActive(shopItem._constructionTimeLabel.gameObject, false);
			}

            if (buildingItem != null && shopItem != null)
                shopItem.Name = Language.Get(s.localizationKey, "Store");

			if (buildingItem != null && shopItem != null)
            {
                shopItem._icon.atlas = GetAtlas(s.localizationKey);
                shopItem._icon.spriteName = GetSprite(s.localizationKey);
            }
            // An aspect-ratio helper on the icon, when present, is re-initialised after the sprite
            // has changed.
            KeepSpriteAspectRatio kA = shopItem._icon.gameObject.GetComponent<KeepSpriteAspectRatio>();
            if (kA)
                kA.Init();

            if (buildingItem != null && shopItem != null)
                shopItem.Info = Language.Get(s.localizationKey + "_DESC", "Store");

            // Shield rows replace {X} in the description with yield times 24, so a yield of 3
            // gives "72", and show the cooldown of the same item.
            if (category == StoreCategory.SHIELD)
            {
                NGUITools.SetActive(shopItem._constructionTimeLabel.gameObject, true);

                int x = s.yield;
                x = x * 24;
                shopItem.Info = shopItem.Info.Replace("{X}", x.ToString());

                shopItem._constructionTimeLabel.text = Language.Get("IMMUNITY_COOLDOWN").Replace("{X}", storeItems[i].cooldown.ToString());
            }

            if (cat == eBuildingShopCategory.SKULLS)
            {
                if (shopItem._banderoll)
                {
                    // The position among shown items picks the banderoll color, clamped to the
                    // last entry.
                    int color = i-storeItemsNotShown;
                    if (color >= banderollColorsSkulls.Length)
                        color = banderollColorsSkulls.Length - 1;

                    shopItem._banderoll.color = banderollColorsSkulls[color];
                }
            }

            if (cat == eBuildingShopCategory.CHEST)
            {
                // The chest type comes from the raw list index plus one, so the first item in
                // sorted order gets type value 1, whether or not items before it were hidden.
                shopItem.chestType = (Chest.eChestType)(i + 1);
                if (s.chestDetails != null)
                {
                    if (shopItem._chestTotalCardAmount)
                        shopItem._chestTotalCardAmount.text = s.chestDetails.totalCards.ToString();
                    if (shopItem._chestGuaranteedType)
                    {
                        shopItem._chestGuaranteedType.text = Language.Get("CARD_RARITY_" + s.chestDetails.rarityGuaranteeType.ToString(), "Cards");
                        shopItem._chestGuaranteedType.color = CardManager.GetColorForRarity(s.chestDetails.rarityGuaranteeType);
                    }
                    if (shopItem._chestGuaranteedTypeAmount)
                        shopItem._chestGuaranteedTypeAmount.text = s.chestDetails.rarityGuaranteeAmount.ToString();
                    // The card type range runs from slots - 1 to slots, so 4 slots gives "3-4".
                    if (shopItem._chestCardTypeAmount)
                        shopItem._chestCardTypeAmount.text = (s.chestDetails.slots - 1) + "-" + s.chestDetails.slots;
                }

                if (shopItem._banderoll)
                {
                    int color = i - storeItemsNotShown;
                    if (color >= banderollColorsChest.Length)
                        color = banderollColorsChest.Length - 1;

                    shopItem._banderoll.color = banderollColorsChest[color];
                }
                
                if (shopItem._glowObjects != null)
                {
                    // Only GOLDEN_CHEST and MAGICAL_CHEST light a glow object, at indices 1 and 2;
                    // the -1 left for other keys turns every glow object off.
                    int chestIndex = -1;
                    switch (s.localizationKey)
                    {
                        case "GOLDEN_CHEST":
                            chestIndex = 1;
                            break;
                        case "MAGICAL_CHEST":
                            chestIndex = 2;
                            break;
                    }
                    for (int g = 0; g < shopItem._glowObjects.Length; g++)
                    {
                        NGUITools.SetActive(shopItem._glowObjects[g], g == chestIndex);
                    }
                }
                // The tutorial descriptor on the button is tagged with CHEST and this row's chest
                // type.
                TutorialElement te = shopItem._buildButton.GetComponent<TutorialElement>();
                if (te)
                {
                    te.descriptor.buildingShopCategory = eBuildingShopCategory.CHEST;
                    te.descriptor.chestType = shopItem.chestType;
                }
            }

            // hide these
            NGUITools.SetActive(shopItem._amount.cachedGameObject, false);
			NGUITools.SetActive(shopItem.Free.cachedGameObject, false);

            NGUITools.SetActive(shopItem.ImmunityContainer, false);

            // In a locked category the requirement label and the disabled overlay are shown with
            // an empty requirement text.
            if (TutorialsManager.Instance.IsBuildingShopCategoryLocked(cat))
			{
				NGUITools.SetActive(shopItem._stupidRequirementLabel.cachedGameObject, true);
				NGUITools.SetActive(shopItem._disabled.cachedGameObject, true);
				shopItem.Requirement = string.Empty;
			}
			else
			{
				NGUITools.SetActive(shopItem._disabled.cachedGameObject, false);
				NGUITools.SetActive(shopItem._stupidRequirementLabel.cachedGameObject, false);
			}

            if (shopItem)
            {
                // Store values are copied onto the row; the price logic below and
                // Update_buyPremiumItems read them back from the row.
                shopItem.category           = category;
                shopItem.yield              = s.yield;
                shopItem.chest              = s.chest;
                shopItem.currency           = s.currency;
                shopItem.yieldtype          = s.yieldType;
                shopItem.price              = s.price;
                shopItem.formattedPrice     = s.formattedPrice;
                shopItem.localizationKey    = s.localizationKey;
                shopItem.productId          = s.productId;

                if (cat == eBuildingShopCategory.SKULLS)
                {
                    NGUITools.SetActive(shopItem._bonus, true);


                    // The bonus compares the row's yield with what the best ratio would give for
                    // its price. Cheapest item 0.99 for 100 skulls gives a ratio of about 101.01;
                    // a 9.99 item yielding 1500 is then expected to give about 1009.1, so diff is
                    // about 490.9 and percent rounds to 49, shown as "49%". Results of 25 or less
                    // hide the bonus.
                    float rateToTake = shopItem.price * bestPricePerFiveMinutes;
                    float diff = shopItem.yield - rateToTake;
                    int percent = Mathf.RoundToInt(diff / rateToTake * 100f);
                    if (percent > 25)
                    {
                        shopItem._bonusLabel.text = percent + "%";
                    }
                    else
                    {
                        NGUITools.SetActive(shopItem._bonus, false);
                    }
                }

            }

            // Shield rows never show a black market bonus.
            int blackMarketAmount = (category == StoreCategory.SHIELD) ? 0 : shopItem.GetBlackMarketBonus();

            if (blackMarketAmount > 0)
            {
                NGUITools.SetActive(shopItem._blackMarketAmount.cachedGameObject, true);

                if (category == StoreCategory.SHIELD)
                {
                    shopItem._blackMarketAmount.text = blackMarketAmount + " " + Language.Get("DURATION_LONG_DAYS", "Text");
                }
                else if (category == StoreCategory.PREMIUM_CURRENCY)
                {
                    shopItem._blackMarketAmount.text = "+" + blackMarketAmount;
                }
                else
                {
                    shopItem._blackMarketAmount.text = blackMarketAmount.ToString();
                }
            }
            else
            {
                NGUITools.SetActive(shopItem._blackMarketAmount.cachedGameObject, false);
            }

            // Skull-priced rows: a positive discounted price is shown as is; a zero or negative
            // price leads to one of the three branches below.
            if (shopItem.currency == StoreCurrency.SKULLS)
            {
                if (shopItem.Price)
                {
                    // Chest rows keep their own currency icon and button background.
                    if (cat != eBuildingShopCategory.CHEST)
                    {
                        shopItem._currencyIcon.spriteName = "skull_icon";

                        if (cat != eBuildingShopCategory.IMMUNITY)
                        {
                            shopItem._buttonBG.spriteName = "BUTTON_RectangleButtonPurple";
                        }
                    }

                    int price = (int)shopItem.GetDiscountedPrice();

                    if (price > 0)
                    {
                        shopItem.Price.text = price.ToString();
                    }
                    else if(category == StoreCategory.CARDS && shopItem.localizationKey == "DAILY_CHEST")
                    {
                        // The daily chest row's button stays hidden until refreshDailyChest
                        // decides. The cached JSON is used when the shared flag says a chest is
                        // available; otherwise fresh state is requested. The row is added to
                        // shopItems here because the continue skips the common tail.
                        NGUITools.SetActive(shopItem._buildButton, false);

                        if (!_dailyChestAvailable)
                        {
                            NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/dailychest/" + GameManager.Instance.GetPlayerId(), null, (string a) => refreshDailyChest(a, shopItem), false, 1000));
                        }
                        else
                        {
                            refreshDailyChest(_dailyChestJSON, shopItem);
                        }
                        if (buildingItem)
                        {
                            shopItems.Add(buildingItem);
                        }
                        continue;
                    }
                    else if(shopItem.yieldtype == InGameCurrency.GOLD || shopItem.yieldtype == InGameCurrency.RUM)
                    {
                        // Free gold or rum items are destroyed at once and never added to
                        // shopItems.
                        DestroyImmediate(shopItem.gameObject);
                        continue;
                    }
                    else
                    {
                        shopItem.Free.text = Language.Get("LEADER_SELECT_FREE");
                        shopItem.Free.color = Color.white;

                        TweenScale t = shopItem.Free.cachedGameObject.AddComponent<TweenScale>();
                        t.from = new Vector3(1, 1, 1);
                        t.to = new Vector3(1.25f, 1.25f, 1.25f);
                        t.duration = 1f;
                        t.style = UITweener.Style.PingPong;
                        t.method = UITweener.Method.EaseInOut;
                        t.ResetToBeginning();
                        t.enabled = true;
                        t.PlayForward();
                        NGUITools.SetActive(shopItem.Free.cachedGameObject, true);
                        NGUITools.SetActive(shopItem.Price.cachedGameObject, false);
                        NGUITools.SetActive(shopItem._currencyIcon.cachedGameObject, false);
                        shopItem._buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
                    }
                    // Reached only for skull-priced rows. While a timed effect for this yield is
                    // active, the row shows the cooldown and the remaining immunity in place of
                    // the button; otherwise the normal row parts come back.
                    if (category == StoreCategory.SHIELD)
                    {
                        int immunityTimeHours = storeItems[i].yield;
                        if (GameManager.Instance.LocalPlayerData.IsTimedActive(immunityTimeHours))
                        {
                            NGUITools.SetActive(shopItem.ImmunityContainer, true);
                            NGUITools.SetActive(shopItem._buildButton, false);
                            NGUITools.SetActive(shopItem._info.cachedGameObject, false);
                            NGUITools.SetActive(shopItem._name.cachedGameObject, false);

                            DateTime cooldownEndTime = GameManager.Instance.LocalPlayerData.GetTimedEndDate(immunityTimeHours);
                            shopItem.CooldownRemaining.text = ToolKit.GetTimeAsShortStringLongNames(cooldownEndTime - NetworkManager.GetCurrentUTCTime());                        
		
                            string immunityTimeRemainingFormatted  = Language.Get("IMMUNITY_NONE", "Sheet1");
                            // Remaining immunity falls back to the IMMUNITY_NONE text when the
                            // shield end time is not in the future.
                            TimeSpan immunityTimeRemaining         = GameManager.Instance.LocalPlayerData.GetShieldEndTimeSeconds() - NetworkManager.GetCurrentUTCTime();
				            if (immunityTimeRemaining > TimeSpan.Zero)
				                immunityTimeRemainingFormatted      = ToolKit.GetTimeAsShortStringLongNames(immunityTimeRemaining);
                            shopItem.ImmunityRemaining.text = immunityTimeRemainingFormatted;

                            NGUITools.SetActive(shopItem._constructionTimeLabel.gameObject, false);
                        }
                        else
                        {
                            NGUITools.SetActive(shopItem.ImmunityContainer, false);
                            NGUITools.SetActive(shopItem._durationContainer, false);
                            NGUITools.SetActive(shopItem._buildButton, true);
                            NGUITools.SetActive(shopItem._info.cachedGameObject, true);
                            NGUITools.SetActive(shopItem._name.cachedGameObject, true);
                            NGUITools.SetActive(shopItem._constructionTimeLabel.gameObject, true);
                        }
                    }
                }
            }
			else if (shopItem.currency == StoreCurrency.MONEY && shopItem.Price)
			{
                // Real-money rows show the store's formatted price string.
                shopItem.Price.text = shopItem.formattedPrice;
                // When the app type and store checks on this line pass and the purchase-used flag
                // is not set, rows whose dollarPrice lies within the game manager's min and max
                // bounds become free bundles, and SF keeps the last of them.
                if(PurchaseManager.Instance != null && PurchaseManager.GetAppType() == StoreType.Samsung_Store && PurchaseManager.IsStoreEnabled() && !GameManager.Instance.LocalPlayerData.GetSamsungPurchaseUsed())
                {
                    //Show one of the packages as free
                    if (storeItems[i].dollarPrice >= GameManager.Instance.GetMinDollarPriceForFreeBundle() && storeItems[i].dollarPrice <= GameManager.Instance.GetMaxDollarPriceForFreeBundle() && buildingItem!=null && shopItem!=null)
                    {
                        shopItem.AddFreeBundle();

                        SF = shopItem;
                    }
				}
                else if (!PurchaseManager.IsStoreEnabled())
                {
                    // Outside that case, real-money rows are destroyed while purchasing is
                    // disabled.
                    DestroyImmediate(shopItem.gameObject);
                    continue;
                }
				NGUITools.SetActive(shopItem._currencyIcon.cachedGameObject, false);
			}

            // Every remaining row gets a BuyPremiumButton on its build button.
            if (buildingItem != null && shopItem != null)
			{
                if (shopItem._buildButton != null)
					shopItem._buildButton.AddComponent<BuyPremiumButton>();
			}
            
            if (shopItem)
            {
                shopItem.RefreshButton();
            }
            shopItems.Add(buildingItem);
		}
		// The grid is repositioned without animation once all rows exist; then the scroll panel is
		// reset and recentered when it has a center-on-child helper.
		if(_buildingListGrid)
		{
			_buildingListGrid.animateSmoothly = false;
			_buildingListGrid.Reposition();
		}

        if (_buildingScrollPanel)
        {
            _buildingScrollPanel.ResetPosition();
            if (_buildingScrollPanel.centerOnChild) _buildingScrollPanel.centerOnChild.Recenter();
        }

		return shopItems.Count > 0;
	}

    /// <summary>
    /// Handler on onStoreRefresh that refreshes the rows already shown without rebuilding them.
    /// CURRENCY rows get the discounted price and black market bonus, IMMUNITY rows recompute
    /// cooldown and remaining shield, and other categories only refresh the button. Afterwards SF
    /// is reverted once the purchase-used flag is set, and daily chest state is requested without a
    /// HUD broadcast.
    /// </summary>
    internal void Update_buyPremiumItems()
    {
        foreach (GameObject e in shopItems)
        {
            ShopItem si = e.GetComponent<ShopItem>();
            if (si)
            {
                float price;
                if (_currentCategory == eBuildingShopCategory.CURRENCY)
                {
                    price = si.GetDiscountedPrice();
                    si.Price.text = price.ToString();
                    int blackMarketAmount = si.GetBlackMarketBonus();
                    if (blackMarketAmount > 0)
                    {
                        NGUITools.SetActive(si._blackMarketAmount.cachedGameObject, true);

                        si._blackMarketAmount.text = si.GetBlackMarketBonus().ToString();
                    }
                    else
                    {
                        NGUITools.SetActive(si._blackMarketAmount.cachedGameObject, false);
                    }
                }
                else if (_currentCategory == eBuildingShopCategory.IMMUNITY)
                {
                    int immunityTimeHours = si.yield;
                    if (GameManager.Instance.LocalPlayerData.IsTimedActive(immunityTimeHours))
                    {
                        NGUITools.SetActive(si.ImmunityContainer, true);
                        NGUITools.SetActive(si._buildButton, false);
                        NGUITools.SetActive(si._info.cachedGameObject, false);
                        NGUITools.SetActive(si._name.cachedGameObject, false);

                        DateTime cooldownEndTime = GameManager.Instance.LocalPlayerData.GetTimedEndDate(immunityTimeHours);
                        si.CooldownRemaining.text = ToolKit.GetTimeAsString(cooldownEndTime - NetworkManager.GetCurrentUTCTime());

                        string immunityTimeRemainingFormatted = Language.Get("IMMUNITY_NONE", "Sheet1");
                        TimeSpan immunityTimeRemaining = GameManager.Instance.LocalPlayerData.GetShieldEndTimeSeconds() - NetworkManager.GetCurrentUTCTime();
                        if (immunityTimeRemaining > TimeSpan.Zero)
                            immunityTimeRemainingFormatted = ToolKit.GetTimeAsShortString(immunityTimeRemaining);
                        si.ImmunityRemaining.text = immunityTimeRemainingFormatted;

                        NGUITools.SetActive(si._constructionTimeLabel.gameObject, false);
                    }
                    else
                    {
                        NGUITools.SetActive(si.ImmunityContainer, false);
                        NGUITools.SetActive(si._durationContainer, false);
                        NGUITools.SetActive(si._buildButton, true);
                        NGUITools.SetActive(si._info.cachedGameObject, true);
                        NGUITools.SetActive(si._name.cachedGameObject, true);
                        NGUITools.SetActive(si._constructionTimeLabel.gameObject, true);
                    }
                }
                si.RefreshButton();
            }
        }
        // SF goes back to a priced row only while its free label is still active and the
        // purchase-used flag is now set: green background, free label hidden, price shown again.
        if (SF != null && SF.Free.gameObject != null && SF.Free.gameObject.activeSelf && GameManager.Instance.LocalPlayerData.GetSamsungPurchaseUsed())
        {
            SF._buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
            NGUITools.SetActive(SF.Free.gameObject, false);
            NGUITools.SetActive(SF.Price.gameObject, true);
            SF.Price.SetDirty();
        }


        //Get new info on daily-chest
        RequestDailyChest(false);
    }

    /// <summary>
    /// Builds rows for the building categories. The buildings of cat are sorted with buildable ones
    /// first by Priority, the carpenter is moved to the front, and the lighthouse, mansion, decoy
    /// towers and event buildings of another event are skipped. Each row gets a name, icon, owned
    /// count, build state, construction time, price and a build or upgrade button.
    /// </summary>
    internal void UpdateShowBuildings(eBuildingShopCategory cat)
	{
		List<BuildingBaseData> buildings = new List<BuildingBaseData>();
		BuildingManager.Instance.GetBuildingsByShopCategory(ref buildings, cat);

		buildings.Sort(CompareBuildings);

		//Move the carpenter to the top of the list
		BuildingBaseData carpenter = buildings.Find(HasCarpenterType);
		if(carpenter != null)
		{
			buildings.Remove(carpenter);
			buildings.Insert(0, carpenter);
		}

		if(_buildingScrollPanel)
		{
			_buildingScrollPanel.ResetPosition();
		}

		// Skipped buildings are counted so shown rows stay contiguous: with one building skipped
		// before index 3, that row sits at position 2.
		int buildingsNotShown = 0;

		for(int i = 0; i < buildings.Count; i++)
		{
			BuildingBaseData b = buildings[i];

            if (b.BuildingType == eBuildingType.LIGHTHOUSE)
            {
                buildingsNotShown++;
                continue;
            }

            if (b.BuildingType == eBuildingType.MANSION)
            {
                buildingsNotShown++;
                continue;
            }

            if (b.BuildingType == eBuildingType.DECOY_ANTI_AIR_TOWER)
            {
                buildingsNotShown++;
                continue;
            }

            if (b.BuildingType == eBuildingType.DECOY_ARCHER_TOWER)
            {
                buildingsNotShown++;
                continue;
            }

            if (b.BuildingType == eBuildingType.DECOY_CANNON_TOWER)
            {
                buildingsNotShown++;
                continue;
            }

            if (b.BuildingType == eBuildingType.DECOY_VOODOO_TOWER)
            {
                buildingsNotShown++;
                continue;
            }

            // Event buildings appear only when their EventType matches the game's current special
            // event.
            if (b.BuildingClass == eBuildingClass.EVENT && GameManager.Instance.specialEventType != b.EventType)
            {
                buildingsNotShown++;
                continue;
            }

            GameObject buildingItem = (GameObject)GameObject.Instantiate(_shopItemPrefab);
			buildingItem.transform.parent = _buildingListGrid != null ? _buildingListGrid.transform : null;
			buildingItem.transform.localScale = Vector3.one;
			buildingItem.transform.localPosition = new Vector3(_startX + _stepsX * (i - buildingsNotShown), 0, 0);
			
			ShopItem shopItem = buildingItem.GetComponent<ShopItem>();
			if (buildingItem != null && shopItem != null)
			{
				NGUITools.SetActive(shopItem._durationContainer, false);
				NGUITools.SetActive(shopItem._buildButton, true);
                NGUITools.SetActive(shopItem.ImmunityContainer, false);
			}
			if (buildingItem != null && shopItem != null)
			{
				shopItem.Name = GetName(b.BuildingType).ToUpperInvariant();
			}
			if (buildingItem != null && shopItem != null)
			{
                // WALL_CORNER rows use the WALL icon, while counts, build checks and the button
                // below use WALL_CORNER in place of WALL, so the two types share one icon and one
                // count.
                eBuildingType iconType = b.BuildingType == eBuildingType.WALL_CORNER ? eBuildingType.WALL : b.BuildingType;
                
                shopItem._icon.spriteName = GetSprite(iconType);
			}
			if (buildingItem != null && shopItem != null)
			{
				shopItem.Info = Language.Get(b.BuildingType + "_DESC", "Buildings");
			}
			if (buildingItem != null && shopItem != null)
			{
				// Show owned amount only
				if(b.BuildingType == eBuildingType.CARPENTER)
				{
					// The carpenter row shows no count; other rows show owned over cap, such as
					// "3/5".
					shopItem.Amount = string.Empty;
				}
				else
				{
					eBuildingType type = b.BuildingType == eBuildingType.WALL ? eBuildingType.WALL_CORNER : b.BuildingType;

					int currentAmount = BuildingManager.Instance.GetAmountOfBuilding(type);
					int buildingCap   = BuildingManager.Instance.GetMaxAmountOfBuilding(type);

					shopItem.Amount = currentAmount + "/" + buildingCap;
				}
			}
			if (buildingItem != null && shopItem != null)
			{
                bool buildPossible                      = false;
                string notAtHQLevelWarning              = string.Empty;

				if(b.BuildingType == eBuildingType.CARPENTER)
				{
					// The carpenter row is buildable when the carpenter can go up one level;
					// otherwise its warning is MAX_AMOUNT_REACHED.
					buildPossible                       = BuildingManager.Instance.CanUpgradeToLevel(eBuildingType.CARPENTER, BuildingManager.Instance.GetCarpenterLevel() + 1);

                    if (!buildPossible)
                        notAtHQLevelWarning             = Language.Get("MAX_AMOUNT_REACHED", "Sheet1");
				}
				else
				{
					eBuildingType type = b.BuildingType == eBuildingType.WALL ? eBuildingType.WALL_CORNER : b.BuildingType;

					buildPossible = BuildingManager.Instance.CanBuild(type, 0);

                    notAtHQLevelWarning = BuildingManager.Instance.GetDisabledReason(type);
				}

                // The row is disabled only when building is impossible and a non-empty reason
                // exists; with an empty reason the row stays active even when CanBuild fails.
                if (buildPossible  || notAtHQLevelWarning == string.Empty)	
				{
					NGUITools.SetActive(shopItem._stupidRequirementLabel.cachedGameObject, false);
					NGUITools.SetActive(shopItem._disabled.cachedGameObject,               false);
					NGUITools.SetActive(shopItem._buildButton,                             true);
				}
				else
				{
					NGUITools.SetActive(shopItem._stupidRequirementLabel.cachedGameObject, true);
					shopItem.Requirement = notAtHQLevelWarning;
					NGUITools.SetActive(shopItem._disabled.cachedGameObject,               true);
					NGUITools.SetActive(shopItem._buildButton,                             false);
				}
			}
			if (buildingItem != null && shopItem != null)
			{
				BuildingLevel levelData                    = BuildingManager.Instance.GetBuildingLevelDataFor(b.BuildingType, 1);
				if(levelData != null)
				{
				// buildingtime is treated as seconds and converted to minutes. 45 s gives 0.75
				// min, shown as 45 seconds; 600 s gives 10 minutes; 5400 s gives 90 min, split
				// into 1 hour and 30 minutes; 90000 s gives 1500 min, shown as 1 day 1 hour.
				// Between 1 and 60 minutes the float is printed directly, so 90 s shows as 1.5
				// minutes.
				int time                                   = (int)levelData.buildingtime;

				float constructionTime                     = time/60f;
				if(constructionTime < 1)
				{
					shopItem.ConstructionTimeLabel         = Language.Get("CONSTRUCTION_TIME", "Buildings") + ": " + ((int)(constructionTime*60)) + " " + Language.Get("DURATION_SECOND", "Buildings");
				}
				else if(constructionTime >= 60)
				{
					// The cast applies before the modulo and division, so 1500.5 minutes gives 0
					// minutes and 25 hours before the split into days.
					int minutes                            = (int)constructionTime%60;
					int hours                              = (int)constructionTime/60;

					int days                               = hours/24;
					hours                                  = hours%24;

					shopItem.ConstructionTimeLabel         = Language.Get("CONSTRUCTION_TIME", "Buildings") + ": " +
													         (days == 0 ?    string.Empty : days    + " " + Language.Get("DURATION_DAY", "Buildings")    + " "  ) +
															 (hours == 0?    string.Empty : hours   + " " + Language.Get("DURATION_HOUR", "Buildings")   + " "  ) +
															 (minutes == 0 ? string.Empty : minutes + " " + Language.Get("DURATION_MINUTE", "Buildings") + " ");
				}
				else
				{
					shopItem.ConstructionTimeLabel         = Language.Get("CONSTRUCTION_TIME", "Buildings") + ": " + constructionTime + " " + Language.Get("DURATION_MINUTE", "Buildings");
				}
				}
			}

            PriceData pData;
            // The carpenter is priced at its next level, every other building at level 1.
            if (b.BuildingType == eBuildingType.CARPENTER)
            {
                pData = BuildingManager.Instance.GetPriceForLevel(b.BuildingType, BuildingManager.Instance.GetCarpenterLevel() + 1);
            }
            else
            {
                pData = BuildingManager.Instance.GetPriceForLevel(b.BuildingType, 1);
            }

            int goldCost = 0;
            int rumCost = 0;
            int skullCost = 0;
            int pearlCost = 0;

            if (pData != null)
            {
                pData.TryGetPrice(InGameCurrency.RUM, out rumCost);
                pData.TryGetPrice(InGameCurrency.GOLD, out goldCost);
                pData.TryGetPrice(InGameCurrency.SKULLS, out skullCost);
                pData.TryGetPrice(InGameCurrency.PEARLS, out pearlCost);
            }

            // A row is shown as free when its gold, rum and skull prices are all below 1.
            if (goldCost < 1 && rumCost < 1 && skullCost < 1)
			{
				if (buildingItem != null && shopItem != null)
				{
					shopItem.Free.text = Language.Get("LEADER_SELECT_FREE");
					shopItem.Free.color = Color.white;

					TweenScale t = shopItem.Free.cachedGameObject.AddComponent<TweenScale>();
                    t.from = new Vector3(1, 1, 1);
                    t.to = new Vector3(1.25f, 1.25f, 1.25f);
                    t.duration = 1f;
                    t.style = UITweener.Style.PingPong;
                    t.method = UITweener.Method.EaseInOut;
                    t.ResetToBeginning();
                    t.enabled = true;
                    t.PlayForward();
                    NGUITools.SetActive(shopItem.Free.cachedGameObject, true);
					NGUITools.SetActive(shopItem.Price.cachedGameObject, false);
					NGUITools.SetActive(shopItem._currencyIcon.cachedGameObject, false);
					shopItem._buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
				}
			}
			else
			{
                bool hasEnough;
                int amount;
                // Only one currency is displayed, chosen gold first, then rum, then skulls; the
                // price turns red when the player holds less than that amount.
                if (goldCost > 0)
				{
					hasEnough = goldCost <= GameManager.Instance.LocalPlayerGoldAmount();
					shopItem._currencyIcon.spriteName = "coin_icon";
					shopItem._buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
                    amount = goldCost;
                }
                else if (rumCost > 0)
                {
                    hasEnough = rumCost <= GameManager.Instance.LocalPlayerRumAmount();
                    shopItem._currencyIcon.spriteName = "rum_icon";
                    shopItem._buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
                    amount = rumCost;
                }
                else
                {
                    hasEnough = skullCost <= GameManager.Instance.GetSkullAmount();
                    shopItem._currencyIcon.spriteName = "skull_icon";
                    shopItem._buttonBG.spriteName = "BUTTON_RectangleButtonPurple";
                    amount = skullCost;
                }

                if (buildingItem != null && shopItem != null)
                {
                    NGUITools.SetActive(shopItem.Free.cachedGameObject, false);
                    NGUITools.SetActive(shopItem.Price.cachedGameObject, true);
                    shopItem.Price.text = amount.ToString();

                    if (!hasEnough)
                        shopItem.Price.color = Color.red;
                    else
                        shopItem.Price.color = Color.white;
                }
            }
            

			if (shopItem)
			{
				shopItem.RefreshButton();
			}
			if (buildingItem != null && shopItem != null && shopItem._buildButton != null)
			{
                // The carpenter gets an UpgradeBuildingButton set to the current carpenter level;
                // other buildings get a BuildBuildingButton with WALL mapped to WALL_CORNER, and
                // the tutorial descriptor receives the same type.
                if(b.BuildingType == eBuildingType.CARPENTER)
                {
                    UpgradeBuildingButton s = shopItem._buildButton.AddComponent<UpgradeBuildingButton>();
                    if (s)
                    {
                        s.buildingType = b.BuildingType;
                        s.level = BuildingManager.Instance.GetCarpenterLevel();
                    }
                    TutorialElement te = shopItem._buildButton.GetComponent<TutorialElement>();
                    if (te)
                    {
                        te.descriptor.buildingType = b.BuildingType;
                    }
                }
                else
                {
					eBuildingType type = b.BuildingType == eBuildingType.WALL ? eBuildingType.WALL_CORNER : b.BuildingType;

					BuildBuildingButton s = shopItem._buildButton.AddComponent<BuildBuildingButton>();
				    if (s)
				    {
					    s.buildingType = type;
				    }
				    TutorialElement te = shopItem._buildButton.GetComponent<TutorialElement>();
                    if (te)
		            {
			            te.descriptor.buildingType = type;
		            }
				}
			}
			shopItems.Add(buildingItem);
		}
		if(_buildingListGrid)
		{
			_buildingListGrid.animateSmoothly = false;
			_buildingListGrid.Reposition();
		}
        if (_buildingScrollPanel)
        {
            _buildingScrollPanel.ResetPosition();
            
            if(_buildingScrollPanel.centerOnChild)  _buildingScrollPanel.centerOnChild.Recenter();
        }
	}

	/// <summary>
	/// Finds the cheapest shown item with positive yield and returns its yield per unit of price,
	/// writing that price back through the ref parameter. Money items priced at or below 0 and
	/// hidden items are ignored, and the strict less-than keeps the first of equal prices in list
	/// order. For items (0.99, 100) and (4.99, 550) it picks 0.99 and returns about 101.01; with no
	/// qualifying item it returns 0 divided by the starting value.
	/// </summary>
	float GetBestPricePerFiveMinutes(List<StoreData> a_storeItems, ref float a_storeItemPriceUsed)
	{
		float bestRatio = 0f;
		foreach (StoreData s in a_storeItems)
		{
			if (s.currency == StoreCurrency.MONEY && s.price <= 0f)
			{
				continue;
			}
			
			if (!s.showInStore)
				continue;

			if(s.price < a_storeItemPriceUsed && s.yield > 0)
			{
				a_storeItemPriceUsed = s.price;
				bestRatio = (float)s.yield;
			}
		}
		return bestRatio/a_storeItemPriceUsed;
	}

	/// <summary>
	/// Looks up the localized building name in the Buildings table, keyed by the enum name.
	/// </summary>
	public string GetName(eBuildingType aNr)
	{
		string name = Language.Get(aNr.ToString(), "Buildings");
		return name;
	}
	/// <summary>
	/// The icon name is the enum name lowercased plus "_icon", so WALL gives "wall_icon".
	/// </summary>
	public string GetSprite(eBuildingType aNr)
	{
		string spriteString = aNr.ToString().ToLower();
		spriteString += "_icon";
		return spriteString;
	}

    /// <summary>
    /// Chest and immunity keys map to _uiAtlas; all other keys, gold, rum and skull packs included,
    /// map to _blackMarketAtlas.
    /// </summary>
    public UIAtlas GetAtlas(string storeCategory)
    {
        switch (storeCategory)
        {
            case "IRON_CHEST":
                return _uiAtlas;
            case "GOLDEN_CHEST":
                return _uiAtlas;
            case "MAGICAL_CHEST":
            case "DAILY_CHEST":
            case "SKULL_CHEST":
                return _uiAtlas;
            case "1DAY_IMMUNITY":
            case "3DAY_IMMUNITY":
            case "5DAY_IMMUNITY":
                return _uiAtlas;
            default:
                return _blackMarketAtlas;
        }
    }
    /// <summary>
    /// Maps a store localization key to a sprite name; unknown keys fall back to "market_gold_3".
    /// Unlike the atlas lookup this method is static.
    /// </summary>
    public static string GetSprite(string storeCategory)
    {
        switch (storeCategory)
        {
            case "MOUNTAIN_OF_GOLD":
                return "market_gold_3";
            case "CHEST_OF_GOLD":
                return "market_gold_2";
            case "BAG_OF_GOLD":
                return "market_gold_1";
            case "STOCKPILE_OF_RUM":
                return "market_rum_3";
            case "BARREL_OF_RUM":
                return "market_rum_2";
            case "JUG_OF_RUM":
                return "market_rum_1";
            case "CHAMBER_OF_SKULLS":
                return "market_skulls_5";
            case "CHEST_OF_SKULLS":
                return "market_skulls_4";
            case "CRATE_OF_SKULLS":
                return "market_skulls_3";
            case "BAG_OF_SKULLS":
                return "market_skulls_2";
            case "BUNCH_OF_SKULLS":
                return "market_skulls_1_5";
            case "TINY_AMOUNT_OF_SKULLS":
                return "market_skulls_1";
            case "IRON_CHEST":
                return "Icon_Chest";
            case "GOLDEN_CHEST":
                return "Icon_Chest_Second";
            case "MAGICAL_CHEST":
                return "Icon_Chest_Third";
            case "DAILY_CHEST":
                return "Chest_topstripes";
            case "SKULL_CHEST":
                return "Chest_skullspikes";
            case "1DAY_IMMUNITY":
                return "Immunity_Shield_01";
            case "3DAY_IMMUNITY":
                return "Immunity_Shield_02";
            case "5DAY_IMMUNITY":
                return "Immunity_Shield_03";
            default:
                return "market_gold_3";
        }
    }

    /// <summary>
    /// Membership test against the list from the last ClearCategories call; both callers refresh
    /// that list first.
    /// </summary>
    bool IsUnlockedCategory(eBuildingShopCategory cat)
	{
		// The overview of the categories (the back button's NONE) is always open.
		if(cat == eBuildingShopCategory.NONE)
			return true;

		for(int i = 0, imax = unlockedCategories.Count; i < imax; ++i)
		{
			if(unlockedCategories[i] == cat)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Turns off all eight small highlights, then turns on the one for cat; NONE and PEARLSHOP
	/// leave all of them off.
	/// </summary>
	void SetActiveCategory(eBuildingShopCategory cat)
	{
		NGUITools.SetActive(_attackSmall._highlight, false);
		NGUITools.SetActive(_defenseSmall._highlight, false);
		NGUITools.SetActive(_productionSmall._highlight, false);
		NGUITools.SetActive(_decorativeSmall._highlight, false);
		NGUITools.SetActive(_currencySmall._highlight, false);
		NGUITools.SetActive(_immunitySmall._highlight, false);
		NGUITools.SetActive(_skullsSmall._highlight, false);
		NGUITools.SetActive(_chestSmall._highlight, false);
		switch (cat)
		{
		case eBuildingShopCategory.ATTACK:
			NGUITools.SetActive(_attackSmall._highlight, true);
			break;
		case eBuildingShopCategory.DEFENSE:
			NGUITools.SetActive(_defenseSmall._highlight, true);
			break;
		case eBuildingShopCategory.PRODUCTION:
			NGUITools.SetActive(_productionSmall._highlight, true);
			break;
		case eBuildingShopCategory.DECORATIVE:
			NGUITools.SetActive(_decorativeSmall._highlight, true);
			break;
		case eBuildingShopCategory.CURRENCY:
			NGUITools.SetActive(_currencySmall._highlight, true);
			break;
		case eBuildingShopCategory.IMMUNITY:
			NGUITools.SetActive(_immunitySmall._highlight, true);
			break;
		case eBuildingShopCategory.SKULLS:
			NGUITools.SetActive(_skullsSmall._highlight, true);
			break;
		case eBuildingShopCategory.CHEST:
			NGUITools.SetActive(_chestSmall._highlight, true);
			break;
		}
	}

	/// <summary>
	/// true is the overview mode, with large buttons and settings shown and the back button hidden;
	/// false is the category view with the back button shown. The small buttons take the opposite
	/// state, except on SMALL screens, where active is forced to true before they are set, so they
	/// stay hidden in both modes. The back button is set before that forcing and is not affected by
	/// it.
	/// </summary>
	void SetStorePanel(bool active)
	{
		NGUITools.SetActive(_attack.gameObject,     active);
		NGUITools.SetActive(_defense.gameObject,    active);
		NGUITools.SetActive(_production.gameObject, active);
		NGUITools.SetActive(_decorative.gameObject, active);
		NGUITools.SetActive(_currency.gameObject,   active);
		NGUITools.SetActive(_immunity.gameObject,   active);
		NGUITools.SetActive(_skulls.gameObject,     active);
		NGUITools.SetActive(_chest.gameObject,      active);
		NGUITools.SetActive(_settings,              active);

		NGUITools.SetActive(_backButton.gameObject, !active);

		if (QualitySetter.Instance.GetDeviceScreenSize() == QualitySetter.DeviceScreenSize.SMALL)
			active = true;

		NGUITools.SetActive(_attackSmall.gameObject,     !active);
		NGUITools.SetActive(_defenseSmall.gameObject,    !active);
		NGUITools.SetActive(_productionSmall.gameObject, !active);
		NGUITools.SetActive(_decorativeSmall.gameObject, !active);
		NGUITools.SetActive(_currencySmall.gameObject,   !active);
		NGUITools.SetActive(_immunitySmall.gameObject,   !active);
		NGUITools.SetActive(_skullsSmall.gameObject,     !active);
		NGUITools.SetActive(_chestSmall.gameObject,      !active);
	}

	/// <summary>
	/// Rows are detached before Destroy because Unity destroys objects only at the end of the
	/// frame; detaching takes them out of the grid at once, so a Reposition later in the same frame
	/// sees only the new rows.
	/// </summary>
	void CleanUp()
	{
		if(shopItems == null)
		{
			return;
		}

		foreach(GameObject go in shopItems)
		{
			go.transform.parent = null;
			Destroy(go);
		}

		shopItems.Clear();
	}

	/// <summary>
	/// Sort order for building rows: buildable before unbuildable, then ascending Priority, with
	/// WALL checked as WALL_CORNER. A buildable row with priority 5 against an unbuildable one with
	/// priority 1 gives -1, so the buildable one comes first; two buildable rows with 3 and 7 give
	/// -4.
	/// </summary>
	int CompareBuildings(BuildingBaseData x, BuildingBaseData y)
	{
		eBuildingType xType = (x.BuildingType == eBuildingType.WALL) ? eBuildingType.WALL_CORNER : x.BuildingType;
		eBuildingType yType = (y.BuildingType == eBuildingType.WALL) ? eBuildingType.WALL_CORNER : y.BuildingType;

		bool xBuildingLocked = !BuildingManager.Instance.CanBuild(xType, 0);
		bool yBuildingLocked = !BuildingManager.Instance.CanBuild(yType, 0);

		if (xBuildingLocked == yBuildingLocked)
		{
			return x.Priority - y.Priority;
		}
		else
		{
			return xBuildingLocked ? 1 : -1;
		}
	}

	/// <summary>
	/// Ascending priority by subtraction; priorities 2 and 5 give -3, so the first item sorts
	/// earlier.
	/// </summary>
	int CompareStoreItems(StoreData x, StoreData y)
	{
		int xPriority = x.priority;
		int yPriority = y.priority;

		return xPriority - yPriority;
	}

	/// <summary>
	/// Reports whether the small button of the category is selected; categories without a small
	/// button return false.
	/// </summary>
	public bool ActiveCategory(eBuildingShopCategory b)
	{
		switch(b)
		{
			case eBuildingShopCategory.ATTACK:
				return this._attackSmall.Selected;
			case eBuildingShopCategory.DEFENSE:
				return this._defenseSmall.Selected;
			case eBuildingShopCategory.PRODUCTION:
				return this._productionSmall.Selected;
			case eBuildingShopCategory.DECORATIVE:
				return this._decorativeSmall.Selected;
			case eBuildingShopCategory.CURRENCY:
				return this._currencySmall.Selected;
			case eBuildingShopCategory.IMMUNITY:
				return this._immunitySmall.Selected;
			case eBuildingShopCategory.SKULLS:
				return this._skullsSmall.Selected;
			case eBuildingShopCategory.CHEST:
				return this._chestSmall.Selected;
			default:
				return false;
		}
	}

	/// <summary>
	/// Predicate that UpdateShowBuildings passes to List.Find to locate the carpenter.
	/// </summary>
	private static bool HasCarpenterType(BuildingBaseData x)
	{
		return x.BuildingType == eBuildingType.CARPENTER;
	}
}
