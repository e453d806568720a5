/*
 * Awards chests and cards in response to game events, using spawn rules fetched from the server.
 * Init loads the rule list into ChestSpawnConditions and subscribes once to building, battle and
 * level-up events. Each handler scans the rules in list order, and the first rule that matches
 * sends one server request, either for a card or for a chest. Every server reply goes through
 * OnReceivedChest, which pushes the chest onto a stack that GetNextChest pops. Listeners on
 * onChestReceived get a null whenever an event earns nothing.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ChestManager
{

	/// <summary>
	/// Rules in the order the server sent them; the event handlers stop at the first match, so that
	/// order decides which reward is given.
	/// </summary>
	static List<ChestSpawn> ChestSpawnConditions = new List<ChestSpawn>();

	/// <summary>
	/// Raised with the new chest after a server reply, or with null when an event matched no rule.
	/// </summary>
	public static Action<Chest> onChestReceived;

	/// <summary>
	/// A stack, so GetNextChest hands out the most recently received chest first.
	/// </summary>
	static Stack<Chest> storedChests = new Stack<Chest>();

	// Saving the callbacks for server calls to the Chest System
	static Action<string> OnReceivedFTUE_Callback;
	static Action<string> OnReceivedOldPlayer_Callback;

	/// <summary>
	/// Keeps repeated Init calls from subscribing the handlers more than once, which would grant a
	/// reward twice per event.
	/// </summary>
	static bool registeredCallbacks = false;

	public static void Init()
	{
		// Get Chest Spawn Requirements
        ChestSpawnConditions.Clear();
        storedChests.Clear();
        // The rule list stays empty until this reply arrives, so any event before then matches
        // nothing and raises onChestReceived(null).
        NetworkManager.Instance.BeginNetworkRequest("/cardsystem/chest_spawns", null, delegate(string itemString)
		{
			OnReceivedSpawnData(itemString);
		});

		if (!registeredCallbacks)
		{
			registeredCallbacks = true;
			BuildingManager.onBuildingsLoaded += OnBuildingsLoaded_Callback;
			BuildingManager.onBuildingUpgraded += OnBuildingUpgraded_Callback;
			RaidManager.OnPveBattleWon += OnPveBattleWon_Callback;
			RaidManager.OnPvpBattleWon += OnPvpBattleWon_Callback;
			GameManager.OnLevelUp += OnPlayerLevelUp_Callback;
		}
	}

    static void OnReceivedSpawnData(string data)
    {
        // Cleared again so that a late or repeated reply replaces the rules instead of adding to
        // them.
        ChestSpawnConditions.Clear();

        var json = new JSONObject(data);
        if (json == null) { return; }

		//For each ChestSpawn Requirements
        for(int i =0; i < json.list.Count; i++)
        {
			//Store them under ChestSpawnConditions List
            ChestSpawnConditions.Add(new ChestSpawn(json[i]));
        }
    }

	/**
	 * ON BUILDING UPGRADED CALLBACK
	 */
	static void OnBuildingUpgraded_Callback(Building building)
	{
		bool receivedReward = false;

		for(int i = 0; i < ChestManager.ChestSpawnConditions.Count; i++)
		{
			var rules = ChestManager.ChestSpawnConditions[i];
			if (rules == null) continue;

			// Matching is exact, so a rule for level 5 fires only on the upgrade to level 5 and
			// not on later levels.
			if (rules.FillsBuildingRequirements(building.buildingType, building.Level))
			{

				// Building upgrades grant a card, not a chest.
				GiveCard(rules.CardId, rules.Amount, false, "BUILDING UPGRADING");
				receivedReward = true;
				break;
			}
		}

		if (!receivedReward)
		{
			if (onChestReceived != null) { onChestReceived(null); }
		}
	}

	/**
	 * ON PVE BATTLE WON CALLBACK
	 */
	static void OnPveBattleWon_Callback(string pveLevel, string enemyUID)
	{
		bool receivedReward = false;

		for (int i = 0; i < ChestManager.ChestSpawnConditions.Count; i++)
		{
			var rules = ChestManager.ChestSpawnConditions[i];
			if (rules == null) continue;

			if (rules.FillsPveRequirements(pveLevel))
			{
				// The reported location is the English form of the current level's PlayerName,
				// looked up under the "Text" key.
				var playerNameEnglish = Language.GetEnglishStringWithLocalizedString(GameManager.Instance.CurrentLevel.PlayerName,"Text");
				GiveCard(rules.CardId, rules.Amount, false, playerNameEnglish);
				receivedReward = true;
				break;
			}
		}

		if (!receivedReward)
		{
			if (onChestReceived != null) { onChestReceived(null); }
		}
	}

	/**
	 * ON PVP BATTLE WON CALLBACK
	 */
	static void OnPvpBattleWon_Callback(int currentPvpLevel, int newPvpLevel)
	{
		// Wins while currentPvpLevel is below 3 never grant a chest. For example, a value of 2
		// only raises the null notification.
		if (currentPvpLevel < 3)
		{
			if (onChestReceived != null) { onChestReceived(null); }
			return;
		}

		bool receivedReward = false;

		for (int i = 0; i < ChestManager.ChestSpawnConditions.Count; i++)
		{
			var rules = ChestManager.ChestSpawnConditions[i];
			if (rules == null) continue;

			// The rule is matched against the level reached after the win, not the level before
			// it.
			if (rules.FillsPvpRequirements(newPvpLevel))
			{
				GetChestFromReward(rules.ChestId, false, "PVP BATTLE");

				receivedReward = true;
				break;
			}
		}

		if (!receivedReward)
		{
			if (onChestReceived != null) { onChestReceived(null); }
		}
	}

	/**
	 * ON PLAYER ADVANCEMENT LEVEL UP CALLBACK
	 */
	static void OnPlayerLevelUp_Callback(int playerLevel)
	{
		bool receivedReward = false;

		for (int i = 0; i < ChestManager.ChestSpawnConditions.Count; i++)
		{
			var rules = ChestManager.ChestSpawnConditions[i];
			if (rules == null) continue;

			if (rules.FillsPlayerLevelRequirements(playerLevel))
			{

				GetChestFromReward(rules.ChestId, false, "LEVEL UP");

				receivedReward = true;
				break;
			}
		}

		if (!receivedReward)
		{
			if (onChestReceived != null) { onChestReceived(null); }
		}
	}

	/**
	 * ON AWARDED CHEST
	 */
	static void GetChestFromReward(string ChestId, bool fromPurchase, string location)
	{
		JSONObject data = new JSONObject();
		data.AddField("chest_id", ChestId);

        // Posts the chest id as JSON under the "data" key to an endpoint for this player; the
        // reply is the chest with its contents.
        NetworkManager.Instance.BeginNetworkRequest("/cardsystem/chest/" + GameManager.Instance.GetPlayerId(), new Hashtable { { "data", data.ToString() } }, delegate (string itemString)
        {
            OnReceivedChest(itemString, fromPurchase, location);
        });
	}

	/**
	 * GIVE CARD
	 */
	public static void GiveCard(string cardID, int amount = 1, bool fromPurchase = false, string location = "PLAYER STRONGHOLD")
	{
        // The reply to this card request goes through the same chest handler, so a single card
        // arrives as a stored chest.
        const string API_SUFFIX = "/cardsystem/card/";  //gives a card

        JSONObject cardData = new JSONObject();
        cardData.AddField("card_id", cardID);
        cardData.AddField("amount", amount);

        NetworkManager.Instance.BeginNetworkRequest(API_SUFFIX + GameManager.Instance.GetPlayerId(), new Hashtable { { "data", cardData.ToString() } }, delegate (string itemString)
        {
            OnReceivedChest(itemString, fromPurchase, location); 
        });
    }

	/**
	 * Server response to any call to the Chest System - Such as building upgraded, pvp, battled, first time stuff, etc...
	 * It is the new chest obj from the server, with the items inside that it contains.
	 */
	static void OnReceivedChest(string itemString, bool fromPurchase, string location)
	{
		// Creating a new chest obj
        Chest newChest = new Chest(new JSONObject(itemString), fromPurchase, location);
        //if the chest obj isn't null, store it in the storedChest stack
        if (newChest != null)
        {
            // Stored until the opening panel pops it with GetNextChest.
            storedChests.Push(newChest);
		}

		// Tell the game we just bought it if it was from the store
		if (fromPurchase && GUIManager.Instance)
		{
			// Only store purchases show this message; rewards from events arrive without one.
			GUIManager.Instance.ShowImportantMessage(Language.Get("CHEST_PURCHASE_MESSAGE", "Store"));
		}


		// Tell the chest panel that chest was received if it is visible
		if (onChestReceived != null) { onChestReceived(newChest); }

	}

	/**
	 * Getting next Chest to Open - Now a pop function since we made the "Chest" to be a stack
	 */
	public static Chest GetNextChest()
	{
        if (storedChests.Count > 0)
        {
            // Returns null rather than throwing once every chest has been popped.
            return storedChests.Pop();
        }
        return null;
	}

	public static void GetRandomChest()
	{
		if (ChestSpawnConditions.Count == 0) { return; }
		// The integer overload of Random.Range excludes its upper bound, so every rule has the
		// same chance of being picked.
		ChestSpawn chestSpawn = ChestSpawnConditions[UnityEngine.Random.Range(0, ChestSpawnConditions.Count)];

        if (chestSpawn == null) { return; }

        GetChestFromReward(chestSpawn.ChestId, false, "PLAYER STRONGHOLD");
    }

	public static void GetFtueChest()
	{
        JSONObject data = new JSONObject();
        data.AddField("step", 101);

        // The reply delegate is created on the first call and kept in a static field, so later
        // calls reuse the same instance.
        NetworkManager.Instance.BeginNetworkRequest("/cardsystem/ftue/" + GameManager.Instance.GetPlayerId(), new Hashtable { { "data", data.ToString() } }, OnReceivedFTUE_Callback ?? (OnReceivedFTUE_Callback = delegate (string itemString)
        {
            OnReceivedChest(itemString, false, string.Empty);
        }));
    }

	public static void PurchaseChest(string chestId)
	{
        //called upon buying from shop.
		string currentChestId = chestId;

        bool fromPurchase = true;
        string location = "PLAYER STRONGHOLD";

        GetChestFromReward(currentChestId, fromPurchase, location);
    }

	/// <summary>
	/// Counts only chests that have been received and not yet popped.
	/// </summary>
	public static int GetChestAmount()
	{
        if (storedChests == null) { return 0; }
        return storedChests.Count;
	}

	public static string GetRewardCardForBuilding(eBuildingType type, int level)
	{
		// Uses the same first-match building rule as the upgrade handler, but returns only the
		// card id, or null when no rule matches.
		for (int i = 0; i < ChestManager.ChestSpawnConditions.Count; i++)
		{
			var rules = ChestManager.ChestSpawnConditions[i];
			if (rules == null) continue;
			if (rules.FillsBuildingRequirements(type, level)) { return rules.CardId; }
		}
		return null;
	}

	static void OnBuildingsLoaded_Callback(bool moved)
	{
		if (moved)
		{
			return;
		}

		// Applies only to players not yet flagged as card-system players who have zero cards once
		// cards are loaded, and who are past mansion level 1 or have no main tutorials left.
		if (!GameManager.Instance.CardSystemPlayer)
		{
			if (CardManager.CardsLoaded && CardManager.PlayersCards.Count <= 0)
			{
				if( BuildingManager.Instance.GetMansionLevel() > 1 || !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
				{

					NetworkManager.Instance.BeginNetworkRequest("/cardsystem/oldPlayer/" + GameManager.Instance.GetPlayerId(), null, OnReceivedOldPlayer_Callback ?? (OnReceivedOldPlayer_Callback = delegate (string itemString)
					{
						OnReceivedChest(itemString, false, string.Empty);
					}));
					// The flag is set as soon as the request is sent, without waiting for the
					// reply.
					PlayerPrefs.SetInt("TipCardSystemStart", 1);
				}
            }
        }
	}
}
