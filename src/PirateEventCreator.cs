/*
 * Collects gameplay, economy, ad and tutorial analytics and records them as DeltaDNA events, while
 * also keeping progress flags and play-time counters in the local player data. One MonoBehaviour
 * instance survives scene loads and subscribes to the login and ad-watched callbacks. Once a level
 * with index above zero has loaded, it adds each frame's real-time delta to both the total and the
 * session play time. Most reporting is done by static methods that read player state from
 * GameManager and EventManager into an EventBuilder and call RecordEvent; skull spending also
 * builds Hashtable-based EMEvent objects. First-time-event flags are kept as bits of an int and
 * pirate-event flags as bits packed into a string of hex digits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Globalization;
using DeltaDNA;

public partial class PirateEventCreator : MonoBehaviour
{


	// Important strings and arrays! : (
	private static string[]		tutorialStepNames		= new string[ 50 ] { string.Empty, "App Launch", "Notifications", "Loading Tutorial Island starts", "Loading Tutorial Island finished", "LeFu: Stronghold Welcome - dismissed", "Player Naming prompt", "Player Naming completed", "LeFu: Place a tower - dismissed", "Placing Rifle Tower", "Placement Confirmed", "RR: Message -dismissed", "LeFu: Coffers - dismissed", "Collect 1st Skulls", "LeFu: Distillery - dismissed", "Tap on Distillery", "Tap on Upgrade on Radial Menu", "Tap on Upgrade on Info", "LeFu: Gold Storage - dismissed", "Text Prompt: Build Storage", "Open Shop menu for G.Storage", "Open Economy Tab for G.Storage", "Confirm Purchase of G.Storage", "Place G.Storage", "Instantly Finish upgrade (optional)", "Collect 2nd Skulls", "LeFu: Train units -dismissed", "Hit \'em back text", "Open Barracks", "Train Scallywags", "Scallywag: Ready -dismissed", "Open Battle menu for First PvE", "Explore selected", "Open first PvE Map Menu", "Attack first PvE Map", "Loading First PvE Map done", "First PvE Squad Built", "First PvE Squad Spawned", "End screen Watch ad (optional)", "End screen Yo-Ho", "LeFu: Glorious -dismissed", "Collect 3rd Skulls", "LeFu: Tavern -dismissed", "Open Shop menu for Tavern", "Open Military Tab for Tavern", "Confirm Purchase of Tavern", "Place Tavern", "Collect Final Reward Tap Chest", "LeFu: Goodluck -dismissed", "Show me how - arrow Gone" };
	/// <summary>
	/// Six pack names, indexed 0 to 5.
	/// </summary>
	private static string[]		skullPackNames		= new string[ 6 ] { "Handful of Skulls", "Bunch of Skulls", "Bag of Skulls", "Crate of Skulls", "Chest of Skulls", "Chamber of Skulls" };
	/// <summary>
	/// Four relation labels, indexed 0 to 3.
	/// </summary>
	private static string[]		socialRelationNames		= new string[ 4 ] { "NONE", "FRIEND", "GANG", "BOTH" };

	// Many variables.
	private static int strongholdAgeDays = 0;
	/// <summary>
	/// Holds whatever string id was last passed to LastLoadedEvilPirateLevel; it starts empty.
	/// </summary>
	private static string lastEvilPirateLevel = string.Empty;
	/// <summary>
	/// Gates Update: play time accumulates only while this is true, and OnLevelWasLoaded sets it
	/// for any level index above zero.
	/// </summary>
	public static bool doUpdateTotalPlayTime = false;
	/// <summary>
	/// Holds the skull count from the latest PossibleLoot call.
	/// </summary>
	private static int possibleSkullLoot = 0;
	private static Dictionary< string, DateTime > eventTimestamps = new Dictionary< string, DateTime >();
	/// <summary>
	/// Replaced with a fresh GUID string on every enemy-stronghold RaidStarted call and sent as
	/// matchID.
	/// </summary>
	private static string currentMatchId = string.Empty;
	private static string currentLocation = "PLAYER STRONGHOLD";
	/// <summary>
	/// The surviving component. Awake sets it and OnDestroy clears it, and FirstTimeExperience uses
	/// it to start coroutines.
	/// </summary>
	private static PirateEventCreator instance = null;
	/// <summary>
	/// Sent as opponentSkipped in the matchStarted event.
	/// </summary>
	private static int opponentsSkipped = 0;
	public static int afterTutorialStepNumber = 1000;
	public static string instantFinishLocation = "Barracks";
	private static LoadingPoint loadingPoint = LoadingPoint.START;
	private static Dictionary< FirstTimeEvents, bool > firstTimeEventStates = new Dictionary< FirstTimeEvents, bool >();
	/// <summary>
	/// Stays null until the first RaidStarted call, which replaces it with an empty dictionary on
	/// every call whatever the level type.
	/// </summary>
	private static Dictionary< PowerupType, int > powerupsUsed = null;
	/// <summary>
	/// Filled by FirstTimeExperience, one item per reported step, in call order.
	/// </summary>
	private static Queue< TutorialStepTimeSecondsEvent > firstTimeExperienceQueue = new Queue< TutorialStepTimeSecondsEvent >();
	/// <summary>
	/// Cleared in OnDestroy so that the next FirstTimeExperience call starts a new drain coroutine
	/// on the next live instance.
	/// </summary>
	private static bool isProcessingQueue = false;
	/// <summary>
	/// A negative value means no tutorial step has been recorded since Awake, so RecordFTUE reports
	/// 0 seconds between steps.
	/// </summary>
	private static float lastTutorialStepTime = -1.0f;
	private static bool stateFlagA;
	private static bool stateFlagB;
	private static VisitSource howPlayerEndedHere;
	private static Dictionary< string, int > eventCounters;

	/// <summary>
	/// Divides the stored session time, which Update grows by RealTime.deltaTime each frame, by 60.
	/// Callers cast the result to int, so a stored 150 gives 2.5 and is reported as 2.
	/// </summary>
	private static float GetTotalTimeSpentMinutes()
	{
		return GameManager.Instance.LocalPlayerData.GetSessionPlayTime() / 60.0f;
	}

	/// <summary>
	/// Same conversion for the total play time, which Update grows alongside the session time.
	/// </summary>
	private static float GetTotalPlayTimeMinutes()
	{
		return GameManager.Instance.LocalPlayerData.GetTotalPlayTime() / 60.0f;
	}

	/// <summary>
	/// Same divide-by-60 conversion, applied to the level play time.
	/// </summary>
	private static float GetTrackedTimeMinutes()
	{
		return GameManager.Instance.LocalPlayerData.GetLevelPlayTime() / 60.0f;
	}

	public static int StrongholdAgeDays
	{
		get
		{
			return PirateEventCreator.strongholdAgeDays;
		}

		set
		{
			PirateEventCreator.strongholdAgeDays = value;
		}
	}


	public static VisitSource HowPlayerEndedHere
	{
		get { return howPlayerEndedHere; }
		set { howPlayerEndedHere = value; }
	}

	#region Unity

	/// <summary>
	/// Keeps a single live instance: a later copy destroys its own GameObject and returns before it
	/// subscribes to anything, so each handler is registered only once.
	/// </summary>
	private void Awake()
	{
		if ( null != instance )
		{
			GameObject.Destroy( this.gameObject ); return;
		}

		instance = this;
		GameObject.DontDestroyOnLoad( this.gameObject );

		// Resets the step clock so the first RecordFTUE after startup reports 0 seconds between
		// steps.
		lastTutorialStepTime = -1.0f;

		// Calls the login handler right away when NetworkManager is already initialized; the
		// subscription below catches authentications that happen later.
		if ( NetworkManager.m_Initialized )
		{
			OnPlayerLoggedIn();
		}
		NetworkManager.onAuthenticated += OnPlayerLoggedIn;
		AdController.OnAdWatched += OnAdWatched;

		return;
	}


	/// <summary>
	/// Always records an "adShow" event with the ad provider, SDK, status, type and reward point.
	/// When the ad carries its own event name, it also records that event with the builder returned
	/// by data.AddEventSpecificData, which is given the adShow builder.
	/// </summary>
	private void OnAdWatched(AdController.AdWatchedInfo data)
	{
		EventBuilder evt = new EventBuilder()
			.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
			.AddParam("sessionCount", EventManager.Instance.SessionCount)
			.AddParam("adPoint", data.Reward.ToString())
			.AddParam("adProvider", data.AdProvider)
			.AddParam("adProviderVersion", data.AdProviderVersion)
			.AddParam("adSdkVersion", data.AdSdkVersion)
			.AddParam("adStatus", data.AdStatus)
			.AddParam("adType", data.AdType)
			.AddParam("totalTimeSinceStartup", (int)Time.realtimeSinceStartup)
			.AddParam("totalTimeSpent", (int)GetTotalTimeSpentMinutes())
			.AddParam("playerName", GameManager.Instance.GetPlayerName())
			.AddParam("notoriety", GameManager.Instance.GetTroopLevel())
			.AddParam("deviceID", SystemInfo.deviceUniqueIdentifier)
			.AddParam("clientVersion", Singleton<DDNA>.Instance.ClientVersion);
		Singleton<DDNA>.Instance.RecordEvent("adShow", evt);

		// The second event is sent only for a non-null, non-empty EventName.
		if (!string.IsNullOrEmpty(data.EventName))
		{
			EventBuilder evt2 = new EventBuilder()
				.AddParam("mansionLevel", GameManager.Instance.GetMansionLevel())
				.AddParam("sessionCount", EventManager.Instance.SessionCount);
			evt2 = data.AddEventSpecificData(evt);
			Singleton<DDNA>.Instance.RecordEvent(data.EventName, evt2);
		}
	}


	/// <summary>
	/// Only the registered instance unsubscribes and clears the shared state. Duplicates destroyed
	/// in Awake never subscribed, so they skip this block.
	/// </summary>
	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;

			// Coroutines stop when their GameObject is destroyed, so the flag is cleared here to
			// let FirstTimeExperience start a new drain later.
			isProcessingQueue = false;

			NetworkManager.onAuthenticated -= OnPlayerLoggedIn;
			AdController.OnAdWatched -= OnAdWatched;
		}

		return;
	}


	private void OnPlayerLoggedIn()
	{
		// Passes the network player id as the analytics user id, with both other arguments empty.
		EventManager.Instance.SetUserID( NetworkManager.Instance.PlayerId(), string.Empty, string.Empty );
		return;
	}


	/// <summary>
	/// Level index 0 leaves the flag unchanged. Any higher index turns on play-time accumulation in
	/// Update.
	/// </summary>
	private void OnLevelWasLoaded( int levelId )
	{
		if ( 0 < levelId )
		{
			doUpdateTotalPlayTime = true;
		}
		return;
	}
	/// <summary>
	/// Only stores the id; nothing is recorded at this point.
	/// </summary>
	public static void LastLoadedEvilPirateLevel( string stringId )
	{
		lastEvilPirateLevel = stringId;
		return;
	}

	/// <summary>
	/// Does nothing until play-time tracking is turned on and both managers exist. After that it
	/// adds the same frame delta to the total and session play time by reading each value and
	/// writing it back.
	/// </summary>
	private void Update()
	{
		if ( !doUpdateTotalPlayTime ) return;
		if ( null == GameDataManager.Instance ) return;
		if ( null == GameManager.Instance ) return;

		GameManager.Instance.LocalPlayerData.SetTotalPlayTime(GameManager.Instance.LocalPlayerData.GetTotalPlayTime() + RealTime.deltaTime);
		GameManager.Instance.LocalPlayerData.SetSessionPlayTime(GameManager.Instance.LocalPlayerData.GetSessionPlayTime() + RealTime.deltaTime);
		return;
	}
	#endregion



	#region DeltaDNA - Third version

	/// <summary>
	/// Every call starts a fresh power-up tally. An evil pirate camp records "missionStarted", an
	/// enemy stronghold records "matchStarted" under a new match id, and any other level type
	/// records nothing.
	/// </summary>
	public static void RaidStarted( LevelType type, int defenderMansionLevel )
	{
		powerupsUsed = new Dictionary< PowerupType, int >();

		if ( LevelType.EVIL_PIRATE_CAMP == type )
		{
			EventBuilder evt = new EventBuilder()
				.AddParam( "userLevel", GameManager.Instance.GetPlayerLevel() )
				.AddParam( "mansionLevel", GameManager.Instance.GetMansionLevel() )
				.AddParam( "sessionCount", EventManager.Instance.SessionCount )
				.AddParam( "missionName", Language.GetEnglishStringWithLocalizedString( GameManager.Instance.CurrentLevel.PlayerName, "Text" ) )
				.AddParam( "missionID", RaidManager.Instance.GetAttackedColonyId() )
				.AddParam( "isTutorial", false )
				.AddParam( "totalTimeSinceStartup", ( int ) Time.realtimeSinceStartup )
				.AddParam( "totalTimeSpent", ( int )GetTotalTimeSpentMinutes() )
				.AddParam( "playerName", GameManager.Instance.GetPlayerName() )
				.AddParam( "notoriety", GameManager.Instance.GetTroopLevel() )
				.AddParam( "deviceID", SystemInfo.deviceUniqueIdentifier )
				.AddParam( "clientVersion", Singleton<DDNA>.Instance.ClientVersion );
			Singleton< DDNA >.Instance.RecordEvent( "missionStarted", evt );
		}

		if ( LevelType.ENEMY_STRONGHOLD == type )
		{
			// The new id is stored before the event is built, so matchStarted and any later use of
			// currentMatchId share the same value.
			currentMatchId = Guid.NewGuid().ToString();

			EventBuilder evt = new EventBuilder()
				.AddParam( "totalTimeSpent", (int)GetTotalTimeSpentMinutes())
				.AddParam( "totalTimeSinceStartup", ( int ) Time.realtimeSinceStartup )
				.AddParam( "mansionLevel", GameManager.Instance.GetMansionLevel() )
				.AddParam( "sessionCount", EventManager.Instance.SessionCount )
				.AddParam( "userLevel", GameManager.Instance.GetPlayerLevel() )
				.AddParam( "defenderMansionLevel", defenderMansionLevel )
				.AddParam( "opponentSkipped", opponentsSkipped )
				.AddParam( "matchID", currentMatchId )
				.AddParam( "matchName", GameManager.Instance.CurrentLevel.PlayerName )
				.AddParam( "playerName", GameManager.Instance.GetPlayerName() )
				.AddParam( "notoriety", GameManager.Instance.GetTroopLevel() )
				.AddParam( "deviceID", SystemInfo.deviceUniqueIdentifier )
				.AddParam( "matchType", RaidManager.Instance._attackType.ToString() )
				.AddParam( "clientVersion", Singleton<DDNA>.Instance.ClientVersion );
			Singleton< DDNA >.Instance.RecordEvent( "matchStarted", evt );

			// Runs after the event is built, so matchStarted carries opponentsSkipped as it stood
			// before this call.
			ResetNextButtonClicked();
		}
	}


	/// <summary>
	/// Stores the skull amount in possibleSkullLoot.
	/// </summary>
	public static void PossibleLoot( int pearlsChance, int bounty, int skulls )
	{
		possibleSkullLoot = skulls;
		return;
	}


	/// <summary>
	/// Tracks the spend with TrackCurrencies, queues a skull-economy EMEvent through EventManager,
	/// records a DeltaDNA "transaction", and returns a "Skull Specific" EMEvent whose label is the
	/// target's name split into words.
	/// </summary>
	public static EMEvent SkullSpecific( SkullUseTarget target, int skullsSpent, bool instantFinished = false, string chestType = "",
		eBuildingType buildingType = eBuildingType.NONE, int buildingId = -1, string buildingLevel = "" )
	{
		TrackCurrencies.TrackSkullUsage(target.ToString(), skullsSpent);
		// Hashtable, hashtable, hashtable, hashtable.
		Hashtable hashie = new Hashtable();
		PlayerLevel( hashie );
		AddMansionLevel( hashie );
		AddInGameTotalTimeSpentGameAnalytics( hashie );
		AddSessionCountGameAnalytics( hashie );
		AddFirstPurchase( hashie );
		hashie.Add( "Instant finish used", instantFinished ? 1 : 0 );
		hashie.Add( "Skulls Spent", skullsSpent );

		string title = target.ToString();
		StringBuilder processingUnit = new StringBuilder();
		// Puts a space before each capital letter except the first character, so
		// BuildingUpgradeFinish becomes "Building Upgrade Finish". Consecutive capitals are split
		// one by one.
		foreach ( char c in title )
		{
			if ( char.IsUpper( c ) && 0 < processingUnit.Length ) processingUnit.Append( ' ' );
			processingUnit.Append( c );
		}
		title = processingUnit.ToString();
		// For Carpenter the spaced name is replaced by chestType, which is an empty string when
		// the caller omits it.
		if ( SkullUseTarget.Carpenter == target ) title = chestType;

		EventManager.Instance.AddAPIEvent( CreateSkullEconomyEvent( target, title, skullsSpent, instantFinished ) );
		RecordSkullTransaction( target, title, skullsSpent, buildingType, buildingId, buildingLevel );

		return new EMEvent( "Skull Specific", "Target Use", title, hashie );
	}

	/// <summary>
	/// Chooses the product received for the DeltaDNA transaction and records it against the skulls
	/// spent as PREMIUM currency, together with the current balances of all four currencies.
	/// </summary>
	private static void RecordSkullTransaction( SkullUseTarget target, string title, int skullsSpent,
		eBuildingType buildingType, int buildingId, string buildingLevel )
	{
		string itemType = "UNKNOWN";
		string itemId = null;
		// The listed targets and the default branch give the same result: item type "UNKNOWN" with
		// the spaced title as the item id.
		switch ( target )
		{
			case SkullUseTarget.Gold: case SkullUseTarget.Rum:
			case SkullUseTarget.HealingQueueFinish: case SkullUseTarget.UpgradeCard:
			case SkullUseTarget.BuildingFinish: case SkullUseTarget.BuildingUpgradeFinish:
			case SkullUseTarget.ConsumableQueueFinish: case SkullUseTarget.ConsumableUpgrade:
			case SkullUseTarget.Carpenter: case SkullUseTarget.Immunity:
			case SkullUseTarget.LeaderResurrect: case SkullUseTarget.LeaderPurchase:
			case SkullUseTarget.LeaderTalentReset: case SkullUseTarget.RaidCampRaid:
			case SkullUseTarget.DailyMissionSwap: case SkullUseTarget.PremiumItem:
			case SkullUseTarget.DailyCardGame: case SkullUseTarget.GridBlockerUnlocked:
			case SkullUseTarget.DecorativeItem: case SkullUseTarget.Shamrocks:
			case SkullUseTarget.Pearls: case SkullUseTarget.GridBlockerLocked:
				itemId = title;
				break;

			case SkullUseTarget.BuildingConstructionInstantFinish:
				itemType = "BUILDING";
				// The id is padded to at least three digits, so buildingId 7 gives "_007" after
				// the type name; 1234 keeps all four digits.
				itemId = string.Format( "{0}_{1:000}", buildingType.ToString(), buildingId );
				break;

			case SkullUseTarget.BuildingUpgradeInstantFinish:
				itemType = "BUILDING";
				itemId = string.Format( "{0}_{1:000}", buildingType.ToString(), buildingId );
				break;

			case SkullUseTarget.Chest:
				itemType = "CHEST";
				// Chest spends use the buildingLevel argument as the item id; SkullSpecific passes
				// an empty string when it is omitted.
				itemId = buildingLevel;
				break;

			default:
				itemId = title;
				break;
		}
		// A single unit of the chosen item is reported as received.
		ProductBuilder receive = new ProductBuilder().AddItem( itemId, itemType, 1 );

		// Now the main part.
		EventBuilder evt = new EventBuilder()
			.AddParam( "userLevel", GameManager.Instance.GetPlayerLevel() )
			.AddParam( "mansionLevel", GameManager.Instance.GetMansionLevel() )
			.AddParam( "clientVersion", Singleton<DDNA>.Instance.ClientVersion )
			.AddParam( "rum", GameManager.Instance.LocalPlayerRumAmount() )
			.AddParam( "gold", GameManager.Instance.LocalPlayerGoldAmount() )
			.AddParam( "pearls", GameManager.Instance.GetPearls() )
			.AddParam( "skulls", GameManager.Instance.GetSkullAmount() )
			.AddParam( "transactionName", "SkullEconomy" )
			.AddParam( "transactionType", "TRADE" )
			.AddParam( "iapDone", IsFirstTimeEventDone( FirstTimeEvents.FirstPurchase ) )
			.AddParam( "totalTimeSpent", ( int )GetTotalTimeSpentMinutes() )
			.AddParam( "totalTimeSinceStartup", ( int ) Time.realtimeSinceStartup )
			.AddParam( "playerName", GameManager.Instance.GetPlayerName() )
			.AddParam( "notoriety", GameManager.Instance.GetTroopLevel() )
			.AddParam( "deviceID", SystemInfo.deviceUniqueIdentifier )
			.AddParam( "productsReceived", receive)
			.AddParam( "productsSpent", new ProductBuilder().AddVirtualCurrency( "SKULLS", "PREMIUM", skullsSpent ) );
		Singleton<DDNA>.Instance.RecordEvent( "transaction", evt );
	}



	/// <summary>
	/// Builds the EventManager event with the same base Hashtable data as SkullSpecific and files
	/// the spend into a size bucket shown in the label.
	/// </summary>
	private static EMEvent CreateSkullEconomyEvent( SkullUseTarget target, string title, int skullsSpent, bool instantFinished )
	{
		Hashtable hashie = new Hashtable();

		// Apply the base data.
		PlayerLevel( hashie );
		AddMansionLevel( hashie );
		AddInGameTotalTimeSpentGameAnalytics( hashie );
		AddSessionCountGameAnalytics( hashie );
		AddFirstPurchase( hashie );

		hashie.Add( "Instant finish used", instantFinished ? 1 : 0 );
		hashie.Add( "Skulls Spent", skullsSpent );

		string tier = string.Empty;
		// Each bucket includes its lower bound: 750 gives "Category_500.-1000", exactly 1000 gives
		// "1000.-3001", and 0 or a negative amount falls through to "1.-5".
		if ( 3001 <= skullsSpent ) tier = "3001.+";
		else if ( 1000 <= skullsSpent ) tier = "1000.-3001";
		else if ( 500 <= skullsSpent ) tier = "500.-1000";
		else if ( 200 <= skullsSpent ) tier = "200.-500";
		else if ( 100 <= skullsSpent ) tier = "100.-200";
		else if ( 50 <= skullsSpent ) tier = "50.-100";
		else if ( 10 <= skullsSpent ) tier = "10.-50";
		else if ( 5 <= skullsSpent ) tier = "5.-10";
		else tier = "1.-5";

		string action = "Skull Economy";
		// Only BuildingFinish gets its own action name; every other target shares "Skull Economy".
		if ( SkullUseTarget.BuildingFinish == target ) action = "Spend Skulls on Building Finish";
		return new EMEvent( action, title, string.Format( "Category_{0}", tier ), hashie );
	}

	/// <summary>
	/// Each character of the stored string is one hex digit holding four flags. The id picks the
	/// character (id / 4) and the bit (id % 4). The method returns whether the bit was already set,
	/// then sets it and saves the string. For id 9 and character '5', the mask is 2; the method
	/// returns false and stores '7'.
	/// </summary>
	private static bool TestAndSetPirateEvent( int id )
	{
		int index = id / 4;
		int digit = id % 4;
		bool hasValue = false;

		string story = GameManager.Instance.LocalPlayerData.GetPirateLevelFlags();
		char[] processingQueue = string.IsNullOrEmpty( story ) ? null : story.ToCharArray();
		// A missing or empty string becomes index + 1 '0' characters, so the flag can be stored
		// without growing the array.
		if ( null == processingQueue || 0 == processingQueue.Length ) { processingQueue = new char[ index + 1 ]; for ( int i = 0; i < processingQueue.Length; ++i ) processingQueue[ i ] = '0'; }

		bool hasOverwritten = false;
		// A stored string that is too short is padded with '0' up to the needed index, and the
		// padded form is saved even if the parse below fails.
		if ( index >= processingQueue.Length )
		{
			char[] temp = new char[ index + 1 ];
			for ( int i = 0, j = 0; i < temp.Length; ++i ) { temp[ j ] = i < processingQueue.Length ? processingQueue[ i ] : '0'; ++j; }
			processingQueue = temp;
			hasOverwritten = true;
		}

		if ( index < processingQueue.Length )
		{
			int key = digit;
			int value = 0;

			// The single character is parsed as hex. A character that is not a hex digit is left
			// as it is, and the method returns false.
			if ( int.TryParse( string.Format( "{0}", processingQueue[ index ] ), NumberStyles.HexNumber, new System.Globalization.CultureInfo( "fi-FI" ), out value ) )
			{
				int temp = 1 << key;
				// The bit is read before it is set, which is what makes this a test-and-set.
				hasValue = ( temp == ( temp & value ) );

				int percentage = temp | value;

				char hasDone;
				// A single hex digit is at most 15 and the mask is at most 8, so the OR stays
				// within 0–15 and formats as one uppercase character.
				if ( System.Char.TryParse( string.Format( "{0:X}", percentage ), out hasDone ) )
				{
					processingQueue[ index ] = hasDone;
					hasOverwritten = true;
				}
			}
		}

		// The string is written back whenever it was padded or its digit was parsed, even if the
		// bit was already set.
		if ( hasOverwritten )
		{
			StringBuilder sb = new StringBuilder();
			for ( int i = 0; i < processingQueue.Length; i++ ) sb.Append( processingQueue[ i ].ToString() );
			GameManager.Instance.LocalPlayerData.SetPirateLevelFlags(sb.ToString());
		}
		return hasValue;
	}

	/// <summary>
	/// Each FirstTimeEvents value maps to one bit of the stored int; enum value 3, for example,
	/// tests mask 8.
	/// </summary>
	public static bool IsFirstTimeEventDone( FirstTimeEvents aEvent )
	{
		int value = GameManager.Instance.LocalPlayerData.GetFteFlags();
		int key = 1 << ( int )aEvent;

		return 0 != ( value & key );
	}

	/// <summary>
	/// Reads the stored flags, sets or clears that one bit, and writes the whole int back; the
	/// other bits keep their values.
	/// </summary>
	public static void SetFirstTimeEvent( FirstTimeEvents event0, bool value )
	{
		if ( value ) GameManager.Instance.LocalPlayerData.SetFteFlags(GameManager.Instance.LocalPlayerData.GetFteFlags() | ( 1 << ( int )event0 ));		// Set.
		else GameManager.Instance.LocalPlayerData.SetFteFlags(GameManager.Instance.LocalPlayerData.GetFteFlags() & ~( 1 << ( int )event0 ));				// Remove
	}








	/// <summary>
	/// Tests isProcessingQueue before enqueueing and relies on AddStepEvent to drain the queue. It needs a
	/// live instance; before Awake has run, instance is null.
	/// </summary>
	public static void FirstTimeExperience( int aStep )
	{
		if ( !isProcessingQueue ) instance.StartCoroutine( AddStepEvent() );

		TutorialStepTimeSecondsEvent quest = new TutorialStepTimeSecondsEvent();
		quest.step = aStep;
		// Completion time comes from NetworkManager's UTC clock; totalTime is whole seconds since
		// the app started.
		quest.completedTime = NetworkManager.GetCurrentUTCTime();
		quest.totalTime = ( int )Time.realtimeSinceStartup;
		quest.gameAnalyticsParams = new Hashtable();

		AddInGameTotalTimeSpentGameAnalytics( quest.gameAnalyticsParams );
		AddSessionCountGameAnalytics( quest.gameAnalyticsParams );
		CoinBalance( quest.gameAnalyticsParams );
		CoinSpentTotal( quest.gameAnalyticsParams );
		AddFirstPurchase( quest.gameAnalyticsParams );
		AddMansionLevel( quest.gameAnalyticsParams );
		RumBalance( quest.gameAnalyticsParams );
		RumSpentTotal( quest.gameAnalyticsParams );
		SkullBalance( quest.gameAnalyticsParams );
		SkullsSpentTotal( quest.gameAnalyticsParams );

		quest.eventParams = new Hashtable();
		// The step is zero-padded, so step 7 is sent as "007" and step 1234 as "1234".
		quest.eventParams.Add( "Step", string.Format( "{0:000}", aStep ) );
		AddSessionCountGameAnalytics( quest.eventParams );
		AddInGameTotalTimeSpentGameAnalytics( quest.eventParams );
		SkullsSpentTotal( quest.eventParams );
		AddFirstPurchase( quest.eventParams );
		AddMansionLevel( quest.eventParams );
		PlayerLevel( quest.eventParams );

		firstTimeExperienceQueue.Enqueue( quest );
		return;
	}

	/// <summary>
	/// The try count is kept in PlayerPrefs under the step name, so it persists across launches:
	/// the first call records 1 and each repeat adds one. Records "tutorial_3" and always returns
	/// true.
	/// </summary>
	public static bool RecordFTUE( string _stepName )
	{
		int stepTryCount = 1;
		if ( true == PlayerPrefs.HasKey( _stepName ) ) stepTryCount = PlayerPrefs.GetInt( _stepName ) + 1;
		PlayerPrefs.SetInt( _stepName, stepTryCount );
		PlayerPrefs.Save();

		// Time between the steps in seconds.
		float totalSeconds = ( int )Time.realtimeSinceStartup;
		// With the previous step at 120 seconds and this one at 185, this gives 65. The first call
		// after Awake gives 0.
		int domin8tr1x = ( 0 > lastTutorialStepTime ) ? 0 : Mathf.RoundToInt( totalSeconds - lastTutorialStepTime );
		lastTutorialStepTime = totalSeconds;

		EventBuilder evt = new EventBuilder()
			.AddParam( "tutorialStep", _stepName )
			.AddParam( "tutorialStepTryCount", stepTryCount )
			.AddParam( "sessionCount", EventManager.Instance.SessionCount )
			.AddParam( "timeBetweenSteps", domin8tr1x )
			.AddParam( "totalTimeSpent", ( int )GetTotalTimeSpentMinutes() )
			.AddParam( "totalTimeSinceStartup", Mathf.RoundToInt( totalSeconds ) )
			.AddParam( "clientVersion", Singleton<DDNA>.Instance.ClientVersion )
			.AddParam( "playerName", GameManager.Instance.GetPlayerName() )
			.AddParam( "deviceID", SystemInfo.deviceUniqueIdentifier );
		Singleton< DDNA >.Instance.RecordEvent( "tutorial_3", evt );

		// Starts an upload right after each tutorial step unless one is already in progress.
		if ( Singleton<DDNA>.Instance && !Singleton<DDNA>.Instance.IsUploading ) Singleton<DDNA>.Instance.Upload();

		return true;
	}

	/// <summary>
	/// Reports the upgrade price as spent currency. Only positive amounts are listed; skulls count
	/// as PREMIUM and the other three as GRIND, and the received products stay empty.
	/// </summary>
	public static void BuildingUpgradeStart( eBuildingType TYPE, int LEVEL )
	{
		PriceData priceData = BuildingManager.Instance.GetPriceForLevel( TYPE, LEVEL, true );

		eBuildingCategory category = BuildingManager.Instance.GetBuildingCategoryFor( TYPE );

		int gold = 0;
		int rum = 0;
		int skulls = 0;
		int pearls = 0;

		// With no price data every amount stays 0, so the spent product is empty.
		if ( priceData != null )
		{
			priceData.TryGetPrice( InGameCurrency.RUM, out rum );
			priceData.TryGetPrice( InGameCurrency.GOLD, out gold );
			priceData.TryGetPrice( InGameCurrency.SKULLS, out skulls );
			priceData.TryGetPrice( InGameCurrency.PEARLS, out pearls );
		}

		ProductBuilder spent = new ProductBuilder();

		if ( gold > 0 )
			spent.AddVirtualCurrency( "GOLD", "GRIND", gold );
		if ( rum > 0 )
			spent.AddVirtualCurrency( "RUM", "GRIND", rum );
		if ( pearls > 0 )
			spent.AddVirtualCurrency( "PEARLS", "GRIND", pearls );
		if ( skulls > 0 )
			spent.AddVirtualCurrency( "SKULLS", "PREMIUM", skulls );

		EventBuilder evt = new EventBuilder()
			.AddParam( "userLevel", GameManager.Instance.GetPlayerLevel() )
			.AddParam( "clientVersion", Singleton<DDNA>.Instance.ClientVersion )
			.AddParam( "mansionLevel", GameManager.Instance.GetMansionLevel() )
			.AddParam( "rum", GameManager.Instance.LocalPlayerRumAmount() )
			.AddParam( "gold", GameManager.Instance.LocalPlayerGoldAmount() )
			.AddParam( "pearls", GameManager.Instance.GetPearls() )
			.AddParam( "skulls", GameManager.Instance.GetSkullAmount() )
			.AddParam( "transactionName", "Building upgrade started" )
			.AddParam( "transactionType", "TRADE" )
			.AddParam( "totalTimeSpent", ( int )GetTotalTimeSpentMinutes() )
			.AddParam( "totalTimeSinceStartup", ( int ) Time.realtimeSinceStartup )
			.AddParam( "iapDone", IsFirstTimeEventDone( FirstTimeEvents.FirstPurchase ) )
			.AddParam( "playerName", GameManager.Instance.GetPlayerName() )
			.AddParam( "notoriety", GameManager.Instance.GetTroopLevel() )
			.AddParam( "deviceID", SystemInfo.deviceUniqueIdentifier )
			.AddParam( "sessionCount", EventManager.Instance.SessionCount )
			.AddParam( "productsReceived", new ProductBuilder() )
			.AddParam( "productsSpent", spent );
		Singleton<DDNA>.Instance.RecordEvent( "transaction", evt );
	}

	/// <summary>
	/// Reports half of the level's gold and rum price as received, using integer division, so a
	/// price of 1001 gold is reported as 500. Skulls and pearls are not part of this refund.
	/// </summary>
	public static void BuildingUpgradeCancel( eBuildingType TYPE, int LEVEL )
	{
		PriceData priceData = BuildingManager.Instance.GetPriceForLevel( TYPE, LEVEL, true );
		eBuildingCategory category = BuildingManager.Instance.GetBuildingCategoryFor( TYPE );

		int gold = 0;
		int rum = 0;

		if ( priceData != null )
		{
			priceData.TryGetPrice( InGameCurrency.RUM, out rum );
			priceData.TryGetPrice( InGameCurrency.GOLD, out gold );
		}

		ProductBuilder refund = new ProductBuilder();

		if ( gold > 0 )
			refund.AddVirtualCurrency( "GOLD", "GRIND", gold / 2 );
		if ( rum > 0 )
			refund.AddVirtualCurrency( "RUM", "GRIND", rum / 2 );

		EventBuilder evt = new EventBuilder()
			.AddParam( "userLevel", GameManager.Instance.GetPlayerLevel() )
			.AddParam( "clientVersion", Singleton<DDNA>.Instance.ClientVersion )
			.AddParam( "mansionLevel", GameManager.Instance.GetMansionLevel() )
			.AddParam( "rum", GameManager.Instance.LocalPlayerRumAmount() )
			.AddParam( "gold", GameManager.Instance.LocalPlayerGoldAmount() )
			.AddParam( "pearls", GameManager.Instance.GetPearls() )
			.AddParam( "skulls", GameManager.Instance.GetSkullAmount() )
			.AddParam( "transactionName", "Building upgrade canceled" )
			.AddParam( "transactionType", "TRADE" )
			.AddParam( "totalTimeSpent", ( int )GetTotalTimeSpentMinutes() )
			.AddParam( "totalTimeSinceStartup", ( int ) Time.realtimeSinceStartup )
			.AddParam( "iapDone", IsFirstTimeEventDone( FirstTimeEvents.FirstPurchase ) )
			.AddParam( "playerName", GameManager.Instance.GetPlayerName() )
			.AddParam( "deviceID", SystemInfo.deviceUniqueIdentifier )
			.AddParam( "sessionCount", EventManager.Instance.SessionCount )
			.AddParam( "productsReceived", refund )
			.AddParam( "productsSpent", new ProductBuilder() );
		Singleton<DDNA>.Instance.RecordEvent( "transaction", evt );
	}


#endregion
}
