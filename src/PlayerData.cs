using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class PlayerData
{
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
		// The name is passed through NetworkManager.ihr before it is stored, so GetPlayerName may
		// not return exactly the string that was given.
		this.playerName = NetworkManager.ihr(value);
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
	/// The currencies are held as ObscuredInt and read or written through the int conversions.
	/// Their starting values are 1000 gold, 1000 rum and 100 skulls, with gems and tokens at 0.
	/// </summary>
	private ObscuredInt gold = 1000;
	internal int GetGold()
	{
		return this.gold;
	}

	internal void SetGold(int value)
	{
		// Negative results are clamped to zero, so a spend larger than the balance stores 0. For
		// example, SetGold(-50) stores 0. The same rule applies to rum, skulls, gems and tokens.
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
	/// Initialized from NetworkManager.iha() when the object is created, not from a saved value.
	/// The same applies to analyticsResetTime and ratingCheckTime.
	/// </summary>
	private DateTime lastSyncTime = NetworkManager.iha();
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
	/// Each timer starts at DateTime.MinValue until it is set. Its duration is a separate float
	/// that defaults to 0.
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

	private int fteFlags;
	internal int GetFteFlags()
	{
		return this.fteFlags;
	}

	internal void SetFteFlags(int value)
	{
		this.fteFlags = value;
	}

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
	/// Backed by consumablesDonated. Analytics reads and writes go through this property rather
	/// than the field.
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
	/// Set by SetRatingData when the saved rating string is missing or too short to parse. It marks
	/// that the rating fields hold only their defaults.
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
	/// Writes the seven rating settings in RatingNames order, with booleans as 0 or 1. With default
	/// values the result is "1|1|1|0|0|0|4". The string is also cached in ratingData.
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

	private string analyticsData = string.Empty;
	private string ratingData = string.Empty;
	internal void SetRatingData(string value)
	{
		this.ratingData = value;
		// Seven one-digit fields and six separators make at least 13 characters, as in
		// "1|1|1|0|0|0|4". Anything shorter is treated as never saved: initRating is raised and
		// every rating field keeps its default.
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
		// Field i is read as RatingNames i, so the enum order, the write order in GetRatingData
		// and this loop bound of 7 must stay in step. Missing trailing fields and fields that do
		// not parse as int leave the current value untouched.
		for (int i = 0; i < 7; i++)
		{
			int num;
			if (array.Length > i && int.TryParse(array[i], out num))
			{
				switch ((RatingNames)i)
				{
				case RatingNames.ShouldRate:
					// Any nonzero number counts as true, so "2" reads the same as "1".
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
	/// Builds the 40 analytics counters as one "|"-separated line in AnalyticNames order, caches it
	/// in analyticsData and returns it. The order is the storage format that SetAnalyticsData reads
	/// back by position.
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
		// The float play time is floored to whole units so that the reader's int.TryParse accepts
		// it. A value like "12.7" would fail to parse and be skipped.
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
		// The last field comes from a static on PirateEventCreator, not from this profile.
		// SetAnalyticsData writes it back to the same place.
		stringBuilder.Append(PirateEventCreator.afterTutorialStepNumber);
		this.analyticsData = stringBuilder.ToString();
		return this.analyticsData;
	}

	/// <summary>
	/// A static shared by all instances, not a per-profile value.
	/// </summary>
	public static int PLAYER_DATA_VERSION = 16;
	internal void SetAnalyticsData(string value)
	{
		this.analyticsData = value;
		// An empty or null string leaves all counters as they are. Unlike SetRatingData, no init
		// flag is set here.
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
		// The field position is the AnalyticNames value. The bound of 40 equals AnalyticNames.MAX,
		// and the order must match the append order in GetAnalyticsData. Adding a counter means
		// adding it at the end of all three, or older strings will load into the wrong fields.
		for (int i = 0; i < 40; i++)
		{
			int num;
			// A shorter string from an older save fills only the fields it has. The rest keep
			// their values, so a missing field does not reset a counter to zero. Extra fields past
			// 40 are ignored.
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
				case AnalyticNames.LevelPlayTime:
					// The play times were floored on write, so a round trip drops fractions: 12.7
					// saves as "12" and loads back as 12.0.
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
					// This writes a static on PirateEventCreator, not a field of this instance, so
					// loading any profile changes it for all of them.
					PirateEventCreator.afterTutorialStepNumber = num;
					break;
				}
			}
		}
	}

	private DateTime analyticsResetTime = NetworkManager.iha();
	internal DateTime GetAnalyticsResetTime()
	{
		return this.analyticsResetTime;
	}

	internal void SetAnalyticsResetTime(DateTime value)
	{
		this.analyticsResetTime = value;
	}

	private int lastCampaignCompleted = 0;
	internal int GetLastCampaignCompleted()
	{
		return this.lastCampaignCompleted;
	}

	internal void SetLastCampaignCompleted(int value)
	{
		this.lastCampaignCompleted = value;
	}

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

	private DateTime ratingCheckTime = NetworkManager.iha();
	internal DateTime GetRatingCheckTime()
	{
		return this.ratingCheckTime;
	}

	internal void SetRatingCheckTime(DateTime value)
	{
		this.ratingCheckTime = value;
	}

	private bool notificationsEnabled = true;
	internal bool GetNotificationsEnabled()
	{
		return this.notificationsEnabled;
	}

	internal void SetNotificationsEnabled(bool value)
	{
		this.notificationsEnabled = value;
	}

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
	/// Maps the decimal text of a feature id to the server end time for that feature. It is filled
	/// only by ReadTimedEndDates.
	/// </summary>
	private Dictionary<string, DateTime> timedEndDates = new Dictionary<string, DateTime>();
	internal void ReadTimedEndDates(JSONObject data)
	{
		// Only keys "1", "2" and "7" are taken from the server object; any other key in it is
		// ignored. A key the object lacks keeps its earlier end date, so a partial update does not
		// clear the others.
		foreach (string key in new string[] { "1", "2", "7" })
		{
			if (data.HasField(key))
			{
				// Each date is parsed with NetworkManager.ihd from the field's string value.
				DateTime endDate = NetworkManager.ihd(data[key].str);
				// An existing entry is overwritten rather than added, because Dictionary.Add
				// throws on a duplicate key.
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
	/// example, 7 looks up "7". With no entry, NetworkManager.iha() is returned instead of a stored
	/// date.
	/// </summary>
	internal DateTime GetTimedEndDate(int id)
	{
		string key = id.ToString();
		if (this.timedEndDates.ContainsKey(key))
		{
			return this.timedEndDates[key];
		}
		return NetworkManager.iha();
	}

	/// <summary>
	/// Active means the end date is strictly later than NetworkManager.iha(). An end date equal to
	/// that value counts as inactive.
	/// </summary>
	internal bool IsTimedActive(int id)
	{
		return this.GetTimedEndDate(id) > NetworkManager.iha();
	}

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

	/// <summary>
	/// The default of 4 is the value written as the last rating field when nothing has been loaded.
	/// </summary>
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
	/// The positions of the "|"-separated rating fields. Reordering these values changes how stored
	/// strings are read.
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

	private List<string> shownOfferIds = new List<string>();
	/// <summary>
	/// Returns the list itself, not a copy, so changes made by callers are kept in this profile.
	/// </summary>
	internal List<string> GetShownOfferIds()
	{
		return this.shownOfferIds;
	}

	/// <summary>
	/// The positions of the "|"-separated analytics fields. MAX is 40 and must equal the loop bound
	/// in SetAnalyticsData. New entries belong just before MAX.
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
	/// Starts at -1, so it differs from any id of zero or more until one is set. The same applies
	/// to selectedShipId.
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
}
