/*
 * Keeps the player's unit, upgrade and consumable state in one persistent singleton MonoBehaviour,
 * loading it from the backend and writing changes back through NetworkManager requests. Static
 * tables (unit stats, upgrade stats, powerup stats) come from DatasetLoader once networking is
 * ready. Per-player data (upgrades, unlocked consumables, ongoing unit upgrades, consumable
 * upgrade and brew queues, unit counts) is requested when GameManager reports the player loaded.
 * Each source has its own loaded flag; IsDataLoadedFromBackend combines them, and Update's timers
 * and the Save methods wait on it. Queue entries hold UTC completion times saved as fi-FI
 * formatted strings, and Update finishes due entries from the front of each queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class UnitManager : MonoBehaviour
{
	private static UnitManager mInstance = null;
	public static UnitManager Instance
	{
		get
		{
			return mInstance;
		}
	}

	public static Action<UnitUpgrade> onUpgradeValueChanged;

	/// <summary>
	/// Raised for each item added to the brew queue, both when StartBrewingConsumable starts one
	/// and when LoadBrewQueueCoroutine restores one from the backend.
	/// </summary>
	public static Action<ConsumableQueueItem> onConsumableBrewStarted;
	/// <summary>
	/// Raised for each brew that leaves the queue, whether Update finishes it on time or
	/// InstantFinishConsumableBrews pays to finish it.
	/// </summary>
	public static Action<ConsumableQueueItem> onConsumableBrewFinished;

	/// <summary>
	/// Raised when StartUpgradingConsumable queues an upgrade, and again for each upgrade
	/// OnLoadConsumableUpgrades restores.
	/// </summary>
	public static Action<ConsumableQueueItem> onConsumableUpgradeStarted;
	/// <summary>
	/// Raised when an upgrade leaves mPowerupUpgrades: finished by Update, paid for by
	/// InstantFinishConsumableUpgrades, or refunded by CancelConsumableUpgrades.
	/// </summary>
	public static Action<ConsumableQueueItem> onConsumableUpgradeFinished;

	/// <summary>
	/// Copies of the raw dataset text passed through DataCoder.Encode just before each table is
	/// parsed; each is overwritten whenever its table loads again.
	/// </summary>
	internal static ObscuredString sUnitStatsDataCode;
	internal static ObscuredString sUpgradesDataCode;
	internal static ObscuredString sPowerupsDataCode;

	/// <summary>
	/// Per-source loaded flags. Each loader clears its flag before sending a request and the reply
	/// handler sets it, mostly before parsing, so an empty or malformed reply still counts as
	/// loaded; ReadUnitStatsFromJson is the exception and sets its flag only after a parse.
	/// IsDataLoadedFromBackend reads most of them, while mPowerupUpgradesLoaded is checked only by
	/// the consumable-upgrade methods.
	/// </summary>
	[NonSerialized] private bool mUpgradesLoaded;
	[NonSerialized] private bool mPlayerUpgradesLoaded;
	[NonSerialized] private bool mDefenderUpgradesLoaded;
	[NonSerialized] private bool mUnitStatsLoaded;
	[NonSerialized] private bool mUnitsLoaded;
	[NonSerialized] private bool mPowerupStatsLoaded;
	[NonSerialized] private bool mUnlockedPowerupsLoaded;
	[NonSerialized] private bool mPowerupUpgradesLoaded;
	[NonSerialized] private bool mUpgradesBrewQueueLoaded;
	[NonSerialized] private bool mBrewQueueLoaded;

	/// <summary>
	/// The player's levels keyed by unit type, then upgrade type. The getter only logs when read
	/// before LoadPlayerUpgradesCoroutine has run; it still returns the dictionary, which may then
	/// be empty.
	/// </summary>
	public Dictionary<UnitTypes, Dictionary<UpgradeType, int>> PlayerUpgrades
	{
		get
		{
			if (!mPlayerUpgradesLoaded)
			{
				Debug.LogError("Player upgrades not loaded");
			}
			return mUnitUpgrades;
		}
	}
	/// <summary>
	/// Upgrade levels of the opponent whose stronghold is loaded. It is created lazily by
	/// LoadDefenderUpgrades, so DefenderUpgrades returns null until the first stronghold level
	/// loads.
	/// </summary>
	private Dictionary<UnitTypes, Dictionary<UpgradeType, int>> mEnemyUpgrades;
	public Dictionary<UnitTypes, Dictionary<UpgradeType, int>> DefenderUpgrades
	{
		get
		{
			if (!mDefenderUpgradesLoaded)
			{
				Debug.LogError("Defender upgrades not loaded");
			}
			return mEnemyUpgrades;
		}
	}

	/// <summary>
	/// Upgrade price and timing table from the upgrades dataset, keyed by unit type, upgrade type,
	/// then level, and filled by ReadUpgradeStatsFromJson.
	/// </summary>
	private Dictionary<UnitTypes, Dictionary<UpgradeType, Dictionary<int, UpgradeStat>>> mUpgradeStats = new Dictionary<UnitTypes, Dictionary<UpgradeType, Dictionary<int, UpgradeStat>>>(UnitTypeComparer.Instance);
	/// <summary>
	/// Logs when read before the upgrades dataset is parsed, but still returns the table.
	/// </summary>
	public Dictionary<UnitTypes, Dictionary<UpgradeType, Dictionary<int, UpgradeStat>>> UpgradeStats
	{
		get
		{
			if (!mUpgradesLoaded)
			{
				Debug.LogError("Upgrade stats not loaded when accessing stats");
			}
			return mUpgradeStats;
		}
	}

	/// <summary>
	/// Backing store for PlayerUpgrades; its Level entry per unit is what GetUnitLevel reads, and a
	/// missing entry means level 0.
	/// </summary>
	private Dictionary<UnitTypes, Dictionary<UpgradeType, int>> mUnitUpgrades = new Dictionary<UnitTypes, Dictionary<UpgradeType, int>>(UnitTypeComparer.Instance);

	/// <summary>
	/// Unit upgrades in progress as restored from the ongoing upgrades endpoint; the lookups below
	/// scan it in order, and most of them stop at the first non-null entry.
	/// </summary>
	private List<UnitUpgrade> mUnitUpgradesUpgrading = new List<UnitUpgrade>();

	/// <summary>
	/// Powerup stats from the dataset, keyed by type then level; the number of level rows stored
	/// for a type is what GetConsumableMaxLevel reports.
	/// </summary>
	private Dictionary<PowerupType, Dictionary<int, PowerUpStat>> mUnderworldPowerupsStats = new Dictionary<PowerupType, Dictionary<int, PowerUpStat>>(PowerupTypeEqualityComparer.Default);
	/// <summary>
	/// Level and owned count per consumable type. After OnUnlockedPowerupsLoaded, every PowerupType
	/// other than LAST_ITEM has an entry, defaulted to level 1 with count 0.
	/// </summary>
	private Dictionary<PowerupType, PowerupData> mUnlockedPowerups = new Dictionary<PowerupType, PowerupData>(PowerupTypeEqualityComparer.Default);

	/// <summary>
	/// Brew queue in completion order. Each new item finishes after the last queued one, so the
	/// head is always due first and Update only looks at index 0.
	/// </summary>
	private List<ConsumableQueueItem> mBrewQueueItems = new List<ConsumableQueueItem>();
	/// <summary>
	/// Consumable upgrades in progress. CanUpgradeConsumable refuses while it is non-empty, so
	/// starting through that path leaves at most one item.
	/// </summary>
	private List<ConsumableQueueItem> mPowerupUpgrades = new List<ConsumableQueueItem>();

	/// <summary>
	/// Unit stats by type, created in Awake and filled by ReadUnitStatsFromJson.
	/// </summary>
	private Dictionary<UnitTypes, UnitStat> mUnitStats;

	/// <summary>
	/// Owned unit count per type. Population, the deck hash and unit lists all read it; AddUnit and
	/// RemoveUnit mark the population cache stale whenever they change it.
	/// </summary>
	internal Dictionary<UnitTypes, ObscuredInt> mUnitData = new Dictionary<UnitTypes, ObscuredInt>(UnitTypeComparer.Instance);

	/// <summary>
	/// Dirty flags and cached values for the two population totals. Both start dirty so the first
	/// read computes them, and InvalidatePopulation sets both flags again.
	/// </summary>
	private bool mUnitDataInvalidated = true;
	private int mCachedTotalPopulation;
	private bool mUnitDataTrainingInvalidated = true;
	private int mCachedTotalPopulationTraining;

	/// <summary>
	/// Minutes that must pass after the last donation before another consumable request. It is 30
	/// until the CONSUMABLE_REQUEST_TIME game parameter arrives.
	/// </summary>
	[NonSerialized]	private int mLocalUnitCap = 30;

	/// <summary>
	/// Units asked of the server through UnitCreated but not yet confirmed; they are counted into
	/// the current population, so pending units take space at once.
	/// </summary>
	private int mRequestedUnitCount;
	public int RequestedUnitCount
	{
		get
		{
			return mRequestedUnitCount;
		}
		set
		{
			mRequestedUnitCount = value;
			// While any request is pending, the loading screen holds a UnitRequestLoaded step, and
			// setting the count to zero or below finishes it. With no loading screen, the value is
			// just stored.
			if (LoadingScreen.instance)
			{
				if (mRequestedUnitCount > 0)
				{
					LoadingScreen.instance.Begin("UnitRequestLoaded", 1f);
				}
				else
				{
					LoadingScreen.instance.Finish("UnitRequestLoaded");
				}
			}
		}
	}

	/// <summary>
	/// Loaded prefab per resource path, compared ordinally. Misses are stored as null too, so a
	/// path that failed to load is not tried again until ClearCachedPrefabs.
	/// </summary>
	private Dictionary<string, UnityEngine.Object> mCachedPrefabs = new Dictionary<string, UnityEngine.Object>(StringComparer.Ordinal);

	/// <summary>
	/// Written as the version field of the JSON saved by SaveOngoingUpgrades, SavePowerupUpgrades
	/// and SaveBrewQueue; the loaders here do not read it.
	/// </summary>
	private static int UPGRADES_VERSION = 1;
	private static int CONSUMABLE_UPGRADES_VERSION = 1;
	private static int BREW_QUEUE_VERSION = 1;

	/// <summary>
	/// The gang consumables whose owned amounts GetGangConsumableAmount sums, and whose total
	/// CanRequestConsumable caps at 3.
	/// </summary>
	private static PowerupType[] GangConsumables = { PowerupType.GangBottleOfGrog,
		PowerupType.GangBombardment,
		PowerupType.GangClusterBomb
	};

	/// <summary>
	/// Brew seconds added to the queue since it was last empty; see AddBrew and RemoveBrew for when
	/// it grows and resets.
	/// </summary>
	public float TotalBrewInSeconds
	{

		get
		{
			return mTotalBrewInSeconds;
		}
	}
	private float mTotalBrewInSeconds = 0;

	private UnitTypes mSelectedUnit;
	private UnitTypes mSelectedShip;
	public UnitTypes SelectedUnit
	{
		get
		{
			return mSelectedUnit;
		}
		set
		{
			mSelectedUnit = value;
		}
	}

	public UnitTypes SelectedShip
	{
		get
		{
			return mSelectedShip;
		}
		set
		{
			mSelectedShip = value;
		}
	}

	/// <summary>
	/// Returns the live dictionary rather than a copy, so a caller that changes it changes this
	/// manager's state.
	/// </summary>
	public Dictionary<PowerupType, PowerupData> GetUnlockedConsumables()
	{
		return mUnlockedPowerups;
	}

	#region MonoBehaviour
	/// <summary>
	/// The first instance wins: it survives scene loads and becomes mInstance. Any later one
	/// destroys its own GameObject and returns false, so Awake stops there.
	/// </summary>
	private bool EnsureOnlyOneInstance()
	{
		if (mInstance != null)
		{
			Destroy(gameObject);
			return false;
		}
		else
		{
			ToolKit.DontDestroyOnLoad(gameObject);
			mInstance = this;
		}
		return true;
	}
	private void Awake()
	{
		if (!EnsureOnlyOneInstance())
		{
			return;
		}

		// Created only on the surviving instance, before Start can trigger the dataset load that
		// fills it.
		mUnitStats = new Dictionary<UnitTypes, UnitStat>(UnitTypeComparer.Instance);

		// Warms the resource cache for the four defensive unit prefabs that GetPrefabForUnitType
		// resolves under Units/Defensive/.
		ResourceManager.Preload("Units/Defensive/Defensive_Basic_Melee");
		ResourceManager.Preload("Units/Defensive/Defensive_Basic_Ranged");
		ResourceManager.Preload("Units/Defensive/Defensive_Clubber");
		ResourceManager.Preload("Units/Defensive/Defensive_Crazy_Cannoneer");
	}

	private void Start()
	{
		// Both hooks register a handler and also run it at once if the event has already happened,
		// so the manager works whether it starts before or after the player loads and networking
		// is ready.
		GameManager.onPlayerLoaded += OnPlayerLoaded;
		if (GameManager.PlayerLoaded)
		{
			OnPlayerLoaded();
		}

		// Networking.
		if (NetworkManager.m_Initialized)
		{
			OnNetworkingReady();
		}
		NetworkManager.onAuthenticated += OnNetworkingReady;
	}

	/// <summary>
	/// Requests the three static tables. Each loader either reads the already loaded dataset or
	/// waits for DatasetLoader.OnFallback.
	/// </summary>
	private void OnNetworkingReady()
	{
		LoadUnitStats();
		LoadUpgradeStats();
		LoadPowerupStats();
	}

	private void OnDestroy()
	{
		// Only the registered instance removes the handlers it added in Start, OnPlayerLoaded and
		// the dataset loaders.
		if (mInstance == this)
		{
			GameManager.onPlayerLoaded -= OnPlayerLoaded;
			NetworkManager.onAuthenticated -= OnNetworkingReady;
			GameManager.OnLevelLoaded -= LevelLoaded;
			DatasetLoader.OnFallback -= OnUnitStatsDatasetLoaded;
			DatasetLoader.OnFallback -= OnUpgradeStatsDatasetLoaded;
			DatasetLoader.OnFallback -= OnPowerupStatsDatasetLoaded;
		}
	}
	#endregion

	/// <summary>
	/// Starts every per-player request. Player upgrades and unlocked consumables go out first; the
	/// three queue requests need the player id and are skipped, flags untouched, when it is empty.
	/// Each flag is cleared just before its request, so IsDataLoadedFromBackend waits for that
	/// reply.
	/// </summary>
	private void OnPlayerLoaded()
	{
		// Stronghold levels need the opponent's upgrades, which LevelLoaded fetches.
		GameManager.OnLevelLoaded += LevelLoaded;

		LoadPlayerUpgrades();

		LoadUnlockedConsumables();

		string playerId = GameManager.Instance.GetPlayerId();
		if (playerId == string.Empty)
		{
			Debug.LogError(name + ".OnPlayerLoaded() No player id!");
			return;
		}
		mPowerupUpgradesLoaded = false;
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/consumable_upgrades/" + playerId, null, OnLoadConsumableUpgrades, false, 0));

		mUpgradesBrewQueueLoaded = false;
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/ongoing_upgrades/" + playerId, null, OnLoadConUpgradesOngoingLoaded, false, 0));

		mBrewQueueLoaded = false;
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/brewing_consumables/" + playerId, null, OnLoadBrewQueue, false, 0));

		// The returned CONSUMABLE_REQUEST_TIME value replaces mLocalUnitCap in
		// OnRequestCooldownLoaded.
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("CONSUMABLE_REQUEST_TIME", OnRequestCooldownLoaded, true));
	}

	private void OnUpgradeStatsLoaded(string aResult)
	{
		sUpgradesDataCode = DataCoder.Encode(aResult);
		ReadUpgradeStatsFromJson(new JSONObject(aResult));
	}

	/// <summary>
	/// Rebuilds mUpgradeStats from the upgrades dataset. The flag is set and the table cleared
	/// first, so missing or empty data leaves an empty table that still counts as loaded.
	/// </summary>
	private void ReadUpgradeStatsFromJson(JSONObject aJson)
	{
		mUpgradesLoaded = true;
		mUpgradeStats.Clear();
		if (aJson == null || !aJson.HasField("upgradestats"))
		{
			return;
		}

		// The two arrays are parallel: upgradeKeys[k] is the JSON field whose level list fills
		// upgradeTypes[k]. They must keep the same length and order.
		string[] upgradeKeys = { "level", "hitpoints", "damage", "movementspeed", "specialactive", "specialpassive" };
		UpgradeType[] upgradeTypes = { UpgradeType.Level, UpgradeType.Hitpoints, UpgradeType.Damage, UpgradeType.MovementSpeed, UpgradeType.SpecialActive, UpgradeType.SpecialPassive };

		JSONObject unitsData = aJson.GetField("upgradestats");
		int unitCount = unitsData ? unitsData.Count : 0;
		for (int i = 0; i < unitCount; i++)
		{
			JSONObject unitData = unitsData.list[i];
			if (unitData == null)
			{
				continue;
			}

			// Rows with a missing or unknown unit are skipped.
			UnitTypes unitType = unitData.GetEnum("unit", UnitTypes.NONE);
			if (unitType == UnitTypes.NONE)
			{
				continue;
			}

			for (int k = 0; k < upgradeKeys.Length; k++)
			{
				JSONObject levelsData = unitData.GetField(upgradeKeys[k]);
				if (levelsData == null)
				{
					continue;
				}

				for (int l = 0, lEnd = levelsData.Count; l < lEnd; l++)
				{
					JSONObject levelData = levelsData.list[l];
					if (levelData == null)
					{
						continue;
					}

					UpgradeType upgradeType = upgradeTypes[k];
					// The inner dictionaries are created only when a level entry exists, so an
					// upgrade type with an empty or absent list gets no entry at all.
					if (!mUpgradeStats.ContainsKey(unitType))
					{
						mUpgradeStats.Add(unitType, new Dictionary<UpgradeType, Dictionary<int, UpgradeStat>>(UpgradeTypeComparer.Instance));
					}
					if (!mUpgradeStats[unitType].ContainsKey(upgradeType))
					{
						mUpgradeStats[unitType].Add(upgradeType, new Dictionary<int, UpgradeStat>());
					}

					UpgradeStat stat = new UpgradeStat();
					stat.type = upgradeType;
					stat.level = levelData.GetInt("level", -1);
					stat.price.Clear();

					// Two price formats are accepted. The first is a price object mapping currency
					// names to amounts, e.g. a key GOLD with value 500 becomes GOLD 500; unknown
					// names and non-number amounts are skipped. Otherwise the flat pricerum,
					// pricegold and priceskull fields are used, each only when above zero.
					JSONObject priceData = levelData.GetField("price");
					if (priceData && priceData.IsObject)
					{
						for (int p = 0, pEnd = priceData.keys.Count; p < pEnd; p++)
						{
							string currencyName = priceData.keys[p];
							if (string.IsNullOrEmpty(currencyName))
							{
								continue;
							}
							InGameCurrency currency = InGameCurrency.NONE;
							if (ToolKit.TryParseEnum(ref currency, currencyName))
							{
								JSONObject amountData = priceData.list[p];
								if (!amountData.IsNumber)
								{
									continue;
								}
								// Amounts are truncated to int, so 12.9 is stored as 12.
								stat.price.Set(currency, (int)amountData.n);
							}
						}
					}
					else
					{
						int priceRum = levelData.GetInt("pricerum", 0);
						int priceGold = levelData.GetInt("pricegold", 0);
						int priceSkull = levelData.GetInt("priceskull", 0);
						if (priceRum > 0)
						{
							stat.price.Set(InGameCurrency.RUM, priceRum);
						}
						if (priceGold > 0)
						{
							stat.price.Set(InGameCurrency.GOLD, priceGold);
						}
						if (priceSkull > 0)
						{
							stat.price.Set(InGameCurrency.SKULLS, priceSkull);
						}
					}

					stat.amount = levelData.GetInt("amount", 0);
					stat.xpIncrease = levelData.GetInt("xpvalue", 0);
					// Upgrading time defaults to 30 when the row has none; amount and xp value
					// default to 0.
					stat.upgradingTime = levelData.GetInt("upgradingtime", 30);
					// Keyed by the row's own level field, so row order does not matter. A repeated
					// level overwrites the earlier row, and a missing level is stored under -1.
					mUpgradeStats[unitType][upgradeType][stat.level] = stat;
				}
			}
		}
	}

	/// <summary>
	/// Attaches the unit's weapon prefab, found under Weapons/ with the _Weapon suffix.
	/// </summary>
	public void AttachWeaponPrefabForUnitType(UnitTypes aType, GameObject aTarget, int aLevel = 1)
	{
		AttachPrefabForUnitType(aType, aTarget, "Weapons/", "_Weapon", aLevel);
	}

	/// <summary>
	/// Same, with a caller-chosen suffix, still under Weapons/.
	/// </summary>
	public void AttachPrefabForUnitType(UnitTypes aType, GameObject aTarget, string aSuffix, int aLevel = 1)
	{
		AttachPrefabForUnitType(aType, aTarget, "Weapons/", aSuffix, aLevel);
	}

	/// <summary>
	/// Builds a resource path from aPath, a per-type name and aSuffix, then loads the best matching
	/// level variant. Each skinned mesh of that variant is bound to aTarget with an Attachment
	/// component. Types without a case here attach nothing.
	/// </summary>
	public void AttachPrefabForUnitType(UnitTypes aType, GameObject aTarget, string aPath, string aSuffix = null, int aLevel = 1)
	{
		// Levels below 1 are raised to 1, so the search always starts from a numbered name such as
		// _01.
		aLevel = Mathf.Max(aLevel, 1);
		if (aTarget == null)
		{
			return;
		}

		GameObject instance = null;
		StringBuilder sb = new StringBuilder(aPath);
		switch (aType)
		{
			case UnitTypes.SCALLYWAG:
				sb.Append("Scallywag");
				break;
			case UnitTypes.SCOUNDRELL:
				sb.Append("Scoundrel");
				break;
			case UnitTypes.CLUBBER:
				sb.Append("Clubber");
				break;
			case UnitTypes.CRAZY_CANNONEER:
				sb.Append("Crazy_Cannoneer");
				break;
			case UnitTypes.LEADER_WALKER_LE_PLANC:
				sb.Append("Walker_De_Planc");
				break;
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
				sb.Append("Axe");
				break;
			case UnitTypes.LEADER_BREWMASTER_BOB:
				sb.Append("Brewmaster_Bob");
				break;
			case UnitTypes.LEADER_MADAME_JUJU:
				sb.Append("Witch_Doctor");
				break;
			case UnitTypes.LEADER_MAXWELL:
				sb.Append("Maxwell");
				break;
			case UnitTypes.FIRST_MAID:
				sb.Append("First_Maid");
				break;
			case UnitTypes.DEFENSIVE_SCALLYWAG:
				sb.Append("Scallywag");
				break;
			case UnitTypes.DEFENSIVE_SCOUNDRELL:
				sb.Append("Scoundrel");
				break;
			case UnitTypes.DEFENSIVE_CLUBBER:
				sb.Append("Clubber");
				break;
			case UnitTypes.DEFENSIVE_CRAZY_CANNONEER:
				sb.Append("Crazy_Cannoneer");
				break;
			default:
				return;
		}

		if (!string.IsNullOrEmpty(aSuffix))
		{
			sb.Append(aSuffix);
		}
		// Placeholder two-digit level; each pass of the loop below replaces these last two
		// characters.
		sb.Append("_00");

		// Tries numbered variants from aLevel down to _01, then the name with the _NN part
		// removed, and gives up once aLevel falls below -1. For aLevel 3 and suffix _Weapon on a
		// scallywag, it tries Weapons/Scallywag_Weapon_03, then _02, then _01, then
		// Weapons/Scallywag_Weapon.
		while (instance == null)
		{
			if (aLevel > 0)
			{
				sb.Length -= 2;
				sb.Append(aLevel.ToString("D2"));
			}
			else
			{
				sb.Length -= 3;
			}
			aLevel--;

			UnityEngine.Object prefab;
			// The lookup and the insert use the same path string, and a null result is cached too,
			// so Add never meets a duplicate key.
			if (!mCachedPrefabs.TryGetValue(sb.ToString(), out prefab))
			{
				prefab = Resources.Load(sb.ToString());
				mCachedPrefabs.Add(sb.ToString(), prefab);
			}
			if (prefab != null)
			{
				instance = Instantiate(prefab) as GameObject;
			}
			if (aLevel < -1)
			{
				return;
			}
		}

		// Each SkinnedMeshRenderer of the new instance gets its own Attachment, parented to the
		// instance and targeting aTarget, and Attach is called straight away.
		if (instance != null)
		{
			SkinnedMeshRenderer[] renderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer meshRenderer in renderers)
			{
				Attachment attachment = meshRenderer.gameObject.AddComponent<Attachment>();
				attachment.parent = instance.transform;
				attachment.target = aTarget;
				attachment.Attach();
			}
		}
	}

	/// <summary>
	/// Finds the prefab for a unit type under Units/ or Units/Decorative/, trying level variants
	/// from aLevel downward. Returns null for NONE, for types without a case here, and when no
	/// variant exists.
	/// </summary>
	public UnityEngine.Object GetPrefabForUnitType(UnitTypes aType, int aLevel = 0, bool aDecorative = false, string aSuffix = null)
	{
		if (aType == UnitTypes.NONE)
		{
			return null;
		}

		UnityEngine.Object prefab = null;
		StringBuilder sb = new StringBuilder();
		if (aDecorative)
		{
			sb.Append("Units/Decorative/");
		}
		else
		{
			sb.Append("Units/");
		}

		switch (aType)
		{
			case UnitTypes.SCALLYWAG:
				sb.Append("Basic_Melee");
				break;
			case UnitTypes.SCOUNDRELL:
				sb.Append("Basic_Ranged");
				break;
			case UnitTypes.CLUBBER:
				sb.Append("Clubber");
				break;
			case UnitTypes.CRAZY_CANNONEER:
				sb.Append("Crazy_Cannoneer");
				break;
			case UnitTypes.LEADER_WALKER_LE_PLANC:
				sb.Append("Leader_WalkerDePlanc");
				break;
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
				sb.Append("Leader_CaptainBarrel");
				break;
			case UnitTypes.LEADER_BREWMASTER_BOB:
				sb.Append("Leader_Brewmaster");
				break;
			case UnitTypes.LEADER_MADAME_JUJU:
				sb.Append("Leader_Witch_Doctor");
				break;
			case UnitTypes.LEADER_MAXWELL:
				sb.Append("Leader_Maxwell");
				break;
			case UnitTypes.CANNON_UNIT:
				sb.Append("Cannon");
				break;
			case UnitTypes.CATAPULT_UNIT:
				sb.Append("Catapult");
				break;
			case UnitTypes.ZEPPELIN:
				sb.Append("Zeppelin");
				break;
			case UnitTypes.SAPPER:
				sb.Append("Sapper");
				break;
			case UnitTypes.FIRST_MAID:
				sb.Append("FirstMaid");
				break;
			case UnitTypes.CALICO_KONG:
				sb.Append("CalicoKong");
				break;
			case UnitTypes.EVIL_SCALLYWAG:
				sb.Append("Enemies/Enemy_Scallywag");
				break;
			case UnitTypes.EVIL_SCOUNDREL:
				sb.Append("Enemies/Enemy_Scoundrel");
				break;
			case UnitTypes.EVIL_CLUBBER:
				sb.Append("Enemies/Enemy_Clubber");
				break;
			case UnitTypes.EVIL_CANNON:
				sb.Append("Enemies/Enemy_Canoneer");
				break;
			case UnitTypes.DEFENSIVE_SCALLYWAG:
				sb.Append("Defensive/Defensive_Basic_Melee");
				break;
			case UnitTypes.DEFENSIVE_SCOUNDRELL:
				sb.Append("Defensive/Defensive_Basic_Ranged");
				break;
			case UnitTypes.DEFENSIVE_CLUBBER:
				sb.Append("Defensive/Defensive_Clubber");
				break;
			case UnitTypes.DEFENSIVE_CRAZY_CANNONEER:
				sb.Append("Defensive/Defensive_Crazy_Cannoneer");
				break;
			case UnitTypes.COLONIAL_MELEE:
			case UnitTypes.COLONIAL_RANGED:
			case UnitTypes.EVIL_SEADOG:
			default:
				return null;
		}

		// A null aSuffix appends nothing.
		sb.Append(aSuffix);
		// Length of everything before the level part; the loop resets to this length on every try.
		int baseLength = sb.Length;
		// Levels 1 to 9 get _0N, 10 and above _N, and 0 or below no number. aLevel drops by one
		// per pass, and the search returns null once it would fall below -1. For aLevel 2 on a
		// scallywag, the paths tried are Units/Basic_Melee_02, then _01, then Units/Basic_Melee.
		while (prefab == null)
		{
			sb.Length = baseLength;
			if (aLevel > 0 && aLevel < 10)
			{
				StringBuilderExtension.AppendNumber(sb.Append("_0"), aLevel, false);
			}
			else if (aLevel >= 10)
			{
				StringBuilderExtension.AppendNumber(sb.Append('_'), aLevel, false);
			}
			aLevel--;
			if (aLevel < -1)
			{
				return null;
			}

			string path = sb.ToString();
			if (!mCachedPrefabs.TryGetValue(path, out prefab))
			{
				// Unlike AttachPrefabForUnitType, this goes through ResourceManager.Load; misses
				// are still cached as null.
				prefab = ResourceManager.Load(path, null);
				mCachedPrefabs.Add(path, prefab);
			}
		}
		return prefab;
	}

	/// <summary>
	/// Destroys every non-null cached prefab and empties the cache, so later lookups load again.
	/// </summary>
	public void ClearCachedPrefabs()
	{
		foreach (UnityEngine.Object prefab in mCachedPrefabs.Values)
		{
			if (prefab == null)
			{
				continue;
			}
			Destroy(prefab);
		}
		mCachedPrefabs.Clear();
	}

	/// <summary>
	/// Clears the flag and requests the player's upgrades. With no player id it logs and returns,
	/// leaving the flag false.
	/// </summary>
	private void LoadPlayerUpgrades()
	{
		mPlayerUpgradesLoaded = false;
		string playerId = GameManager.Instance.GetPlayerId();
		if (playerId == string.Empty)
		{
			Debug.LogError(name + ".LoadPlayerUpgrades() No player id!");
			return;
		}
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/upgrades_v2/" + playerId, null, OnPlayerUpgradesLoaded, false, 0));
	}

	private void OnPlayerUpgradesLoaded(string aMessage)
	{
		StartCoroutine(LoadPlayerUpgradesCoroutine(new JSONObject(aMessage)));
	}

	/// <summary>
	/// Rebuilds mUnitUpgrades from the reply. The flag is set before parsing, so a null reply still
	/// counts as loaded.
	/// </summary>
	private IEnumerator LoadPlayerUpgradesCoroutine(JSONObject aMessage)
	{
		mPlayerUpgradesLoaded = true;
		mUnitUpgrades.Clear();
		if (aMessage == null || aMessage.type == JSONObject.Type.NULL)
		{
			yield break;
		}

		JSONObject upgrades = aMessage.GetField("upgrades");
		for (int i = 0, iEnd = upgrades.Count; i < iEnd; i++)
		{
			JSONObject upgradeData = upgrades.list[i];
			UnitTypes unitType = upgradeData.GetEnum("unit", UnitTypes.NONE);
			if (unitType == UnitTypes.NONE)
			{
				continue;
			}
			UpgradeType upgradeType = upgradeData.GetEnum("type", UpgradeType.NONE);
			if (upgradeType == UpgradeType.NONE)
			{
				continue;
			}
			// UnitDamage and BuildingDamage are both stored as Damage, so when a unit has both,
			// the later row wins.
			if (upgradeType == UpgradeType.UnitDamage || upgradeType == UpgradeType.BuildingDamage)
			{
				upgradeType = UpgradeType.Damage;
			}
			// A missing level is stored as -1.
			int level = upgradeData.GetInt("level", -1);

			Dictionary<UpgradeType, int> unitLevels;
			if (!mUnitUpgrades.TryGetValue(unitType, out unitLevels))
			{
				unitLevels = new Dictionary<UpgradeType, int>(UpgradeTypeComparer.Instance);
				unitLevels.Add(upgradeType, level);
				mUnitUpgrades.Add(unitType, unitLevels);
			}
			else
			{
				unitLevels[upgradeType] = level;
			}
		}

		// A player with no scallywag row is given scallywag level 1 locally, and the same level is
		// sent with AddUpgrade. This leaves the scallywag with a Level entry after every load that
		// reaches this point.
		Dictionary<UpgradeType, int> scallywagLevels;
		if (!mUnitUpgrades.TryGetValue(UnitTypes.SCALLYWAG, out scallywagLevels))
		{
			scallywagLevels = new Dictionary<UpgradeType, int>(UpgradeTypeComparer.Instance);
			scallywagLevels.Add(UpgradeType.Level, 1);
			mUnitUpgrades.Add(UnitTypes.SCALLYWAG, scallywagLevels);
			AddUpgrade(UnitTypes.SCALLYWAG, UpgradeType.Level, 1);
		}
		yield break;
	}

	/// <summary>
	/// Loads unit stats now if the dataset is loaded; otherwise it subscribes to
	/// DatasetLoader.OnFallback and starts a dataset request. LoadUpgradeStats and LoadPowerupStats
	/// follow the same pattern, each starting its own request.
	/// </summary>
	private void LoadUnitStats()
	{
		mUnitStatsLoaded = false;
		if (DatasetLoader.IsLoaded)
		{
			OnUnitStatsDatasetLoaded();
		}
		else
		{
			DatasetLoader.OnFallback += OnUnitStatsDatasetLoaded;
			NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
		}
	}

	/// <summary>
	/// Unsubscribes first, so the handler runs once per request even though a shared event fires
	/// it.
	/// </summary>
	private void OnUnitStatsDatasetLoaded()
	{
		DatasetLoader.OnFallback -= OnUnitStatsDatasetLoaded;

		Action<string> onTableLoaded = (resultString) =>
		{
			sUnitStatsDataCode = DataCoder.Encode(resultString);
			ReadUnitStatsFromJson(new JSONObject(resultString));
		};
		// The callback keeps an encoded copy of the table text before parsing it.
		DatasetLoader.RequestDataset("unitstats", onTableLoaded);
	}

	/// <summary>
	/// Fills mUnitStats from the unitstats table. UnitStat.CreateFromJson parses each row using the
	/// table's version; a null result skips the row, and a later row for the same type replaces the
	/// earlier one. The loaded flag is set only when a version and a units list were found.
	/// </summary>
	private void ReadUnitStatsFromJson(JSONObject aJson)
	{
		if (aJson == null)
		{
			Debug.LogError("LoadUnitStatsFromJSON() got nothing");
			return;
		}

		int version = 0;
		if (!aJson.GetField(ref version, "version"))
		{
			return;
		}

		JSONObject units = aJson.GetField("units");
		if (units == null || units.list == null)
		{
			return;
		}

		for (int i = 0; i < units.list.Count; i++)
		{
			JSONObject unitData = units.list[i];
			if (unitData == null)
			{
				continue;
			}
			UnitStat stat = UnitStat.CreateFromJson(unitData, version);
			if (stat != null)
			{
				mUnitStats[stat.type] = stat;
			}
		}
		mUnitStatsLoaded = true;
	}

	private void LoadUpgradeStats()
	{
		mUpgradesLoaded = false;
		if (DatasetLoader.IsLoaded)
		{
			OnUpgradeStatsDatasetLoaded();
		}
		else
		{
			DatasetLoader.OnFallback += OnUpgradeStatsDatasetLoaded;
			NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
		}
	}

	private void OnUpgradeStatsDatasetLoaded()
	{
		DatasetLoader.OnFallback -= OnUpgradeStatsDatasetLoaded;
		DatasetLoader.RequestDataset("upgrades", OnUpgradeStatsLoaded);
	}

	/// <summary>
	/// Gets upgrade stats.
	/// </summary>
	/// <param name="aType"></param>
	/// <param name="aUpgrade"></param>
	/// <param name="aLevel"></param>
	/// <returns>Upgrade stat object, null if not found.</returns>
	public UpgradeStat GetUpgradeStat(UnitTypes aType, UpgradeType aUpgrade, int aLevel)
	{

		// Only logs when stats are not loaded; the lookup then just misses and returns null.
		if (!mUpgradesLoaded)
		{
			Debug.LogError("Upgrade stats not loaded when starting upgrade");
		}
		if (mUpgradeStats == null)
		{
			return null;
		}
		Dictionary<UpgradeType, Dictionary<int, UpgradeStat>> upgradeTypeStats;
		Dictionary<int, UpgradeStat> levelStats;
		UpgradeStat stats;
		if (mUpgradeStats.TryGetValue(aType, out upgradeTypeStats)
			&& upgradeTypeStats.TryGetValue(aUpgrade, out levelStats)
			&& levelStats.TryGetValue(aLevel, out stats))
		{
			return stats;
		}
		return null;
	}

	/// <summary>
	/// Level the player has for one upgrade of one unit, 0 when the unit or upgrade has no entry.
	/// </summary>
	private int GetUpgradeLevel(UnitTypes aType, UpgradeType aUpgrade)
	{
		if (!mPlayerUpgradesLoaded)
		{
			Debug.LogError("GetUpgradeLevel: Player upgrades not loaded");
		}

		Dictionary<UpgradeType, int> upgradeTypeStats;
		int level;
		if (mUnitUpgrades.TryGetValue(aType, out upgradeTypeStats) && upgradeTypeStats.TryGetValue(aUpgrade, out level))
		{
			return level;
		}
		return 0;
	}

	/// <summary>
	/// Sends one upgrade level to the server with the type and unit names upper-cased.
	/// mUnitUpgrades is not changed here.
	/// </summary>
	public void AddUpgrade(UnitTypes aType, UpgradeType aUpgrade, int aLevel)
	{
		JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
		jsonData.AddField("type", aUpgrade.ToString().ToUpper());
		jsonData.AddField("unit", aType.ToString().ToUpper());
		jsonData.AddField("level", aLevel);

		string playerId = GameManager.Instance.GetPlayerId();
		Hashtable updateParameters = new Hashtable { { "id", playerId }, { "data", jsonData.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new AddUpgradeRequest(playerId, updateParameters, null, false));
	}

	/// <summary>
	/// True once every backend source this manager waits for has answered. Eight flags are always
	/// required, and the defender upgrades flag only while the current level is an enemy or friend
	/// stronghold. Update, the Save methods and the brew checks wait on it. Without a GameManager
	/// it returns false.
	/// </summary>
	public bool IsDataLoadedFromBackend()
	{
		if (!GameManager.Instance)
		{
			return false;
		}

		if (GameManager.Instance.CurrentLevel != null && (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD
			|| GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD))
		{
			if (!mDefenderUpgradesLoaded)
			{
				return false;
			}
		}
		if (!mBrewQueueLoaded)
		{
			return false;
		}
		if (!mUpgradesBrewQueueLoaded)
		{
			return false;
		}
		if (!mPlayerUpgradesLoaded)
		{
			return false;
		}
		if (!mPowerupStatsLoaded)
		{
			return false;
		}
		if (!mUnitStatsLoaded)
		{
			return false;
		}
		if (!mUnlockedPowerupsLoaded)
		{
			return false;
		}
		if (!mUpgradesLoaded)
		{
			return false;
		}
		if (!mUnitsLoaded)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Writes the in-progress unit upgrades as a versioned JSON array. It is skipped until the
	/// ongoing list and all data have loaded, so an earlier change stays local.
	/// </summary>
	private void SaveOngoingUpgrades()
	{
		if (!mUpgradesBrewQueueLoaded)
		{
			return;
		}
		if (!IsDataLoadedFromBackend())
		{
			return;
		}
		JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
		jsonData.AddField("version", UPGRADES_VERSION);

		JSONObject upgradesData = new JSONObject(JSONObject.Type.ARRAY);
		jsonData.AddField("upgrades", upgradesData);

		for (int i = 0; i < mUnitUpgradesUpgrading.Count; i++)
		{
			UnitUpgrade upgrade = mUnitUpgradesUpgrading[i];
			if (upgrade == null)
			{
				continue;
			}

			JSONObject upgradeData = new JSONObject(JSONObject.Type.OBJECT);
			upgradeData.AddField("unit_type", upgrade.unitType.ToString());
			upgradeData.AddField("upgrade_type", upgrade.upgradeType.ToString());
			upgradeData.AddField("level", upgrade.level);
			upgradeData.AddField("max_level", upgrade.maxLevel);
			upgradeData.AddField("upgrade_time", upgrade.upgradeTime);
			// Completion times are written with fi-FI formatting, and
			// OnLoadConUpgradesOngoingLoaded parses them back with the same culture, so both sides
			// must change together.
			upgradeData.AddField("completed_time", upgrade.UpgradingComplete.ToString(new CultureInfo("fi-FI")));

			upgradesData.Add(upgradeData);
		}

		Hashtable postParameters = new Hashtable { { "id", GameManager.Instance.GetPlayerId() }, { "data", jsonData.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new SaveOngoingUpgradesRequest(GameManager.Instance.GetPlayerId(), postParameters, null, false));
	}

	/// <summary>
	/// Restores the in-progress unit upgrades. The flag is set first, and when the reply has no
	/// upgrades field, the existing list is kept unchanged.
	/// </summary>
	private void OnLoadConUpgradesOngoingLoaded(string aMessage)
	{
		mUpgradesBrewQueueLoaded = true;
		JSONObject message = new JSONObject(aMessage);
		if (message == null || !message.HasField("upgrades"))
		{
			return;
		}

		mUnitUpgradesUpgrading.Clear();
		foreach (JSONObject upgradeData in message["upgrades"].list)
		{
			UnitUpgrade upgrade = new UnitUpgrade();
			// Enum.Parse throws on a name that is not a UnitTypes or UpgradeType member. A missing
			// upgrade type falls back to Hitpoints, and entries without a unit type are dropped
			// below.
			upgrade.unitType = upgradeData.HasField("unit_type") ? (UnitTypes)Enum.Parse(typeof(UnitTypes), upgradeData["unit_type"].str) : UnitTypes.NONE;
			upgrade.upgradeType = upgradeData.HasField("upgrade_type") ? (UpgradeType)Enum.Parse(typeof(UpgradeType), upgradeData["upgrade_type"].str) : UpgradeType.Hitpoints;
			upgrade.level = upgradeData.HasField("level") ? (int)upgradeData["level"].n : -1;
			upgrade.maxLevel = upgradeData.HasField("max_level") ? (int)upgradeData["max_level"].n : -1;
			// A missing level or max level becomes -1, and a missing upgrade time becomes 0.
			upgrade.upgradeTime = upgradeData.HasField("upgrade_time") ? upgradeData["upgrade_time"].n : 0;
			DateTime endDate = DateTime.MinValue;
			if (upgradeData.HasField("completed_time") && DateTime.TryParse(upgradeData["completed_time"].str,
				new CultureInfo("fi-FI"),
				DateTimeStyles.None,
				out endDate))
			{
				upgrade.UpgradingComplete = endDate;
			}
			else
			{
				Debug.LogError("FAILED TO LOAD UPGRADE END TIME, SHIT WILL HIT THE FAN! Saved value was: " + (upgradeData.HasField("completed_time") ? upgradeData["completed_time"].str : "null"));
				// An unreadable completion time is replaced with the current UTC time, so that
				// upgrade counts as already due.
				upgrade.UpgradingComplete = NetworkManager.GetCurrentUTCTime();
			}
			if (upgrade.unitType != UnitTypes.NONE)
			{
				mUnitUpgradesUpgrading.Add(upgrade);
			}
		}
	}

	/// <summary>
	/// First non-null in-progress upgrade, or null.
	/// </summary>
	public UnitUpgrade GetUpgradeUpgrading()
	{
		for (int i = 0; i < mUnitUpgradesUpgrading.Count; i++)
		{
			if (mUnitUpgradesUpgrading[i] == null)
			{
				continue;
			}

			return mUnitUpgradesUpgrading[i];
		}
		return null;
	}

	/// <summary>
	/// Time left on the first non-null in-progress upgrade, from its completion time and the
	/// current UTC time; zero when there is none.
	/// </summary>
	internal TimeSpan GetLongestTimeLeftToCompleteUpgradeUpgrading()
	{
		for (int i = 0; i < mUnitUpgradesUpgrading.Count; i++)
		{
			UnitUpgrade upgrade = mUnitUpgradesUpgrading[i];
			if (upgrade != null)
			{
				return NetworkManager.Instance.CalculateTimeSpan(upgrade.UpgradingComplete, NetworkManager.GetCurrentUTCTime());
			}
		}
		return new TimeSpan(0, 0, 0);
	}


	/// <summary>
	/// Time left for the matching unit and upgrade type; zero when that pair is not in progress.
	/// </summary>
	public TimeSpan GetUpgradeTimeLeft(UnitTypes aType, UpgradeType aUpgrade)
	{
		for (int i = 0; i < mUnitUpgradesUpgrading.Count; i++)
		{
			UnitUpgrade upgrade = mUnitUpgradesUpgrading[i];
			if (upgrade == null)
			{
				continue;
			}

			if (upgrade.unitType != aType)
			{
				continue;
			}

			if (upgrade.upgradeType != aUpgrade)
			{
				continue;
			}

			return NetworkManager.Instance.CalculateTimeSpan(upgrade.UpgradingComplete, NetworkManager.GetCurrentUTCTime());
		}
		return new TimeSpan(0);
	}

	/// <summary>
	/// Full duration stored on the first non-null in-progress upgrade, not the remaining time; 0
	/// when there is none.
	/// </summary>
	internal float GetHighestUpgradingTimeLeft()
	{
		for (int i = 0; i < mUnitUpgradesUpgrading.Count; i++)
		{
			UnitUpgrade upgrade = mUnitUpgradesUpgrading[i];
			if (upgrade != null)
			{
				return upgrade.upgradeTime;
			}
		}
		return 0;
	}

	/// <summary>
	/// Stored duration of the matching upgrade; 0 when it is not in progress.
	/// </summary>
	public float GetUpgradeDuration(UnitTypes aType, UpgradeType aUpgrade)
	{
		for (int i = 0; i < mUnitUpgradesUpgrading.Count; i++)
		{
			UnitUpgrade upgrade = mUnitUpgradesUpgrading[i];
			if (upgrade == null)
			{
				continue;
			}

			if (upgrade.unitType != aType)
			{
				continue;
			}

			if (upgrade.upgradeType != aUpgrade)
			{
				continue;
			}

			return upgrade.upgradeTime;
		}
		return 0;
	}

	public bool IsUpgrading(UnitTypes aType, UpgradeType aUpgrade)
	{
		for (int i = 0; i < mUnitUpgradesUpgrading.Count; i++)
		{
			UnitUpgrade upgrade = mUnitUpgradesUpgrading[i];
			if (upgrade == null)
			{
				continue;
			}

			if (upgrade.unitType != aType)
			{
				continue;
			}

			if (upgrade.upgradeType != aUpgrade)
			{
				continue;
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Training time for one unit at a level, where -1 means the player's current level. It returns
	/// -1 for NONE or missing stats and a flat 3 while any main tutorial is left. Otherwise it is
	/// the stat's time times the building speed factor, e.g. 20 × 0.5 = 10.
	/// </summary>
	public float GetTrainingTime(UnitTypes aType, int aLevel = -1)
	{
		if (aType == UnitTypes.NONE)
		{
			return -1;
		}

		if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			return 3;
		}

		UnitLevelStat stat = GetUnitLevelStats(aType, aLevel);
		if (stat == null)
		{
			return -1;
		}
		float currentBank = BuildingManager.Instance.GetUnitTrainingSpeedFactor();

		return (stat.trainingTime * currentBank);
	}


	/// <summary>
	/// Same load pattern as LoadUnitStats, for the powerups table.
	/// </summary>
	private void LoadPowerupStats()
	{
		mPowerupStatsLoaded = false;
		if (DatasetLoader.IsLoaded)
		{
			OnPowerupStatsDatasetLoaded();
		}
		else
		{
			DatasetLoader.OnFallback += OnPowerupStatsDatasetLoaded;
			NetworkManager.Instance.BeginNetworkRequest(new DatasetLoader("/dataset", false, 1000));
		}
	}

	private void OnPowerupStatsDatasetLoaded()
	{
		DatasetLoader.OnFallback -= OnPowerupStatsDatasetLoaded;

		string urlVariable = "powerups";
		DatasetLoader.RequestDataset(urlVariable, OnPowerupStatsLoaded);
	}

	private void OnPowerupStatsLoaded(string aResult)
	{
		sPowerupsDataCode = DataCoder.Encode(aResult);
		ReadDataFromJson(new JSONObject(aResult));
	}

	/// <summary>
	/// Adds the powerup rows to mUnderworldPowerupsStats by type, then level. Rows with a missing
	/// or unknown type, read as LAST_ITEM, are skipped. A repeated type and level replaces the
	/// earlier row. The table is not cleared first, so a reload overwrites rows but keeps levels it
	/// no longer lists.
	/// </summary>
	private void ReadDataFromJson(JSONObject aJson)
	{
		mPowerupStatsLoaded = true;

		JSONObject powerups = aJson.GetField("powerups");
		JSONObject powerup;
		if (aJson == null)
		{
			return;
		}

		for (int i = 0, iEnd = powerups.Count; i < iEnd; i++)
		{
			powerup = powerups[i];
			if (powerup == null)
			{
				continue;
			}

			PowerupType type = powerup.GetEnum("type", PowerupType.LAST_ITEM);

			if (type == PowerupType.LAST_ITEM)
			{
				continue;
			}

			// A missing level is stored under 0.
			int level = powerup.GetInt("level", 0);

			PowerUpStat stat = new PowerUpStat();
			stat.type = type;
			stat.effect = powerup.GetInt("effect", 0);
			stat.levelReq = powerup.GetInt("levelrequirement", 0);
			stat.upgradeCost = powerup.GetInt("upgradecost", 0);
			stat.category = powerup.GetEnum("category", PowerupCategory.NONE);
			stat.price = powerup.GetInt("price", 0);
			// Brew time is in seconds while upgrade time is in minutes; the brew and upgrade
			// methods convert them with AddSeconds and AddMinutes respectively.
			stat.brewtimeInSec = powerup.GetInt("brew_time_in_sec", 0);
			stat.upgradeToInMin = powerup.GetInt("upgrade_to_time_in_min", 0);
			stat.areaOfEffect = powerup.GetFloat("area_of_effect", 0);
			stat.priority = powerup.GetInt("priority", 0);
			stat.duration = powerup.GetFloat("duration", 0);
			stat.specialEffect = powerup.GetInt("special_effect", 0);
			stat.cooldown = powerup.GetInt("cooldown", 0);

			if (!mUnderworldPowerupsStats.ContainsKey(type))
			{
				mUnderworldPowerupsStats.Add(type, new Dictionary<int, PowerUpStat>());
			}

			mUnderworldPowerupsStats[type][level] = stat;
		}
	}

	/// <summary>
	/// Clears the flag and requests the player's consumables, using the player id as is even when
	/// it is empty.
	/// </summary>
	public void LoadUnlockedConsumables()
	{
		mUnlockedPowerupsLoaded = false;
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/powerups/" + GameManager.Instance.GetPlayerId(), null, OnUnlockedPowerupsLoaded, false, 0));
	}

	private void OnUnlockedPowerupsLoaded(string aMessage)
	{
		OnUnlockedPowerupsLoaded(new JSONObject(aMessage));
	}

	/// <summary>
	/// Sets the flag first, so an empty or null reply still counts as loaded.
	/// </summary>
	private void OnUnlockedPowerupsLoaded(JSONObject aMessage)
	{
		mUnlockedPowerupsLoaded = true;
		mUnlockedPowerupsLoaded = true;

		JSONObject powerups = aMessage == null ? null : aMessage["powerups"];
		if (powerups != null && powerups.list != null)
		{
			foreach (JSONObject message in powerups.list)
			{
				if (message == null)
				{
					continue;
				}
				// Placeholder for TryParseEnum. Entries whose type is missing, is not a string or
				// is not a member are skipped, as are entries lacking level or count.
				PowerupType type = PowerupType.InsultingSword;

				JSONObject valueObject = message.GetField("type");
				if (valueObject != null && valueObject.IsString)
				{
					if (!ToolKit.TryParseEnum(ref type, valueObject.str))
					{
						continue;
					}
				}
				else
				{
					continue;
				}

				int level = 0;
				int count = 0;
				if (!message.GetField(ref level, "level"))
				{
					continue;
				}

				if (!message.GetField(ref count, "count"))
				{
					continue;
				}

				PowerupData powerupData = new PowerupData(level, count);
				// A repeated type replaces the earlier entry.
				mUnlockedPowerups[type] = powerupData;
			}
		}

		// Every PowerupType except LAST_ITEM that the server did not list is added locally at
		// level 1 with count 0, and the same unlock is sent to the server with UnlockConsumable.
		foreach (PowerupType type2 in Enum.GetValues(typeof(PowerupType)))
		{
			if (type2 == PowerupType.LAST_ITEM)
			{
				continue;
			}
			if (!mUnlockedPowerups.ContainsKey(type2))
			{
				PowerupData powerupData = new PowerupData(1, 0);
				mUnlockedPowerups.Add(type2, powerupData);

				UnlockConsumable(type2, 1);
			}
		}
	}

	/// <summary>
	/// Sends an unlock at aLevel with count 0; the local dictionary is updated by the callers, not
	/// here.
	/// </summary>
	public void UnlockConsumable(PowerupType aCon, int aLevel)
	{
		JSONObject jsonLootAwardData = new JSONObject(JSONObject.Type.OBJECT);
		jsonLootAwardData.AddField("type", aCon.ToString().ToUpper());
		jsonLootAwardData.AddField("level", aLevel);
		jsonLootAwardData.AddField("count", 0);
		Hashtable updateParameters = new Hashtable { { "id", GameManager.Instance.GetPlayerId() }, { "data", jsonLootAwardData.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new UnlockPowerupRequest(GameManager.Instance.GetPlayerId(), updateParameters, null, false));
	}

	/// <summary>
	/// Adds to the local count, capped at capacity, and sends the amount added. For example, count
	/// 1 and aAmount 5 give max 3 - 1 = 2, so 2 is added and 2 is sent. Unknown types are ignored.
	/// </summary>
	public void AddConsumable(PowerupType aCon, int aAmount)
	{
		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("AddConsumable: Unlocked powerups not loaded");
		}

		if (!mUnlockedPowerups.ContainsKey(aCon))
		{
			return;
		}


		int max = UnitManager.Instance.GetConsumableMaxCapacity(aCon) - mUnlockedPowerups[aCon].Count;
		aAmount = Mathf.Min(aAmount, max);

		mUnlockedPowerups[aCon].Count = mUnlockedPowerups[aCon].Count + aAmount;
		JSONObject jsonLootAwardData = new JSONObject(JSONObject.Type.OBJECT);
		jsonLootAwardData.AddField("type", aCon.ToString().ToUpper());
		jsonLootAwardData.AddField("count", aAmount);
		Hashtable updateParameters = new Hashtable { { "id", GameManager.Instance.GetPlayerId() }, { "data", jsonLootAwardData.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new PowerupPurchaseRequest(GameManager.Instance.GetPlayerId(), updateParameters, null, false));
	}

	/// <summary>
	/// Like AddConsumable, but nothing is sent or counted when the capped amount is zero or less,
	/// and the player's consumables-brewed total grows by the amount added. Update and
	/// InstantFinishConsumableBrews call it with 1 per finished brew, so a brew finishing at full
	/// stock adds nothing.
	/// </summary>
	private void ConsumablePurchased(PowerupType aCon, int aAmount)
	{
		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("ConsumablePurchased: Unlocked powerups not loaded");
		}

		if (!mUnlockedPowerups.ContainsKey(aCon))
		{
			return;
		}

		int max = UnitManager.Instance.GetConsumableMaxCapacity(aCon) - mUnlockedPowerups[aCon].Count;
		aAmount = Mathf.Min(aAmount, max);
		if(aAmount <= 0)
		{
			return;
		}

		GameManager.Instance.LocalPlayerData.SetConsumablesBrewed(GameManager.Instance.LocalPlayerData.GetConsumablesBrewed() + aAmount);
		mUnlockedPowerups[aCon].Count = mUnlockedPowerups[aCon].Count + aAmount;
		JSONObject jsonLootAwardData = new JSONObject(JSONObject.Type.OBJECT);
		jsonLootAwardData.AddField("type", aCon.ToString().ToUpper());
		jsonLootAwardData.AddField("count", aAmount);
		Hashtable updateParameters = new Hashtable { { "id", GameManager.Instance.GetPlayerId() }, { "data", jsonLootAwardData.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new PowerupPurchaseRequest(GameManager.Instance.GetPlayerId(), updateParameters, null, false));
	}

	/// <summary>
	/// Records the use of one consumable. During a level it sets SquadManager cancelTouch and adds
	/// a UseConsumable event, whose last argument is PvP for enemy strongholds and the level's
	/// player name otherwise. The use is then sent to the server, and the method returns true every
	/// time.
	/// </summary>
	public bool ConsumableUsed(PowerupType aCon)
	{
		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("ConsumableUsed: Unlocked powerups not loaded");
		}

		if (GameManager.Instance.CurrentLevel != null)
		{
			// Prevent unit selection.
			SquadManager.Instance.cancelTouch = true;
			EventManager.Instance.AddEvent(PirateEventCreator.UseConsumable(aCon, GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD, GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD ? GameManager.Instance.CurrentLevel.PlayerName : "PvP"));
		}

		JSONObject jsonLootAwardData = new JSONObject(JSONObject.Type.OBJECT);
		jsonLootAwardData.AddField("type", aCon.ToString().ToUpper());
		Hashtable updateParameters = new Hashtable { { "id", GameManager.Instance.GetPlayerId() }, { "data", jsonLootAwardData.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new ConsumableUsedRequest(GameManager.Instance.GetPlayerId(), updateParameters, null, false));
		return true;
	}

	/// <summary>
	/// True when the stored count is above zero; unlike GetConsumableAmount, the count is not
	/// capped.
	/// </summary>
	public bool HasConsumable(PowerupType aCon)
	{
		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("HasConsumable: Unlocked powerups not loaded");
		}

		if (!mUnlockedPowerups.ContainsKey(aCon))
		{
			return false;
		}

		return mUnlockedPowerups[aCon].Count > 0;
	}

	/// <summary>
	/// These getters each read one field of the stat for the consumable's current level, or the
	/// next level for the Upgraded ones. They return 0 when that stat is missing.
	/// </summary>
	internal int GetUnitConsumablePower_STUN(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStats(aType);
		if (stats == null)
		{
			return 0;
		}
		return stats.effect;
	}

	internal int GetUnitConsumablePower_ENRAGE(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStats(aType);
		if (stats == null)
		{
			return 0;
		}
		return stats.specialEffect;
	}

	internal float GetUnitConsumableDuration_ENRAGE(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStats(aType);
		if (stats == null)
		{
			return 0;
		}
		return stats.duration;
	}

	internal int GetUpgradedUnitConsumablePower_STUN(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStatsForNextLevel(aType);
		if (stats == null)
		{
			return 0;
		}
		return stats.effect;
	}

	internal float GetUpgradedUnitConsumableDuration_ENRAGE(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStatsForNextLevel(aType);
		if (stats == null)
		{
			return 0;
		}
		return stats.duration;
	}

	internal float GetUnitConsumableRange(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStats(aType);
		if (stats == null)
		{
			return 0;
		}
		return stats.areaOfEffect;
	}

	internal int GetUnitConsumablePrice(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStats(aType);
		if (stats == null)
		{
			return 0;
		}
		return stats.price;
	}

	/// <summary>
	/// How many consumables of this type the player has.
	/// </summary>
	/// <param name="aType"></param>
	/// <returns>Number of consumables player have, or zero.</returns>
	internal int GetConsumableAmount(PowerupType aType)
	{
		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("GetConsumableAmount: Unlocked powerups not loaded");
		}

		if (mUnlockedPowerups == null)
		{
			return 0;
		}
		if (!mUnlockedPowerups.ContainsKey(aType))
		{
			return 0;
		}

		// Capped at GetConsumableMaxCapacity, so a stored 5 reads as 3.
		return Mathf.Min(mUnlockedPowerups[aType].Count, GetConsumableMaxCapacity(aType));
	}

	/// <summary>
	/// Gets the maximum amount that can be carried from this consumable type.
	/// </summary>
	/// <param name="aType"></param>
	/// <returns>Maximum amount, or zero.</returns>
	internal int GetConsumableMaxCapacity(PowerupType aType)
	{
		// Every type has the same capacity of 3.
		return 3;
	}

	/// <summary>
	/// Gets stat object for the acquired level of the consumable.
	/// </summary>
	/// <param name="aType"></param>
	/// <returns>Stat object for the acquired level of the consumable, or null.</returns>
	public PowerUpStat GetConsumableStats(PowerupType aType)
	{
		if (!mPowerupStatsLoaded)
		{
			Debug.LogError("GetConsumableStats: Powerup stats not loaded");
		}

		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("GetConsumableStats: Unlocked powerups not loaded");
		}
		if (mUnlockedPowerups == null)
		{
			return null;
		}
		if (!mUnlockedPowerups.ContainsKey(aType))
		{
			return null;
		}
		// The current level comes from the unlocked data, so a type without an entry there has no
		// stats even when the table lists it.
		int currentLevel = mUnlockedPowerups[aType].Level;
		if (mUnderworldPowerupsStats.ContainsKey(aType))
		{
			if (mUnderworldPowerupsStats[aType].ContainsKey(currentLevel))
			{
				return mUnderworldPowerupsStats[aType][currentLevel];
			}
		}
		return null;
	}

	/// <summary>
	/// Gets stat object for the given level of the consumable.
	/// </summary>
	/// <param name="aType"></param>
	/// <returns>Stat object for the given level of the consumable, or null.</returns>
	public PowerUpStat GetConsumableStats(PowerupType aType, int lvl)
	{
		if (!mPowerupStatsLoaded)
		{
			Debug.LogError("GetConsumableStats: Powerup stats not loaded");
		}
		if (mUnderworldPowerupsStats.ContainsKey(aType))
		{
			if (mUnderworldPowerupsStats[aType].ContainsKey(lvl))
			{
				return mUnderworldPowerupsStats[aType][lvl];
			}
		}
		return null;
	}

	internal int GetConsumableUpgradeCostForNextLevel(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStatsForNextLevel(aType);
		if (stats == null)
		{
			return 0;
		}
		return stats.upgradeCost;
	}

	/// <summary>
	/// Gets the stat object for the next upgrade level for the consumable.
	/// </summary>
	/// <param name="aType"></param>
	/// <returns>Stat object for the next upgrade level for the consumable, or null.</returns>
	public PowerUpStat GetConsumableStatsForNextLevel(PowerupType aType)
	{
		if (!mPowerupStatsLoaded)
		{
			Debug.LogError("GetConsumableStatsForNextLevel: Unlocked powerups not loaded");
		}

		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("GetConsumableStatsForNextLevel: Unlocked powerups not loaded");
		}
		// The next level is the current one plus one, or 1 for a type missing from the unlocked
		// data. The result is null when the table has no row for that level, which is how a maxed
		// consumable shows.
		int currentLevel = 1;
		if (mUnlockedPowerups != null)
		{
			if (mUnlockedPowerups.ContainsKey(aType))
			{
				currentLevel = mUnlockedPowerups[aType].Level + 1;
			}
		}
		if (mUnderworldPowerupsStats != null && mUnderworldPowerupsStats.ContainsKey(aType) && mUnderworldPowerupsStats[aType].ContainsKey(currentLevel))
		{
			return mUnderworldPowerupsStats[aType][currentLevel];
		}
		return null;
	}

	/// <summary>
	/// Gets the level of the consumable that player have.
	/// </summary>
	/// <param name="aType"></param>
	/// <returns>Level of the consumable that player have or zero.</returns>
	public int GetConsumableLevel(PowerupType aType)
	{
		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("GetConsumableLevel: Unlocked powerups not loaded");
		}

		int currentLevel = 0;
		if (mUnlockedPowerups != null)
		{
			if (mUnlockedPowerups.ContainsKey(aType))
			{
				currentLevel = mUnlockedPowerups[aType].Level;
			}
		}
		return currentLevel;
	}

	/// <summary>
	/// Number of level rows stored for the type, e.g. rows for levels 1 to 5 give 5; 0 when the
	/// type is not in the table.
	/// </summary>
	public int GetConsumableMaxLevel(PowerupType aType)
	{
		if (!mPowerupStatsLoaded)
		{
			Debug.LogError("Unlocked powerups not loaded");
		}
		int currentLevel = 0;
		if (mUnderworldPowerupsStats != null)
		{
			if (mUnderworldPowerupsStats.ContainsKey(aType))
			{
				return mUnderworldPowerupsStats[aType].Count;
			}
		}
		return currentLevel;
	}

	/// <summary>
	/// Duration of the next level's upgrade as a TimeSpan measured from now; TimeSpan.MinValue when
	/// there is no next level.
	/// </summary>
	public TimeSpan GetUpgradeTimeToNextLevel(PowerupType aType)
	{
		TimeSpan stats = TimeSpan.MinValue;
		PowerUpStat powerStat = GetConsumableStatsForNextLevel(aType);
		if (powerStat != null)
		{
			DateTime upgradeEnds = NetworkManager.GetCurrentUTCTime().AddMinutes(powerStat.upgradeToInMin);
			stats = NetworkManager.Instance.CalculateTimeSpan(upgradeEnds, NetworkManager.GetCurrentUTCTime());
		}
		return stats;
	}

	public int GetUpgradeTimeInMinsToNextLevel(PowerupType aType)
	{
		int stats = 0;
		PowerUpStat powerStat = GetConsumableStatsForNextLevel(aType);
		if (powerStat != null)
		{
			stats = (powerStat.upgradeToInMin);
		}
		return stats;
	}

	/// <summary>
	/// Brew duration at the current level, measured the same way; TimeSpan.MinValue when there are
	/// no stats.
	/// </summary>
	public TimeSpan GetBrewTime(PowerupType aType)
	{
		TimeSpan stats = TimeSpan.MinValue;
		PowerUpStat powerStat = GetConsumableStats(aType);
		if (powerStat != null)
		{
			DateTime brewEnds = NetworkManager.GetCurrentUTCTime().AddSeconds(powerStat.brewtimeInSec);
			stats = NetworkManager.Instance.CalculateTimeSpan(brewEnds, NetworkManager.GetCurrentUTCTime());
		}
		return stats;
	}

	public bool IsConsumableFirstInQueue(PowerupType aType)
	{
		if (IsAnyConsumableBeingBrewed() && mBrewQueueItems[0].Type == aType)
		{
			return true;
		}
		return false;
	}

	public float GetBrewTimeInSeconds(PowerupType aType)
	{
		PowerUpStat powerStat = GetConsumableStats(aType);
		if (powerStat != null)
		{
			return (powerStat.brewtimeInSec);
		}
		return 0;
	}

	/// <summary>
	/// Seconds until the head of the brew queue completes; 0 when the queue is empty.
	/// </summary>
	public float GetSecondsWhenFirstBrewFinished()
	{
		if (IsAnyConsumableBeingBrewed())
		{
			TimeSpan diff = TimeSpan.MinValue;
			diff = NetworkManager.Instance.CalculateTimeSpan(mBrewQueueItems[0].CompletedTime, NetworkManager.GetCurrentUTCTime());
			return (float)diff.TotalSeconds;
		}
		return 0;
	}

	/// <summary>
	/// Gates starting an upgrade. The ongoing list must have loaded, and nothing may be brewing or
	/// upgrading. The level must be below the table's level count, and the next level must have
	/// stats. The mad alchemist building must be at least the next level's requirement.
	/// </summary>
	public bool CanUpgradeConsumable(PowerupType aType)
	{
		if (!mPowerupUpgradesLoaded)
		{
			return false;
		}
		if (IsAnyConsumableBeingBrewed() || IsAnyConsumableBeingUpgraded())
		{
			return false;
		}
		if (GetConsumableLevel(aType) >= GetConsumableMaxLevel(aType))
		{
			return false;
		}
		PowerUpStat stat = GetConsumableStatsForNextLevel(aType);
		if (stat == null)
		{
			return false;
		}
		if (stat.levelReq > BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The same building-level check alone, without the queue and load checks.
	/// </summary>
	public bool RequirementsMetForUpgrading(PowerupType aType)
	{
		PowerUpStat stat = GetConsumableStatsForNextLevel(aType);
		if (stat == null)
		{
			return false;
		}
		if (stat.levelReq > BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST))
		{
			return false;
		}
		return true;
	}

	public bool ConsumableAtMaxLevel(PowerupType aType)
	{
		if (GetConsumableLevel(aType) >= GetConsumableMaxLevel(aType))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Starts consumable upgrade.
	/// </summary>
	/// <param name="aType"></param>
	/// <returns>True if started else false.</returns>
	public bool StartUpgradingConsumable(PowerupType aType)
	{
		if (mPowerupUpgrades == null)
		{
			return false;
		}
		if (!CanUpgradeConsumable(aType))
		{
			return false;
		}

		PowerUpStat stat = GetConsumableStatsForNextLevel(aType);
		if (stat == null)
		{
			return false;
		}

		// Queues one upgrade that ends upgradeToInMin minutes from now, raises
		// onConsumableUpgradeStarted and saves the list. The level itself rises only when Update
		// or InstantFinishConsumableUpgrades completes the item.
		ConsumableQueueItem item = new ConsumableQueueItem();
		item.Type = aType;
		item.CompletedTime = NetworkManager.GetCurrentUTCTime().AddMinutes(stat.upgradeToInMin);
		mPowerupUpgrades.Add(item);
		if (onConsumableUpgradeStarted != null)
		{
			onConsumableUpgradeStarted(item);
		}


		// Save queue.
		SavePowerupUpgrades();
		return true;
	}

	public bool IsUpgradingConsumable(PowerupType aType)
	{
		if (mPowerupUpgrades != null)
		{
			for (int i = 0; i < mPowerupUpgrades.Count; i++)
			{
				if (mPowerupUpgrades[i] != null && mPowerupUpgrades[i].Type == aType)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool isBrewingConsumable(PowerupType aType)
	{
		if (mBrewQueueItems != null)
		{
			for (int i = 0; i < mBrewQueueItems.Count; i++)
			{
				if (mBrewQueueItems[i] != null && mBrewQueueItems[i].Type == aType)
				{
					return true;
				}
			}
		}
		return false;
	}


	/// <summary>
	/// Raises the level by one, sends the new level with UnlockConsumable, and bumps the player's
	/// consumables-upgraded total. A type with no entry is unlocked at level 1 instead. A type
	/// already at the table's level count keeps its level, though the total is still bumped.
	/// </summary>
	private void LevelUpConsumable(PowerupType aType)
	{
		if (!mUnlockedPowerupsLoaded)
		{
			Debug.LogError("LevelUpConsumable: Unlocked powerups not loaded");
		}

		if (mUnlockedPowerups == null)
		{
			return;
		}

		GameManager.Instance.LocalPlayerData.SetConsumablesUpgraded(GameManager.Instance.LocalPlayerData.GetConsumablesUpgraded() + 1);
		if (!mUnlockedPowerups.ContainsKey(aType))
		{
			UnlockConsumable(aType, 1);
			PowerupData powerupData = new PowerupData(1, 0);
			mUnlockedPowerups.Add(aType, powerupData);
		}
		else if (mUnlockedPowerups[aType].Level + 1 <= GetConsumableMaxLevel(aType))
		{
			UnlockConsumable(aType, mUnlockedPowerups[aType].Level + 1);
			mUnlockedPowerups[aType].Level = mUnlockedPowerups[aType].Level + 1;
		}
	}

	/// <summary>
	/// Time left on the first queued upgrade of that type; a zero span when there is none.
	/// </summary>
	public TimeSpan GetConsumableUpgradeTimeLeft(PowerupType aType)
	{
		TimeSpan diff = new TimeSpan();
		if (!IsUpgradingConsumable(aType))
		{
			return diff;
		}

		ConsumableQueueItem item = null;
		for (int i = 0; i < mPowerupUpgrades.Count; i++)
		{
			if (mPowerupUpgrades[i] != null && mPowerupUpgrades[i].Type == aType)
			{
				item = mPowerupUpgrades[i];
				break;
			}
		}
		if (item != null)
		{
			diff = NetworkManager.Instance.CalculateTimeSpan(item.CompletedTime, NetworkManager.GetCurrentUTCTime());
		}
		return diff;
	}

	/// <summary>
	/// The loop takes the first non-null entry, because every completion time passes the &gt;=
	/// DateTime.MinValue test. TimeSpan.MinValue means nothing is upgrading.
	/// </summary>
	public TimeSpan GetConsumableUpgradeTimeLeft()
	{
		TimeSpan longestTimeLeft = TimeSpan.MinValue;
		if (!IsAnyConsumableBeingUpgraded())
		{
			return longestTimeLeft;
		}

		DateTime compareDate = DateTime.MinValue;
		for (int i = 0; i < mPowerupUpgrades.Count; i++)
		{
			if (mPowerupUpgrades[i] != null && mPowerupUpgrades[i].CompletedTime >= compareDate)
			{
				compareDate = mPowerupUpgrades[i].CompletedTime;
				break;
			}
		}

		if (compareDate > DateTime.MinValue)
		{
			longestTimeLeft = NetworkManager.Instance.CalculateTimeSpan(compareDate, NetworkManager.GetCurrentUTCTime());
		}
		return longestTimeLeft;
	}

	/// <summary>
	/// Converts a duration into a skull price using the backend formula table for TIME, or
	/// TIME_TUTORIALS when aIsTutorials is set. It returns 0 while any main tutorial remains or
	/// when the formula is missing.
	/// </summary>
	private int GetSkullPriceForTime(double aTotalMinutes, bool aIsTutorials)
	{
		NetworkManager.ResourceToSkullsType resourceType;
		if (aIsTutorials)
		{
			resourceType = NetworkManager.ResourceToSkullsType.TIME_TUTORIALS;
		}
		else
		{
			resourceType = NetworkManager.ResourceToSkullsType.TIME;
		}
		// The formula works in seconds, so 10 minutes become 600.
		double time = aTotalMinutes * 60.0;

		JSONObject jsonFormula;
		if (TutorialsManager.Instance && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
		{
			return 0;
		}
		if (!NetworkManager.Instance.m_MonetizationDataForResourceToSkulls.TryGetValue(resourceType, out jsonFormula))
		{
			Debug.LogError(resourceType + " to skulls conversion formula not found");
			return 0;
		}
		if (jsonFormula == null)
		{
			Debug.LogError(resourceType + " to skulls conversion formula null");
			return 0;
		}

		bool priceCalculated = false;
		int price = 0;
		int levelIndex = 0;
		float currentValue = (float)time;
		float firstX = 0;
		float firstY = 0;
		float secondX = 0;
		float secondY = 0;
		int commonMaxLev = 1;
		// Walks the rows keyed "0", "1", and so on, and uses the first row whose secondX is at
		// least the duration, or the last row when no further key exists. A row with fewer than 5
		// entries ends the search with price 0.
		while (!priceCalculated)
		{
			string currLevel = levelIndex.ToString();

			int nextLevel = levelIndex + 1;
			string nextLevelStr = nextLevel.ToString();

			JSONObject levelData = jsonFormula.GetField(currLevel);

			if (levelData && levelData.Count >= 5)
			{
				secondX = levelData[2].n;
				if (currentValue <= secondX || !jsonFormula.HasField(nextLevelStr))
				{
					firstX = levelData[0].n;
					firstY = levelData[1].n;
					secondY = levelData[3].n;
					commonMaxLev = (int)levelData[4].n;
					// Each Y value is clamped to its X value before use.
					if (firstX < firstY)
						firstY = firstX;
					if (secondX < secondY)
						secondY = secondX;
					// If any of the four values is zero, the price is commonMaxLev. Otherwise it
					// is ceil((firstX - firstY) / (secondX - secondY) × (seconds - secondY) +
					// commonMaxLev). With a row of 60, 1, 3600, 30, 1 and 600 seconds, 59 / 3570 ×
					// 570 + 1 ≈ 10.4, which gives 11 skulls.
					if (Mathf.Approximately(firstX, 0) || Mathf.Approximately(firstY, 0) || Mathf.Approximately(secondX, 0) || Mathf.Approximately(secondY, 0))
						price = commonMaxLev;
					else
						price = Mathf.CeilToInt(((firstX - firstY) / (secondX - secondY)) * (currentValue - secondY) + commonMaxLev);
					priceCalculated = true;
				}
			}
			else
			{
				priceCalculated = true;
			}
			levelIndex++;
		}
		return price;
	}

	/// <summary>
	/// Pays skulls to finish every queued consumable upgrade at once. Does nothing when none is
	/// queued or the app is restarting.
	/// </summary>
	public void InstantFinishConsumableUpgrades()
	{
		if (!IsAnyConsumableBeingUpgraded())
		{
			return;
		}
		if (GameManager.ApplicationIsRestarting)
		{
			return;
		}


		TimeSpan fullUpgradeTime = default(TimeSpan);
		float totalMinutes = 0;
		// Sums the absolute minutes between now and each completion time, so overdue entries also
		// add to the price.
		for (int i = 0; i < mPowerupUpgrades.Count; i++)
		{
			if (mPowerupUpgrades[i] != null)
			{
				fullUpgradeTime = NetworkManager.Instance.CalculateTimeSpan(NetworkManager.GetCurrentUTCTime(), mPowerupUpgrades[i].CompletedTime);
				totalMinutes += Mathf.Abs((float)fullUpgradeTime.TotalMinutes);
			}
		}

		int price = GetSkullPriceForTime(totalMinutes, false);


		// Instant finish upgrades.
		if (GameManager.Instance.GetSkullAmount() >= price)
		{
			// The event names the first queued type, or an empty string when that slot is null.
			EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.ConsumableUpgrade, price, true, mPowerupUpgrades[0] == null ? string.Empty : mPowerupUpgrades[0].Type.ToString(), eBuildingType.NONE, -1, string.Empty));


			bool hadUpgrades = false;
			// Walks backwards, so removing an item does not shift the ones not yet visited.
			for (int i = mPowerupUpgrades.Count - 1; i >= 0; i--)
			{
				if (mPowerupUpgrades[i] != null)
				{
					ConsumableQueueItem item = mPowerupUpgrades[i];
					LevelUpConsumable(item.Type);

					// Logged after LevelUpConsumable, so the event carries the new level.
					EMEvent pirateEvent = PirateEventCreator.InstantConsumableUpgrade(item.Type, GetConsumableLevel(item.Type), price);
					EventManager.Instance.AddEvent(pirateEvent);

					mPowerupUpgrades.Remove(item);
					if (onConsumableUpgradeFinished != null)
					{
						onConsumableUpgradeFinished(item);
					}

					hadUpgrades = true;
				}
			}

			// Skulls are deducted once for the whole queue.
			GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - price);

			if (hadUpgrades)
			{
				SavePowerupUpgrades();
			}
		}
		else
		{
			// Shows the shortfall, e.g. a price of 11 with 4 skulls shows 7.
			GUIManager.Instance.ShowNotEnoughSkullsDialog(price - GameManager.Instance.GetSkullAmount());
		}
	}

	/// <summary>
	/// Removes every queued consumable upgrade and refunds half the next level's upgrade cost in
	/// gold, rounded down, e.g. 75 gives 37. The next level is read after removal, which still
	/// names the level being bought, because the level only rises on completion.
	/// </summary>
	public void CancelConsumableUpgrades()
	{
		if (mPowerupUpgrades != null && mPowerupUpgrades.Count > 0)
		{
			bool hadUpgrades = false;
			for (int i = mPowerupUpgrades.Count - 1; i >= 0; i--)
			{
				if (mPowerupUpgrades[i] != null)
				{
					ConsumableQueueItem item = mPowerupUpgrades[i];
					mPowerupUpgrades.Remove(item);

					PowerUpStat stats = Instance.GetConsumableStatsForNextLevel(item.Type);
					if (stats != null)
					{
						int refund = Mathf.FloorToInt(stats.upgradeCost * 0.5f);
						GameManager.Instance.AddGold(refund, false);
					}
					if (onConsumableUpgradeFinished != null)
					{
						onConsumableUpgradeFinished(item);
					}
					hadUpgrades = true;
				}
			}
			if (hadUpgrades)
			{
				SavePowerupUpgrades();
			}
		}
	}

	/// <summary>
	/// Cancels the first in-progress unit upgrade, refunding half its price through
	/// stat.price.Refund. The price comes from the stat for the player's current level plus one.
	/// When no such stat exists, nothing is refunded or cancelled.
	/// </summary>
	internal void CancelUnitUpgradeIfIsUpgrading()
	{
		UnitUpgrade upgrading = GetUpgradeUpgrading();
		if (upgrading != null)
		{
			UnitTypes unitType = upgrading.unitType;
			UpgradeType type = upgrading.upgradeType;
			int upgradeLevel = 0;
			if (PlayerUpgrades.ContainsKey(unitType))
			{
				if (PlayerUpgrades[unitType].ContainsKey(type))
				{
					upgradeLevel = PlayerUpgrades[unitType][type];
				}
			}
			UpgradeStat stat = GetUpgradeStat(unitType, type, upgradeLevel + 1);
			if (stat != null)
			{
				// Refund.
				stat.price.Refund(0.5f, false);
				Instance.CancelUpgrading(unitType, type, null);
			}
		}
	}

	internal void CancelUpgrading(UnitTypes aType, UpgradeType aUpgrade, UpgradeUnitPanel aPanel)
	{
		UnitUpgrade upgrade = mUnitUpgradesUpgrading.Find(u => u.unitType == aType && u.upgradeType == aUpgrade);
		if (upgrade == null)
		{
			return;
		}

		mUnitUpgradesUpgrading.Remove(upgrade);
		SaveOngoingUpgrades();
	}

	/// <summary>
	/// Writes the consumable upgrade queue as a versioned JSON array with fi-FI formatted
	/// completion times. It is skipped until the list and all data have loaded.
	/// </summary>
	private void SavePowerupUpgrades()
	{
		if (!mPowerupUpgradesLoaded)
		{
			return;
		}
		if (!IsDataLoadedFromBackend())
		{
			return;
		}
		if (mPowerupUpgrades == null)
		{
			return;
		}
		JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
		jsonData.AddField("version", CONSUMABLE_UPGRADES_VERSION);

		JSONObject upgradesData = new JSONObject(JSONObject.Type.ARRAY);
		jsonData.AddField("upgrades", upgradesData);
		for (int i = 0; i < mPowerupUpgrades.Count; i++)
		{
			if (mPowerupUpgrades[i] != null)
			{
				JSONObject upgradeData = new JSONObject(JSONObject.Type.OBJECT);
				upgradeData.AddField("type", mPowerupUpgrades[i].Type.ToString());
				upgradeData.AddField("completed_time", mPowerupUpgrades[i].CompletedTime.ToString(new CultureInfo("fi-FI")));
				upgradesData.Add(upgradeData);
			}
		}

		Hashtable postParameters = new Hashtable { { "data", jsonData.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new ConsumableUpgradesRequest(GameManager.Instance.GetPlayerId(), postParameters, null, false));
	}

	/// <summary>
	/// Replaces the consumable upgrade queue from the reply, raising onConsumableUpgradeStarted for
	/// each restored item. The list is cleared before the field check, so a reply without upgrades
	/// empties it. Entries with an unknown type are skipped, and an unreadable time becomes now,
	/// which Update then finishes on its next pass.
	/// </summary>
	private void OnLoadConsumableUpgrades(string aMessage)
	{
		mPowerupUpgradesLoaded = true;
		mPowerupUpgradesLoaded = true;
		JSONObject message = new JSONObject(aMessage);
		mPowerupUpgrades.Clear();
		if (message == null || !message.HasField("upgrades"))
		{
			return;
		}

		foreach (JSONObject upgradeData in message["upgrades"].list)
		{
			ConsumableQueueItem item = new ConsumableQueueItem();
			JSONObject typeData = upgradeData.GetField("type");
			if (typeData != null && typeData.IsString)
			{
				if (!ToolKit.TryParseEnum(ref item.Type, typeData.str))
				{
					continue;
				}
			}
			else
			{
				continue;
			}

			DateTime endDate = DateTime.MinValue;
			if (upgradeData.HasField("completed_time") && DateTime.TryParse(upgradeData["completed_time"].str,
				new CultureInfo("fi-FI"),
				DateTimeStyles.None,
				out endDate))
			{
				item.CompletedTime = endDate;
			}
			else
			{
				item.CompletedTime = NetworkManager.GetCurrentUTCTime();
			}
			mPowerupUpgrades.Add(item);
			if (onConsumableUpgradeStarted != null)
			{
				onConsumableUpgradeStarted(item);
			}
		}
	}

	/// <summary>
	/// Type at the head of the upgrade queue, or LAST_ITEM when it is empty.
	/// </summary>
	internal PowerupType GetConsumableBeingUpgraded()
	{
		if (!mPowerupUpgradesLoaded)
		{
			Debug.LogError("Ongoing consumable upgrades not loaded");
		}
		if (mPowerupUpgrades != null && mPowerupUpgrades.Count > 0)
		{
			return mPowerupUpgrades[0].Type;
		}
		return PowerupType.LAST_ITEM;
	}

	/// <summary>
	/// Gates a new brew. The brew queue and all data must be loaded, and no upgrade may be running.
	/// Owned plus brewing plus one must fit the capacity, the current level must have stats, and
	/// the mad alchemist building must meet its requirement. Other brews may already be queued.
	/// </summary>
	public bool CanBrewConsumable(PowerupType aType)
	{
		if (!mBrewQueueLoaded)
		{
			return false;
		}
		if (!IsDataLoadedFromBackend())
		{
			return false;
		}
		if (IsAnyConsumableBeingUpgraded())
		{
			return false;
		}
		if (HasMaxAmountOfConsumable(aType))
		{
			return false;
		}
		PowerUpStat stat = GetConsumableStats(aType);
		if (stat == null)
		{
			return false;
		}
		if (stat.levelReq > BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST))
		{
			return false;
		}
		return true;
	}

	public bool RequirementsMetForBrewing(PowerupType aType)
	{
		PowerUpStat stat = GetConsumableStats(aType);
		if (stat == null)
		{
			return false;
		}
		if (stat.levelReq > BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Counts queued brews as already owned. Owning 1 with 1 brewing gives 1 + 1 + 1 = 3, which
	/// fits; owning 2 with 1 brewing gives 4, which does not.
	/// </summary>
	public bool HasMaxAmountOfConsumable(PowerupType aType)
	{
		if (BrewingCount(aType) + GetConsumableAmount(aType) + 1 <= GetConsumableMaxCapacity(aType))
		{
			return false;
		}
		return true;
	}

	public bool IsAnyConsumableBeingBrewed()
	{
		return mBrewQueueItems.Count > 0;
	}

	public bool IsAnyConsumableBeingUpgraded()
	{
		return mPowerupUpgrades.Count > 0;
	}

	public int BrewingCount(PowerupType aType)
	{
		int count = 0;
		for (int i = 0; i < mBrewQueueItems.Count; i++)
		{
			if (mBrewQueueItems[i] != null && mBrewQueueItems[i].Type == aType)
			{
				count++;
			}
		}
		return count;
	}

	public int BrewingCount()
	{
		return mBrewQueueItems.Count;
	}

	public bool StartBrewingConsumable(PowerupType aType)
	{
		if (!CanBrewConsumable(aType))
		{
			return false;
		}

		PowerUpStat stat = GetConsumableStats(aType);
		if (stat == null)
		{
			return false;
		}

		ConsumableQueueItem item = new ConsumableQueueItem();
		item.Type = aType;
		// Brews run one after another: the first starts now, and each later one starts when the
		// last queued one ends. With a 60 s brew queued at time T and a 90 s brew added, they end
		// at T + 60 s and T + 150 s.
		if (mBrewQueueItems.Count <= 0)
		{
			item.CompletedTime = NetworkManager.GetCurrentUTCTime().AddSeconds(stat.brewtimeInSec);
		}
		else if (mBrewQueueItems[mBrewQueueItems.Count - 1] != null)
		{
			item.CompletedTime = mBrewQueueItems[mBrewQueueItems.Count - 1].CompletedTime.AddSeconds(stat.brewtimeInSec);
		}
		AddBrew(item);
		if (onConsumableBrewStarted != null)
		{
			onConsumableBrewStarted(item);
		}

		SaveBrewQueue();
		return true;
	}

	/// <summary>
	/// Adds the item and grows the running total by its current-level brew time.
	/// </summary>
	private void AddBrew(ConsumableQueueItem aItem)
	{
		mBrewQueueItems.Add(aItem);
		mTotalBrewInSeconds += GetBrewTimeInSeconds(aItem.Type);
	}

	/// <summary>
	/// Removing an item does not subtract its time; the total only resets when the queue becomes
	/// empty.
	/// </summary>
	private void RemoveBrew(ConsumableQueueItem aItem)
	{
		mBrewQueueItems.Remove(aItem);
		if (mBrewQueueItems.Count <= 0)
		{
			ResetTotalBrewTime();
		}
	}

	private void ResetTotalBrewTime()
	{
		mTotalBrewInSeconds = 0;
	}

	/// <summary>
	/// Time until the last queued brew completes, which covers the whole queue; TimeSpan.MinValue
	/// when the queue is empty.
	/// </summary>
	public TimeSpan GetBrewQueueTimeLeft()
	{
		TimeSpan timeLeft = TimeSpan.MinValue;
		if (!IsAnyConsumableBeingBrewed())
		{
			return timeLeft;
		}

		ConsumableQueueItem lastItem = null;
		if (mBrewQueueItems[mBrewQueueItems.Count - 1] != null)
		{
			lastItem = mBrewQueueItems[mBrewQueueItems.Count - 1];
		}
		if (lastItem != null)
		{
			timeLeft = NetworkManager.Instance.CalculateTimeSpan(lastItem.CompletedTime, NetworkManager.GetCurrentUTCTime());
		}
		return timeLeft;
	}

	/// <summary>
	/// Pays skulls once for the whole queue's remaining time and finishes every brew. Each brew
	/// adds one consumable through ConsumablePurchased, which caps the stock at capacity.
	/// </summary>
	public void InstantFinishConsumableBrews()
	{
		if (!IsAnyConsumableBeingBrewed())
		{
			return;
		}
		if (GameManager.ApplicationIsRestarting)
		{
			return;
		}

		TimeSpan timeLeft = GetBrewQueueTimeLeft();
		float totalMinutes = (float)timeLeft.TotalMinutes;

		int price = GetSkullPriceForTime(totalMinutes, false);

		// Instant finish brews.
		if (GameManager.Instance.GetSkullAmount() >= price)
		{
			EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.ConsumableQueueFinish, price, true, string.Empty, eBuildingType.NONE, -1, string.Empty));

			bool hadBrews = false;
			// Walks backwards for the same reason as in InstantFinishConsumableUpgrades.
			for (int i = mBrewQueueItems.Count - 1; i >= 0; i--)
			{
				if (mBrewQueueItems[i] != null)
				{
					ConsumableQueueItem item = mBrewQueueItems[i];
					ConsumablePurchased(item.Type, 1);

					EventManager.Instance.AddEvent(PirateEventCreator.InstantConsumableBrewed(item.Type, GetConsumableLevel(item.Type), price));

					RemoveBrew(item);
					if (onConsumableBrewFinished != null)
					{
						onConsumableBrewFinished(item);
					}

					hadBrews = true;
				}
			}

			GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - price);

			if (hadBrews)
			{
				SaveBrewQueue();
			}
		}
		else
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog(price - GameManager.Instance.GetSkullAmount());
		}
	}

	/// <summary>
	/// The alchemist's timers: each frame, the brews and consumable upgrades whose time is up are
	/// finished in queue order. A brewed consumable joins the player's stock and an upgraded one
	/// goes up a level; the finish events are raised and the queues saved.
	/// </summary>
	private void Update()
	{
		// Nothing advances until all data has loaded, so no item finishes before stats and levels
		// are available.
		if (!IsDataLoadedFromBackend() || GameManager.ApplicationIsRestarting)
		{
			return;
		}
		DateTime now = NetworkManager.GetCurrentUTCTime();

		bool hadBrews = false;
		// Only the head is checked; the loop stops at the first item not yet due or at a null
		// head. Several overdue items, for example after the app was closed, all finish in one
		// frame and are saved once.
		while (mBrewQueueItems.Count > 0 && mBrewQueueItems[0] != null && mBrewQueueItems[0].CompletedTime <= now)
		{
			ConsumableQueueItem item = mBrewQueueItems[0];
			ConsumablePurchased(item.Type, 1);
			RemoveBrew(item);
			if (onConsumableBrewFinished != null)
			{
				onConsumableBrewFinished(item);
			}
			hadBrews = true;
		}
		if (hadBrews)
		{
			SaveBrewQueue();
		}

		bool hadUpgrades = false;
		while (mPowerupUpgrades.Count > 0 && mPowerupUpgrades[0] != null && mPowerupUpgrades[0].CompletedTime <= now)
		{
			ConsumableQueueItem item = mPowerupUpgrades[0];
			LevelUpConsumable(item.Type);
			mPowerupUpgrades.Remove(item);
			if (onConsumableUpgradeFinished != null)
			{
				onConsumableUpgradeFinished(item);
			}
			hadUpgrades = true;
		}
		if (hadUpgrades)
		{
			SavePowerupUpgrades();
		}
	}

	/// <summary>
	/// Writes the brew queue under consumables with fi-FI formatted completion times. It is skipped
	/// until the queue and all data have loaded.
	/// </summary>
	private void SaveBrewQueue()
	{
		if (!mBrewQueueLoaded)
		{
			return;
		}
		if (!IsDataLoadedFromBackend())
		{
			return;
		}
		JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
		jsonData.AddField("version", BREW_QUEUE_VERSION);

		JSONObject consumessData = new JSONObject(JSONObject.Type.ARRAY);
		jsonData.AddField("consumables", consumessData);
		for (int i = 0; i < mBrewQueueItems.Count; i++)
		{
			if (mBrewQueueItems[i] != null)
			{
				JSONObject consumableData = new JSONObject(JSONObject.Type.OBJECT);
				consumableData.AddField("type", mBrewQueueItems[i].Type.ToString());
				consumableData.AddField("completed_time", mBrewQueueItems[i].CompletedTime.ToString(new CultureInfo("fi-FI")));
				consumessData.Add(consumableData);
			}
		}

		Hashtable postParameters = new Hashtable { { "data", jsonData.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new SaveBrewQueueRequest(GameManager.Instance.GetPlayerId(), postParameters, null, false));
	}

	private void OnLoadBrewQueue(string aMessage)
	{
		JSONObject json = new JSONObject(aMessage);
		StartCoroutine(LoadBrewQueueCoroutine(json));
	}

	/// <summary>
	/// Waits for powerup stats and unlocked levels because AddBrew reads each item's brew time from
	/// the current-level stats. Without them, the running total would miss those seconds.
	/// </summary>
	private IEnumerator LoadBrewQueueCoroutine(JSONObject aMessage)
	{
		while (!mPowerupStatsLoaded)
		{
			yield return null;
		}
		while (!mUnlockedPowerupsLoaded)
		{
			yield return null;
		}

		mBrewQueueLoaded = true;
		if (aMessage == null || !aMessage.HasField("consumables"))
		{
			yield break;
		}

		// The queue is cleared only when the reply has a consumables field; otherwise the existing
		// items stay.
		mBrewQueueItems.Clear();
		foreach (JSONObject consumableData in aMessage["consumables"].list)
		{
			ConsumableQueueItem item = new ConsumableQueueItem();

			// Skip consumables that we don't have unlocked (LAST_ITEM/NONE etc.)
			JSONObject objectTemp = consumableData.GetField("type");
			if (objectTemp != null && objectTemp.IsString)
			{
				if (!ToolKit.TryParseEnum(ref item.Type, objectTemp.str))
				{
					continue;
				}
			}
			else
			{
				continue;
			}

			DateTime endDate = DateTime.MinValue;
			if (consumableData.HasField("completed_time") && DateTime.TryParse(consumableData["completed_time"].str,
				new CultureInfo("fi-FI"),
				DateTimeStyles.None,
				out endDate))
			{
				item.CompletedTime = endDate;
			}
			else
			{
				// An unreadable time makes the brew due at once.
				item.CompletedTime = NetworkManager.GetCurrentUTCTime();
			}
			AddBrew(item);
			if (onConsumableBrewStarted != null)
			{
				onConsumableBrewStarted(item);
			}
		}
	}


	private void DebugPrintQueue()
	{
		for (int i = 0; i < mBrewQueueItems.Count; i++)
		{
			if (mBrewQueueItems[i] != null)
			{
				Debug.LogError("Brew Queue: " + i + " - " + mBrewQueueItems[i].Type + " Complete @ " + mBrewQueueItems[i].CompletedTime);
			}
		}
	}

	/// <summary>
	/// Adds unit count manually.
	/// </summary>
	/// <param name="aType"></param>
	/// <param name="aCount"></param>
	public void AddUnit(UnitTypes aType, int aCount = 1)
	{
		if (aType == UnitTypes.NONE)
		{
			return;
		}
		Instance.InvalidatePopulation();
		if (!mUnitData.ContainsKey(aType))
		{
			// Counts are added as given, so a negative aCount lowers the stored value.
			mUnitData[aType] = aCount;
		}
		else
		{
			mUnitData[aType] = mUnitData[aType] + aCount;
		}
	}

	/// <summary>
	/// Removes units manually.
	/// </summary>
	/// <param name="aType"></param>
	/// <param name="aCount"></param>
	private void RemoveUnit(UnitTypes aType, int aCount)
	{
		// An unknown type is stored as 0, and a known one never goes below 0, e.g. 3 minus 5
		// leaves 0.
		if (!mUnitData.ContainsKey(aType))
		{
			mUnitData[aType] = 0;
		}
		else
		{
			int a = mUnitData[aType];
			mUnitData[aType] = Math.Max(0, a - aCount);
		}
		Instance.InvalidatePopulation();
	}

	/// <summary>
	/// Clears the flag and requests the player's units. With no player id it logs and returns,
	/// leaving the flag false.
	/// </summary>
	public void LoadUnits()
	{
		mUnitsLoaded = false;
		string userId = GameManager.Instance.GetPlayerId();
		if (userId == string.Empty)
		{
			Debug.LogError(name + ".LoadUnits() No player id!");
			return;
		}
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/units/" + userId, null, (string aJsonString) =>
		{
			OnLoadUnits(new JSONObject(aJsonString));
		}, false, 0));
	}

	/// <summary>
	/// Adds each row's count onto the current counts rather than replacing them, so ResetData must
	/// run first for a fresh load. The type is read as the enum's integer value.
	/// </summary>
	private void OnLoadUnits(JSONObject aMessage)
	{
		mUnitsLoaded = true;
		if (aMessage == null || aMessage.type == JSONObject.Type.NULL)
		{
			return;
		}
		JSONObject unitsData = aMessage.GetField("units");
		if (unitsData)
		{
			for (int i = 0, iEnd = unitsData.Count; i < iEnd; i++)
			{
				JSONObject message = unitsData[i];
				UnitTypes tempType = (UnitTypes)message.GetInt("type", 0);
				int amount = message.GetInt("count", 0);
				AddUnit(tempType, amount);
			}
		}
	}

	/// <summary>
	/// Asks the server for new units, ignoring counts of zero or less, NONE and leaders. The count
	/// is added to RequestedUnitCount before the reply, so the population includes it at once, and
	/// OnUnitCreated takes it off again.
	/// </summary>
	public void UnitCreated(UnitTypes aType, int aCount)
	{
		if (aCount <= 0)
		{
			return;
		}
		if (aType == UnitTypes.NONE)
		{
			return;
		}
		// Leaders are not supposed to be put to the Barracks queue
		if (LeaderManager.IsLeader(aType))
		{
			return;
		}
		JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
		data.AddField("type", (int)aType);
		data.AddField("count", aCount);

		RequestedUnitCount += aCount;
		Instance.InvalidatePopulation();
		Hashtable updateParameters = new Hashtable { { "id", GameManager.Instance.GetPlayerId() }, { "data", data.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new PostTokenRequest(updateParameters, (string aMessage) => OnUnitCreated(aMessage, aCount), false));
	}

	/// <summary>
	/// On an error reply, the whole requested count leaves the pending total. On success, the
	/// server's count (1 if absent) is added to the owned units and taken off the pending total.
	/// </summary>
	public void OnUnitCreated(string aMessage, int aRequestedCount)
	{
		JSONObject msg = new JSONObject(aMessage);
		if (msg["error"] != null)
		{
			msg.GetString("message", string.Empty);
			// The refused units leave the pending count that UnitCreated added them to.
			RequestedUnitCount -= aRequestedCount;
			Instance.InvalidatePopulation();
			return;
		}
		int count = msg.GetInt("count", 1);
		UnitTypes tempType = msg.GetEnum("type", UnitTypes.NONE);
		if (tempType != UnitTypes.NONE)
		{
			AddUnit(tempType, count);
			RequestedUnitCount -= count;
			Instance.InvalidatePopulation();
		}
	}

	public void ClearRequestedUnitCount()
	{
		RequestedUnitCount = 0;
	}

	/// <summary>
	/// Lowers the local count for each pair. When aSave is set, all of them are sent in one
	/// MultiUnitRequest as type and amount rows.
	/// </summary>
	public void RemoveUnits(Dictionary<UnitTypes, int> aUnits, bool aSave = true)
	{
		JSONObject jsonObj = aSave ? new JSONObject(JSONObject.Type.ARRAY) : null;
		foreach (KeyValuePair<UnitTypes, int> item in aUnits)
		{
			if (aSave)
			{
				JSONObject element = new JSONObject(JSONObject.Type.OBJECT);
				element.AddField("type", (int)item.Key);
				element.AddField("amount", item.Value);
				jsonObj.Add(element);
			}
			RemoveUnit(item.Key, item.Value);
		}

		if (!aSave)
		{
			return;
		}
		JSONObject jsonF = new JSONObject(JSONObject.Type.OBJECT);
		jsonF.AddField("units", jsonObj);
		string playerid = GameManager.Instance.GetPlayerId();
		Hashtable updateParameters = new Hashtable { { "id", playerid }, { "data", jsonF.Print() } };
		NetworkManager.Instance.BeginNetworkRequest(new MultiUnitRequest(playerid, updateParameters, null, false));
	}

	public void RemoveUnits(UnitTypes aType, int aCount, bool aSave = true)
	{
		RemoveUnit(aType, aCount);

		if (aSave)
		{
			JSONObject jsonObj = new JSONObject(JSONObject.Type.ARRAY);
			JSONObject element = new JSONObject(JSONObject.Type.OBJECT);
			element.AddField("type", (int)aType);
			element.AddField("amount", aCount);
			jsonObj.Add(element);
			JSONObject jsonF = new JSONObject(JSONObject.Type.OBJECT);
			jsonF.AddField("units", jsonObj);
			string playerid = GameManager.Instance.GetPlayerId();
			Hashtable updateParameters = new Hashtable { { "id", playerid }, { "data", jsonF.Print() } };
			NetworkManager.Instance.BeginNetworkRequest(new MultiUnitRequest(playerid, updateParameters, null, false));
		}
	}

	/// <summary>
	/// Finishes a building's training queue at once. With aInstaBuyOrInstaBuild, the remaining
	/// queue time is priced in skulls and paid, or the shortfall is shown and false is returned;
	/// without it the finish is free. It also returns false for a null building or a restarting
	/// app.
	/// </summary>
	public bool InstantHealCardsFrom(Building aBuilding, string aTutorialIdentifier = "Barracks", bool aInstaBuyOrInstaBuild = true)
	{
		if (!aBuilding)
		{
			return false;
		}
		if (GameManager.ApplicationIsRestarting)
		{
			return false;
		}
		int price;
		if (aInstaBuyOrInstaBuild)
		{
			TimeSpan timeLeft = aBuilding.Data.GetTotalQueueTimeLeft(false);

			float totalMinutes = (float)timeLeft.TotalMinutes;

			price = GetSkullPriceForTime(totalMinutes, false);


			if (GameManager.Instance.GetSkullAmount() >= price)
			{
				EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.HealingQueueFinish, price, true, string.Empty, eBuildingType.NONE, -1, string.Empty));
				EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, price, "Instant Hire Units"));

				GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - price);
				PirateEventCreator.instantFinishLocation = aTutorialIdentifier;
			}
			else
			{
				GUIManager.Instance.ShowNotEnoughSkullsDialog(price - GameManager.Instance.GetSkullAmount());
				return false;
			}
		}

		Dictionary<eCardName, int> units;
		// UpdateData runs only when FinishQueue reports that something finished; the effects and
		// animations play either way.
		if (aBuilding.Data.FinishQueue(out units))
		{
			aBuilding.UpdateData(true, false);
		}

		aBuilding.PlayInstaFinishParticles();
		aBuilding.PlayAnimation("Training_Complete");
		aBuilding.PlayAnimation("Idle");

		return true;
	}

	/// <summary>
	/// Only enemy and friend strongholds load defender upgrades; other level types leave the last
	/// data as it was.
	/// </summary>
	public void LevelLoaded(LevelData aLevel)
	{
		if (aLevel.LevelType == LevelType.NONE)
		{
			return;
		}
		else if (aLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			LoadDefenderUpgrades();
		}
		else if (aLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
		{
			LoadDefenderUpgrades();
		}
	}

	/// <summary>
	/// The dictionary is emptied before the request, so a new stronghold never shows the previous
	/// opponent's levels. The request uses the current level's player id.
	/// </summary>
	private void LoadDefenderUpgrades()
	{
		mDefenderUpgradesLoaded = false;

		if (mEnemyUpgrades == null)
		{
			mEnemyUpgrades = new Dictionary<UnitTypes, Dictionary<UpgradeType, int>>(UnitTypeComparer.Instance);
		}
		mEnemyUpgrades.Clear();

		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/upgrades_v2/" + GameManager.Instance.CurrentLevel.PlayerId, null,
		aMessage =>
		{
			OnLoadDefenderUpgrades(new JSONObject(aMessage));
		}, false, 5000));
	}

	/// <summary>
	/// Fills the defender levels. Rows missing the unit, type or level, or naming an unknown
	/// member, are skipped. Here UnitDamage and BuildingDamage keep their own keys, unlike in the
	/// player's upgrades.
	/// </summary>
	private void OnLoadDefenderUpgrades(JSONObject aMessage)
	{
		mDefenderUpgradesLoaded = true;

		if (aMessage == null)
		{
			return;
		}

		foreach (JSONObject message in aMessage["upgrades"].list)
		{
			if (message["unit"] == null || message["type"] == null || message["level"] == null)
			{
				continue;
			}

			UnitTypes unitType = UnitTypes.NONE;
			UpgradeType upgradeType = UpgradeType.BuildingDamage;
			if (!ToolKit.TryParseEnum(ref unitType, message["unit"].str))
			{
				continue;
			}
			if (!ToolKit.TryParseEnum(ref upgradeType, message["type"].str))
			{
				continue;
			}
			int level = (int)message["level"].n;
			if (!mEnemyUpgrades.ContainsKey(unitType))
			{
				mEnemyUpgrades.Add(unitType, new Dictionary<UpgradeType, int>(UpgradeTypeComparer.Instance));
			}
			mEnemyUpgrades[unitType][upgradeType] = level;
		}
	}

	/// <summary>
	/// Clears the owned unit counts only.
	/// </summary>
	public void ResetData()
	{
		mUnitData.Clear();
	}

	/// <summary>
	/// Price of a unit at a level, where -1 means the player's current level; null when no stats
	/// exist.
	/// </summary>
	public PriceData GetUnitPrice(UnitTypes aType, int aLevel = -1)
	{
		if (!mUnitStatsLoaded)
		{
			Debug.LogError("Unit stats not loaded");
		}

		UnitLevelStat stat = GetUnitLevelStats(aType, aLevel);
		if (stat != null)
		{
			return stat.price;
		}
		return null;
	}

	/// <summary>
	/// A level of -1 is replaced by the player's current Level upgrade, which is 0 when the unit
	/// has none.
	/// </summary>
	public UnitLevelStat GetUnitLevelStats(UnitTypes aType, int aLevel = -1)
	{
		if (!mUnitStatsLoaded)
		{
			Debug.LogError("Unit stats not loaded");
		}

		UnitStat stats;
		if (mUnitStats.TryGetValue(aType, out stats))
		{
			if (aLevel == -1)
			{
				aLevel = GetUnitLevel(aType);
			}
			return stats.GetLevelStats(aLevel);
		}
		return null;
	}

	public UnitStat GetUnitStats(UnitTypes aType)
	{
		if (!mUnitStatsLoaded)
		{
			Debug.LogError("Unit stats not loaded");
		}

		UnitStat stats;
		if (mUnitStats.TryGetValue(aType, out stats))
		{
			return stats;
		}
		return null;
	}

	/// <summary>
	/// Requests units through the normal UnitCreated path. With aKeepMax it only tops up to aCount:
	/// owning 3 with aCount 5 adds 2, and owning 6 adds nothing.
	/// </summary>
	public void CheatUnit(UnitTypes aType, int aCount = 1, bool aKeepMax = false)
	{
		int add = 0;
		if (aKeepMax)
		{
			int currentCount = GetUnitCountByType(aType);
			add = Mathf.Max(0, aCount - currentCount);
		}
		else
		{
			add = aCount;
		}
		if (add > 0)
		{
			UnitCreated(aType, add);
		}
	}

	/// <summary>
	/// Gets the unit & request queue population.
	/// </summary>
	/// <returns>'-1' if cannot find buildingmanager, else 0-* population.</returns>
	public int GetCurrentPopulation()
	{
		if (BuildingManager.Instance == null)
		{
			return -1;
		}
		// Recomputed only while dirty, as the sum of count times population requirement (1 when
		// there are no stats), plus pending requests. Four units needing 2 each, three units
		// needing 1 each and 2 pending give 8 + 3 + 2 = 13.
		if (mUnitDataInvalidated)
		{
			mCachedTotalPopulation = 0;
			foreach (KeyValuePair<UnitTypes, ObscuredInt> item in mUnitData)
			{
				if (item.Key == UnitTypes.NONE)
				{
					continue;
				}
				UnitLevelStat levelStats = GetUnitLevelStats(item.Key);
				int populationRequirement = 1;
				if (levelStats != null)
				{
					populationRequirement = levelStats.populationRequirement;
				}

				// workaround for allowing cheat numbers go negative ...
				if ((int)item.Value < 0)
				{
					mUnitData[item.Key] = (ObscuredInt)0;
				}

				mCachedTotalPopulation += (int)item.Value * populationRequirement;
			}
			mCachedTotalPopulation += RequestedUnitCount;
			mUnitDataInvalidated = false;
			// Records the frame of the recompute in GameManager.CacheUpdateFrame.
			GameManager.CacheUpdateFrame = Time.frameCount;
		}
		return mCachedTotalPopulation;
	}

	/// <summary>
	/// Gets the unit training queue population.
	/// </summary>
	/// <returns>'-1' if cannot find buildingmanager, else 0-* population.</returns>
	public int GetCurrentPopulationTraining()
	{
		if (BuildingManager.Instance == null)
		{
			return -1;
		}
		// The building queue population comes from BuildingManager and is cached the same way.
		if (mUnitDataTrainingInvalidated)
		{
			mCachedTotalPopulationTraining = BuildingManager.Instance.GetBuildingQueuePopulation();
			mUnitDataTrainingInvalidated = false;
			GameManager.CacheUpdateFrame = Time.frameCount;
		}
		return mCachedTotalPopulationTraining;
	}

	/// <summary>
	/// Marks both cached totals stale. Callers must invoke it whenever counts, requests or queues
	/// change.
	/// </summary>
	public void InvalidatePopulation()
	{
		mUnitDataInvalidated = true;
		mUnitDataTrainingInvalidated = true;
	}

	public int GetNumberOfUnitsReadyAndInQueue(UnitTypes aType)
	{
		return 0;
	}

	/// <summary>
	/// Gets the current unit count.
	/// </summary>
	/// <returns>0-*</returns>
	public int GetUnitCount()
	{
		return GetUnitCountByType();
	}


	/// <summary>
	/// The current unit count.
	/// </summary>
	/// <param name="aType">count of Type, or sum of all units if type is NONE.</param>
	/// <returns>0-*</returns>
	public int GetUnitCountByType(UnitTypes aType = UnitTypes.NONE)
	{
		if (aType != UnitTypes.NONE)
		{
			ObscuredInt data;
			if (!mUnitData.TryGetValue(aType, out data))
			{
				data = 0;
			}
			return data;
		}
		else
		{
			int total = 0;
			// The total counts units, not population, and includes any NONE entry.
			foreach (int data in mUnitData.Values)
			{
				total += data;
			}
			return total;
		}
	}

	/// <summary>
	/// Each type whose table has at least one level in the category appears once.
	/// </summary>
	public List<PowerupType> GetPowerupsInCategory(PowerupCategory aType)
	{
		if (!mPowerupStatsLoaded)
		{
			Debug.LogError("GetPowerupsInCategory: Unlocked powerups not loaded");
		}

		List<PowerupType> powerups = new List<PowerupType>();
		foreach (KeyValuePair<PowerupType, Dictionary<int, PowerUpStat>> data in mUnderworldPowerupsStats)
		{
			PowerupType powerupType = data.Key;
			foreach (KeyValuePair<int, PowerUpStat> pair in data.Value)
			{
				if (pair.Value.category == aType)
				{
					powerups.Add(powerupType);
					break;
				}
			}
		}
		return powerups;
	}


	/// <summary>
	/// Priority of the consumable's current level, or 0 without stats.
	/// </summary>
	private int GetPriorityFor(PowerupType aType)
	{
		PowerUpStat stats = GetConsumableStats(aType);
		if (stats != null)
		{
			return stats.priority;
		}
		return 0;
	}

	/// <summary>
	/// Insertion sort by ascending priority. A type goes after every entry with lower priority and
	/// before the first with equal or higher priority, so [1, 3] with a new 2 becomes [1, 2, 3],
	/// and on equal priorities the newest comes first. The new type's priority comes from its
	/// matching level row; the listed types use their current level.
	/// </summary>
	public List<PowerupType> GetConsumablesInCategoryInPriorityOrder(PowerupCategory aType)
	{
		if (!mPowerupStatsLoaded)
		{
			Debug.LogError("GetConsumablesInCategoryInPriorityOrder: Unlocked powerups not loaded");
		}

		List<PowerupType> powerups = new List<PowerupType>();
		foreach (KeyValuePair<PowerupType, Dictionary<int, PowerUpStat>> data in mUnderworldPowerupsStats)
		{
			PowerupType powerupType = data.Key;
			foreach (KeyValuePair<int, PowerUpStat> pair in data.Value)
			{
				if (pair.Value.category == aType)
				{
					int i = 0;

					for (int y = 0; y < powerups.Count; y++)
					{
						if (GetPriorityFor(powerups[y]) < pair.Value.priority)
						{
							i++;
						}
						else
						{
							break;
						}
					}

					powerups.Insert(i, powerupType);
					break;
				}
			}
		}
		return powerups;
	}

	public List<PowerupType> GetGangConsumableTypes()
	{
		return GangConsumables.ToList();
	}

	/// <summary>
	/// Owned amount of the three gang consumables, each capped at 3.
	/// </summary>
	public int GetGangConsumableAmount()
	{
		int total = 0;
		foreach (PowerupType con in GetGangConsumableTypes())
		{
			total += GetConsumableAmount(con);
		}
		return total;
	}

	/// <summary>
	/// The category the powerup table gives the type, taken from its first listed level.
	/// </summary>
	public PowerupCategory GetCategoryForPowerup(PowerupType aType)
	{
		if (!mUnderworldPowerupsStats.ContainsKey(aType))
		{
			return PowerupCategory.NONE;
		}
		foreach (KeyValuePair<int, PowerUpStat> pair in mUnderworldPowerupsStats[aType])
		{
			return pair.Value.category;
		}
		return PowerupCategory.NONE;
	}

	/// <summary>
	/// Hash of the units the player holds, sent with the attack start so the server can match the
	/// army it knows; types are listed in enum order so the same army always hashes the same.
	/// </summary>
	public static string deckHash
	{
		get
		{
			StringBuilder sb = new StringBuilder();
			if (mInstance != null)
			{
				foreach (KeyValuePair<UnitTypes, ObscuredInt> pair in mInstance.mUnitData.OrderBy(p => (int)p.Key))
				{
					sb.Append(pair.Key).Append(':').Append((int)pair.Value).Append(';');
				}
			}
			return SecurityManager.SHA(sb.ToString());
		}
	}

	/// <summary>
	/// Hash of the battle deck in slot order: card and amount per slot.
	/// </summary>
	public static string cardDeckHash
	{
		get
		{
			StringBuilder sb = new StringBuilder();
			foreach (Tuple<eCardName, int> card in CardManager.BattleDeck)
			{
				if (card == null)
				{
					continue;
				}
				// Null slots are skipped, so they leave the hash unchanged.
				sb.Append(card.First).Append(':').Append(card.Second).Append(';');
			}
			return SecurityManager.SHA(sb.ToString());
		}
	}

	/// <summary>
	/// Hash of the unlocked consumables with their level and count, in enum order.
	/// </summary>
	public static string unlockedDeckHash
	{
		get
		{
			StringBuilder sb = new StringBuilder();
			if (mInstance != null && mInstance.mUnlockedPowerups != null)
			{
				foreach (KeyValuePair<PowerupType, PowerupData> pair in mInstance.mUnlockedPowerups.OrderBy(p => (int)p.Key))
				{
					sb.Append(pair.Key).Append(':').Append(pair.Value.Level).Append(':').Append(pair.Value.Count).Append(';');
				}
			}
			return SecurityManager.SHA(sb.ToString());
		}
	}

	/// <summary>
	/// Stuns the squad members in the details defined.
	/// </summary>
	/// <param name="aTime"></param>
	/// <param name="aPos">Useless if aIsNotRange is false.</param>
	/// <param name="aRange"></param>
	/// <param name="aIsNotRange"></param>
	/// <returns></returns>
	public List<SquadMemberAI> Stun(float aTime, Vector3 aPos = default(Vector3), float aRange = 100f, bool aIsNotRange = false)
	{
		// Searches the scene for every SquadMemberAI on each call.
		SquadMemberAI[] allMembers = FindObjectsOfType(typeof(SquadMemberAI)) as SquadMemberAI[];
		List<SquadMemberAI> stunned = new List<SquadMemberAI>();
		foreach (SquadMemberAI member in allMembers)
		{
			// Only members whose IsEnemy returns true are stunned.
			if (!member.IsEnemy())
			{
				continue;
			}
			if (aIsNotRange)
			{
				// Distance is measured on the ground plane, with both heights set to 0.
				aPos.y = 0;
				Vector3 squadMemberPos = member.transform.position;
				squadMemberPos.y = 0;
				if (Vector3.Distance(aPos, squadMemberPos) > aRange)
				{
					continue;
				}
			}
			member.SetStunned(aTime);
			stunned.Add(member);
		}
		return stunned;
	}

	/// <summary>
	/// State of the single running enrage, read by EnrageThread and reset when it ends.
	/// </summary>
	bool enrageActive = false;
	float enrageDamageMul = 0;
	float enrageBuildingDamageMul = 0;
	float enrageTime = 0;
	Vector3 enragePos = Vector3.zero;
	float enrageRange = 0;
	/// <summary>
	/// Starts one enrage. A call made while one is running is ignored, so effects neither stack nor
	/// extend.
	/// </summary>
	public void Enrage(float aTime, float aDamageMul, float aBuildingDamageMul, Vector3 aPos = default(Vector3), float aRange = 100f)
	{
		if (!enrageActive)
		{
			enrageDamageMul = aDamageMul;
			enrageBuildingDamageMul = aBuildingDamageMul;
			enrageTime = aTime;
			enragePos = aPos;
			enrageRange = aRange;
			StartCoroutine(EnrageThread());
		}
	}

	/// <summary>
	/// Applies the multipliers once to the living player soldiers near enragePos, each getting a
	/// particle that is destroyed after enrageTime. It then counts down in 0.1 s steps, stopping
	/// early when RaidManager reports the destroy condition. Finally, it sets the multipliers of
	/// each soldier that still exists back to 0.
	/// </summary>
	IEnumerator EnrageThread()
	{
		enrageActive = true;
		UnityEngine.Object particle = Resources.Load("Particles/EnrageParticleUnit");
		List<BaseSoldierAI> enraged = new List<BaseSoldierAI>();
		if (enrageTime > 0)
		{
			if (!RaidManager.Instance.ConditionToSimulateDestroy(false))
			{
				List<BaseSoldierAI> SoldierAIList = BaseSoldierAI.PlayerInstances;
				for (int i = 0; i < SoldierAIList.Count; i++)
				{
					if (SoldierAIList[i] == null || !SoldierAIList[i].isAlive)
					{
						continue;
					}
					Vector3 member = SoldierAIList[i].transform.position;
					if (ToolKit.SqrDistance2D(enragePos, member) <= enrageRange)
					{
						SoldierAIList[i].SetEnragePotionInc(enrageDamageMul, enrageBuildingDamageMul);
						enraged.Add(SoldierAIList[i]);
						if (particle)
						{
							GameObject particleInstance = Instantiate(particle, member, Quaternion.identity) as GameObject;
							particleInstance.transform.parent = SoldierAIList[i].transform;
							if (particleInstance)
							{
								Destroy(particleInstance, enrageTime);
							}
						}
					}
				}

			}
		}

		while (enrageTime > 0 && !RaidManager.Instance.ConditionToSimulateDestroy(false))
		{
			enrageTime -= 0.1f;
			yield return cachedWaitForSeconds01;
		}
		for (int i = 0; i < enraged.Count; i++)
		{
			if (enraged[i] == null)
			{
				continue;
			}

			enraged[i].SetEnragePotionInc(0, 0);
		}
		enrageDamageMul = 0;
		enrageBuildingDamageMul = 0;
		enragePos = Vector3.zero;
		enrageTime = 0;
		enrageActive = false;
	}

	/// <summary>
	/// Fixed sort rank: 0 to 8 for the regular units, 9 for any leader, and -1 for everything else.
	/// </summary>
	public int getRankValueForUnit(UnitTypes type)
	{
		switch (type)
		{
			case UnitTypes.SCALLYWAG:
				return 0;
			case UnitTypes.SCOUNDRELL:
				return 1;
			case UnitTypes.CLUBBER:
				return 2;
			case UnitTypes.CRAZY_CANNONEER:
				return 3;
			case UnitTypes.CANNON_UNIT:
				return 4;
			case UnitTypes.ZEPPELIN:
				return 5;
			case UnitTypes.SAPPER:
				return 6;
			case UnitTypes.FIRST_MAID:
				return 7;
			case UnitTypes.CALICO_KONG:
				return 8;
			default:
				if (LeaderManager.IsLeader(type))
				{
					return 9;
				}
				return -1;
		}
	}

	/// <summary>
	/// False until all data has loaded, whatever the list holds.
	/// </summary>
	internal bool IsAnyUnitUpgrading()
	{
		if (!Instance.IsDataLoadedFromBackend())
		{
			return false;
		}
		return mUnitUpgradesUpgrading.Count > 0;
	}
	/// <summary>
	/// Types that have a level whose requirement equals aLvl; a type appears once per matching
	/// level.
	/// </summary>
	internal List<PowerupType> GetUnlockedPowerups(int aLvl)
	{
		if (!mPowerupStatsLoaded)
		{
			Debug.LogError("GetUnlockedPowerups: Unlocked powerups not loaded");
		}
		return (from pair in mUnderworldPowerupsStats from s in pair.Value where s.Value.levelReq == aLvl select pair.Key).ToList();
	}

	/// <summary>
	/// Same, with requirement at most aLvl, so a type with three qualifying levels appears three
	/// times.
	/// </summary>
	internal List<PowerupType> GetPreviouslyUnlockedPowerups(int aLvl)
	{
		if (!mPowerupStatsLoaded)
		{
			Debug.LogError("GetPreviouslyUnlockedPowerups: Unlocked powerups not loaded");
		}
		return (from pair in mUnderworldPowerupsStats from s in pair.Value where s.Value.levelReq <= aLvl select pair.Key).ToList();
	}

	/// <summary>
	/// Sum of every stored level across units and upgrade types, so a level stored as -1 lowers it.
	/// </summary>
	internal int GetTotalPlayerUpgradeCount()
	{
		if (PlayerUpgrades == null)
		{
			return 0;
		}
		int total = 0;
		foreach (KeyValuePair<UnitTypes, Dictionary<UpgradeType, int>> pair in PlayerUpgrades)
		{
			foreach (KeyValuePair<UpgradeType, int> upgradePair in pair.Value)
			{
				total += upgradePair.Value;
			}
		}
		return total;
	}

	/// <summary>
	/// Sum of maxLevel over the in-progress upgrades; entries loaded without one add -1.
	/// </summary>
	internal int GetMaxTotalOngoingUpgradeCount()
	{
		int total = 0;
		for (int i = 0; i < mUnitUpgradesUpgrading.Count; i++)
		{
			UnitUpgrade upgrade = mUnitUpgradesUpgrading[i];
			if (upgrade == null)
			{
				continue;
			}
			total += upgrade.maxLevel;
		}
		return total;
	}

	/// <summary>
	/// The leader comes first when the current leader is one, then each regular type owned at least
	/// once, in this fixed order.
	/// </summary>
	internal List<UnitTypes> GetUnits()
	{
		List<UnitTypes> units = new List<UnitTypes>();
		if (LeaderManager.IsLeader(LeaderManager.Instance.Leader))
		{
			units.Add(LeaderManager.Instance.Leader);
		}
		if (mUnitData.ContainsKey(UnitTypes.SCALLYWAG) && mUnitData[UnitTypes.SCALLYWAG] >= 1)
		{
			units.Add(UnitTypes.SCALLYWAG);
		}
		if (mUnitData.ContainsKey(UnitTypes.SCOUNDRELL) && mUnitData[UnitTypes.SCOUNDRELL] >= 1)
		{
			units.Add(UnitTypes.SCOUNDRELL);
		}
		if (mUnitData.ContainsKey(UnitTypes.CLUBBER) && mUnitData[UnitTypes.CLUBBER] >= 1)
		{
			units.Add(UnitTypes.CLUBBER);
		}
		if (mUnitData.ContainsKey(UnitTypes.CRAZY_CANNONEER) && mUnitData[UnitTypes.CRAZY_CANNONEER] >= 1)
		{
			units.Add(UnitTypes.CRAZY_CANNONEER);
		}
		if (mUnitData.ContainsKey(UnitTypes.ZEPPELIN) && mUnitData[UnitTypes.ZEPPELIN] >= 1)
		{
			units.Add(UnitTypes.ZEPPELIN);
		}
		if (mUnitData.ContainsKey(UnitTypes.CANNON_UNIT) && mUnitData[UnitTypes.CANNON_UNIT] >= 1)
		{
			units.Add(UnitTypes.CANNON_UNIT);
		}
		if (mUnitData.ContainsKey(UnitTypes.SAPPER) && mUnitData[UnitTypes.SAPPER] >= 1)
		{
			units.Add(UnitTypes.SAPPER);
		}
		if (mUnitData.ContainsKey(UnitTypes.FIRST_MAID) && mUnitData[UnitTypes.FIRST_MAID] >= 1)
		{
			units.Add(UnitTypes.FIRST_MAID);
		}
		if (mUnitData.ContainsKey(UnitTypes.CALICO_KONG) && mUnitData[UnitTypes.CALICO_KONG] >= 1)
		{
			units.Add(UnitTypes.CALICO_KONG);
		}

		return units;
	}
	/// <summary>
	/// 1 is the neutral multiplier returned when the unit or level has no stats.
	/// </summary>
	public float GetDamageAgainstBuildingMultiplier(UnitTypes aType, eBuildingType aBuildingType, int aLevel = -1)
	{
		if (!mUnitStats.ContainsKey(aType))
		{
			return 1;
		}
		UnitLevelStat levelStats = GetUnitLevelStats(aType, aLevel);
		if (levelStats == null)
		{
			return 1;
		}

		return levelStats.GetDamageAgainstBuildingMultiplier(aBuildingType);
	}
	/// <summary>
	/// Unlisted types fall back to the scallywag name.
	/// </summary>
	internal string UnitPrefabPath(UnitTypes type)
	{
		switch (type)
		{
			default:
				return "Battle_unit_scallywag";
			case UnitTypes.SCALLYWAG:
				return "Battle_unit_scallywag";
			case UnitTypes.SCOUNDRELL:
				return "Battle_unit_scoundrel";
			case UnitTypes.CLUBBER:
				return "Battle_unit_clubber";
			case UnitTypes.CRAZY_CANNONEER:
				return "Battle_unit_cannoneer";
			case UnitTypes.ZEPPELIN:
				return "Battle_unit_zeppelin";
			case UnitTypes.CANNON_UNIT:
				return "Battle_unit_cannon";
			case UnitTypes.SAPPER:
				return "Battle_unit_sapper";
			case UnitTypes.FIRST_MAID:
				return "Battle_unit_maid";
			case UnitTypes.CALICO_KONG:
				return "Battle_unit_kong";
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
				return "Battle_leader_jackbarrel";
			case UnitTypes.LEADER_BREWMASTER_BOB:
				return "Battle_leader_brewmasterbob";
			case UnitTypes.LEADER_MADAME_JUJU:
				return "Battle_leader_madame_juju";
			case UnitTypes.LEADER_WALKER_LE_PLANC:
				return "Battle_leader_walkerdeplanc";
			case UnitTypes.LEADER_MAXWELL:
				return "Battle_leader_maxwell";
		}
	}

	internal string UnitStatsRankTexture(UnitTypes type)
	{
		switch (type)
		{
			default:
				return string.Empty;
			case UnitTypes.CLUBBER:
				return "round_clubber";
			case UnitTypes.SAPPER:
				return "round_sapper";
			case UnitTypes.FIRST_MAID:
				return "round_maid";
			case UnitTypes.CALICO_KONG:
				return "round_kong";
			case UnitTypes.CRAZY_CANNONEER:
				return "round_cannoneer";
			case UnitTypes.SCALLYWAG:
				return "round_scallywag";
			case UnitTypes.SCOUNDRELL:
				return "round_scoundrel";
			case UnitTypes.ZEPPELIN:
				return "round_zeppelin";
			case UnitTypes.CANNON_UNIT:
				return "round_cannon";
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
				return "round_jackbarrel";
			case UnitTypes.LEADER_BREWMASTER_BOB:
				return "round_brewmasterbob";
			case UnitTypes.LEADER_MADAME_JUJU:
				return "round_madame_juju";
			case UnitTypes.LEADER_WALKER_LE_PLANC:
				return "round_walkerdeplanc";
			case UnitTypes.LEADER_MAXWELL:
				return "round_maxwell";
		}

	}

	internal string UnitTavernTexture(UnitTypes type)
	{
		switch (type)
		{
			default:
				return string.Empty;
			case UnitTypes.CANNON_UNIT:
				return "tavern_unit_cannon";
			case UnitTypes.CLUBBER:
				return "tavern_unit_clubber";
			case UnitTypes.CRAZY_CANNONEER:
				return "tavern_unit_cannoneer";
			case UnitTypes.SCALLYWAG:
				return "tavern_unit_scallywag";
			case UnitTypes.SCOUNDRELL:
				return "tavern_unit_scoundrel";
			case UnitTypes.ZEPPELIN:
				return "tavern_unit_zeppelin";
			case UnitTypes.SAPPER:
				return "tavern_unit_sapper";
			case UnitTypes.FIRST_MAID:
				return "tavern_unit_first_maid";
			case UnitTypes.CALICO_KONG:
				return "tavern_unit_kong";
		}
	}

	/// <summary>
	/// For example, SCALLYWAG gives UnitRender_Scallywag_400px, and a type without an identifier
	/// gives UnitRender__400px.
	/// </summary>
	internal string UnitImageTexture(UnitTypes type)
	{
		StringBuilder sb = new StringBuilder("UnitRender_");
		sb.Append(UnitIdentifier(type));
		sb.Append("_400px");
		return sb.ToString();
	}

	/// <summary>
	/// Leaders reuse their battle prefab name; other types build Icon_ plus the identifier.
	/// </summary>
	internal string UnitIconTexture(UnitTypes type)
	{
		if (LeaderManager.Instance.UnitIsLeader(type))
		{
			return UnitPrefabPath(type);
		}
		StringBuilder sb = new StringBuilder("Icon_");
		sb.Append(UnitIdentifier(type));
		return sb.ToString();
	}

	internal string UnitIdentifier(UnitTypes type)
	{
		switch (type)
		{
			default:
				return string.Empty;
			case UnitTypes.SAPPER:
				return "Sapper";
			case UnitTypes.FIRST_MAID:
				return "FirstMaid";
			case UnitTypes.CALICO_KONG:
				return "Kong";
			case UnitTypes.CANNON_UNIT:
				return "Cannon";
			case UnitTypes.CLUBBER:
				return "Clubber";
			case UnitTypes.CRAZY_CANNONEER:
				return "Cannoneer";
			case UnitTypes.SCALLYWAG:
				return "Scallywag";
			case UnitTypes.SCOUNDRELL:
				return "Scoundrel";
			case UnitTypes.ZEPPELIN:
				return "Zeppelin";
		}
	}

	internal string UnitButtonTexture(UnitTypes type)
	{
		switch (type)
		{
			default:
				return string.Empty;
			case UnitTypes.SAPPER:
				return "radial_sapper_btn";
			case UnitTypes.FIRST_MAID:
				return "radial_maid_btn";
			case UnitTypes.CALICO_KONG:
				return "radial_kong_btn";
			case UnitTypes.LEADER_BREWMASTER_BOB:
				return "brewmasterbob_radial";
			case UnitTypes.LEADER_MADAME_JUJU:
				return "madame_juju_radial";
			case UnitTypes.LEADER_MAXWELL:
				return "maxwell_radial";
			case UnitTypes.CLUBBER:
				return "radial_clubber_btn";
			case UnitTypes.CRAZY_CANNONEER:
				return "radial_cannoneer_btn";
			case UnitTypes.SCALLYWAG:
				return "radial_scallywag_btn";
			case UnitTypes.SCOUNDRELL:
				return "radial_scoundrel_btn";
			case UnitTypes.CANNON_UNIT:
				return "radial_cannon_btn";
			case UnitTypes.ZEPPELIN:
				return "radial_zeppelin_btn";
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
				return "jack_barrel_radial";
			case UnitTypes.LEADER_WALKER_LE_PLANC:
				return "walker_de_planc_radial";
		}
	}

	/// <summary>
	/// Checks, in order, that the mad alchemist building exists, that fewer than 3 gang consumables
	/// are owned, and that mLocalUnitCap minutes have passed since the last donation. The first
	/// failure shows its message when aShowMessage is set and calls back false. The callback runs
	/// exactly once, before the method returns.
	/// </summary>
	public void CanRequestConsumable(bool aShowMessage, Action<bool> aCallback)
	{
		if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST) < 1)
		{
			if (aShowMessage)
			{
				string mess = Language.Get("REQUEST_ERROR_3");
				GUIManager.Instance.ShowImportantMessage(mess);
			}
			aCallback(false);
			return;
		}

		if (GetGangConsumableAmount() >= 3)
		{
			if (aShowMessage)
			{
				string mess = Language.Get("REQUEST_ERROR_1");
				GUIManager.Instance.ShowImportantMessage(mess);
			}
			aCallback(false);
			return;
		}

		TimeSpan diff = NetworkManager.GetCurrentUTCTime() - GameManager.Instance.LocalPlayerData.GetLastDonationTime();
		if (diff < new TimeSpan(0, mLocalUnitCap, 0))
		{
			if (aShowMessage)
			{
				string mess = Language.Get("REQUEST_ERROR_2");
				GUIManager.Instance.ShowImportantMessage(mess);
			}
			aCallback(false);
			return;
		}
		aCallback(true);
	}

	/// <summary>
	/// Cooldown minus elapsed time, negative once the cooldown has passed: a 30 minute cooldown
	/// checked 12 minutes after the donation leaves 18 minutes.
	/// </summary>
	public TimeSpan GetTimeUntilNextRequest()
	{
		TimeSpan diff = NetworkManager.GetCurrentUTCTime() - GameManager.Instance.LocalPlayerData.GetLastDonationTime();
		TimeSpan nextTime = new TimeSpan(0, mLocalUnitCap, 0) - diff;
		return nextTime;
	}

	private void OnRequestCooldownLoaded(string message)
	{
		// Unity's overloaded comparison makes a destroyed manager equal null, so a late reply is
		// ignored.
		if (this == null)
		{
			return;    // we are quitting

		}
		JSONObject jsonData = new JSONObject(message);
		if (jsonData != null)
		{
			if (jsonData["value"] != null)
			{
				// The value is truncated to whole minutes, so 15.5 becomes 15.
				mLocalUnitCap = (int)jsonData["value"].n;
			}
		}
	}

	/// <summary>
	/// Gang grog costs gold, the gang cluster bomb costs skulls, and every other type, listed or
	/// not, costs rum.
	/// </summary>
	public static InGameCurrency GetConsumableCurrency(PowerupType aType)
	{
		switch (aType)
		{
			case PowerupType.GangBottleOfGrog:
				return InGameCurrency.GOLD;
			case PowerupType.GangClusterBomb:
				return InGameCurrency.SKULLS;
			default:
			case PowerupType.GangBombardment:
				return InGameCurrency.RUM;
		}
	}

	/// <summary>
	/// Unlisted types reach the bomb sprite through the default label.
	/// </summary>
	public string GetConsumableSprite(PowerupType aType)
	{
		switch (aType)
		{
			case PowerupType.InsultingSword:
			case PowerupType.FogInJar:
			case PowerupType.Repair:
			case PowerupType.EnchantedPowder:
			case PowerupType.TarPotion:
			default: //default so we let consumables without specific request be basic bombs
			case PowerupType.GrenadeBomb:
				return "consumable_bomb";
			case PowerupType.BottleOfGrog:
				return "consumable_grog";
			case PowerupType.FoofPowder:
				return "consumable_foof_powder";
			case PowerupType.ShipSupport:
				return "consumable_ship_support_flare";
			case PowerupType.EnragePotion:
				return "consumable_enrage_potion";
			case PowerupType.ControlBomb:
				return "consumable_control_doll";

			// Gang Powers:
			case PowerupType.GangBottleOfGrog:
				return "Gang_Consumables_Brew_No_BG";
			case PowerupType.GangBombardment:
				return "Gang_Consumables_Wrath_Bottle_No_BG";
			case PowerupType.GangClusterBomb:
				return "Gang_Consumables_JollyRoger_No_BG";
		}
	}

	// Units:
	public static readonly UnitTypes[] Units = { UnitTypes.SCALLYWAG,
		UnitTypes.SCOUNDRELL,
		UnitTypes.CLUBBER,
		UnitTypes.CRAZY_CANNONEER,
		UnitTypes.FIRST_MAID,
		UnitTypes.SAPPER,
		UnitTypes.CANNON_UNIT,
		UnitTypes.ZEPPELIN,
		UnitTypes.CALICO_KONG
	};
	// Consumables:
	public static readonly PowerupType[] Consumables = { PowerupType.GrenadeBomb,
		PowerupType.ShipSupport,
		PowerupType.ControlBomb,
		PowerupType.BottleOfGrog,
		PowerupType.FoofPowder,
		PowerupType.EnragePotion,
		PowerupType.GangBottleOfGrog,
		PowerupType.GangBombardment,
		PowerupType.GangClusterBomb
	};

	/// <summary>
	/// The player's Level upgrade for the unit, or 0 when there is none.
	/// </summary>
	public int GetUnitLevel(UnitTypes aType)
	{
		int lvl = GetUpgradeLevel(aType, UpgradeType.Level);
		return lvl;
	}

	/// <summary>
	/// Gets maximum unit level that's available in backend.
	/// </summary>
	/// <param name="aType"></param>
	/// <returns>Max level that's in backend. -1 on failure.</returns>
	public int GetMaxUnitLevel(UnitTypes aType)
	{
		UnitStat stat;
		if (mUnitStats.TryGetValue(aType, out stat))
		{
			UnitLevelStat max = stat.GetMaxLevelStats();
			return max.level;
		}
		return -1;
	}

	/// <summary>
	/// A unit with no Level entry has level 0 and counts as locked.
	/// </summary>
	public bool IsLocked(UnitTypes aType)
	{
		return GetUnitLevel(aType) == 0;
	}

	/// <summary>
	/// Upgradable when stats exist for the next level and that level's MeetsRequirements check
	/// passes.
	/// </summary>
	public bool CanUpgrade(UnitTypes aType)
	{
		int currentLevel = GetUnitLevel(aType);
		UnitLevelStat nextLevel = GetUnitLevelStats(aType, currentLevel + 1);

		return nextLevel != null && nextLevel.MeetsRequirements();
	}

	/// <summary>
	/// Shared 0.1 s wait that EnrageThread yields on each tick, matching its 0.1 countdown step.
	/// </summary>
	private WaitForSeconds cachedWaitForSeconds01 = Yielders.Get(0.1f);
}
