/*
 * Holds one player's profile in memory: identity strings, currency balances, building and progress
 * levels, seven numbered timers, boost end times, battle and spending statistics, and the settings
 * for the rating prompt. Most values sit behind Get/Set pairs that store exactly what they are
 * given, but the setters for gold, rum, skulls, gems and tokens clamp at zero, and three time
 * fields start from NetworkManager.GetCurrentUTCTime(). Two groups of fields also travel as
 * '|'-separated integer strings. GetRatingData and SetRatingData pack seven rating settings in
 * RatingNames order, and GetAnalyticsData and SetAnalyticsData pack forty counters in
 * AnalyticNames order, one of which is a static value held by PirateEventCreator. Timed end dates
 * are loaded from a JSON object by ReadTimedEndDates and queried by id through GetTimedEndDate and
 * IsTimedActive, and the static fields are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A plain class with no base type, so instances are made with new. All field initializers run at
/// that moment, including the three that read NetworkManager.GetCurrentUTCTime() and the
/// ObscuredInt starting balances.
/// </summary>
public class PlayerData
{
	/// <summary>
	/// The identity strings start as string.Empty rather than null, so code that reads one before
	/// any setter has run gets an empty value. The setters store whatever they are given, so a null
	/// passed in is kept.
	/// </summary>
	private string playerId = string.Empty;
	private string playerName = string.Empty;
	private string socialId = string.Empty;
	private string avatarId = string.Empty;
	private string countryCode = string.Empty;
	private string sessionToken = string.Empty;
	internal string GetPlayerId()
	{
		return this.playerId;
	}

	internal void SetPlayerId(string value)
	{
		this.playerId = value;
	}

	internal string GetSessionToken()
	{
		return this.sessionToken;
	}

	internal void SetSessionToken(string value)
	{
		this.sessionToken = value;
	}

	internal string GetAvatarId()
	{
		return this.avatarId;
	}

	internal void SetAvatarId(string value)
	{
		this.avatarId = value;
	}

	/// <summary>
	/// Null until SetTribe is called. tribeId further down is stored separately, and nothing in
	/// this class keeps the two in step, so setting one leaves the other unchanged.
	/// </summary>
	private TribeBasicInfo tribe;
	internal TribeBasicInfo GetTribe()
	{
		return this.tribe;
	}

	internal void SetTribe(TribeBasicInfo value)
	{
		this.tribe = value;
	}

	internal string GetCountryCode()
	{
		return this.countryCode;
	}

	internal void SetCountryCode(string value)
	{
		this.countryCode = value;
	}

	internal string GetPlayerName()
	{
		return this.playerName;
	}

	internal void SetPlayerName(string value)
	{
		// The name is passed through NetworkManager.UnEscapeUrl before it is stored, so GetPlayerName may
		// not return exactly the string that was given.
		this.playerName = NetworkManager.UnEscapeUrl(value);
	}

	internal string GetSocialId()
	{
		return this.socialId;
	}

	internal void SetSocialId(string value)
	{
		this.socialId = value;
	}

	/// <summary>
	/// Kept as ObscuredInt from the CodeStage library, which holds the number in an encoded form
	/// and converts implicitly to and from int, so GetGold and SetGold still work with plain ints.
	/// A new profile starts with 1000 gold, 1000 rum and 100 skulls, and with 0 gems and 0 tokens.
	/// </summary>
	private ObscuredInt gold = 1000;
	internal int GetGold()
	{
		return this.gold;
	}

	internal void SetGold(int value)
	{
		// Clamped at zero but not capped above. SetGold(-250) stores 0 and SetGold(5000) stores
		// 5000. The same Mathf.Max clamp is used by the rum, skulls, gems and tokens setters and
		// by no other setter in this class.
		this.gold = Mathf.Max(0, value);
	}

	private ObscuredInt rum = 1000;
	internal int GetRum()
	{
		return this.rum;
	}

	internal void SetRum(int value)
	{
		this.rum = Mathf.Max(0, value);
	}

	private ObscuredInt skulls = 100;
	internal int GetSkulls()
	{
		return this.skulls;
	}

	internal void SetSkulls(int value)
	{
		this.skulls = Mathf.Max(0, value);
	}

	private ObscuredInt gems = 0;
	internal int GetGems()
	{
		return this.gems;
	}

	internal void SetGems(int value)
	{
		this.gems = Mathf.Max(0, value);
	}

	private ObscuredInt tokens = 0;
	internal int GetTokens()
	{
		return this.tokens;
	}

	internal void SetTokens(int value)
	{
		this.tokens = Mathf.Max(0, value);
	}

	/// <summary>
	/// Trophies, highestTrophies and the plain int fields after them have no clamp, so a negative
	/// value passed to their setters is stored as it is. Nothing here ties highestTrophies to
	/// trophies; SetTrophies does not raise it.
	/// </summary>
	private int trophies;
	internal int GetTrophies()
	{
		return this.trophies;
	}

	internal void SetTrophies(int value)
	{
		this.trophies = value;
	}

	private int highestTrophies;
	internal int GetHighestTrophies()
	{
		return this.highestTrophies;
	}

	internal void SetHighestTrophies(int value)
	{
		this.highestTrophies = value;
	}

	private int experience = 0;
	internal int GetExperience()
	{
		return this.experience;
	}

	internal void SetExperience(int value)
	{
		this.experience = value;
	}

	/// <summary>
	/// Stored as ObscuredInt like the currencies, but SetLoyaltyPoints writes the value unclamped,
	/// so it can go below zero where gold cannot.
	/// </summary>
	private ObscuredInt loyaltyPoints = 0;
	internal int GetLoyaltyPoints()
	{
		return this.loyaltyPoints;
	}

	internal void SetLoyaltyPoints(int value)
	{
		this.loyaltyPoints = value;
	}

	private int crewSize = 0;
	internal int GetCrewSize()
	{
		return this.crewSize;
	}

	internal void SetCrewSize(int value)
	{
		this.crewSize = value;
	}

	/// <summary>
	/// Level and shipLevel start at 1, while the building levels below (storage, tavern, dock)
	/// start at 0. A fresh instance therefore reports different starting values for these two
	/// groups.
	/// </summary>
	private int level = 1;
	internal int GetLevel()
	{
		return this.level;
	}

	internal void SetLevel(int value)
	{
		this.level = value;
	}

	private int unlockedIslands = 0;
	internal int GetUnlockedIslands()
	{
		return this.unlockedIslands;
	}

	internal void SetUnlockedIslands(int value)
	{
		this.unlockedIslands = value;
	}

	private int shipsOwned = 0;
	internal int GetShipsOwned()
	{
		return this.shipsOwned;
	}

	internal void SetShipsOwned(int value)
	{
		this.shipsOwned = value;
	}

	/// <summary>
	/// Holds default(UnitTypes), the enum member whose value is zero, until SetSelectedUnitType is
	/// called. currentEventType further down starts the same way with default(eEventType).
	/// </summary>
	private UnitTypes selectedUnitType;
	internal UnitTypes GetSelectedUnitType()
	{
		return this.selectedUnitType;
	}

	internal void SetSelectedUnitType(UnitTypes value)
	{
		this.selectedUnitType = value;
	}

	private int selectedSlot = 0;
	internal int GetSelectedSlot()
	{
		return this.selectedSlot;
	}

	internal void SetSelectedSlot(int value)
	{
		this.selectedSlot = value;
	}

	private int shipLevel = 1;
	internal int GetShipLevel()
	{
		return this.shipLevel;
	}

	internal void SetShipLevel(int value)
	{
		this.shipLevel = value;
	}

	private int workerCount = 0;
	internal int GetWorkerCount()
	{
		return this.workerCount;
	}

	internal void SetWorkerCount(int value)
	{
		this.workerCount = value;
	}

	private int maxWorkerCount = 0;
	internal int GetMaxWorkerCount()
	{
		return this.maxWorkerCount;
	}

	internal void SetMaxWorkerCount(int value)
	{
		this.maxWorkerCount = value;
	}

	private int storageLevel = 0;
	internal int GetStorageLevel()
	{
		return this.storageLevel;
	}

	internal void SetStorageLevel(int value)
	{
		this.storageLevel = value;
	}

	private int tavernLevel = 0;
	internal int GetTavernLevel()
	{
		return this.tavernLevel;
	}

	internal void SetTavernLevel(int value)
	{
		this.tavernLevel = value;
	}

	private int dockLevel = 0;
	internal int GetDockLevel()
	{
		return this.dockLevel;
	}

	internal void SetDockLevel(int value)
	{
		this.dockLevel = value;
	}

	/// <summary>
	/// Initialized from NetworkManager.GetCurrentUTCTime() when the object is created, not from a saved value.
	/// The same applies to analyticsResetTime and ratingCheckTime.
	/// </summary>
	private DateTime lastSyncTime = NetworkManager.GetCurrentUTCTime();
	internal DateTime GetLastSyncTime()
	{
		return this.lastSyncTime;
	}

	internal void SetLastSyncTime(DateTime value)
	{
		this.lastSyncTime = value;
	}

	private int lastOpponentId;
	internal int GetLastOpponentId()
	{
		return this.lastOpponentId;
	}

	internal void SetLastOpponentId(int value)
	{
		this.lastOpponentId = value;
	}

	private int lastBattleId;
	internal int GetLastBattleId()
	{
		return this.lastBattleId;
	}

	internal void SetLastBattleId(int value)
	{
		this.lastBattleId = value;
	}

	/// <summary>
	/// One of seven numbered timers, 0 to 6, each made of a start time plus a float duration. Start
	/// times default to DateTime.MinValue and durations to 0, so an untouched timer has a start far
	/// in the past and a length of zero. The seven pairs are independent fields, so code that walks
	/// them by number has to pick the accessor pair itself.
	/// </summary>
	private DateTime timer0Start = DateTime.MinValue;
	internal DateTime GetTimer0Start()
	{
		return this.timer0Start;
	}

	internal void SetTimer0Start(DateTime value)
	{
		this.timer0Start = value;
	}

	private float timer0Duration;
	internal float GetTimer0Duration()
	{
		return this.timer0Duration;
	}

	internal void SetTimer0Duration(float value)
	{
		this.timer0Duration = value;
	}

	private DateTime timer1Start = DateTime.MinValue;
	internal DateTime GetTimer1Start()
	{
		return this.timer1Start;
	}

	internal void SetTimer1Start(DateTime value)
	{
		this.timer1Start = value;
	}

	private float timer1Duration;
	internal float GetTimer1Duration()
	{
		return this.timer1Duration;
	}

	internal void SetTimer1Duration(float value)
	{
		this.timer1Duration = value;
	}

	private DateTime timer2Start = DateTime.MinValue;
	internal DateTime GetTimer2Start()
	{
		return this.timer2Start;
	}

	internal void SetTimer2Start(DateTime value)
	{
		this.timer2Start = value;
	}

	private float timer2Duration;
	internal float GetTimer2Duration()
	{
		return this.timer2Duration;
	}

	internal void SetTimer2Duration(float value)
	{
		this.timer2Duration = value;
	}

	private DateTime timer3Start = DateTime.MinValue;
	internal DateTime GetTimer3Start()
	{
		return this.timer3Start;
	}

	internal void SetTimer3Start(DateTime value)
	{
		this.timer3Start = value;
	}

	private float timer3Duration;
	internal float GetTimer3Duration()
	{
		return this.timer3Duration;
	}

	internal void SetTimer3Duration(float value)
	{
		this.timer3Duration = value;
	}

	private DateTime timer4Start = DateTime.MinValue;
	internal DateTime GetTimer4Start()
	{
		return this.timer4Start;
	}

	internal void SetTimer4Start(DateTime value)
	{
		this.timer4Start = value;
	}

	private float timer4Duration;
	internal float GetTimer4Duration()
	{
		return this.timer4Duration;
	}

	internal void SetTimer4Duration(float value)
	{
		this.timer4Duration = value;
	}

	private DateTime timer5Start = DateTime.MinValue;
	internal DateTime GetTimer5Start()
	{
		return this.timer5Start;
	}

	internal void SetTimer5Start(DateTime value)
	{
		this.timer5Start = value;
	}

	private float timer5Duration;
	internal float GetTimer5Duration()
	{
		return this.timer5Duration;
	}

	internal void SetTimer5Duration(float value)
	{
		this.timer5Duration = value;
	}

	private DateTime timer6Start = DateTime.MinValue;
	internal DateTime GetTimer6Start()
	{
		return this.timer6Start;
	}

	internal void SetTimer6Start(DateTime value)
	{
		this.timer6Start = value;
	}

	private float timer6Duration;
	internal float GetTimer6Duration()
	{
		return this.timer6Duration;
	}

	internal void SetTimer6Duration(float value)
	{
		this.timer6Duration = value;
	}

	private eEventType currentEventType;
	internal eEventType GetCurrentEventType()
	{
		return this.currentEventType;
	}

	internal void SetCurrentEventType(eEventType value)
	{
		this.currentEventType = value;
	}

	/// <summary>
	/// The gold, rum and skulls earned/spent counters are written by GetAnalyticsData grouped as
	/// PvP earned, then PvE earned, then spent. That makes this PvE field position 3 of the string,
	/// and goldEarnedPvP position 0, even though goldEarnedPvE is declared first here.
	/// </summary>
	private int goldEarnedPvE;
	internal int GetGoldEarnedPvE()
	{
		return this.goldEarnedPvE;
	}

	internal void SetGoldEarnedPvE(int value)
	{
		this.goldEarnedPvE = value;
	}

	private int goldEarnedPvP;
	internal int GetGoldEarnedPvP()
	{
		return this.goldEarnedPvP;
	}

	internal void SetGoldEarnedPvP(int value)
	{
		this.goldEarnedPvP = value;
	}

	private int goldSpent;
	internal int GetGoldSpent()
	{
		return this.goldSpent;
	}

	internal void SetGoldSpent(int value)
	{
		this.goldSpent = value;
	}

	private int rumEarnedPvE;
	internal int GetRumEarnedPvE()
	{
		return this.rumEarnedPvE;
	}

	internal void SetRumEarnedPvE(int value)
	{
		this.rumEarnedPvE = value;
	}

	private int rumEarnedPvP;
	internal int GetRumEarnedPvP()
	{
		return this.rumEarnedPvP;
	}

	internal void SetRumEarnedPvP(int value)
	{
		this.rumEarnedPvP = value;
	}

	private int rumSpent;
	internal int GetRumSpent()
	{
		return this.rumSpent;
	}

	internal void SetRumSpent(int value)
	{
		this.rumSpent = value;
	}

	private int skullsEarnedPvE;
	internal int GetSkullsEarnedPvE()
	{
		return this.skullsEarnedPvE;
	}

	internal void SetSkullsEarnedPvE(int value)
	{
		this.skullsEarnedPvE = value;
	}

	private int skullsEarnedPvP;
	internal int GetSkullsEarnedPvP()
	{
		return this.skullsEarnedPvP;
	}

	internal void SetSkullsEarnedPvP(int value)
	{
		this.skullsEarnedPvP = value;
	}

	private int skullsSpent;
	internal int GetSkullsSpent()
	{
		return this.skullsSpent;
	}

	internal void SetSkullsSpent(int value)
	{
		this.skullsSpent = value;
	}

	/// <summary>
	/// attacksWon through replaysWatched are not part of either '|'-separated string built in this
	/// class, so SetAnalyticsData does not restore them; they hold only what their setters are
	/// given.
	/// </summary>
	private int attacksWon;
	internal int GetAttacksWon()
	{
		return this.attacksWon;
	}

	internal void SetAttacksWon(int value)
	{
		this.attacksWon = value;
	}

	private int attacksLost;
	internal int GetAttacksLost()
	{
		return this.attacksLost;
	}

	internal void SetAttacksLost(int value)
	{
		this.attacksLost = value;
	}

	private int raidsCompleted;
	internal int GetRaidsCompleted()
	{
		return this.raidsCompleted;
	}

	internal void SetRaidsCompleted(int value)
	{
		this.raidsCompleted = value;
	}

	private int defensesWon;
	internal int GetDefensesWon()
	{
		return this.defensesWon;
	}

	internal void SetDefensesWon(int value)
	{
		this.defensesWon = value;
	}

	private int defensesLost;
	internal int GetDefensesLost()
	{
		return this.defensesLost;
	}

	internal void SetDefensesLost(int value)
	{
		this.defensesLost = value;
	}

	private int lastAttackStars;
	internal int GetLastAttackStars()
	{
		return this.lastAttackStars;
	}

	internal void SetLastAttackStars(int value)
	{
		this.lastAttackStars = value;
	}

	private int starsEarned;
	internal int GetStarsEarned()
	{
		return this.starsEarned;
	}

	internal void SetStarsEarned(int value)
	{
		this.starsEarned = value;
	}

	private int revengesDone;
	internal int GetRevengesDone()
	{
		return this.revengesDone;
	}

	internal void SetRevengesDone(int value)
	{
		this.revengesDone = value;
	}

	private int replaysWatched;
	internal int GetReplaysWatched()
	{
		return this.replaysWatched;
	}

	internal void SetReplaysWatched(int value)
	{
		this.replaysWatched = value;
	}

	/// <summary>
	/// Analytics position 9. This class only stores and copies the whole int and does no bit work
	/// on it.
	/// </summary>
	private int fteFlags;
	internal int GetFteFlags()
	{
		return this.fteFlags;
	}

	internal void SetFteFlags(int value)
	{
		this.fteFlags = value;
	}

	/// <summary>
	/// dailyMissionPlayTime and levelPlayTime are written to the analytics string with
	/// Mathf.FloorToInt and read back as whole numbers, so fractions are lost on a round trip. A
	/// value of 12.7 is written as 12 and reloaded as 12f. sessionPlayTime is not in that string,
	/// so it keeps its fraction.
	/// </summary>
	private float dailyMissionPlayTime;
	internal float GetDailyMissionPlayTime()
	{
		return this.dailyMissionPlayTime;
	}

	internal void SetDailyMissionPlayTime(float value)
	{
		this.dailyMissionPlayTime = value;
	}

	private float levelPlayTime;
	internal float GetLevelPlayTime()
	{
		return this.levelPlayTime;
	}

	internal void SetLevelPlayTime(float value)
	{
		this.levelPlayTime = value;
	}

	private float sessionPlayTime;
	internal float GetSessionPlayTime()
	{
		return this.sessionPlayTime;
	}

	internal void SetSessionPlayTime(float value)
	{
		this.sessionPlayTime = value;
	}

	private int friendsVisited = 0;
	internal int GetFriendsVisited()
	{
		return this.friendsVisited;
	}

	internal void SetFriendsVisited(int value)
	{
		this.friendsVisited = value;
	}

	/// <summary>
	/// Analytics position 10. SetAnalyticsData overwrites it whenever the loaded string has a
	/// parsable value there, so a tutorial step set earlier is replaced by the loaded one.
	/// </summary>
	private int currentTutorialStep = 0;
	internal int GetCurrentTutorialStep()
	{
		return this.currentTutorialStep;
	}

	internal void SetCurrentTutorialStep(int value)
	{
		this.currentTutorialStep = value;
	}

	private int treasuresBuried = 0;
	internal int GetTreasuresBuried()
	{
		return this.treasuresBuried;
	}

	internal void SetTreasuresBuried(int value)
	{
		this.treasuresBuried = value;
	}

	private int treasuresTapped;
	internal int GetTreasuresTapped()
	{
		return this.treasuresTapped;
	}

	internal void SetTreasuresTapped(int value)
	{
		this.treasuresTapped = value;
	}

	private int pvpBattles;
	internal int GetPvpBattles()
	{
		return this.pvpBattles;
	}

	internal void SetPvpBattles(int value)
	{
		this.pvpBattles = value;
	}

	private int pvpDefends;
	internal int GetPvpDefends()
	{
		return this.pvpDefends;
	}

	internal void SetPvpDefends(int value)
	{
		this.pvpDefends = value;
	}

	private int dailyMissionSessionCount;
	internal int GetDailyMissionSessionCount()
	{
		return this.dailyMissionSessionCount;
	}

	internal void SetDailyMissionSessionCount(int value)
	{
		this.dailyMissionSessionCount = value;
	}

	private int completedDailies;
	internal int GetCompletedDailies()
	{
		return this.completedDailies;
	}

	internal void SetCompletedDailies(int value)
	{
		this.completedDailies = value;
	}

	private int eventAnimalTreasure;
	internal int GetEventAnimalTreasure()
	{
		return this.eventAnimalTreasure;
	}

	internal void SetEventAnimalTreasure(int value)
	{
		this.eventAnimalTreasure = value;
	}

	private int eventAnimalCatch;
	internal int GetEventAnimalCatch()
	{
		return this.eventAnimalCatch;
	}

	internal void SetEventAnimalCatch(int value)
	{
		this.eventAnimalCatch = value;
	}

	/// <summary>
	/// This field and the four after it (eventCurrencyCollected, eventCurrencyBought,
	/// eventCurrencySpent, packsBought) are public as well as having accessors. Other code may
	/// write them directly, and both routes touch the same field. They are analytics positions 33
	/// to 37.
	/// </summary>
	public int videosWatched;
	internal int GetVideosWatched()
	{
		return this.videosWatched;
	}

	internal void SetVideosWatched(int value)
	{
		this.videosWatched = value;
	}

	public int eventCurrencyCollected;
	internal int GetEventCurrencyCollected()
	{
		return this.eventCurrencyCollected;
	}

	internal void SetEventCurrencyCollected(int value)
	{
		this.eventCurrencyCollected = value;
	}

	public int eventCurrencyBought;
	internal int GetEventCurrencyBought()
	{
		return this.eventCurrencyBought;
	}

	internal void SetEventCurrencyBought(int value)
	{
		this.eventCurrencyBought = value;
	}

	public int eventCurrencySpent;
	internal int GetEventCurrencySpent()
	{
		return this.eventCurrencySpent;
	}

	internal void SetEventCurrencySpent(int value)
	{
		this.eventCurrencySpent = value;
	}

	public int packsBought;
	internal int GetPacksBought()
	{
		return this.packsBought;
	}

	internal void SetPacksBought(int value)
	{
		this.packsBought = value;
	}

	/// <summary>
	/// Starts empty rather than null and is not part of either packed string.
	/// </summary>
	private string lastPurchaseId = string.Empty;
	internal string GetLastPurchaseId()
	{
		return this.lastPurchaseId;
	}

	internal void SetLastPurchaseId(string value)
	{
		this.lastPurchaseId = value;
	}

	/// <summary>
	/// A property over consumablesDonated, which is declared further down. Both GetAnalyticsData
	/// and SetAnalyticsData go through this property for analytics position 38 rather than touching
	/// the field.
	/// </summary>
	public int ConsumablesDonated
	{
		get
		{
			return this.consumablesDonated;
		}
		set
		{
			this.consumablesDonated = value;
		}
	}

	/// <summary>
	/// Unlike most strings in this class, inviteCode and referrerCode have no initializer, so they
	/// are null until set. Callers that concatenate or compare them should expect null on a fresh
	/// instance.
	/// </summary>
	private string inviteCode;
	internal string GetInviteCode()
	{
		return this.inviteCode;
	}

	internal void SetInviteCode(string value)
	{
		this.inviteCode = value;
	}

	private string referrerCode;
	internal string GetReferrerCode()
	{
		return this.referrerCode;
	}

	internal void SetReferrerCode(string value)
	{
		this.referrerCode = value;
	}

	private int consumablesDonated = 0;
	private DateTime lastDonationTime = DateTime.MinValue;
	internal DateTime GetLastDonationTime()
	{
		return this.lastDonationTime;
	}

	internal void SetLastDonationTime(DateTime value)
	{
		this.lastDonationTime = value;
	}

	/// <summary>
	/// A public flag that SetRatingData raises when the stored rating string is missing or shorter
	/// than 13 characters. No member of this class clears it, so once it is true it stays true on
	/// this instance unless other code resets it.
	/// </summary>
	public bool initRating;
	private int sessionCount;
	internal int GetSessionCount()
	{
		return this.sessionCount;
	}

	internal void SetSessionCount(int value)
	{
		this.sessionCount = value;
	}

	/// <summary>
	/// Packs the seven rating settings in RatingNames order, booleans as 1 or 0 and counters as
	/// their integer text, joined by '|'. With the defaults (true, true, true, false, 0, 0, 4) the
	/// result is "1|1|1|0|0|0|4". The result is also stored in ratingData, replacing whatever
	/// SetRatingData last stored there.
	/// </summary>
	internal string GetRatingData()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append((!this.shouldRate) ? 0 : 1);
		stringBuilder.Append('|');
		stringBuilder.Append((!this.rateOnVictory) ? 0 : 1);
		stringBuilder.Append('|');
		stringBuilder.Append((!this.rateOnLevelUp) ? 0 : 1);
		stringBuilder.Append('|');
		stringBuilder.Append((!this.showRatePopup) ? 0 : 1);
		stringBuilder.Append('|');
		stringBuilder.Append(this.ratePopUpCounter);
		stringBuilder.Append('|');
		stringBuilder.Append(this.rateSessionCounter);
		stringBuilder.Append('|');
		stringBuilder.Append(this.rateLevelCriterion);
		this.ratingData = stringBuilder.ToString();
		return this.ratingData;
	}

	/// <summary>
	/// Holds the last string built or received for each packed group. Both Get methods rebuild from
	/// the fields instead of returning these cached values.
	/// </summary>
	private string analyticsData = string.Empty;
	private string ratingData = string.Empty;
	/// <summary>
	/// The raw value is stored in ratingData before any checks, so it is kept even if it is
	/// rejected or only partly parsed.
	/// </summary>
	internal void SetRatingData(string value)
	{
		this.ratingData = value;
		// Thirteen characters is the shortest string that can hold seven single-digit fields and
		// six separators, which is the length of the default "1|1|1|0|0|0|4". Anything shorter,
		// including null or empty, is treated as no saved data: initRating is set to true and
		// every rating field keeps its current value.
		if (string.IsNullOrEmpty(this.ratingData) || this.ratingData.Length < 13)
		{
			this.initRating = true;
			return;
		}
		string[] array = this.ratingData.Split(new char[]
		{
			'|'
		});
		if (array == null || array.Length <= 0)
		{
			return;
		}
		// Walks the seven RatingNames positions. A position that is missing or is not an int is
		// skipped, leaving its field as it was, and any fields past the seventh are ignored. For
		// example, "1|0|1|1|5|x|10|9" (16 characters) sets shouldRate true, rateOnVictory false,
		// rateOnLevelUp true, showRatePopup true, ratePopUpCounter 5, leaves rateSessionCounter
		// unchanged, sets rateLevelCriterion 10 and drops the trailing 9.
		for (int i = 0; i < 7; i++)
		{
			int num;
			if (array.Length > i && int.TryParse(array[i], out num))
			{
				// The loop index is cast straight to RatingNames, so this switch depends on the
				// enum members keeping the values 0 to 6 in the same order as GetRatingData writes
				// them.
				switch ((RatingNames)i)
				{
				case RatingNames.ShouldRate:
					// Any non-zero number counts as true, so "2" or "-1" also sets the flag; only
					// "0" clears it. GetRatingData writes only 1 or 0, so such values do not
					// survive a later save unchanged.
					this.shouldRate = (num != 0);
					break;
				case RatingNames.Victory:
					this.rateOnVictory = (num != 0);
					break;
				case RatingNames.LevelUp:
					this.rateOnLevelUp = (num != 0);
					break;
				case RatingNames.ShowPopup:
					this.showRatePopup = (num != 0);
					break;
				case RatingNames.PopUpCounter:
					this.ratePopUpCounter = num;
					break;
				case RatingNames.SessionCounter:
					this.rateSessionCounter = num;
					break;
				case RatingNames.LevelCriterion:
					this.rateLevelCriterion = num;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Packs forty counters into a '|'-separated string in AnalyticNames order, from GoldEarnedPvP
	/// at position 0 to AfterTutorialSteps at 39. It stores the result in analyticsData and returns
	/// it. SetAnalyticsData reads positions through the same enum, so a counter added or moved here
	/// must be added or moved at the same index in AnalyticNames and in the switch below.
	/// </summary>
	internal string GetAnalyticsData()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(this.goldEarnedPvP);
		stringBuilder.Append('|');
		stringBuilder.Append(this.rumEarnedPvP);
		stringBuilder.Append('|');
		stringBuilder.Append(this.skullsEarnedPvP);
		stringBuilder.Append('|');
		stringBuilder.Append(this.goldEarnedPvE);
		stringBuilder.Append('|');
		stringBuilder.Append(this.rumEarnedPvE);
		stringBuilder.Append('|');
		stringBuilder.Append(this.skullsEarnedPvE);
		stringBuilder.Append('|');
		stringBuilder.Append(this.goldSpent);
		stringBuilder.Append('|');
		stringBuilder.Append(this.rumSpent);
		stringBuilder.Append('|');
		stringBuilder.Append(this.skullsSpent);
		stringBuilder.Append('|');
		stringBuilder.Append(this.fteFlags);
		stringBuilder.Append('|');
		stringBuilder.Append(this.currentTutorialStep);
		stringBuilder.Append('|');
		stringBuilder.Append(this.treasuresBuried);
		stringBuilder.Append('|');
		stringBuilder.Append(this.treasuresTapped);
		stringBuilder.Append('|');
		stringBuilder.Append(this.friendsVisited);
		stringBuilder.Append('|');
		stringBuilder.Append(this.pvpBattles);
		stringBuilder.Append('|');
		stringBuilder.Append(this.pvpDefends);
		stringBuilder.Append('|');
		stringBuilder.Append(this.completedDailies);
		stringBuilder.Append('|');
		// Floored on write, so a level play time of 59.9 is reported as 59.
		stringBuilder.Append(Mathf.FloorToInt(this.levelPlayTime));
		stringBuilder.Append('|');
		stringBuilder.Append(this.lastCampaignCompleted);
		stringBuilder.Append('|');
		stringBuilder.Append(Mathf.FloorToInt(this.dailyMissionPlayTime));
		stringBuilder.Append('|');
		stringBuilder.Append(this.dailyMissionSessionCount);
		stringBuilder.Append('|');
		stringBuilder.Append(this.iapMade);
		stringBuilder.Append('|');
		stringBuilder.Append(this.brawlBattleCount);
		stringBuilder.Append('|');
		stringBuilder.Append(this.multiplayerWins);
		stringBuilder.Append('|');
		stringBuilder.Append(this.multiplayerDefeats);
		stringBuilder.Append('|');
		stringBuilder.Append(this.consumablesBrewed);
		stringBuilder.Append('|');
		stringBuilder.Append(this.consumablesUpgraded);
		stringBuilder.Append('|');
		stringBuilder.Append(this.goldPurchased);
		stringBuilder.Append('|');
		stringBuilder.Append(this.rumPurchased);
		stringBuilder.Append('|');
		stringBuilder.Append(this.shieldPurchased);
		stringBuilder.Append('|');
		stringBuilder.Append(this.supportPresses);
		stringBuilder.Append('|');
		stringBuilder.Append(this.eventAnimalTreasure);
		stringBuilder.Append('|');
		stringBuilder.Append(this.eventAnimalCatch);
		stringBuilder.Append('|');
		stringBuilder.Append(this.videosWatched);
		stringBuilder.Append('|');
		stringBuilder.Append(this.eventCurrencyCollected);
		stringBuilder.Append('|');
		stringBuilder.Append(this.eventCurrencyBought);
		stringBuilder.Append('|');
		stringBuilder.Append(this.eventCurrencySpent);
		stringBuilder.Append('|');
		stringBuilder.Append(this.packsBought);
		stringBuilder.Append('|');
		stringBuilder.Append(this.ConsumablesDonated);
		stringBuilder.Append('|');
		// A static value owned by PirateEventCreator, not by this instance. Every PlayerData
		// writes the same number here, and loading any instance's analytics string replaces it for
		// all of them.
		stringBuilder.Append(PirateEventCreator.afterTutorialStepNumber);
		this.analyticsData = stringBuilder.ToString();
		return this.analyticsData;
	}

	public static int PLAYER_DATA_VERSION = 16;
	internal void SetAnalyticsData(string value)
	{
		// The raw string is kept in analyticsData until GetAnalyticsData rebuilds it, even if it
		// does not parse. Unlike SetRatingData there is no minimum length and no flag: empty input
		// simply returns, and a short string such as "5|7" sets only goldEarnedPvP to 5 and
		// rumEarnedPvP to 7, leaving every other counter as it was.
		this.analyticsData = value;
		if (string.IsNullOrEmpty(this.analyticsData))
		{
			return;
		}
		string[] array = this.analyticsData.Split(new char[]
		{
			'|'
		});
		if (array == null || array.Length <= 0)
		{
			return;
		}
		// Forty is the number of AnalyticNames members before MAX, and MAX itself equals 40. This
		// literal has to be raised along with the enum, or new trailing positions will be written
		// by GetAnalyticsData but ignored on load.
		for (int i = 0; i < 40; i++)
		{
			int num;
			// Missing or non-integer positions are skipped, and their fields keep their current
			// values. For example, in "3||5" the empty middle position fails TryParse, so
			// goldEarnedPvP becomes 3, rumEarnedPvP is left alone and skullsEarnedPvP becomes 5.
			if (array.Length > i && int.TryParse(array[i], out num))
			{
				switch ((AnalyticNames)i)
				{
				case AnalyticNames.GoldEarnedPvP:
					this.goldEarnedPvP = num;
					break;
				case AnalyticNames.RumEarnedPvP:
					this.rumEarnedPvP = num;
					break;
				case AnalyticNames.SkullsEarnedPvP:
					this.skullsEarnedPvP = num;
					break;
				case AnalyticNames.GoldEarnedPvE:
					this.goldEarnedPvE = num;
					break;
				case AnalyticNames.RumEarnedPvE:
					this.rumEarnedPvE = num;
					break;
				case AnalyticNames.SkullsEarnedPvE:
					this.skullsEarnedPvE = num;
					break;
				case AnalyticNames.GoldSpent:
					this.goldSpent = num;
					break;
				case AnalyticNames.RumSpent:
					this.rumSpent = num;
					break;
				case AnalyticNames.SkullsSpent:
					this.skullsSpent = num;
					break;
				case AnalyticNames.FTEFlags:
					this.fteFlags = num;
					break;
				case AnalyticNames.CurrentTutorialStep:
					this.currentTutorialStep = num;
					break;
				case AnalyticNames.TreasuresBuried:
					this.treasuresBuried = num;
					break;
				case AnalyticNames.TreasuresTapped:
					this.treasuresTapped = num;
					break;
				case AnalyticNames.FriendsVisited:
					this.friendsVisited = num;
					break;
				case AnalyticNames.PVPBattles:
					this.pvpBattles = num;
					break;
				case AnalyticNames.PVPDefends:
					this.pvpDefends = num;
					break;
				case AnalyticNames.CompletedDailies:
					this.completedDailies = num;
					break;
				// The two float play times come back as whole numbers because GetAnalyticsData
				// floored them when writing.
				case AnalyticNames.LevelPlayTime:
					this.levelPlayTime = (float)num;
					break;
				case AnalyticNames.LastCampaingCompleted:
					this.lastCampaignCompleted = num;
					break;
				case AnalyticNames.DailyMissionPlayTime:
					this.dailyMissionPlayTime = (float)num;
					break;
				case AnalyticNames.DailyMissionSessionCount:
					this.dailyMissionSessionCount = num;
					break;
				case AnalyticNames.IapMade:
					this.iapMade = num;
					break;
				case AnalyticNames.BrawlBattleCount:
					this.brawlBattleCount = num;
					break;
				case AnalyticNames.MultiplayerWins:
					this.multiplayerWins = num;
					break;
				case AnalyticNames.MultiplayerDefeats:
					this.multiplayerDefeats = num;
					break;
				case AnalyticNames.ConsumablesBrewed:
					this.consumablesBrewed = num;
					break;
				case AnalyticNames.ConsumablesUpgraded:
					this.consumablesUpgraded = num;
					break;
				case AnalyticNames.GoldPurchased:
					this.goldPurchased = num;
					break;
				case AnalyticNames.RumPurchased:
					this.rumPurchased = num;
					break;
				case AnalyticNames.ShieldPurchased:
					this.shieldPurchased = num;
					break;
				case AnalyticNames.SupportPresses:
					this.supportPresses = num;
					break;
				case AnalyticNames.EventAnimalTreasure:
					this.eventAnimalTreasure = num;
					break;
				case AnalyticNames.EventAnimalCatch:
					this.eventAnimalCatch = num;
					break;
				case AnalyticNames.VideosWatched:
					this.videosWatched = num;
					break;
				case AnalyticNames.EventCurrencyCollected:
					this.eventCurrencyCollected = num;
					break;
				case AnalyticNames.EventCurrencyBought:
					this.eventCurrencyBought = num;
					break;
				case AnalyticNames.EventCurrencySpent:
					this.eventCurrencySpent = num;
					break;
				case AnalyticNames.PacksBought:
					this.packsBought = num;
					break;
				case AnalyticNames.ConsumablesDonated:
					this.ConsumablesDonated = num;
					break;
				case AnalyticNames.AfterTutorialSteps:
					// Writes the shared static, so the last instance loaded decides this value for
					// the whole program.
					PirateEventCreator.afterTutorialStepNumber = num;
					break;
				}
			}
		}
	}

	private DateTime analyticsResetTime = NetworkManager.GetCurrentUTCTime();
	internal DateTime GetAnalyticsResetTime()
	{
		return this.analyticsResetTime;
	}

	internal void SetAnalyticsResetTime(DateTime value)
	{
		this.analyticsResetTime = value;
	}

	/// <summary>
	/// Analytics position 18. lastCampaignCompleted and the counters declared after it down to
	/// supportPresses are set from that string on load.
	/// </summary>
	private int lastCampaignCompleted = 0;
	internal int GetLastCampaignCompleted()
	{
		return this.lastCampaignCompleted;
	}

	internal void SetLastCampaignCompleted(int value)
	{
		this.lastCampaignCompleted = value;
	}

	/// <summary>
	/// iapMade through supportPresses fill analytics positions 21 to 30. Their declaration order
	/// here differs from the string order: shieldPurchased is declared before goldPurchased and
	/// rumPurchased but written after them, at 29 against 27 and 28. AnalyticNames, not the order
	/// of the fields, decides where each value goes.
	/// </summary>
	private int iapMade;
	internal int GetIapMade()
	{
		return this.iapMade;
	}

	internal void SetIapMade(int value)
	{
		this.iapMade = value;
	}

	private int brawlBattleCount = 0;
	internal int GetBrawlBattleCount()
	{
		return this.brawlBattleCount;
	}

	internal void SetBrawlBattleCount(int value)
	{
		this.brawlBattleCount = value;
	}

	private int multiplayerWins = 0;
	internal int GetMultiplayerWins()
	{
		return this.multiplayerWins;
	}

	internal void SetMultiplayerWins(int value)
	{
		this.multiplayerWins = value;
	}

	private int multiplayerDefeats;
	internal int GetMultiplayerDefeats()
	{
		return this.multiplayerDefeats;
	}

	internal void SetMultiplayerDefeats(int value)
	{
		this.multiplayerDefeats = value;
	}

	private int consumablesBrewed = 0;
	internal int GetConsumablesBrewed()
	{
		return this.consumablesBrewed;
	}

	internal void SetConsumablesBrewed(int value)
	{
		this.consumablesBrewed = value;
	}

	private int consumablesUpgraded = 0;
	internal int GetConsumablesUpgraded()
	{
		return this.consumablesUpgraded;
	}

	internal void SetConsumablesUpgraded(int value)
	{
		this.consumablesUpgraded = value;
	}

	private int shieldPurchased = 0;
	internal int GetShieldPurchased()
	{
		return this.shieldPurchased;
	}

	internal void SetShieldPurchased(int value)
	{
		this.shieldPurchased = value;
	}

	private int goldPurchased = 0;
	internal int GetGoldPurchased()
	{
		return this.goldPurchased;
	}

	internal void SetGoldPurchased(int value)
	{
		this.goldPurchased = value;
	}

	private int rumPurchased = 0;
	internal int GetRumPurchased()
	{
		return this.rumPurchased;
	}

	internal void SetRumPurchased(int value)
	{
		this.rumPurchased = value;
	}

	private int supportPresses;
	internal int GetSupportPresses()
	{
		return this.supportPresses;
	}

	internal void SetSupportPresses(int value)
	{
		this.supportPresses = value;
	}

	private DateTime ratingCheckTime = NetworkManager.GetCurrentUTCTime();
	internal DateTime GetRatingCheckTime()
	{
		return this.ratingCheckTime;
	}

	internal void SetRatingCheckTime(DateTime value)
	{
		this.ratingCheckTime = value;
	}

	/// <summary>
	/// Starts true, unlike the other bool fields in this class, which default to false.
	/// </summary>
	private bool notificationsEnabled = true;
	internal bool GetNotificationsEnabled()
	{
		return this.notificationsEnabled;
	}

	internal void SetNotificationsEnabled(bool value)
	{
		this.notificationsEnabled = value;
	}

	/// <summary>
	/// leaderboardRank, leaderboardScore and leaderboardSeason are independent ints starting at 0,
	/// and nothing here checks that a rank belongs to the stored season.
	/// </summary>
	private int leaderboardRank = 0;
	internal int GetLeaderboardRank()
	{
		return this.leaderboardRank;
	}

	internal void SetLeaderboardRank(int value)
	{
		this.leaderboardRank = value;
	}

	private int leaderboardScore = 0;
	internal int GetLeaderboardScore()
	{
		return this.leaderboardScore;
	}

	internal void SetLeaderboardScore(int value)
	{
		this.leaderboardScore = value;
	}

	private int leaderboardSeason = 0;
	internal int GetLeaderboardSeason()
	{
		return this.leaderboardSeason;
	}

	internal void SetLeaderboardSeason(int value)
	{
		this.leaderboardSeason = value;
	}

	/// <summary>
	/// The four linked-account strings have no initializer, so they are null until set, unlike the
	/// identity strings at the top of the class, which start empty.
	/// </summary>
	private string linkedAccountId;
	internal string GetLinkedAccountId()
	{
		return this.linkedAccountId;
	}

	internal void SetLinkedAccountId(string value)
	{
		this.linkedAccountId = value;
	}

	private string linkedAccountName;
	internal string GetLinkedAccountName()
	{
		return this.linkedAccountName;
	}

	internal void SetLinkedAccountName(string value)
	{
		this.linkedAccountName = value;
	}

	private string linkedAccountType;
	internal string GetLinkedAccountType()
	{
		return this.linkedAccountType;
	}

	internal void SetLinkedAccountType(string value)
	{
		this.linkedAccountType = value;
	}

	private string linkedAccountToken;
	internal string GetLinkedAccountToken()
	{
		return this.linkedAccountToken;
	}

	internal void SetLinkedAccountToken(string value)
	{
		this.linkedAccountToken = value;
	}

	/// <summary>
	/// End dates are keyed by the decimal text of a numeric id. The dictionary is filled only by
	/// ReadTimedEndDates and nothing in this class removes entries, so a date that has passed stays
	/// until a later read replaces it.
	/// </summary>
	private Dictionary<string, DateTime> timedEndDates = new Dictionary<string, DateTime>();
	/// <summary>
	/// Reads only the fields "1", "2" and "7" from data and ignores any others. A key missing from
	/// data leaves its earlier entry in place rather than removing it, so reading a payload that
	/// has only "2" keeps the old "1" and "7" dates. data must not be null, since HasField is
	/// called on it directly.
	/// </summary>
	internal void ReadTimedEndDates(JSONObject data)
	{
		foreach (string key in new string[] { "1", "2", "7" })
		{
			if (data.HasField(key))
			{
				// Each date is parsed with NetworkManager.ParseDateTimeString from the field's string value.
				DateTime endDate = NetworkManager.ParseDateTimeString(data[key].str);
				// Updates an existing entry or adds a new one, so reading the same key again on
				// later loads does not throw the duplicate-key exception that Dictionary.Add alone
				// would raise.
				if (this.timedEndDates.ContainsKey(key))
				{
					this.timedEndDates[key] = endDate;
				}
				else
				{
					this.timedEndDates.Add(key, endDate);
				}
			}
		}
	}

	/// <summary>
	/// The id is turned into its decimal text to match the keys stored by ReadTimedEndDates; for
	/// example, 7 looks up "7". With no entry, NetworkManager.GetCurrentUTCTime() is returned instead of a stored
	/// date.
	/// </summary>
	internal DateTime GetTimedEndDate(int id)
	{
		string key = id.ToString();
		if (this.timedEndDates.ContainsKey(key))
		{
			return this.timedEndDates[key];
		}
		return NetworkManager.GetCurrentUTCTime();
	}

	/// <summary>
	/// Active means the end date is strictly later than NetworkManager.GetCurrentUTCTime(). An end date equal to
	/// that value counts as inactive.
	/// </summary>
	internal bool IsTimedActive(int id)
	{
		// For an id with no entry, GetTimedEndDate returns one reading of the current time, and
		// that is compared with a second reading taken after it, so the result is false unless the
		// second reading comes out earlier than the first.
		return this.GetTimedEndDate(id) > NetworkManager.GetCurrentUTCTime();
	}

	/// <summary>
	/// These are the seven values packed by GetRatingData and restored by SetRatingData, declared
	/// in the same order as the string. Their defaults are true, true, true, false, 0, 0 and 4.
	/// </summary>
	private bool shouldRate = true;
	internal bool GetShouldRate()
	{
		return this.shouldRate;
	}

	internal void SetShouldRate(bool value)
	{
		this.shouldRate = value;
	}

	private bool rateOnVictory = true;
	internal bool GetRateOnVictory()
	{
		return this.rateOnVictory;
	}

	internal void SetRateOnVictory(bool value)
	{
		this.rateOnVictory = value;
	}

	private bool rateOnLevelUp = true;
	internal bool GetRateOnLevelUp()
	{
		return this.rateOnLevelUp;
	}

	internal void SetRateOnLevelUp(bool value)
	{
		this.rateOnLevelUp = value;
	}

	private bool showRatePopup;
	internal bool GetShowRatePopup()
	{
		return this.showRatePopup;
	}

	internal void SetShowRatePopup(bool value)
	{
		this.showRatePopup = value;
	}

	private int ratePopUpCounter = 0;
	internal int GetRatePopUpCounter()
	{
		return this.ratePopUpCounter;
	}

	internal void SetRatePopUpCounter(int value)
	{
		this.ratePopUpCounter = value;
	}

	private int rateSessionCounter = 0;
	internal int GetRateSessionCounter()
	{
		return this.rateSessionCounter;
	}

	internal void SetRateSessionCounter(int value)
	{
		this.rateSessionCounter = value;
	}

	private int rateLevelCriterion = 4;
	internal int GetRateLevelCriterion()
	{
		return this.rateLevelCriterion;
	}

	internal void SetRateLevelCriterion(int value)
	{
		this.rateLevelCriterion = value;
	}

	/// <summary>
	/// Each member's value is its field's position in the rating string. SetRatingData casts its
	/// loop index to this enum, so the members must stay in this order and number seven to match
	/// that loop's bound.
	/// </summary>
	public enum RatingNames
	{
		ShouldRate,
		Victory,
		LevelUp,
		ShowPopup,
		PopUpCounter,
		SessionCounter,
		LevelCriterion
	}

	/// <summary>
	/// Returned as the live list, with no copy and no setter, so callers add and remove offer ids
	/// directly on this instance's list, and any change they make is visible to every later caller.
	/// </summary>
	private List<string> shownOfferIds = new List<string>();
	internal List<string> GetShownOfferIds()
	{
		return this.shownOfferIds;
	}

	/// <summary>
	/// Each member's value is a position in the analytics string, from 0 to 39. MAX does not name a
	/// field; its value of 40 equals the number of fields and the loop bound used by
	/// SetAnalyticsData.
	/// </summary>
	public enum AnalyticNames
	{
		GoldEarnedPvP,
		RumEarnedPvP,
		SkullsEarnedPvP,
		GoldEarnedPvE,
		RumEarnedPvE,
		SkullsEarnedPvE,
		GoldSpent,
		RumSpent,
		SkullsSpent,
		FTEFlags,
		CurrentTutorialStep,
		TreasuresBuried,
		TreasuresTapped,
		FriendsVisited,
		PVPBattles,
		PVPDefends,
		CompletedDailies,
		LevelPlayTime,
		LastCampaingCompleted,
		DailyMissionPlayTime,
		DailyMissionSessionCount,
		IapMade,
		BrawlBattleCount,
		MultiplayerWins,
		MultiplayerDefeats,
		ConsumablesBrewed,
		ConsumablesUpgraded,
		GoldPurchased,
		RumPurchased,
		ShieldPurchased,
		SupportPresses,
		EventAnimalTreasure,
		EventAnimalCatch,
		VideosWatched,
		EventCurrencyCollected,
		EventCurrencyBought,
		EventCurrencySpent,
		PacksBought,
		ConsumablesDonated,
		AfterTutorialSteps,
		MAX
	}

	/// <summary>
	/// Hero and ship ids start at -1, while flag and figurehead ids start at 0. Code that tests
	/// whether one of these has been set must compare against the matching default.
	/// </summary>
	private int selectedHeroId = -1;
	internal int GetSelectedHeroId()
	{
		return this.selectedHeroId;
	}

	internal void SetSelectedHeroId(int value)
	{
		this.selectedHeroId = value;
	}

	private int selectedShipId = -1;
	internal int GetSelectedShipId()
	{
		return this.selectedShipId;
	}

	internal void SetSelectedShipId(int value)
	{
		this.selectedShipId = value;
	}

	private int selectedFlagId;
	internal int GetSelectedFlagId()
	{
		return this.selectedFlagId;
	}

	internal void SetSelectedFlagId(int value)
	{
		this.selectedFlagId = value;
	}

	private int selectedFigureheadId;
	internal int GetSelectedFigureheadId()
	{
		return this.selectedFigureheadId;
	}

	internal void SetSelectedFigureheadId(int value)
	{
		this.selectedFigureheadId = value;
	}

	private int bountyCount = 0;
	internal int GetBountyCount()
	{
		return this.bountyCount;
	}

	internal void SetBountyCount(int value)
	{
		this.bountyCount = value;
	}

	private int bountyTargetId;
	internal int GetBountyTargetId()
	{
		return this.bountyTargetId;
	}

	internal void SetBountyTargetId(int value)
	{
		this.bountyTargetId = value;
	}

	/// <summary>
	/// "mansionlevel" in the saved profile.
	/// </summary>
	private int mansionLevel = 1;
	internal int GetMansionLevel()
	{
		return this.mansionLevel;
	}

	internal void SetMansionLevel(int value)
	{
		this.mansionLevel = value;
	}

	/// <summary>
	/// "lighthouse_level" in the saved profile.
	/// </summary>
	private int towerLevel = 0;
	internal int GetTowerLevel()
	{
		return this.towerLevel;
	}

	internal void SetTowerLevel(int value)
	{
		this.towerLevel = value;
	}

	/// <summary>
	/// "tribechatid" in the saved profile.
	/// </summary>
	private string tribeChatId = string.Empty;
	internal string GetTribeChatID()
	{
		return this.tribeChatId;
	}

	internal void SetTribeChatID(string value)
	{
		this.tribeChatId = value;
	}

	/// <summary>
	/// "tribe" in the player props; the tribe's basic info is held apart in tribe.
	/// </summary>
	private string tribeId = string.Empty;
	internal string GetTribeId()
	{
		return this.tribeId;
	}

	internal void SetTribeId(string value)
	{
		this.tribeId = value;
	}

	/// <summary>
	/// "walllevel" in the saved profile.
	/// </summary>
	private int shieldLevel = 1;
	internal int GetShieldLevel()
	{
		return this.shieldLevel;
	}

	internal void SetShieldLevel(int value)
	{
		this.shieldLevel = value;
	}

	/// <summary>
	/// "shield": when the player's immunity ends.
	/// </summary>
	private DateTime shieldEndTime = DateTime.MinValue;
	/// <summary>
	/// Takes and returns a DateTime, not a count of seconds, and stores it unchanged. The default
	/// of MinValue is far in the past.
	/// </summary>
	internal DateTime GetShieldEndTimeSeconds()
	{
		return this.shieldEndTime;
	}

	internal void SetShieldEndTimeSeconds(DateTime value)
	{
		this.shieldEndTime = value;
	}

	/// <summary>
	/// "total_play_time" in the saved profile, over all sessions.
	/// </summary>
	private float totalPlayTime = 0f;
	internal float GetTotalPlayTime()
	{
		return this.totalPlayTime;
	}

	internal void SetTotalPlayTime(float value)
	{
		this.totalPlayTime = value;
	}

	/// <summary>
	/// "tutorial_started" in the saved profile.
	/// </summary>
	private DateTime tutorialStartTime = DateTime.MinValue;
	internal DateTime GetTutorialStartTime()
	{
		return this.tutorialStartTime;
	}

	internal void SetTutorialStartTime(DateTime value)
	{
		this.tutorialStartTime = value;
	}

	/// <summary>
	/// "pirate_level_flags" in the saved profile.
	/// </summary>
	private string pirateLevelFlags = string.Empty;
	internal string GetPirateLevelFlags()
	{
		return this.pirateLevelFlags;
	}

	internal void SetPirateLevelFlags(string value)
	{
		this.pirateLevelFlags = value;
	}

	/// <summary>
	/// "support_id" in the saved profile.
	/// </summary>
	private string supportId = string.Empty;
	internal string GetSupportId()
	{
		return this.supportId;
	}

	internal void SetSupportId(string value)
	{
		this.supportId = value;
	}

	/// <summary>
	/// "lang" in the saved profile.
	/// </summary>
	private string language = "EN";
	internal string GetLanguage()
	{
		return this.language;
	}

	internal void SetLanguage(string value)
	{
		this.language = value;
	}

	/// <summary>
	/// "retention_id" in the saved profile.
	/// </summary>
	private string retentionReward = string.Empty;
	internal string GetRetentionReward()
	{
		return this.retentionReward;
	}

	internal void SetRetentionReward(string value)
	{
		this.retentionReward = value;
	}

	/// <summary>
	/// "_offline_id" in the loaded profile.
	/// </summary>
	private string offlineDataLogin = string.Empty;
	internal string GetOfflineDataLogin()
	{
		return this.offlineDataLogin;
	}

	internal void SetOfflineDataLogin(string value)
	{
		this.offlineDataLogin = value;
	}

	/// <summary>
	/// "samsung_free_used" in the loaded profile.
	/// </summary>
	private bool samsungPurchaseUsed = false;
	internal bool GetSamsungPurchaseUsed()
	{
		return this.samsungPurchaseUsed;
	}

	internal void SetSamsungPurchaseUsed(bool value)
	{
		this.samsungPurchaseUsed = value;
	}

	/// <summary>
	/// "barrels_sent" in the loaded profile.
	/// </summary>
	private int barrelsSent = 0;
	internal int GetBarrelsSent()
	{
		return this.barrelsSent;
	}

	internal void SetBarrelsSent(int value)
	{
		this.barrelsSent = value;
	}

	/// <summary>
	/// "barrels_received" in the loaded profile.
	/// </summary>
	private int barrelsRecv = 0;
	internal int GetBarrelsRecv()
	{
		return this.barrelsRecv;
	}

	internal void SetBarrelsRecv(int value)
	{
		this.barrelsRecv = value;
	}

	/// <summary>
	/// "leader_resets" in the loaded profile.
	/// </summary>
	private int leaderResetCount = 0;
	internal int GetLeaderResetCount()
	{
		return this.leaderResetCount;
	}

	internal void SetLeaderResetCount(int value)
	{
		this.leaderResetCount = value;
	}

	/// <summary>
	/// "leader_respawntime" in the loaded profile.
	/// </summary>
	private DateTime leaderRespawnTime = DateTime.MinValue;
	internal void SetLeaderRespawnTime(DateTime value)
	{
		this.leaderRespawnTime = value;
	}

	/// <summary>
	/// "failed_attacks_in_row" in the loaded profile.
	/// </summary>
	private int straightFailedAttacks = 0;
	internal int GetStraightFailedAttacks()
	{
		return this.straightFailedAttacks;
	}

	internal void SetStraightFailedAttacks(int value)
	{
		this.straightFailedAttacks = value;
	}

	/// <summary>
	/// "failed_defences_in_row" in the loaded profile.
	/// </summary>
	private int straightFailedDefenses = 0;
	internal int GetStraightFailedDefenses()
	{
		return this.straightFailedDefenses;
	}

	internal void SetStraightFailedDefenses(int value)
	{
		this.straightFailedDefenses = value;
	}

	/// <summary>
	/// "brawl_lvl": the league the player brawls in, -1 before one is assigned.
	/// </summary>
	private int brawlLvl = -1;
	internal int GetBrawlLvl()
	{
		return this.brawlLvl;
	}

	internal void SetBrawlLvl(int value)
	{
		this.brawlLvl = value;
	}

	/// <summary>
	/// "brawl_nr": the brawl group number, -1 when none.
	/// </summary>
	private int brawlNr = -1;
	internal int GetBrawlNr()
	{
		return this.brawlNr;
	}

	internal void SetBrawlNr(int value)
	{
		this.brawlNr = value;
	}

	/// <summary>
	/// "brawl_skull": the skull reward of the last brawl.
	/// </summary>
	private int brawlSkull = 0;
	internal int GetBrawlSkull()
	{
		return this.brawlSkull;
	}

	internal void SetBrawlSkull(int value)
	{
		this.brawlSkull = value;
	}

	/// <summary>
	/// "brawl_prevLVL": the league of the last brawl.
	/// </summary>
	private int brawlPrevLvl = 0;
	internal int GetBrawlPrevLvl()
	{
		return this.brawlPrevLvl;
	}

	internal void SetBrawlPrevLvl(int value)
	{
		this.brawlPrevLvl = value;
	}

	/// <summary>
	/// "brawl_prevPOS": the rank reached in the last brawl.
	/// </summary>
	private int brawlPrevPos = 0;
	internal int GetBrawlPrevPos()
	{
		return this.brawlPrevPos;
	}

	internal void SetBrawlPrevPos(int value)
	{
		this.brawlPrevPos = value;
	}

	/// <summary>
	/// "brawl_pts": the brawl points of the running brawl.
	/// </summary>
	private int brawlPoolPoints = 0;
	internal int GetBrawlPoolPoints()
	{
		return this.brawlPoolPoints;
	}

	internal void SetBrawlPoolPoints(int value)
	{
		this.brawlPoolPoints = value;
	}

	/// <summary>
	/// "gold_buff_end" in the saved profile.
	/// </summary>
	private DateTime coinBoostEndTime = DateTime.MinValue;
	/// <summary>
	/// Each boost is an end time plus a float amount, with no check that they are set together.
	/// With the defaults of MinValue and 0f, a fresh profile has every end time far in the past and
	/// every amount at zero.
	/// </summary>
	internal DateTime GetCoinBoostEndTime()
	{
		return this.coinBoostEndTime;
	}

	internal void SetCoinBoostEndTime(DateTime value)
	{
		this.coinBoostEndTime = value;
	}

	/// <summary>
	/// "gold_buff" in the saved profile.
	/// </summary>
	private float coinBoostAmount = 0f;
	internal float GetCoinBoostAmount()
	{
		return this.coinBoostAmount;
	}

	internal void SetCoinBoostAmount(float value)
	{
		this.coinBoostAmount = value;
	}

	/// <summary>
	/// "rum_buff_end" in the saved profile.
	/// </summary>
	private DateTime rumBoostEndTime = DateTime.MinValue;
	internal DateTime GetRumBoostEndTime()
	{
		return this.rumBoostEndTime;
	}

	internal void SetRumBoostEndTime(DateTime value)
	{
		this.rumBoostEndTime = value;
	}

	/// <summary>
	/// "rum_buff" in the saved profile.
	/// </summary>
	private float rumBoostAmount = 0f;
	internal float GetRumBoostAmount()
	{
		return this.rumBoostAmount;
	}

	internal void SetRumBoostAmount(float value)
	{
		this.rumBoostAmount = value;
	}

	/// <summary>
	/// "special_gold_buff_end" in the saved profile.
	/// </summary>
	private DateTime specialCoinBoostEndTime = DateTime.MinValue;
	internal DateTime GetSpecialCoinBoostEndTime()
	{
		return this.specialCoinBoostEndTime;
	}

	internal void SetSpecialCoinBoostEndTime(DateTime value)
	{
		this.specialCoinBoostEndTime = value;
	}

	/// <summary>
	/// "special_gold_buff" in the saved profile.
	/// </summary>
	private float specialCoinBoostAmount = 0f;
	internal float GetSpecialCoinBoostAmount()
	{
		return this.specialCoinBoostAmount;
	}

	internal void SetSpecialCoinBoostAmount(float value)
	{
		this.specialCoinBoostAmount = value;
	}

	/// <summary>
	/// "special_rum_buff_end" in the saved profile.
	/// </summary>
	private DateTime specialRumBoostEndTime = DateTime.MinValue;
	internal DateTime GetSpecialRumBoostEndTime()
	{
		return this.specialRumBoostEndTime;
	}

	internal void SetSpecialRumBoostEndTime(DateTime value)
	{
		this.specialRumBoostEndTime = value;
	}

	/// <summary>
	/// "special_rum_buff" in the saved profile.
	/// </summary>
	private float specialRumBoostAmount = 0f;
	internal float GetSpecialRumBoostAmount()
	{
		return this.specialRumBoostAmount;
	}

	internal void SetSpecialRumBoostAmount(float value)
	{
		this.specialRumBoostAmount = value;
	}

	/// <summary>
	/// "pearl_gold_buff_end" in the saved profile.
	/// </summary>
	private DateTime pearlCoinBoostEndTime = DateTime.MinValue;
	internal DateTime GetPearlCoinBoostEndTime()
	{
		return this.pearlCoinBoostEndTime;
	}

	internal void SetPearlCoinBoostEndTime(DateTime value)
	{
		this.pearlCoinBoostEndTime = value;
	}

	/// <summary>
	/// "pearl_gold_buff" in the saved profile.
	/// </summary>
	private float pearlCoinBoostAmount = 0f;
	internal float GetPearlCoinBoostAmount()
	{
		return this.pearlCoinBoostAmount;
	}

	internal void SetPearlCoinBoostAmount(float value)
	{
		this.pearlCoinBoostAmount = value;
	}

	/// <summary>
	/// "pearl_rum_buff_end" in the saved profile.
	/// </summary>
	private DateTime pearlRumBoostEndTime = DateTime.MinValue;
	internal DateTime GetPearlRumBoostEndTime()
	{
		return this.pearlRumBoostEndTime;
	}

	internal void SetPearlRumBoostEndTime(DateTime value)
	{
		this.pearlRumBoostEndTime = value;
	}

	/// <summary>
	/// "pearl_rum_buff" in the saved profile.
	/// </summary>
	private float pearlRumBoostAmount = 0f;
	internal float GetPearlRumBoostAmount()
	{
		return this.pearlRumBoostAmount;
	}

	internal void SetPearlRumBoostAmount(float value)
	{
		this.pearlRumBoostAmount = value;
	}

	/// <summary>
	/// "pearl_leaderxp_buff_end" in the loaded profile.
	/// </summary>
	private DateTime pearlLeaderXpBoostEndTime = DateTime.MinValue;
	internal DateTime GetPearlLeaderXpBoostEndTime()
	{
		return this.pearlLeaderXpBoostEndTime;
	}

	internal void SetPearlLeaderXpBoostEndTime(DateTime value)
	{
		this.pearlLeaderXpBoostEndTime = value;
	}

	/// <summary>
	/// When the next Facebook request may be sent.
	/// </summary>
	private DateTime nextSafeFacebookRequest = DateTime.MinValue;
	internal void SetNextSafeFacebookRequest(DateTime value)
	{
		this.nextSafeFacebookRequest = value;
	}

	/// <summary>
	/// Gold that belongs to the player but did not fit into the storages.
	/// </summary>
	private int pendingGold = 0;
	/// <summary>
	/// A plain int with no clamp and no obscuring, unlike gold. SetPendingGold can store a negative
	/// value, and nothing moves it into gold.
	/// </summary>
	internal int GetPendingGold()
	{
		return this.pendingGold;
	}

	internal void SetPendingGold(int value)
	{
		this.pendingGold = value;
	}

	/// <summary>
	/// Rum that belongs to the player but did not fit into the storages.
	/// </summary>
	private int pendingRum = 0;
	internal int GetPendingRum()
	{
		return this.pendingRum;
	}

	internal void SetPendingRum(int value)
	{
		this.pendingRum = value;
	}

	/// <summary>
	/// Gold added to the player in total.
	/// </summary>
	private int goldGained = 0;
	/// <summary>
	/// goldGained, rumGained and skullsGained are running totals that are set independently of the
	/// balances. SetGold and the other currency setters do not update them.
	/// </summary>
	internal int GetGoldGained()
	{
		return this.goldGained;
	}

	internal void SetGoldGained(int value)
	{
		this.goldGained = value;
	}

	/// <summary>
	/// Rum added to the player in total.
	/// </summary>
	private int rumGained = 0;
	internal int GetRumGained()
	{
		return this.rumGained;
	}

	internal void SetRumGained(int value)
	{
		this.rumGained = value;
	}

	/// <summary>
	/// Skulls added to the player in total.
	/// </summary>
	private int skullsGained = 0;
	internal int GetSkullsGained()
	{
		return this.skullsGained;
	}

	internal void SetSkullsGained(int value)
	{
		this.skullsGained = value;
	}

	/// <summary>
	/// Wins against a base the player had already beaten.
	/// </summary>
	private int repeatAttackWins = 0;
	internal int GetRepeatAttackWins()
	{
		return this.repeatAttackWins;
	}

	internal void SetRepeatAttackWins(int value)
	{
		this.repeatAttackWins = value;
	}

	/// <summary>
	/// The last player who attacked this one.
	/// </summary>
	private int lastAttackerId = 0;
	internal int GetLastAttackerId()
	{
		return this.lastAttackerId;
	}

	internal void SetLastAttackerId(int value)
	{
		this.lastAttackerId = value;
	}

	private int clientGeoInfo = 0;
	internal int GetClientGeoInfo()
	{
		return this.clientGeoInfo;
	}

	internal void SetClientGeoInfo(int value)
	{
		this.clientGeoInfo = value;
	}

	private int totalConqueredColonies = 0;
	internal int GetTotalConqueredColonies()
	{
		return this.totalConqueredColonies;
	}

	internal void SetTotalConqueredColonies(int value)
	{
		this.totalConqueredColonies = value;
	}

	private int currentAttackCount = 0;
	internal int GetCurrentAttackCount()
	{
		return this.currentAttackCount;
	}

	internal void SetCurrentAttackCount(int value)
	{
		this.currentAttackCount = value;
	}

	/// <summary>
	/// streakSkulls, streakSkullsGained and streakSkullsLost are set independently. Nothing here
	/// keeps the first equal to the difference of the other two.
	/// </summary>
	private int streakSkulls = 0;
	internal int GetStreakSkulls()
	{
		return this.streakSkulls;
	}

	internal void SetStreakSkulls(int value)
	{
		this.streakSkulls = value;
	}

	private int streakSkullsGained = 0;
	internal int GetStreakSkullsGained()
	{
		return this.streakSkullsGained;
	}

	internal void SetStreakSkullsGained(int value)
	{
		this.streakSkullsGained = value;
	}

	private int streakSkullsLost = 0;
	internal int GetStreakSkullsLost()
	{
		return this.streakSkullsLost;
	}

	internal void SetStreakSkullsLost(int value)
	{
		this.streakSkullsLost = value;
	}

	private bool isVisitingStronghold = false;
	internal bool GetIsVisitingStronghold()
	{
		return this.isVisitingStronghold;
	}

	internal void SetIsVisitingStronghold(bool value)
	{
		this.isVisitingStronghold = value;
	}

	private string warState = string.Empty;
	internal string GetWarState()
	{
		return this.warState;
	}

	internal void SetWarState(string value)
	{
		this.warState = value;
	}

	private int lastVillageVisited = 0;
	internal int GetLastVillageVisited()
	{
		return this.lastVillageVisited;
	}

	internal void SetLastVillageVisited(int value)
	{
		this.lastVillageVisited = value;
	}

	private int currentDrawId = 0;
	internal int GetCurrentDrawId()
	{
		return this.currentDrawId;
	}

	internal void SetCurrentDrawId(int value)
	{
		this.currentDrawId = value;
	}

	private int opponentShieldValue = 0;
	internal int GetOpponentShieldValue()
	{
		return this.opponentShieldValue;
	}

	internal void SetOpponentShieldValue(int value)
	{
		this.opponentShieldValue = value;
	}

	private int leaderModuleLevel = 0;
	internal int GetLeaderModuleLevel()
	{
		return this.leaderModuleLevel;
	}

	internal void SetLeaderModuleLevel(int value)
	{
		this.leaderModuleLevel = value;
	}

	/// <summary>
	/// Leader progress of old profiles, before leaders had a document of their own.
	/// </summary>
	private UnitTypes leader = UnitTypes.NONE;
	internal UnitTypes GetLeader()
	{
		return this.leader;
	}

	internal void SetLeader(UnitTypes value)
	{
		this.leader = value;
	}

	/// <summary>
	/// The XP level starts at 1, while the major and minor parts start at 0. Each part is set on
	/// its own, with no carry between them.
	/// </summary>
	private int playerXPLevel = 1;
	internal int GetPlayerXPLevel()
	{
		return this.playerXPLevel;
	}

	internal void SetPlayerXPLevel(int value)
	{
		this.playerXPLevel = value;
	}

	private int playerXPMajor = 0;
	internal int GetPlayerXPMajor()
	{
		return this.playerXPMajor;
	}

	internal void SetPlayerXPMajor(int value)
	{
		this.playerXPMajor = value;
	}

	private int playerXPMinor = 0;
	internal void SetPlayerXPMinor(int value)
	{
		this.playerXPMinor = value;
	}

	/// <summary>
	/// The four points fields start at 0 and have no clamp or shared total, so their sum is not
	/// kept against anything in this class.
	/// </summary>
	private int pointsDamage = 0;
	internal int GetPointsDamage()
	{
		return this.pointsDamage;
	}

	internal void SetPointsDamage(int value)
	{
		this.pointsDamage = value;
	}

	private int pointsHitpoints = 0;
	internal int GetPointsHitpoints()
	{
		return this.pointsHitpoints;
	}

	internal void SetPointsHitpoints(int value)
	{
		this.pointsHitpoints = value;
	}

	private int pointsMovement = 0;
	internal int GetPointsMovement()
	{
		return this.pointsMovement;
	}

	internal void SetPointsMovement(int value)
	{
		this.pointsMovement = value;
	}

	private int pointsFeast = 0;
	internal int GetPointsFeast()
	{
		return this.pointsFeast;
	}

	internal void SetPointsFeast(int value)
	{
		this.pointsFeast = value;
	}

	/// <summary>
	/// "invitations" in the loaded profile: the ids of the tribes that invited the player.
	/// </summary>
	private List<string> friendInvites = new List<string>();
	/// <summary>
	/// Returned as the live list with no setter, so callers fill and clear it in place.
	/// </summary>
	internal List<string> GetFriendInvites()
	{
		return this.friendInvites;
	}

	/// <summary>
	/// Where the server keeps the asset bundles; set from the app parameters at authentication.
	/// </summary>
	internal static bool ServerUseS3;

	/// <summary>
	/// Static, so one value is shared by every PlayerData. Like ServerUseS3 and ServerUseCache it
	/// stays false until some code sets it.
	/// </summary>
	internal static bool ServerUseCDN;

	internal static bool ServerUseCache;

	/// <summary>
	/// Pearls the player has gained and spent in total.
	/// </summary>
	private int gemsEarned = 0;
	/// <summary>
	/// gemsEarned and gemsSpent are plain running totals, set independently of the obscured gems
	/// balance. SetGems does not change them, and they are not clamped at zero.
	/// </summary>
	internal int GetGemsEarned()
	{
		return this.gemsEarned;
	}

	internal void SetGemsEarned(int value)
	{
		this.gemsEarned = value;
	}

	private int gemsSpent = 0;
	internal int GetGemsSpent()
	{
		return this.gemsSpent;
	}

	internal void SetGemsSpent(int value)
	{
		this.gemsSpent = value;
	}
}
