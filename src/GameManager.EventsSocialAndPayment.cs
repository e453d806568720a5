using System.Collections;
using System;
using System.Security.Cryptography;
using UnityEngine;
using Prime31;
using System.Collections.Generic;
using System.Linq;

public partial class GameManager : MonoBehaviour
{

	#region Fields
	public bool IsCardGameAvailable
	{
		get
		{
			return cardGameAvailable;
		}
		set
		{
			cardGameAvailable = value;
		}
	}
    #endregion

	/// <summary>
	/// Applies one server key/value setting per call. The payload must carry both "key" and
	/// "value", and a null value is ignored so the current setting is kept. Unknown keys are
	/// dropped without effect.
	/// </summary>
	private void SetServerEventAlternate( string toolTipServerData )
	{
		JSONObject obj = new JSONObject(toolTipServerData);

		if ( !obj.HasField("key") )
			return;
		if ( !obj.HasField("value") || obj["value"].IsNull )
			return;
		if ( obj["key"].str == "SPECIAL_EVENT_RUNNING_ALTERNATE" )
			eventActive = obj["value"].b;
		else if ( obj["key"].str == "SPECIAL_EVENT_NEXT_START_DATE_ALTERNATE" )
			EventSpawnStartBigUtcTime = Convert.ToDateTime(obj["value"].str.Replace("\"", string.Empty)).ToUniversalTime();
		else if ( obj["key"].str == "SPECIAL_EVENT_NEXT_END_DATE_ALTERNATE" )
		{
			// Quotes are stripped before parsing because the date string can arrive wrapped in
			// quotes. The parsed time is converted to UTC so it compares against the server clock
			// below.
			EventSpawnEndBigUtcTime = Convert.ToDateTime(obj["value"].str.Replace("\"", string.Empty)).ToUniversalTime();

			// Once the event end has passed, the stored "seen" flag is cleared so the next event
			// can be shown as new.
			if ( EventSpawnEndBigUtcTime < NetworkManager.GetCurrentUTCTime() )
			{
				if ( LocalDB.HasKey("special_event_seen") )
				{
					StartCoroutine(ClearSpecialEventSeenKey());
				}
			}
		}
		else if ( obj["key"].str == "SPECIAL_EVENT_TYPE_ALTERNATE" )
		{
			// Defaults to NONE so an unparseable type string leaves the event type as NONE.
			eEventType tempType = eEventType.NONE;
			ToolKit.TryParseEnum<eEventType>(ref tempType, obj["value"].str);
			specialEventType = tempType;

			// The theme is reloaded whenever the event type changes, so this must run after the
			// type is stored.
			StartCoroutine(CheckForOldCharacter());
		}
		else if ( obj["key"].str == "BUNNY_MIN_RESPAWN_TIME" )
			easterMoneyDespawnTimeMin = (int)obj["value"].n;
		else if ( obj["key"].str == "BUNNY_MAX_RESPAWN_TIME" )
			easterMoneyDespawnTimeMax = (int)obj["value"].n;
		else if ( obj["key"].str == "BUNNY_REWARD_TREASURE" )
			EasterFlowerPerCoin = (int)obj["value"].n;
		else if ( obj["key"].str == "BUNNY_REWARD_CATCH" )
			EasterCurrencyRewardCount = (int)obj["value"].n;
		else if ( obj["key"].str == "EASTER_BOOST_DURATION" )
			easterBoostDuration = (int)obj["value"].n;
		else if ( obj["key"].str == "PEARL_BOOST_DURATION" )
			pearlBoostDuration = (int)obj["value"].n;
		else if ( obj["key"].str == "SHOW_WATCH_AD" )
			displayEmporiumBonusAd = obj["value"].b;
		else if ( obj["key"].str == "WATCH_AD_REWARD" )
			watchAdReward = (int)obj["value"].n;
	}


	/// <summary>
	/// Waits until the player ID is known, then clears the special event seen key.
	/// </summary>
	IEnumerator ClearSpecialEventSeenKey()
	{
		// Polls once per frame until the player ID is non-empty, since the local key is only
		// deleted after the player is known.
		while ( true )
		{
			if ( GetPlayerId() != string.Empty )
			{
				LocalDB.DeleteKey("special_event_seen");
				break;
			}
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Waits, in order, for the player ID, the tutorials manager and its loaded progress. It then
	/// waits for mission data, but only when no main tutorial is left. Only after that does it
	/// start the game.
	/// </summary>
	IEnumerator CheckEventVisibility()
	{
		while ( true )
		{
			if ( GetPlayerId() != string.Empty )
				break;
			yield return Yielders.EndOfFrame;
		}

		while ( TutorialsManager.Instance == null )
		{
			yield return Yielders.EndOfFrame;
		}

		// Progress is loaded here only if nothing else has loaded it yet. Otherwise the loop below
		// could wait forever.
		if ( !TutorialsManager.Instance.m_ProgressLoaded )
		{
			// Still haven't loaded tutorial progress 
			TutorialsManager.Instance.LoadTutorialProgress();
			while ( !TutorialsManager.Instance.m_ProgressLoaded )
			{
				yield return null;
			}
		}

		// If any tutorial is not cleared, the missions don't need to be waited for.
		if ( !TutorialsManager.Instance.AnyMainTutorialsLeftToDo() )
		{
			while ( true )
			{
				// The mission manager may not exist yet, so the loop skips the DataLoaded check
				// until it does.
				if ( MissionManager.Instance == null )
				{
					yield return Yielders.EndOfFrame;
					continue;
				}
				if ( MissionManager.Instance.DataLoaded )
					break;
				yield return Yielders.EndOfFrame;
			}
		}

		StartGame();
		LoadXPLevelData();
		yield break;
	}
	#region Methods
	
	/// <summary>
	/// Grants the reward for the given event type.
	/// </summary>
	internal void AddReward(RewardEventTypes type, int amount)
	{
		// RAT and SEAGULL grant fixed amounts held in fields and ignore the amount argument.
		// CHEST and AD use the amount passed in. Each event reward also increments its own
		// counter.
		if (type == RewardEventTypes.RAT)
		{
			ChangePearls(pearlPerRat, PearlSource.EVENT_REWARD);
			ratsCaught++;
		}
		if (type == RewardEventTypes.SEAGULL)
		{
			ChangePearls(pearlPerSeagull, PearlSource.EVENT_REWARD);
			seagullsCaught++;
		}
		if (type == RewardEventTypes.CHEST)
		{
			ChangePearls(amount, PearlSource.EVENT_REWARD);
			pearlChestsFound++;
		}
		if (type == RewardEventTypes.AD)
		{
			ChangePearls(amount, PearlSource.AD_REWARD);
		}
	}
	/// <summary>
	/// Sets the next safe facebook request.
	/// </summary>
	/// <param name="date">Date.</param>
	internal void SetNextSafeFacebookRequest(DateTime date)
	{
		LocalPlayerData.SetNextSafeFacebookRequest(date);
	}
	/// <summary>
	/// Sets the next safe facebook request.
	/// </summary>
	internal void SetNextSafeFacebookRequest()
	{
		LocalPlayerData.SetNextSafeFacebookRequest(NetworkManager.GetCurrentUTCTime());
	}
	/// <summary>
	/// On FB Login.
	/// </summary>
	internal void OnFacebookLogin()
	{
		if (FacebookCombo.isSessionValid())
		{
			GetFacebookAccountInfo();
		}
	}
	/// <summary>
	/// Handles the profiles loaded event.
	/// </summary>
	/// <param name="loaded">If set to <c>true</c> loaded.</param>
	private void OnProfilesLoaded(bool loaded)
	{
	}

	/// <summary>
	/// Gets the facebook account info.
	/// </summary>
	internal void GetFacebookAccountInfo()
	{
		Prime31.Facebook.instance.getMe(OnFacebookAccountInfo);
	}

	/// <summary>
	/// Stores the facebook account info and requests the friends.
	/// </summary>
	/// <param name="error">Error.</param>
	/// <param name="result">Result.</param>
	private void OnFacebookAccountInfo(string error, FacebookMeResult result)
	{
		// This callback can arrive after the component is destroyed. Unity's overloaded equality
		// makes this check true in that case, so nothing is touched.
		if (this == null)
		{
			return;
		}

		if (error != null)
		{
			return;
		}

		if (result == null)
		{
			return;
		}

		FacebookID = result.id;
		// The stored ID and the save call run only when the Facebook account differs from the
		// stored one.
		if (LocalPlayerData.GetLinkedAccountId() != FacebookID)
		{
			LocalPlayerData.SetLinkedAccountId(FacebookID);
			SavePlayerData(false);
		}

		Prime31.Facebook.instance.getFriends(GetFriends);
	}

	/// <summary>
	/// Disconnects the facebook player.
	/// </summary>
	internal void DisconnectFacebookPlayer()
	{
		LocalPlayerData.SetLinkedAccountId(string.Empty);
		SavePlayerData(true);
	}

	/// <summary>
	/// Gets the friends.
	/// </summary>
	/// <param name="error">Error.</param>
	/// <param name="friends">Friends.</param>
	private void GetFriends(string error, FacebookFriendsResult friends)
	{
		if (this == null)
		{
			return;
		}

		if (error != null)
		{
			Debug.LogError("Error: " + error);
			return;
		}

		if (friends == null || friends.data == null)
		{
			string errorMessage = "Unable to load facebook friends";
			Debug.LogError(errorMessage);
			return;
		}

		// Add facebook friends
		JSONObject friendsOnFacebook = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject ids = new JSONObject(JSONObject.Type.ARRAY);
		friendsOnFacebook.AddField("ids", ids);

		// Every friend ID is passed through NetworkManager.EncodeToBase64 before it is sent, so the server
		// receives the converted form and not the raw Facebook ID.
		for (int i = 0; i < friends.data.Count; i++)
		{
			FacebookFriend friend = (FacebookFriend)friends.data[i];
			string friendId = NetworkManager.EncodeToBase64(friend.id);
			ids.Add(friendId);
		}

		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/friends/addfacebook/" + Instance.GetPlayerId(),
            new Hashtable { { "data", friendsOnFacebook.Print() } },
            brawlEnemyUpdateDone, false, 0));
	}

	/// <summary>
	/// Removes the opponent.
	/// </summary>
	/// <param name="opponentID">Opponent I.</param>
	internal void RemoveOpponent(string opponentID)
	{
		if (this == null)
		{
			return;
		}

		// The opponent is removed locally before the server call, so the local list does not wait
		// for the response.
		friendsCache.Remove(opponentID);

		NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest("/friends/remove/" + Instance.GetPlayerId(),
            new Hashtable { { "friendId", opponentID } },
            brawlEnemyUpdateDone, false, 0));
	}

	/// <summary>
	/// Adds the friend.
	/// </summary>
	/// <param name="fromID">From I.</param>
	/// <param name="message">Message.</param>
	internal void AddFriend(string fromID, string message)
	{
		if (this == null)
		{
			return;
		}

		JSONObject request = new JSONObject(JSONObject.Type.OBJECT);

		request.AddField("to", fromID);
		request.AddField("message", message);

		FriendInvite friendRequest = new FriendInvite();

		if (friendRequest != null)
		{
			// The outgoing request is recorded locally with an empty first field, and the
			// receiver's ID is stored in invite_to.
			friendRequest.invite_id = string.Empty;
			friendRequest.invite_message = message;
			friendRequest.invite_from = GetPlayerId();
			friendRequest.invite_to = fromID;
			sentFriendRequests.Add(friendRequest);
		}

		NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest("/friends/request/" + Instance.GetPlayerId(),
            new Hashtable { { "data", request.Print() } },
            checkFriendInvites, false, 0));
	}

	/// <summary>
	/// Answers the player request.
	/// </summary>
	/// <param name="answer">If set to <c>true</c> answer.</param>
	/// <param name="fromID">From I.</param>
	internal void AnswerPlayerRequest(bool answer, string fromID)
	{
		if (this == null)
		{
			return;
		}

		FriendInvite friendRequest = null;
		// The loop does not break early, so when several requests share the same sender the last
		// match wins.
		for (int i = 0; i < receivedFriendRequests.Count; i++)
		{
			if (fromID == receivedFriendRequests[i].invite_id)
			{
				friendRequest = receivedFriendRequests[i];
			}
		}

		if (friendRequest != null)
		{
			JSONObject statement = new JSONObject(JSONObject.Type.OBJECT);
			statement.AddField("from", friendRequest.invite_from);

			string url = "/friends/request/reject/";
			if (answer)
			{
				url = "/friends/request/accept/";
			}
			// The request is removed from the pending list before the server call, whether the
			// player accepts or rejects it.
			receivedFriendRequests.Remove(friendRequest);

			if (answer)
			{
				NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(url + friendRequest.invite_to,
                    new Hashtable { { "data", statement.Print() } },
                    brawlEnemyUpdateDone, false, 0));
			}
			else
			{
				NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(url + friendRequest.invite_to,
                    new Hashtable { { "data", statement.Print() } },
                    checkFriendInvites, false, 0));
			}
		}
	}

	/// <summary>
	/// Sets the language.
	/// </summary>
	internal void SetLanguage(string language)
	{
		LocalPlayerData.SetLanguage(language);
		
		SavePlayerData(false);
		
		Language.ApplyLanguage(language);
	}

	/// <summary>
	/// Checks the language.
	/// </summary>
	/// <returns>The language.</returns>
	internal string GetLanguage()
	{
		return LocalPlayerData.GetLanguage();
	}

	/// <summary>
	/// Sets the facebook buildings.
	/// </summary>
	/// <param name="buildingCount">Building count.</param>
	internal void SetFreePremiumBuildings(int buildingCount)
	{	
		freePremiumBuildings.Clear();
		//Set the building count
		int count = 0;
		// A negative count falls back to the stored value longestStreak.
		if (buildingCount < 0)
		{
			count = longestStreak;
		}
		else
		{
			count = buildingCount;
		}

		// One premium building is unlocked per 3 counted buildings, in the order of the array. For
		// example, a count of 7 unlocks entries 0 and 1, because 7 >= 3 and 7 >= 6 but 7 < 9. The
		// loop stops at the first threshold that is not met.
		for (int i = 0; i < DailyCardGameParams.WeeklyReward.Length; i++)
		{
			if (count >= (i * 3) + 3)
			{
				freePremiumBuildings.Add(DailyCardGameParams.WeeklyReward[i]);
			}
			else
			{
				break;
			}
		}
	}

	/// <summary>
	/// Gets the available free premium building.
	/// </summary>
	/// <returns>The available free premium building.</returns>
	/// <param name="buildingCount">Building count.</param>
	internal eBuildingType GetAvailableFreePremiumBuilding(int buildingCount)
	{
		// Only positive multiples of 3 below 16 map to a building. For example, 9 maps to index 2,
		// and 0, 4 and 18 give NONE. The array needs at least 5 entries for 15 to be valid.
		if (buildingCount <= 0 || buildingCount >= 16 || buildingCount % 3 != 0)
		{
			return eBuildingType.NONE;
		}

		return DailyCardGameParams.WeeklyReward[(buildingCount / 3) - 1];
	}

	/// <summary>
	/// Checks whether a building is valid.
	/// </summary>
	/// <returns><c>true</c>, if buildingto check was validatoed, <c>false</c> otherwise.</returns>
	/// <param name="buildingToCheck">Building to check.</param>
	internal bool IsPremiumBuildingValid(eBuildingType buildingToCheck)
	{
		bool isPremiumBuilding = false;
		for (int i = 0, max = DailyCardGameParams.WeeklyReward.Length; i < max; i++)
		{
			if (DailyCardGameParams.WeeklyReward[i] == buildingToCheck)
			{
				isPremiumBuilding = true;
				break;
			}
		}

		// Buildings that are not premium are always allowed. Premium buildings are allowed only
		// once they are in the free list.
		if (!isPremiumBuilding)
		{
			return true;
		}

		return CanBuildingBeBuilt(buildingToCheck);
	}

	/// <summary>
	/// Sets the cooldowns from a server response.
	/// </summary>
	/// <param name="response">Response.</param>
	private void SetCooldowns(string response)
	{
		LocalPlayerData.ReadTimedEndDates(new JSONObject(response));
	}

	/// <summary>
	/// Checks whether the building is one of the free premium buildings.
	/// </summary>
	/// <param name="building">Building.</param>
	internal bool CanBuildingBeBuilt(eBuildingType building)
	{
		if (freePremiumBuildings == null)
		{
			return false;
		}

		for (int i = 0, max = freePremiumBuildings.Count; i < max; i++)
		{
			if (freePremiumBuildings[i] == building)
			{
				return true;
			}
		}

		return false;
	}
	
	// Parse server data for the card game
	void GetCardGameData(string response)
	{
		if (this == null)
			return;

		if (string.IsNullOrEmpty(response))
			return;
		
		JSONObject json = new JSONObject(response);
		if (json == null)
			return;
		
		JSONObject cards = json.GetField("cards");
		
		if (cards == null || !cards.isContainer)
			return;
		
		// Each call replaces the whole card list. Entries that are null or missing are skipped. A
		// card whose type cannot be parsed keeps the default reward value.
		DailyCardGameParams.CardRewards = new List<DailyCardGame.CardDetails>(cards.list.Count);
		
		for(int i=0; i<cards.list.Count; i++)
		{
			JSONObject card = cards.list[i];
			if (!card)
				continue;
			
			DailyCardGame.CardDetails cardData = new DailyCardGame.CardDetails();
			
			JSONObject typeResult = card.GetField("type");
			if (typeResult && typeResult.IsString)
			{
				ToolKit.TryParseEnum<CardRewards>(ref cardData.reward, typeResult.str);
			}
			
			card.GetField(ref cardData.amount, "amount");
			
			DailyCardGameParams.CardRewards.Add(cardData);
		}
		
		
		// The jackpot and config sections are optional. Any field missing from them keeps its
		// previous value.
		JSONObject jackpot = json.GetField("jackpot");
		if( jackpot != null && jackpot.isContainer )
		{
			jackpot.GetField(ref DailyCardGameParams.jackpotChance, "chance");
			jackpot.GetField(ref DailyCardGameParams.JackpotRumAmount, "reward");
			jackpot.GetField(ref DailyCardGameParams.jackpotCost, "cost");
			jackpot.GetField(ref DailyCardGameParams.jackpotPool, "pool");
		}
		
		JSONObject config = json.GetField("config");
		if( config != null && config.isContainer )
		{
			config.GetField(ref DailyCardGameParams.extraDrawCost, "extra_draw_cost");
			config.GetField(ref DailyCardGameParams.minReward, "min_reward");
		}
	}




	/// <summary>
	/// Activates a shield for the given number of days.
	/// </summary>
	/// <param name="packChosen">Number of days of the chosen shield pack.</param>
	/// <param name="isFreebie">Whether the shield is a free offer.</param>
	/// <param name="relativeArmor">Relative armor from the player.</param>
	internal void ActivateShield(int packChosen, bool isFreebie, int relativeArmor)
	{
		// The server response is handled asynchronously. The shield is applied only when "valid"
		// is present and true, and a missing "valid" counts as a failure.
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/activate_shield/" + Instance.GetPlayerId(),
            new Hashtable { { "days", packChosen }, { "offer", isFreebie } },
            delegate (string result)
            {
                JSONObject endResult = new JSONObject(result);

                // Check valid purchase
                if (endResult.HasField("valid"))
                {
                    bool payResult = endResult["valid"].b;
                    if (!payResult)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                if (endResult.HasField("endTime"))
                {
                    DateTime newEndTime = NetworkManager.ParseDateTimeString(endResult["endTime"].str);
                    LocalPlayerData.SetShieldEndTimeSeconds(newEndTime);
                }

                if (endResult.HasField("cooldowns"))
                {
                    JSONObject cooldowns = endResult["cooldowns"];
                    LocalPlayerData.ReadTimedEndDates(cooldowns);
                }

                // An open construction menu is refreshed so it shows the new cooldowns.
                if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
                {
                    BuildingMenu currentInGameMenu = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<BuildingMenu>();

                    if (currentInGameMenu)
                    {
                        currentInGameMenu.Update_buyPremiumItems();
                    }
                }

            },
            false, 0));
		// These lines run right after the request is sent, without waiting for a reply. Paid
		// shields therefore log the event and raise the counter even if the server later rejects
		// the purchase. The log shows the duration as 24 hours per chosen day, so 3 days reads "72
		// hours".
		if (!isFreebie)
		{
			EventManager.Instance.AddEvent(PirateEventCreator.Defending(string.Format("{0} hours", 24 * packChosen), relativeArmor));
			Instance.LocalPlayerData.SetShieldPurchased(Instance.LocalPlayerData.GetShieldPurchased() + 1);
		}

	}

	private static void IgnoreValue(int value)
	{
	}
	#endregion

	#region Resources checks
	/// <summary>
	/// Checks if player has enough resources.
	/// </summary>
	/// <returns><c>true</c> if has enough resources; otherwise, <c>false</c>.</returns>
	/// <param name="price">Resource price.</param>
	public bool CanAfford(PriceData price)
	{
		// A null price counts as free.
		if (price == null)
			return true;
		
		// Get the value for each currency if being used.
		int goldCost;
		int rumCost;
		int skullsCost;
		int pearlsCost;
		// Currencies the price does not use are expected to come back as 0, so they always pass
		// the check.
		price.TryGetPrice(InGameCurrency.GOLD, out goldCost);
		price.TryGetPrice(InGameCurrency.RUM, out rumCost);
		price.TryGetPrice(InGameCurrency.SKULLS, out skullsCost);
		price.TryGetPrice(InGameCurrency.PEARLS, out pearlsCost);
		
		// Return if the player can afford it.
		return goldCost <= Instance.LocalPlayerGoldAmount() &&
			rumCost <= Instance.LocalPlayerRumAmount() &&
				skullsCost <= Instance.GetSkullAmount() &&
				pearlsCost <= Instance.GetPearls();
	}

	/// <summary>
	/// Checks if player has enough resources.
	/// </summary>
	/// <returns><c>true</c> if has enough resources; otherwise, <c>false</c>.</returns>
	/// <param name="type">Resource type.</param>
	/// <param name="amount">Needed amount.</param>
	public bool CanAfford(InGameCurrency type, int amount)
	{
		int balance = 0;
		switch (type)
		{
		case InGameCurrency.GOLD:
			balance = LocalPlayerGoldAmount();
			break;
		case InGameCurrency.RUM:
			balance = LocalPlayerRumAmount();
			break;
		case InGameCurrency.PEARLS:
			balance = GetPearls();
			break;
		case InGameCurrency.SKULLS:
			balance = GetSkullAmount();
			break;
		// Any currency not listed here counts as unaffordable.
		default:
			return false;
		}

		return balance >= amount;
	}

	/// <summary>
	/// Pay the specified price.
	/// </summary>
	/// <param name="price">Price.</param>
	public void Pay(PriceData price)
	{
		// Get the value for each currency if being used.
		// Pay for all currencys
		int goldCost;
		int rumCost;
		int skullsCost;
		int pearlsCost;
		price.TryGetPrice(InGameCurrency.RUM, out rumCost);
		price.TryGetPrice(InGameCurrency.GOLD, out goldCost);
		price.TryGetPrice(InGameCurrency.SKULLS, out skullsCost);
		price.TryGetPrice(InGameCurrency.PEARLS, out pearlsCost);
		
		// No balance check is done here, so callers are expected to call CanAfford first. Pearl
		// payments are recorded with the PURCHASE reason.
		Pay(InGameCurrency.GOLD, goldCost);
		Pay(InGameCurrency.RUM, rumCost);
		Pay(InGameCurrency.SKULLS, skullsCost);
		Pay(InGameCurrency.PEARLS, pearlsCost);
	}

	/// <summary>
	/// Pay the specified type and amount.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="amount">Amount.</param>
	public void Pay(InGameCurrency type, int amount)
	{
		switch (type)
		{
		case InGameCurrency.GOLD:
			RemoveGold(amount);
			break;
		case InGameCurrency.RUM:
			RemoveRum(amount);
			break;
		case InGameCurrency.PEARLS:
			ChangePearls(amount, PearlSource.PURCHASE);
			break;
		case InGameCurrency.SKULLS:
			// Skulls are deducted by writing the new balance directly, whereas the other
			// currencies go through their own spend calls.
			SetSkullAmount(GetSkullAmount() - amount);
			break;
		default:
			return;
		}
	}
	#endregion
}
