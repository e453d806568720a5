/*
 * Keeps the unlock state of scene GridBlocker areas and the occupancy of a fixed cell grid that is
 * used for placing buildings. After authentication it loads the unlock prices and the LOCK_AREAS
 * flag. When a stronghold level loads, it collects the scene's blockers and fetches the player's
 * unlocked grid ids, then applies them. Unlocks and locks update two id/blocker lists and the
 * counters, and they are saved to the backend only in the player stronghold. Once both buildings
 * and blockers have arrived, a coroutine marks every building footprint Occupied. The placement
 * helpers then scan the grid for free rectangles.
 */
using System;
using System.Collections;
using System.Collections.Generic; // Required for List<>
using System.Linq;
using UnityEngine;

public class BlockerManager : MonoBehaviour
{
	/// <summary>
	/// Sent as the "version" field of every grid save payload.
	/// </summary>
	public static int GRID_DATA_VERSION = 1;

	static private BlockerManager instance = null;
	static public BlockerManager Instance { get { return instance; } }

	/// <summary>
	/// Origin (-28, 0, -11) with 1-unit cells, 58 columns (28*2+2) along x and 43 rows along z. It
	/// is static, so every instance shares it, and OnBlockerReceived resets it.
	/// </summary>
	static public AreaGrid grid = new AreaGrid(new Vector3(-28f, 0f, -11f), 1f, (int)(28f * 2f + 2f), 43);

	/// <summary>
	/// Every GridBlocker known for the current level. LoadData refills it from the scene, and
	/// GetGridBlocker, CheckForAutoUnlock and the placement queries read from it.
	/// </summary>
	private List<GridBlocker> gridBlockersList = new List<GridBlocker>();

	/// <summary>
	/// Unique ids of the unlocked blockers. Price and lock queries count or search this list.
	/// </summary>
	private List<string> unblockedGridList = new List<string>();
	/// <summary>
	/// The blocker objects matching unblockedGridList. It is kept separately so that
	/// unblockedGridCount changes only once per object.
	/// </summary>
	private List<GridBlocker> unBlockedBlockerList = new List<GridBlocker>();

	/// <summary>
	/// Unlock count shown only for the player's own stronghold. It is not changed by calls that
	/// pass doIncText or doDecText as false.
	/// </summary>
	private int unblockedGridCount;
	/// <summary>
	/// Number of unlocked areas whose skull price is above 0. GetNextUnblockPrice subtracts it so
	/// that skull areas do not raise the regular price tier.
	/// </summary>
	private int unblockedGridCountBackend;

	/// <summary>
	/// Regular unlock price keyed by tier number, meaning how many non-skull areas are already
	/// unlocked.
	/// </summary>
	private Dictionary<int, int> unblockPricesBuilding = new Dictionary<int, int>();
	/// <summary>
	/// Skull unlock price keyed by area unique id, with the UNLOCK_AREA_SKULLS_ prefix removed.
	/// </summary>
	private Dictionary<string, int> unblockPricesArea = new Dictionary<string, int>(StringComparer.Ordinal);

	/// <summary>
	/// Set by OnBuildingsLoaded in the own stronghold and cleared by OnBuildingsRequested.
	/// DelayedMarkAreasAsOccupied waits on it.
	/// </summary>
	private bool _blockersRequested;
	private bool _blockersReceived;
	/// <summary>
	/// Reused result list, together with tmpStack and tmpGrid, so FindFreeSlots does not allocate
	/// on every call.
	/// </summary>
	private List<Vector3> areaSlot;
	private System.Collections.Generic.Stack<StackEntry> tmpStack;
	private GridCache tmpGrid;
	private bool _freeAreasRequested;
	private bool _freeAreasInitialized;

	public bool CanLockAreas { get; private set; }

	#region MONOBEHAVIOUR

	void Awake()
	{
		// A second instance destroys itself before subscribing to anything, so the handlers are
		// registered once.
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}

		ToolKit.DontDestroyOnLoad(gameObject);

		instance = this;

		_freeAreasInitialized = false;
		CanLockAreas = false;

		Initialize();
	}

	void OnDestroy()
	{
		// Only the live singleton unsubscribes. A destroyed duplicate never subscribed.
		if (instance == this)
		{
			Cancel();
			instance = null;
		}
	}

	void Initialize()
	{
		GameManager.OnLevelLoaded += LevelLoaded;
		GameManager.OnLevelLoadRequested += LevelLoadRequested;
		BuildingManager.onBuildingsLoaded += OnBuildingsLoaded;
		BuildingManager.onBuildingsRequested += OnBuildingsRequested;

		// If authentication already happened, load now. The subscription below also handles later
		// re-authentications.
		if (NetworkManager.m_Initialized)
			OnNetworkAuthenticated();

		NetworkManager.onAuthenticated += OnNetworkAuthenticated;
	}

	void Cancel()
	{
		GameManager.OnLevelLoaded -= LevelLoaded;
		GameManager.OnLevelLoadRequested -= LevelLoadRequested;
		BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;
		BuildingManager.onBuildingsRequested -= OnBuildingsRequested;
		NetworkManager.onAuthenticated -= OnNetworkAuthenticated;

		DatasetLoader.OnFallback -= DataSetRetreived;
	}

	public void OnNetworkAuthenticated()
	{
		// Cleared first because OnUnlockPricesReceived uses Dictionary.Add, which throws on a key
		// that is already present.
		unblockPricesBuilding.Clear();
		unblockPricesArea.Clear();

		if (DatasetLoader.IsLoaded)
		{
			DataSetRetreived();
		}
		else
		{
			DatasetLoader.OnFallback += DataSetRetreived;
			NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
		}

		// Independent of the dataset path. The parameter result arrives separately in
		// OnLocAreasConfigReceived.
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("LOCK_AREAS", OnLocAreasConfigReceived, true));
	}

	void OnLocAreasConfigReceived(string json)
	{
		if (string.IsNullOrEmpty(json))
			return;

		// Expects an object with "key" and "value". The flag is taken only when key is exactly
		// LOCK_AREAS. Empty input or a missing field leaves CanLockAreas unchanged.
		JSONObject jsonObject = new JSONObject(json);
		JSONObject key = jsonObject.GetField("key");
		JSONObject value = jsonObject.GetField("value");

		if (!key || !value)
			return;

		if (key.str == "LOCK_AREAS")
		{
			CanLockAreas = value.b;
		}
	}

	void DataSetRetreived()
	{
		// Unsubscribes first, so a fallback raised later does not request the price dataset again.
		DatasetLoader.OnFallback -= DataSetRetreived;

		string name = "unlock_price";
		DatasetLoader.RequestDataset(name, OnUnlockPricesReceived);
	}

	void OnUnlockPricesReceived(string result)
	{
		JSONObject resultObj = new JSONObject(result);

		if (resultObj == null || resultObj.type == JSONObject.Type.NULL)
		{
			// data set hasn't been uploaded to backend 
			return;
		}

		JSONObject prices = resultObj.GetField("prices");

		if (!prices || !prices.isContainer) return;
		// Each entry holds "_id" and "value". Ids containing _SKULLS_ become area prices keyed by
		// the rest of the id. Any other id is keyed by its first run of digits, so an id ending in
		// "_3" becomes building tier 3. Entries with no digits are skipped. The value is truncated
		// to int.
		for (int i = 0; i < prices.list.Count; i++)
		{
			JSONObject priceObject = prices.list[i];
			if (!priceObject) continue;

			JSONObject id = priceObject.GetField("_id");
			JSONObject value = priceObject.GetField("value");

			if (!id || !value) continue;

			string name = id.str;
			if (name.Contains("_SKULLS_"))
			{
				name = name.Replace("UNLOCK_AREA_SKULLS_", string.Empty);
				int price = (int)value.n;
				unblockPricesArea.Add(name, price);
			}
			else
			{
				System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\d+");
				System.Text.RegularExpressions.Match match = regex.Match(name);
				if (match.Success)
				{
					int amount = 0;
					if (int.TryParse(match.Value, out amount))
					{
						int price = (int)value.n;
						unblockPricesBuilding.Add(amount, price);
					}
				}
			}
		}
	}
	void OnBuildingsRequested()
	{
		_blockersRequested = false;
	}

	/// <summary>
	/// Blocker state is invalidated as soon as a level change starts, so footprint marking is
	/// skipped until the new grids arrive.
	/// </summary>
	void LevelLoadRequested(LevelType levelType)
	{
		SetBlockersReceived(false);
	}

	void LevelLoaded(LevelData data)
	{
		SetBlockersReceived(false);

		GridBlocker.HighlightRunning = false;

		unblockedGridCountBackend = 0;

		// Both stronghold kinds load the owner's unlocked grids: the local player's own, or the
		// visited player's. Other level types only run the auto-unlock pass over the blockers
		// already listed.
		if (data.LevelType == LevelType.PLAYER_STRONGHOLD)
		{
			LoadData(GameManager.Instance.GetPlayerId());
		}
		else if (data.LevelType == LevelType.ENEMY_STRONGHOLD || data.LevelType == LevelType.FRIEND_STRONGHOLD)
		{
			LoadData(data.PlayerId);
		}
		else
		{
			CheckForAutoUnlock();
		}
	}


	#endregion

	#region INITIALIZATION

	public void LoadData(string playerId)
	{
		SetBlockersReceived(false);

		// The list is rebuilt from the scene before the id check, so it is refreshed even when the
		// request is not sent.
		GridBlocker[] blockers = FindObjectsOfType<GridBlocker>();
		gridBlockersList.Clear();
		for (int i = 0, count = blockers.Length; i < count; i++)
		{
			gridBlockersList.Add(blockers[i]);
		}

		if (string.IsNullOrEmpty(playerId))
		{
			Debug.LogError("Need player id to unblock!");

			return;
		}

		// The response goes to OnBlockerReceived. The returned id lets the loading screen wait for
		// this request.
		int requestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(
			"/grids/" + playerId, null,
			OnBlockerReceived,
			false,
			2000));

		if (LoadingScreen.instance != null)
		{
			LoadingScreen.instance.TrackNetworkRequest("BlockersLoaded", requestId, 1f);
		}
	}

	public bool BlockersReceived { get { return _blockersReceived; } }
	private void SetBlockersReceived(bool b)
	{
		_blockersReceived = b;
	}
	#region MESSAGE RECEIVE

	/// <summary>
	/// Applies the backend unlock list. It clears the local state, unblocks each listed id without
	/// saving (load is true), runs auto-unlock, and in the own stronghold starts footprint marking.
	/// Finally it calls Block(true) again on blockers still flagged as blocked.
	/// </summary>
	void OnBlockerReceived(string json)
	{
		// Set before parsing, so even an empty or null reply counts as received and releases the
		// waiting coroutine.
		SetBlockersReceived(true);

		// cleanup
		unblockedGridList.Clear();
		unBlockedBlockerList.Clear();
		grid.Reset();

		if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null)
		{
			if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId())
			{
				// The displayed count restarts only for the own stronghold, because
				// AddUnBlockedGrid increments it only there.
				unblockedGridCount = 0;
			}
		}
		else
		{
			Debug.LogError("CurrentLevel not loaded");
		}

		JSONObject jsonObject = new JSONObject(json);
		if (jsonObject == null || jsonObject.type == JSONObject.Type.NULL) return;

		JSONObject grids = jsonObject.GetField("grids");
		int i;

		if (grids != null && grids.list != null)
		{
			for (i = 0; i < grids.list.Count; i++)
			{
				JSONObject grid = grids.list[i];
				if (!grid) continue;

				// Ids pass through ConvertOldBlockers inside GetGridBlocker. Ids with no matching
				// scene blocker are ignored.
				GridBlocker blocker = GetGridBlocker(grid.str);
				if (blocker != null)
				{
					blocker.Block(false);
					AddUnBlockedGrid(blocker, true);
				}
			}
		}

		CheckForAutoUnlock();

		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId())
		{
			RequestInitFreeAreas();
		}

		// Reapplied after all unlocks and auto-unlocks, so blockers that stayed locked end in a
		// blocked state.
		GridBlocker blcker;
		for (i = 0; i < gridBlockersList.Count; i++)
		{
			blcker = gridBlockersList[i];
			if (blcker == null)
				continue;

			if (!blcker.blocked)
				continue;

			blcker.Block(true);
		}
	}

	void OnBuildingsLoaded(bool loadWaves)
	{
		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId())
		{
			_blockersRequested = true;
			RequestInitFreeAreas();
		}
	}
	/// <summary>
	/// Sends one unlock or lock for a single grid id. It does nothing outside the player
	/// stronghold. The event call receives the unlocked count after the list change, because
	/// callers update the list before calling.
	/// </summary>
	public void SaveToBackend(string grid, bool unlock)
	{
		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			return;
		}

		PirateEventCreator.UnlockArea(grid, unblockedGridList.Count);

		JSONObject gridData = new JSONObject(JSONObject.Type.OBJECT);
		gridData.AddField("version", GRID_DATA_VERSION);
		gridData.AddField("grid", grid);

		// The payload's "data" entry is the version and grid serialized as a compact JSON string.
		Hashtable data = new Hashtable() { { "id", GameManager.Instance.GetPlayerId() }, { "data", gridData.Print(false) } };

		NetworkRequest request = new GridUnlockRequest(unlock, GameManager.Instance.GetPlayerId(), data,
			null, false);

		NetworkManager.Instance.BeginNetworkRequest(request);
	}

	#endregion

	#endregion

	#region PUBLIC FUNCTIONS

	/// <summary>
	/// Resolves the id with an exact UniqueID match. No conversion of the id happens here. No match
	/// gives null, and the overload then returns.
	/// </summary>
	public void AddUnBlockedGrid(string id_hash, bool load = false, bool doIncText = true)
	{
		AddUnBlockedGrid(gridBlockersList.Where(b1 => b1.UniqueID == id_hash).FirstOrDefault(), load, doIncText);
	}

	public void AddUnBlockedGrid(GridBlocker blocker, bool load = false, bool doIncText = true)
	{
		if (blocker == null) return;

		string id_hash = blocker.UniqueID;

		//if grid has to be unlocked with skull, increase ammount of unblocked skull-locked grids
		if (unblockPricesArea != null)
		{
			if (unblockPricesArea.ContainsKey(id_hash))
			{
				if (unblockPricesArea[id_hash] > 0)
				{
					unblockedGridCountBackend++;
				}
			}
		}

		if (!unblockedGridList.Contains(id_hash))
		{
			unblockedGridList.Add(id_hash);
			// During a load the id came from the backend, so it is not written back.
			if (!load)
				SaveToBackend(id_hash, true);
		}
		if (!unBlockedBlockerList.Contains(blocker))
		{
			unBlockedBlockerList.Add(blocker);
			if (doIncText && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId())
				unblockedGridCount++;
		}

		if (ReplayManager.Instance.IsRecording())
		{
			ReplayManager.Instance.RecordEvent(new UnBlockEvent(blocker.UniqueID));
		}
	}

	public void RemoveUnBlockedGrid(GridBlocker blocker, bool load = false, bool doDecText = true)
	{
		if (blocker == null) return;

		string id_hash = blocker.UniqueID;

		// if grid has too be unlocked with skulls, remove from the count to not show it in the UI (shows unblocked available grids - bonus grids)
		if (unblockPricesArea != null)
		{
			if (unblockPricesArea.ContainsKey(id_hash))
			{
				if (unblockPricesArea[id_hash] > 0)
				{
					unblockedGridCountBackend--;
				}
			}
		}

		if (unblockedGridList.Contains(id_hash))
		{
			unblockedGridList.Remove(id_hash);
			if (!load)
				SaveToBackend(id_hash, false);
		}
		if (unBlockedBlockerList.Contains(blocker))
		{
			unBlockedBlockerList.Remove(blocker);
			if (doDecText && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId())
				unblockedGridCount--;
		}
	}

	public void AddGridBlocker(GridBlocker man)
	{
		if (!gridBlockersList.Contains(man))
		{// check if current grid has the gridblocker if not and exists then add it
			gridBlockersList.Add(man);
		}
	}

	public void RemoveGridBlocker(GridBlocker man)
	{
		if (gridBlockersList.Contains(man))
			gridBlockersList.Remove(man);
	}

	static private Dictionary<string, int> _blockerConverter = null;
	/// <summary>
	/// Maps the three listed identifiers to the listed zone ids. Any other string, and null, is
	/// returned unchanged. The table is built on first use and shared by all instances.
	/// </summary>
	static private string ConvertOldBlockers(string unique)
	{
		var result = unique;
		if (unique != null)
		{
			if (_blockerConverter == null)
			{
				_blockerConverter = new Dictionary<string, int>(3)
				{
					{"9b2f4de0-0b3a-4014-9ff5-cb5cd350e51b", 0 },
					{"bea6a20b-475b-4cb3-a3d4-8568655a043c", 1 },
					{"94b984b9-cad3-4cf6-8554-6ec65dc01cac", 2 },
				};
			}
			int uniqueNum;
			if (_blockerConverter.TryGetValue(unique, out uniqueNum))
			{
				switch (uniqueNum)
				{
					case 0: result = "Z008"; break;
					case 1: result = "Z010"; break;
					case 2: result = "Z012"; break;
				}
			}
		}
		return result;
	}

	public GridBlocker GetGridBlocker(string unique_id)
	{
		unique_id = ConvertOldBlockers(unique_id);

		for (int i = 0, count = gridBlockersList.Count; i < count; i++)
		{
			GridBlocker blocker = gridBlockersList[i];

			// Unity's bool conversion skips entries whose GameObject has been destroyed as well as
			// null ones.
			if (!blocker)
				continue;

			if (blocker.UniqueID == unique_id)
			{
				return blocker;
			}
		}

		return null;
	}

	/// <summary>
	/// Is the grid inside the unblocked grid list
	/// </summary>
	public bool IsInUnBlockedGridList(GridBlocker man)
	{
		return unblockedGridList.Contains(man.UniqueID);
	}

	public bool IsBlockerUnlocked(string uniqueBlockerId)
	{
		if (unblockedGridList.Contains(uniqueBlockerId))
		{
			return true;
		}
		return false;
	}

	public int UnblockedGridCount()
	{
		return unblockedGridList.Count;
	}

	/// <summary>
	/// Is the parent of the given child locked? E.g. If area 1 has a reference to 2 and 3 should 2 or 3 be free in regard to 1
	/// </summary>
	public bool CanParentBeLocked(GridBlocker child)
	{
		foreach (GridBlocker parent in gridBlockersList)
		{
			if (parent == child)
				continue;

			bool matchup = false;
			string[] deps = parent.UnlockDependancyANY;
			for (int i = 0; i < deps.Length; i++)
			{
				var dep = deps[i];
				if (dep != child.UniqueID)
					continue;

				matchup = true;
			}
			if (!matchup)
				continue;

			bool otherUnlocked = false;
			foreach (string uniqueParentId in parent.UnlockDependancyANY)
			{
				if (uniqueParentId == child.UniqueID)
					continue;

				if (IsBlockerUnlocked(uniqueParentId))
					otherUnlocked = true;
			}
			if (!otherUnlocked && IsBlockerUnlocked(parent.UniqueID))
				return false;
		}

		return true;
	}

	/// <summary>
	/// find the first blocker that has no unlock dependencies
	/// </summary>
	public GameObject GetFirstBlocker()
	{
		// Returns the first blocker in list order whose ALL and ANY arrays are both null or empty.
		// It returns null when there is none.
		foreach (GridBlocker blocker in gridBlockersList)
		{
			if ((blocker.UnlockDependancyALL == null || blocker.UnlockDependancyALL.Length == 0) &&
			   (blocker.UnlockDependancyANY == null || blocker.UnlockDependancyANY.Length == 0))
			{
				return blocker.gameObject;
			}
		}

		return null;
	}

	public bool AnyBlockersUnlocked()
	{
		if (unblockedGridList != null)
			return unblockedGridList.Count > 0;
		return false;
	}

	/// <summary>
	/// Returns the live list of unblocked blockers, not a copy, so changes made by the caller
	/// affect this manager.
	/// </summary>
	public List<GridBlocker> GetAllGridBlockers()
	{
		return unBlockedBlockerList;
	}

	public int GetNextUnblockPriceSkulls(string id_hash)
	{
		if (unblockPricesArea.Count == 0)
		{
			Debug.LogError("Unblock prices not loaded");
		}

		// no unblock for base grid
		if (string.IsNullOrEmpty(id_hash))
		{
			return 0;
		}

		int price;
		if (unblockPricesArea.TryGetValue(id_hash, out price))
		{
			return price;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// how much would it cost to unlock the next grid
	/// </summary>
	public int GetNextUnblockPrice()
	{
		// The error is only logged. The lookup below then returns 0.
		if (unblockPricesBuilding.Count == 0)
		{
			Debug.LogError("Unblock prices not loaded");
		}

		// Example: 5 unlocked areas, 2 of them skull-priced, gives tier key 3. A tier missing from
		// the dataset gives price 0.
		int nextCount = unblockedGridList.Count - unblockedGridCountBackend;

		int price;
		if (unblockPricesBuilding.TryGetValue(nextCount, out price))
		{
			return price;
		}
		else
		{
			return 0;
		}
	}

	//returns true if it has to be unlocked with a skull
	public bool RequiresSkull(string id_hash)
	{
		if (unblockPricesArea.Count == 0)
		{
			Debug.LogError("Unblock prices not loaded");
		}

		// no unblock for base grid
		if (string.IsNullOrEmpty(id_hash))
		{
			return false;
		}

		int price;
		if (unblockPricesArea.TryGetValue(id_hash, out price))
		{
			return price > 0;
		}

		return false;
	}

	/// <summary>
	/// how many grids has been unlocked
	/// </summary>
	public int GetUnlockedGridsAmount()
	{
		// Counts are reported only for the player's own stronghold. Any other level, or no loaded
		// level, gives 0.
		if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.GetPlayerId())
			return unblockedGridCount;

		return 0;
	}

	/// <summary>
	/// Helper function to free/reserve the grid for a building.
	/// </summary>
	public void SetGridBlockStatus(AreaSubGrid[] grids, AreaGrid.Status status)
	{
		if (grids == null) return;
		AreaSubGrid subGrid;
		for (int i = 0; i < grids.Length; i++)
		{
			subGrid = grids[i];
			// Sub-grids with useGrid off are left untouched.
			if (!subGrid.useGrid)
				continue;

			SetStatusForSubGrid(subGrid, status);
		}
	}

	/// <summary>
	/// Occupies the grid used by the building's AreaSubGrid.
	/// </summary>
	public void MarkBuildingAreaAsOccupied(Building building)
	{
		// OnBlockerReceived resets the shared grid, so a mark made before the blockers arrive
		// would be wiped.
		if (!BlockersReceived)
		{
			return;
		}
		AreaSubGrid reservedArea = GetReservedAreaFor(building);
		if (reservedArea != null)
		{
			SetStatusForSubGrid(reservedArea, AreaGrid.Status.Occupied);
		}
	}

	/// <summary>
	/// Frees the grid used by the building's AreaSubGrid.
	/// </summary>
	public void MarkBuildingAreaAsFree(Building building)
	{
		if (!BlockersReceived)
		{
			return;
		}
		AreaSubGrid reservedArea = GetReservedAreaFor(building);
		if (reservedArea != null)
		{
			SetStatusForSubGrid(reservedArea, AreaGrid.Status.Free);
		}
	}

	public void CheckForAutoUnlock()
	{
		bool doUnlock;
		// Unlocks autoUnlock blockers whose ALL dependencies are all unlocked. An empty ALL array
		// unlocks at once. The save goes to the backend, and the displayed count does not change.
		// A single pass in list order means an unlock only enables blockers that come later in the
		// list.
		foreach (GridBlocker blocker in gridBlockersList)
		{
			if (blocker == null)
			{
				continue;
			}

			if (blocker.autoUnlock && !IsBlockerUnlocked(blocker.UniqueID))
			{
				doUnlock = true;
				foreach (string uid in blocker.UnlockDependancyALL)
				{
					if (!IsBlockerUnlocked(uid))
					{
						doUnlock = false;
						break;
					}
				}
				if (doUnlock)
				{
					blocker.Block(false);
					AddUnBlockedGrid(blocker, false, false);
				}
			}
		}

	}

	/// <summary>
	/// Ignored while a marking coroutine is already waiting or running. It also clears
	/// freeAreasInitialized until marking finishes.
	/// </summary>
	public void RequestInitFreeAreas()
	{
		if (_freeAreasRequested)
		{
			return;
		}
		SetFreeAreasInitialized(false);
		StartCoroutine(DelayedMarkAreasAsOccupied());
	}

	public bool freeAreasInitialized
	{
		get { return _freeAreasInitialized; }
	}
	private void SetFreeAreasInitialized(bool arg)
	{
		_freeAreasInitialized = arg;
	}
	#endregion

	#region PRIVATE FUNCTIONS

	/// <summary>
	/// Polls each frame until buildings are loaded and blockers have arrived, then marks every live
	/// building with data as Occupied. It waits one more frame before reporting initialization as
	/// done.
	/// </summary>
	IEnumerator DelayedMarkAreasAsOccupied()
	{
		_freeAreasRequested = true;
		while ((_blockersRequested == false) || (BlockersReceived == false))
		{
			yield return null;
		}

		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			if (Building.AllInstances[i] != null && Building.AllInstances[i].Data != null)
			{
				AreaSubGrid reservedArea = GetReservedAreaFor(Building.AllInstances[i]);
				if (reservedArea != null)
				{
					SetStatusForSubGrid(reservedArea, AreaGrid.Status.Occupied);
				}
			}
		}
		yield return null;

		SetFreeAreasInitialized(true);
		_freeAreasRequested = false;
	}

	/// <summary>
	/// Offset from the grid origin in world units, with world z becoming grid y. It is not divided
	/// by sideLength, so it equals cell units only while sideLength is 1.
	/// </summary>
	private Vector2 WorldToGridPos(Vector3 pos)
	{
		float xf = pos.x - grid.origin.x;
		float yf = pos.z - grid.origin.z;
		return new Vector2(xf, yf);
	}

	/// <summary>
	/// Writes status into cells x0 to x1-1 and y0 to y1-1. Negative origins are clamped to 0 and
	/// the ends are cut at the array bounds. Example: origin (2.5, 3) and width 2 gives x1 =
	/// (int)4.5 = 4, so columns 2 and 3 are written.
	/// </summary>
	private void SetStatusForSubGrid(AreaSubGrid subGrid, AreaGrid.Status status)
	{
		// Origin coordinates are always rounded.
		float x0 = Mathf.Max(0.0f, subGrid.origin.x);
		float y0 = Mathf.Max(0.0f, subGrid.origin.y);

		int x1 = (int)(x0 + subGrid.gridWidth);
		int y1 = (int)(y0 + subGrid.gridHeight);



		int maxX = Mathf.Min(x1, grid.grid.Length);
		for (int x = (int)x0; x < maxX; x++)
		{
			int maxY = Mathf.Min(y1, grid.grid[x].Length);
			for (int y = (int)y0; y < maxY; y++)
			{
				grid.grid[x][y] = status;
			}
		}
	}

	/// <summary>
	/// Determines whether the specified subGrid is inside the grid.
	/// </summary>
	/// <param name="subGrid">Sub grid.</param>
	public bool IsInsideGrid(AreaSubGrid subGrid)
	{
		// The last cell is inclusive, hence the -1. Example: origin x 56 and width 2 gives x1 57,
		// which fits 58 columns. The y bound uses the last column's length.
		int x0 = Mathf.FloorToInt(subGrid.origin.x);
		int y0 = Mathf.FloorToInt(subGrid.origin.y);
		int x1 = Mathf.FloorToInt(subGrid.origin.x + subGrid.gridWidth - 1);
		int y1 = Mathf.FloorToInt(subGrid.origin.y + subGrid.gridHeight - 1);

		if (x0 < 0 || y0 < 0 || x1 >= grid.grid.Length || y1 >= grid.grid[grid.grid.Length - 1].Length)
		{
			return false;
		}

		return true;
	}

	public bool IsGridFree(AreaSubGrid subGrid)
	{
		int x0 = Mathf.FloorToInt(subGrid.origin.x);
		int y0 = Mathf.FloorToInt(subGrid.origin.y);
		// Unlike IsInsideGrid, these ends are exclusive, so they are compared with > against the
		// grid size. Any cell that is not Free, including Blocked, fails.
		int x1 = Mathf.FloorToInt(subGrid.origin.x + subGrid.gridWidth);
		int y1 = Mathf.FloorToInt(subGrid.origin.y + subGrid.gridHeight);
		if (x0 < 0 || x1 > grid.gridWidth)
		{
			return false;
		}
		if (y0 < 0 || y1 > grid.gridHeight)
		{
			return false;
		}

		int maxX = Mathf.Min(x1, grid.gridWidth);
		for (int x = x0; x < maxX; x++)
		{
			int maxY = Mathf.Min(y1, grid.gridHeight);
			for (int y = y0; y < maxY; y++)
			{
				AreaGrid.Status v = grid.grid[x][y];
				if (v != AreaGrid.Status.Free)
					return false;
			}
		}

		return true;
	}

	/// <summary>
	/// True as soon as any covered cell is Occupied, or Blocked when takeBlockerIntoAccount is set.
	/// Cells outside the grid are clipped and never count.
	/// </summary>
	public bool IsGridOccupied(ref AreaSubGrid[] subGrids, bool takeBlockerIntoAccount = false)
	{
		if (subGrids == null)
			return false;

		for (int i = 0; i < subGrids.Length; i++)
		{
			AreaSubGrid subGrid = subGrids[i];

			// Origin coordinates are always rounded.
			// Floating values must be truncated in order to preserve building boundaries.
			float x0 = subGrid.origin.x;
			float y0 = subGrid.origin.y;

			int x1 = (int)(x0 + subGrid.gridWidth);
			int y1 = (int)(y0 + subGrid.gridHeight);

			int maxX = Mathf.Min(x1, grid.grid.Length);
			for (int x = Mathf.Max(0, (int)x0); x < maxX; x++)
			{
				int maxY = Mathf.Min(y1, grid.grid[x].Length);
				for (int y = Mathf.Max(0, (int)y0); y < maxY; y++)
				{
					AreaGrid.Status v = grid.grid[x][y];
					if (v == AreaGrid.Status.Occupied)
						return true;

					if (takeBlockerIntoAccount && v == AreaGrid.Status.Blocked)
						return true;
				}
			}
		}

		return false;
	}

	public AreaSubGrid GetReservedAreaFor(Building building)
	{
		if (building != null && building.Data != null)
		{
			Collider col = building.cachedCollider;
			if (col != null)
			{
				Vector3 colliderCenter = building.cachedTransform.position;
				Bounds bounds = col.bounds;
				Vector3 size = bounds.size;
				// Even footprints snap the center to a cell corner and odd ones to a cell center,
				// so the edges land on cell borders. Example: 3 wide at x 5.7 snaps to 5.5, min 4
				// and max 7 give grid x 32 to 35, width 3.
				bool isEvenSize = (Mathf.RoundToInt(size.x) & 1) == 0;
				if (isEvenSize)
				{
					colliderCenter.x = Mathf.FloorToInt(colliderCenter.x);
					colliderCenter.z = Mathf.FloorToInt(colliderCenter.z);
				}
				else {
					colliderCenter.x = Mathf.FloorToInt(colliderCenter.x) + 0.5f;
					colliderCenter.z = Mathf.FloorToInt(colliderCenter.z) + 0.5f;
				}

				Vector3 min = colliderCenter - new Vector3(col.bounds.extents.x, 0f, col.bounds.extents.z);
				Vector2 minPos = WorldToGridPos(min);
				Vector3 max = colliderCenter + new Vector3(col.bounds.extents.x, 0f, col.bounds.extents.z);
				Vector2 maxPos = WorldToGridPos(max);

				// The edges lie on cell borders, e.g. a 2x2 collider snapped to x=3 gives min 2 and
				// max 4 relative to the origin, so gridWidth is 2.
				int gridWidth = (int)(maxPos.x - minPos.x);
				int gridHeight = (int)(maxPos.y - minPos.y);
				Vector2 origin = minPos;

				AreaSubGrid gr = new AreaSubGrid(origin, gridWidth, gridHeight);
				gr.id = building.Data.IdHash;
				return gr;
			}
		}

		return null;
	}

	/// <summary>
	/// Get equivalent grid to a building's size at the specified position.
	/// </summary>
	/// <param name="position">Position.</param>
	/// <param name="size">Size.</param>
	public AreaSubGrid GetReservedAreaFor(Vector3 position, float size)
	{
		// Same snapping as the building overload, with the extents taken as size/2 on both axes.
		// The id is set to 0 because no building is attached.
		bool isEvenSize = (Mathf.RoundToInt(size) & 1) == 0;
		if (isEvenSize)
		{
			position.x = Mathf.FloorToInt(position.x);
			position.z = Mathf.FloorToInt(position.z);
		}
		else
		{
			position.x = Mathf.FloorToInt(position.x) + 0.5f;
			position.z = Mathf.FloorToInt(position.z) + 0.5f;
		}

		float halfSize = size * 0.5f;

		Vector3 min = position - new Vector3(halfSize, 0f, halfSize);
		Vector2 minPos = WorldToGridPos(min);
		Vector3 max = position + new Vector3(halfSize, 0f, halfSize);
		Vector2 maxPos = WorldToGridPos(max);

		int gridWidth = (int)(maxPos.x - minPos.x);
		int gridHeight = (int)(maxPos.y - minPos.y);
		Vector2 origin = minPos;

		AreaSubGrid gr = new AreaSubGrid(origin, gridWidth, gridHeight);
		gr.id = 0;
		return gr;
	}

	/// <summary>
	/// Picks the candidate with the smallest 2D squared distance to desiredPosition, then drops it
	/// to the ground. It returns false and leaves newPosition unchanged when no slot exists.
	/// </summary>
	public bool GetFreePositionFor(ref Vector3 newPosition, float gridWidth, float gridHeight, Vector3 center, Vector3 desiredPosition, Building building)
	{
		// Get all possible free slots
		List<Vector3> freeSlots = FindFreeSlots(gridWidth, gridHeight, center, desiredPosition, building);
		if (freeSlots.Count == 0)
			return false;

		// Get the slot nearest to the cursor position
		float minDistance = float.PositiveInfinity;
		Vector3 nearest = desiredPosition;

		for (int i = 0; i < freeSlots.Count; i++)
		{
			float dist = ToolKit.SqrDistance2D(freeSlots[i], desiredPosition);
			if (dist < minDistance)
			{
				minDistance = dist;
				nearest = freeSlots[i];
			}
		}

		newPosition = nearest;
		ToolKit.DropToGround(ref newPosition);

		return true;
	}

	/// <summary>
	/// Scans the grid column by column, treating tmpGrid.Get as a run length along x ending at
	/// column slotX, and finds maximal rectangles with a stack, as in the
	/// largest-rectangle-in-histogram method. Each rectangle that fits the footprint adds two
	/// points, its opposite corners inset by half the footprint. The returned list is shared and is
	/// overwritten by the next call.
	/// </summary>
	public List<Vector3> FindFreeSlots(float gridWidth, float gridHeight, Vector3 center, Vector3 desiredPosition, Building building)
	{
		var gridDiameterWidth = Mathf.CeilToInt(gridWidth / grid.sideLength);
		var gridDiameterHeight = Mathf.CeilToInt(gridHeight / grid.sideLength);

		if (tmpStack == null)
			tmpStack = new Stack<StackEntry>();

		if (tmpGrid == null)
			tmpGrid = new GridCache(grid.gridHeight);

		tmpStack.Clear();
		tmpGrid.Clear();

		if (areaSlot == null)
			areaSlot = new List<Vector3>(64);

		areaSlot.Clear();

		// If the building's current footprint is inside the grid and every cell is Free, its
		// present spot is the only slot returned and the scan is skipped.
		AreaSubGrid sub = GetReservedAreaFor(building);
		if (sub != null)
		{
			if (IsInsideGrid(sub))
			{
				if (IsGridFree(sub))
				{
					areaSlot.Add(desiredPosition);
					return areaSlot;
				}
			}
		}

		int slotX = 0, slotY = 0, height;

		for (slotX = 0; slotX < grid.gridWidth; slotX++)
		{
			height = 0;
			tmpGrid.Aggregate(grid.grid[slotX]);
			// The loop runs to gridHeight inclusive, one index past the last row, so Get is also
			// queried there.
			for (slotY = 0; slotY < (grid.gridHeight + 1); slotY++)
			{
				var h = tmpGrid.Get(slotY);
				if (h > height)
				{
					// Records the row where a taller run begins and the height that was current
					// before it.
					tmpStack.Push(new StackEntry(slotY, height));
					height = h;
				}
				else if (h < height)
				{
					StackEntry top;
					do
					{
						top = tmpStack.Pop();
						var w0 = slotY - top.start;
						// w0 is the rectangle's extent along rows and height is its extent along
						// columns. Both must reach the footprint in cells.
						if (w0 >= gridDiameterHeight && height >= gridDiameterWidth)
						{
							var rectStart = new Vector3((slotX + 1), 0f, top.start) * grid.sideLength + grid.origin;
							var rectEnd = new Vector3((slotX - height + 1), 0f, slotY) * grid.sideLength + grid.origin;
							rectStart.x -= gridDiameterWidth * 0.5f;
							rectStart.z += gridDiameterHeight * 0.5f;

							rectEnd.x += gridDiameterWidth * 0.5f;
							rectEnd.z -= gridDiameterHeight * 0.5f;

							ToolKit.DropToGround(ref rectStart);
							ToolKit.DropToGround(ref rectEnd);

							areaSlot.Add(rectStart);
							areaSlot.Add(rectEnd);
						}

						height = top.height;
					} while (h < height);

					height = h;

					// The last popped entry is pushed back with the lower height, so that
					// rectangle keeps its earlier start row.
					if (height != 0)
						tmpStack.Push(top);

				}
			}
		}

		return areaSlot;
	}
	/// <summary>
	/// Same scan, but it starts at the column and row under the building minus half the footprint
	/// and wraps around the grid edges. It returns 0 with the first position that fits. Otherwise
	/// it returns the smallest shortfall found and that best partial position. If no shortfall is
	/// below 100, newPosition is Vector3.zero and 100 is returned.
	/// </summary>
	public int FindFreeSlotNearPosition(AreaGrid gridP, float gridWidth, float gridHeight, Vector3 center, ref Vector3 newPosition, Building building)
	{
		var gridDiameterWidth = Mathf.CeilToInt(gridWidth / gridP.sideLength);
		var gridDiameterHeight = Mathf.CeilToInt(gridHeight / gridP.sideLength);


		Vector3 slot = Vector3.zero;
		int minFail = 100;

		Vector3 buildingPos = building.cachedTransform.position;

		var tmpStack = new Stack<StackEntry>();
		var tmpGrid = new GridCache(gridP.gridHeight);

		Vector3 origo = buildingPos - gridP.origin;
		origo.x = origo.x / gridP.sideLength;
		origo.z = origo.z / gridP.sideLength;

		int org_x = Mathf.CeilToInt(gridWidth / gridP.sideLength * 0.5f);
		int org_y = Mathf.CeilToInt(gridHeight / gridP.sideLength * 0.5f);

		// Clamped to the grid, so a building outside the grid starts the scan from the nearest
		// edge.
		int spiralStepX = Mathf.Clamp(Mathf.CeilToInt(origo.x) - org_x, 0, gridP.gridWidth);
		int spiralStepY = Mathf.Clamp(Mathf.CeilToInt(origo.z) - org_y, 0, gridP.gridHeight);

		for (int slotX = 0; slotX < gridP.gridWidth; slotX++)
		{
			int j = slotX + spiralStepX;
			if (j >= gridP.gridWidth)
			{
				j -= gridP.gridWidth;
			}

			tmpGrid.Aggregate(gridP.grid[j]);

			int slotY = 0;
			// reset height for new row, aka start a new row
			int height = 0;

			for (; slotY < gridP.gridHeight; slotY++)
			{
				int k = slotY + spiralStepY;
				if (k >= gridP.gridHeight)
				{
					k -= gridP.gridHeight;
				}

				var h = tmpGrid.Get(k);
				if (h > height)
				{
					// new rectangle, add to our stack
					tmpStack.Push(new StackEntry(k, height));
					height = h;
				}
				else if (h < height)
				{
					StackEntry top;
					// back tracking to see if there are viable entries in our stack
					do
					{
						top = tmpStack.Pop();
						var w0 = k - top.start;
						if (w0 >= gridDiameterHeight && height >= gridDiameterWidth)
						{
							// Converts the rectangle corner back to world space, shifted by
							// -center plus half the footprint, so the result is the position to
							// give the building itself.
							newPosition = gridP.origin;
							newPosition += new Vector3((j - gridDiameterWidth + 1) * gridP.sideLength, 0f, top.start * gridP.sideLength);
							newPosition -= center;
							newPosition += new Vector3(gridWidth / 2f, 0f, gridHeight / 2f);
							return 0;
						}
						else
						{
							// not enough space but still move into the free position
							// to calculate it we have to check height and width
							int planeDist = Mathf.Max((gridDiameterHeight - w0), 0) + Mathf.Max((gridDiameterWidth - height), 0);

							if (planeDist < minFail)
							{
								minFail = planeDist;
								slot = gridP.origin;
								slot += new Vector3((j - gridDiameterWidth + 1) * gridP.sideLength, 0f, top.start * gridP.sideLength);
								slot -= center;
								slot += new Vector3(gridWidth / 2f, 0f, gridHeight / 2f);
							}
						}

						height = top.height;

					} while (h < height); // height is the height of our rectangle. we can have negative numbers fyi, so we must keep checking

					height = h;

					if (height != 0)
						tmpStack.Push(top);

				}
			}
		}

		newPosition = slot;
		return minFail;
	}
	#endregion

	#region INTERNAL TYPES

	/// <summary>
	/// One pending rectangle in the free-slot scans: start is the row where it began and height is
	/// its run length.
	/// </summary>
	private struct StackEntry
	{
		public int start;
		public int height;

		public StackEntry(int a, int b)
		{
			start = a;
			height = b;
		}

		/// <summary>
		/// Places height along x and start along z, each scaled by sideLength from the grid origin.
		/// </summary>
		public Vector3 GetMin(AreaGrid grid)
		{
			var p = grid.origin;
			p.x += height * grid.sideLength;
			p.z += start * grid.sideLength;

			return p;
		}
	}

	#endregion

}
