/*
 * Keeps the client's card state in static lists: the card catalogue, one level config per rarity,
 * the player's owned cards, the battle deck and a separate replay deck. LoadAllCards clears the
 * state and sends four server requests. Each reply handler fills one list and sets its received
 * flag, and CardsLoaded reports true once all four flags are set. Upgrade checks join a player
 * card to its CardData by name, then to the CardConfig for that data's rarity. Damage, healing,
 * upgrades and deck saves are sent back to the server, and static events let views refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardManager
{
	/// <summary>
	/// Raised only by SetSlot after it adds an entry. Clearing the deck or loading it from the
	/// server does not raise it.
	/// </summary>
	public static event Action OnDeckChanged;
	public static event Action OnPlayerCardsChanged;
	public static event Action OnCardHealthChanged;
	/// <summary>
	/// A plain delegate field rather than an event, so any caller can replace or invoke it.
	/// UpgradeCard invokes it after every upgrade reply, whether or not the upgrade succeeded.
	/// </summary>
	public static Action<eCardName> onCardUpdated;

	private static List<CardData> allCards = new List<CardData>();
	private static List<PlayerCard> playersCards = new List<PlayerCard>();
	private static List<PlayerCard> replayCards = new List<PlayerCard>();
	/// <summary>
	/// Each entry pairs a card name with a slot number. SetSlot keeps names unique and stops at
	/// eight entries, but OnReceivePlayerDeck adds entries exactly as the server sends them.
	/// </summary>
	private static List<Tuple<eCardName, int>> battleDeck = new List<Tuple<eCardName, int>>();
	/// <summary>
	/// One config per rarity. If the reply holds two configs for the same rarity, the later one
	/// replaces the earlier.
	/// </summary>
	private static Dictionary<eCardRarity, CardConfig> allCardConfigs = new Dictionary<eCardRarity, CardConfig>();

	/// <summary>
	/// Each flag is set by its reply handler even when the body holds no entries, so it means "a
	/// reply arrived", not "data exists".
	/// </summary>
	private static bool allCardConfigReceived = false;
	private static bool allCardsReceived = false;
	private static bool playerCardsReceived = false;
	private static bool deckReceived = false;
	/// <summary>
	/// ClearData does not reset this flag. Only ClearReplayDeck, AddCardToReplayDeck and
	/// SetReplayDeckReceived change it.
	/// </summary>
	private static bool replayDeckReceived = false;

	/// <summary>
	/// Set when the replay deck changed; the replay card panel rebuilds its cards and clears it.
	/// </summary>
	internal static bool IsReplayCardDirty = false;

	public static List<CardData> AllCards { get { return allCards; } }
	public static List<PlayerCard> PlayersCards { get { return playersCards; } }
	public static List<PlayerCard> ReplayCards { get { return replayCards; } }
	public static List<Tuple<eCardName, int>> BattleDeck { get { return battleDeck; } }

	/// <summary>
	/// Sprite names come from the enum's ToString, so renaming an enum member changes the sprite
	/// name that is looked up.
	/// </summary>
	public static string GetCardSprite(eCardName cardName)
	{
		string spriteName = "Card_" + cardName.ToString();
		return spriteName;
	}
	/// <summary>
	/// For example, rarity RARE gives "Card_BG_RARE", and GetCardProgressBarBackground below gives
	/// "Card_Bar_RARE".
	/// </summary>
	public static string GetCardBackground(eCardRarity rarity)
	{
		string spriteName = "Card_BG_" + rarity.ToString();
		return spriteName;
	}

	public static string GetCardProgressBarBackground(eCardRarity rarity)
	{
		string spriteName = "Card_Bar_" + rarity.ToString();
		return spriteName;
	}

	/// <summary>
	/// The replay deck is not part of this check. The four flags match the four requests that
	/// LoadAllCards sends.
	/// </summary>
	public static bool CardsLoaded
	{
		get
		{
			return allCardConfigReceived && allCardsReceived && playerCardsReceived && deckReceived;
		}
	}

	/// <summary>
	/// The lists are cleared in place, so any reference obtained through the properties sees them
	/// empty. The replay cards and the replay flag are left as they are.
	/// </summary>
	public static void ClearData()
	{
		allCardConfigReceived = false;
		allCardsReceived = playerCardsReceived = deckReceived = false;

		allCards.Clear();
		playersCards.Clear();
		battleDeck.Clear();

		allCardConfigs.Clear();
	}

	/// <summary>
	/// ClearData runs first, so CardsLoaded reads false until all four new replies have been
	/// handled.
	/// </summary>
	public static void LoadAllCards()
	{
		ClearData();

		int instanceID = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/config", null, OnReceiveConfig));

		// The loading screen is optional here. When it exists, each request is tracked under its
		// own label with the same weight.
		if (LoadingScreen.instance)
		{
			LoadingScreen.instance.TrackNetworkRequest("CardConfig", instanceID, 1f);
		}

		instanceID = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/all_cards", null, OnReceiveAllCards));
		if (LoadingScreen.instance)
			LoadingScreen.instance.TrackNetworkRequest("CardData", instanceID, 1f);

		instanceID = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/player_cards/" + GameManager.Instance.GetPlayerId(), null, OnReceivePlayerCards));
		if (LoadingScreen.instance)
			LoadingScreen.instance.TrackNetworkRequest("PlayerCards", instanceID, 1f);

		instanceID = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/player_deck/" + GameManager.Instance.GetPlayerId(), null, OnReceivePlayerDeck));
		if (LoadingScreen.instance)
			LoadingScreen.instance.TrackNetworkRequest("PlayerDeck", instanceID, 1f);
	}

	private static void OnReceiveConfig(string obj)
	{
		allCardConfigs.Clear();

		// The flag is set before the body is read, so CardsLoaded counts this reply even if it
		// holds no configs.
		allCardConfigReceived = true;

		JSONObject json = new JSONObject(obj);
		if (json != null)
		{

			for (int i = 0; i < json.list.Count; ++i)
			{
				CardConfig cardConfig = new CardConfig(json[i]);
				if (allCardConfigs.ContainsKey(cardConfig.Rarity))
					allCardConfigs[cardConfig.Rarity] = cardConfig;
				else
					allCardConfigs.Add(cardConfig.Rarity, cardConfig);
			}
		}
	}

	/// <summary>
	/// Cards are deduplicated by name, keeping the first occurrence, so a later duplicate in the
	/// reply is dropped together with its levels. Each duplicate check scans the whole list built
	/// so far.
	/// </summary>
	private static void OnReceiveAllCards(string obj)
	{
		allCards.Clear();

		allCardsReceived = true;

		JSONObject json = new JSONObject(obj);
		if (json != null)
		{
			for (int i = 0; i < json.list.Count; ++i)
			{
				CardData data = CardData.CreateFromJson(json[i]);
				data.LoadLevels(json[i]);
				bool isAlreadyCreated = false;
				for (int a = 0; a < allCards.Count; ++a)
				{
					if (allCards[a].GetCardName() == data.GetCardName())
					{
						isAlreadyCreated = true;
						break;
					}
				}
				if (!isAlreadyCreated)
				{
					allCards.Add(data);
				}

			}

			allCards.Sort(CardData.Sort);
		}

		// The player-card handler also calls SortPlayerCards. The sort does nothing until both
		// flags are set, so it runs in whichever of the two handlers finishes second.
		SortPlayerCards();
	}

	/// <summary>
	/// A repeated player card is merged into the first with UpdateFrom. After that, damage saved
	/// locally in PlayerPrefs under "damagedCard_&lt;name&gt;" is applied back onto each card.
	/// </summary>
	private static void OnReceivePlayerCards(string obj)
	{
		playersCards.Clear();

		playerCardsReceived = true;

		JSONObject json = new JSONObject(obj);
		if (json == null)
			return;

		for (int i = 0; i < json.Count; ++i)
		{
			PlayerCard playerCard = new PlayerCard(json[i]);

			bool isAlreadyCreated = false;
			for (int a = 0; a < playersCards.Count; ++a)
			{
				// UpdateFrom is tried on each existing card in order. The first one that returns
				// true has absorbed the new card, so the new card is not added.
				isAlreadyCreated = playersCards[a].UpdateFrom(playerCard);
				if (isAlreadyCreated)
					break;
			}
			if (!isAlreadyCreated)
				playersCards.Add(playerCard);
		}

		SortPlayerCards();

		// Set for any card that has a saved key, even if every entry in it had a zero amount or
		// could not be read.
		bool damagedCards = false;

		for (int i = 0; i < playersCards.Count; ++i)
		{
			PlayerCard playerCard = playersCards[i];
			if (playerCard == null)
				continue;

			string key = "damagedCard_" + playerCard.Name.ToString();
			if (PlayerPrefs.HasKey(key))
			{
				string str = PlayerPrefs.GetString(key);
				JSONObject damages = new JSONObject(str);
				if (damages)
				{
					for (int j = 0; j < damages.Count; ++j)
					{
						JSONObject card = damages[j];
						if (!card)
							continue;

						// Zero amounts are skipped. LAST_ITEM and NONE serve as the "absent"
						// defaults, and when an entry names both a powerup and a unit, the powerup
						// wins.
						int amount = card.GetInt("amount", 0);
						if (amount == 0)
							continue;
						PowerupType powerup = card.GetEnum<PowerupType>("powerup", PowerupType.LAST_ITEM);
						UnitTypes unit = card.GetEnum<UnitTypes>("unit", UnitTypes.NONE);

						if (powerup != PowerupType.LAST_ITEM)
							playerCard.AddDamage(powerup, amount);
						else if (unit != UnitTypes.NONE)
							playerCard.AddDamage(unit, amount);
					}
				}

				damagedCards = true;
			}
		}

		// The merged damage is reported to the server. The saved keys are deleted only in
		// OnDamagedCardsSent, after the reply, so local damage persists until then.
		if (damagedCards)
			SendDamagedCards();

		// Checks the merged state of every card, separately from any event that SendDamagedCards
		// has already raised.
		if (IsCardDamaged() && OnCardHealthChanged != null)
			OnCardHealthChanged();
	}

	/// <summary>
	/// AddCardToPlayer also calls this after it changes the list.
	/// </summary>
	public static void SortPlayerCards()
	{
		if (playerCardsReceived && allCardsReceived)
			playersCards.Sort(PlayerCard.Sort);
	}

	/// <summary>
	/// Entries are stored as received: a missing card becomes NONE and a missing slot becomes 0.
	/// Duplicates and SetSlot's eight-entry limit are not checked. A null body still marks the deck
	/// as received and leaves it empty.
	/// </summary>
	internal static void OnReceivePlayerDeck(string obj)
	{
		battleDeck.Clear();

		deckReceived = true;

		JSONObject json = new JSONObject(obj);
		if (json == null || json.IsNull)
			return;


		for (int i = 0; i < json.list.Count; ++i)
		{
			JSONObject card = json[i];
			eCardName name = card.GetEnum<eCardName>("card", eCardName.NONE);
			int ID = card.GetInt("slot", 0);

			battleDeck.Add(new Tuple<eCardName, int>(name, ID));
		}


	}

	/// <summary>
	/// If a card with this name is owned, amount is added to it; otherwise a new card is created at
	/// level 1. For example, owning 3 and adding 2 gives Amount 5 on the same object. Either way
	/// the card is flagged new, the list is re-sorted and listeners are told.
	/// </summary>
	internal static PlayerCard AddCardToPlayer(eCardName name, int amount)
	{
		PlayerCard card = null;
		bool alreadyCreated = false;
		for (int i = 0; i < playersCards.Count; ++i)
		{
			PlayerCard c = playersCards[i];
			if (c.Name == name)
			{
				card = c;
				c.Amount += amount;
				alreadyCreated = true;
				break;
			}
		}
		if (!alreadyCreated)
		{
			card = new PlayerCard(name, amount, 1);
			playersCards.Add(card);
		}

		card.IsNew = true;

		SortPlayerCards();

		if (OnPlayerCardsChanged != null)
			OnPlayerCardsChanged();

		return card;
	}

	/// <summary>
	/// Any rarity not listed here, such as NONE, falls back to opaque white.
	/// </summary>
	internal static Color32 GetColorForRarity(eCardRarity rarity)
	{
		switch (rarity)
		{
			case eCardRarity.LEGENDARY:
				return new Color32(232, 150, 17, 255);

			case eCardRarity.EPIC:
				return new Color32(174, 109, 171, 255);

			case eCardRarity.RARE:
				return new Color32(84, 152, 207, 255);

			case eCardRarity.UNCOMMON:
				return new Color32(143, 192, 78, 255);

			case eCardRarity.COMMON:
				return new Color32(203, 184, 133, 255);
		}
		return new Color32(255, 255, 255, 255);
	}

	internal static PlayerCard GetPlayerCardWithName(eCardName name)
	{
		for (int i = 0, iend = playersCards.Count; i < iend; ++i)
		{
			PlayerCard card = playersCards[i];
			if (card.Name == name)
				return card;
		}

		return null;
	}

	/// <summary>
	/// The index points into the sorted list, so it can change after any call that re-sorts, such
	/// as AddCardToPlayer.
	/// </summary>
	internal static int GetPlayerCardIndexWithName(eCardName name)
	{
		for (int i = 0, iend = playersCards.Count; i < iend; ++i)
		{
			PlayerCard card = playersCards[i];
			if (card.Name == name)
				return i;
		}

		return -1;
	}

	internal static int GetPlayerCardAmount(eCardName name)
	{
		PlayerCard card = GetPlayerCardWithName(name);
		return card == null ? 0 : card.Amount;
	}

	/// <summary>
	/// Resolves name to CardData, then the CardData's rarity to a CardConfig, then the level within
	/// that config. Returns null if any step is missing. All cards of one rarity share the same
	/// level table.
	/// </summary>
	internal static CardConfigLevel GetCardConfig(eCardName name, int level)
	{
		CardData data = GetCardDataWithName(name);
		if (data == null)
			return null;

		CardConfig config = null;
		if (!allCardConfigs.TryGetValue(data.Rarity, out config))
			return null;

		return config.GetLevel(level);
	}

	internal static CardData GetCardDataWithName(eCardName name)
	{
		for (int i = 0, iend = allCards.Count; i < iend; ++i)
		{
			CardData data = allCards[i];
			if (data.GetCardName() == name)
				return data;
		}

		return null;
	}

	/// <summary>
	/// Checks if the card has a next level and enough cards to upgrade. Does not check the currency.
	/// </summary>
	public static bool CanUpgrade(eCardName name)
	{
		PlayerCard card = GetPlayerCardWithName(name);
		if (card == null)
			return false;

		return CanUpgrade(card);
	}

	/// <summary>
	/// The next level must be defined both by the card's own data (HasLevel) and by its rarity
	/// config; only then is Amount compared with CardsRequired. For example, a card at level 2 with
	/// Amount 10, whose level 3 needs 8 cards, passes.
	/// </summary>
	public static bool CanUpgrade(PlayerCard playerCard)
	{
		if (playerCard == null)
			return false;

		CardData data = CardManager.GetCardDataWithName(playerCard.Name);
		if (data == null)
			return false;

		if (!data.HasLevel(playerCard.Level + 1))
			return false;

		CardConfig config = null;
		if (!allCardConfigs.TryGetValue(data.Rarity, out config))
			return false;

		CardConfigLevel level = config.GetLevel(playerCard.Level + 1);
		return level != null && playerCard.Amount >= level.CardsRequired;
	}

	/// <summary>
	/// Unlike CanUpgrade, this skips the HasLevel check on the card's own data. It can therefore
	/// return true when the rarity config has a next level but the card's data does not.
	/// </summary>
	public static bool EnoughCardsToUpgrade(eCardName name)
	{
		PlayerCard card = GetPlayerCardWithName(name);
		if (card == null)
			return false;

		CardConfigLevel level = GetCardConfig(name, card.Level + 1);
		if (level == null)
			return false;

		return card.Amount >= level.CardsRequired;
	}

	public static bool EnoughCurrencyToUpgrade(eCardName name)
	{
		PlayerCard card = GetPlayerCardWithName(name);
		if (card == null)
			return false;

		return EnoughCurrencyToUpgrade(card);
	}

	/// <summary>
	/// Checks only the price of the next level. Whether the card's data defines that level, or
	/// enough cards are held, is left to CanUpgrade.
	/// </summary>
	public static bool EnoughCurrencyToUpgrade(PlayerCard playerCard)
	{
		if (playerCard == null)
			return false;

		CardConfigLevel level = GetCardConfig(playerCard.Name, playerCard.Level + 1);
		return level != null && GameManager.Instance.CanAfford(level.Price);
	}

	/// <summary>
	/// The requirement and price are read before the request, because the card's level rises once
	/// the server has taken the upgrade and the "next level" lookups would then move on one step.
	/// </summary>
	public static void UpgradeCard(eCardName name, Action<bool> callback = null)
	{
		// When the check fails, the callback receives false at once and no request is sent.
		if (!CanUpgrade(name))
		{
			if (callback != null)
				callback.Invoke(false);
			return;
		}

		// Without a config these would fall back to int.MaxValue and null, but CanUpgrade has
		// already required a config for the next level.
		int reqCards = GetNextLevelAmountRequirement(name);
		PriceData reqPrice = GetNextLevelCost(name);

		var card = GetPlayerCardWithName(name);
		if (card == null)
		{
			if (callback != null)
				callback.Invoke(false);
			return;
		}

		var json = new JSONObject();
		json.AddField("card", name.ToString());

		// The body carries only the card name. The closure captures card, reqCards and reqPrice
		// from this call, so the deduction uses the values read before the request.
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/upgrade/" + GameManager.Instance.GetPlayerId(), new Hashtable() { { "data", json.ToString() } }, delegate (string result)
		{
			var response = new JSONObject(result);
			// The callback still receives true when card.Upgrade() returns false, but in that case
			// no cards or currency are deducted.
			bool success = response.b;

			// The level rises and cards and currency are deducted only after the server confirms.
			if (success && card.Upgrade())
			{
				card.Amount -= reqCards;
				GameManager.Instance.Pay(reqPrice);
				PirateEventCreator.CardUpgrade(name.ToString(), PirateEventCreator.CardAction.UPGRADED.ToString(), card.Level, reqPrice);
			}

			if (callback != null)
				callback.Invoke(success);

			// onCardUpdated fires for both outcomes; OnPlayerCardsChanged fires only on success.
			if (onCardUpdated != null)
				onCardUpdated.Invoke(name);

			if (success && OnPlayerCardsChanged != null)
				OnPlayerCardsChanged();
		}, false, 10000));
	}

	/// <summary>
	/// Returns true as soon as one card has a next level, enough cards for it and enough currency
	/// for its price.
	/// </summary>
	public static bool IsAnyCardUpgradeable()
	{
		for (int i = 0, iend = playersCards.Count; i < iend; ++i)
		{
			PlayerCard card = playersCards[i];
			if (card == null)
				continue;

			if (CanUpgrade(card))
				if (EnoughCurrencyToUpgrade(card))
					return true;
		}

		return false;
	}

	/// <summary>
	/// int.MaxValue makes any "Amount &gt;= requirement" comparison fail for unknown cards or
	/// levels past the last one. For example, a card with 5 copies and no next level shows
	/// "5/2147483647" below.
	/// </summary>
	public static int GetLevelAmountRequirement(eCardName name, int level)
	{
		CardConfigLevel levelData = GetCardConfig(name, level);
		if (levelData == null)
			return int.MaxValue;

		return levelData.CardsRequired;
	}

	/// <summary>
	/// An unowned card counts as level 0, so it reports the requirement for level 1.
	/// </summary>
	public static int GetNextLevelAmountRequirement(eCardName name)
	{
		int currentLevel = GetPlayerCardLevel(name);
		int nextLevel = currentLevel + 1;

		return GetLevelAmountRequirement(name, nextLevel);
	}

	public static string GetNextLevelAmountRequirementAsString(eCardName name)
	{
		PlayerCard card = GetPlayerCardWithName(name);
		if (card == null)
			return string.Empty;

		return string.Concat(card.Amount, "/", GetNextLevelAmountRequirement(name));
	}

	public static PriceData GetNextLevelCost(eCardName name)
	{
		int currentLevel = GetPlayerCardLevel(name);
		int nextLevel = currentLevel + 1;

		CardConfigLevel levelData = GetCardConfig(name, nextLevel);

		return levelData == null ? null : levelData.Price;
	}

	internal static int GetPlayerCardLevel(eCardName name)
	{
		PlayerCard card = GetPlayerCardWithName(name);
		return card == null ? 0 : card.Level;
	}

	public static string GetNextLevelCostAsString(eCardName name)
	{
		return "0/0";
	}

	/// <summary>
	/// Only the local list is cleared: OnDeckChanged is not raised and the server is not told.
	/// SavePlayerDeck sends whatever the list holds at that time.
	/// </summary>
	internal static void EmptyBattleDeck()
	{
		battleDeck.Clear();
	}

	/// <summary>
	/// Adds only while the deck holds fewer than eight entries and the card is not already in it;
	/// both refusals are silent. slotID is stored as given, without checking whether another entry
	/// already uses it.
	/// </summary>
	internal static void SetSlot(eCardName cardName, int slotID)
	{
		if (battleDeck.Count < 8)
		{
			for (int i = 0, count = battleDeck.Count; i < count; ++i)
			{
				Tuple<eCardName, int> tuple = battleDeck[i];
				if (tuple.First == cardName)
					return;
			}

			battleDeck.Add(new Tuple<eCardName, int>(cardName, slotID));

			if (OnDeckChanged != null)
				OnDeckChanged();
		}
	}

	internal static bool IsInBattleDeck(eCardName name)
	{
		for (int i = 0, iend = battleDeck.Count; i < iend; ++i)
		{
			Tuple<eCardName, int> tuple = battleDeck[i];
			if (tuple.First == name)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Builds one entry per card with damage above zero, holding its name and GetDamagedCards. If
	/// no card qualifies, nothing is sent and no event is raised. Otherwise the event fires when
	/// the request starts, not when it completes.
	/// </summary>
	internal static void SendDamagedCards()
	{
		JSONObject results = new JSONObject(JSONObject.Type.ARRAY);

		for (int i = 0, iend = playersCards.Count; i < iend; ++i)
		{
			PlayerCard card = playersCards[i];
			if (card == null)
				continue;

			if (card.GetDamagedAmount() > 0)
			{
				JSONObject json = new JSONObject();

				json.AddField("card", card.Name.ToString());
				json.AddField("damage", card.GetDamagedCards());

				results.Add(json);
			}
		}

		if (results.Count > 0)
		{
			NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/cards_damaged/" + GameManager.Instance.GetPlayerId(), new Hashtable() { { "data", results.ToString() } }, OnDamagedCardsSent));

			if (OnCardHealthChanged != null)
				OnCardHealthChanged();
		}
	}

	/// <summary>
	/// The reply text is not read. Saved keys are deleted for cards that are damaged now, so that
	/// damage is not merged again on the next load, and PlayerPrefs is then saved.
	/// </summary>
	internal static void OnDamagedCardsSent(string arg)
	{
		for (int i = 0, iend = playersCards.Count; i < iend; ++i)
		{
			PlayerCard card = playersCards[i];
			if (card != null)
			{
				if (card.GetDamagedAmount() > 0)
				{
					string key = "damagedCard_" + card.Name.ToString();
					if (PlayerPrefs.HasKey(key))
						PlayerPrefs.DeleteKey(key);
				}
			}
		}

		PlayerPrefs.Save();
	}

	/// <summary>
	/// Unowned or undamaged cards are ignored. Damage is cleared and the event is raised before the
	/// request, and the request has no callback, so local state does not wait on the server.
	/// </summary>
	internal static void HealCard(eCardName card)
	{
		PlayerCard playerCard = GetPlayerCardWithName(card);
		if (playerCard == null)
			return;

		if (playerCard.GetDamagedAmount() <= 0)
			return;

		playerCard.ClearDamages();

		if (OnCardHealthChanged != null)
			OnCardHealthChanged();

		JSONObject json = new JSONObject();
		json.AddField("card", card.ToString());
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/card_healed/" + GameManager.Instance.GetPlayerId(), new Hashtable() { { "data", json.ToString() } }, null));
	}

	public static bool IsCardDamaged()
	{
		for (int i = 0; i < playersCards.Count; i++)
		{
			if (playersCards[i].GetDamagedAmount() > 0)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Uses the same "card" and "slot" fields that OnReceivePlayerDeck reads, so a saved deck loads
	/// back in the same form.
	/// </summary>
	internal static void SavePlayerDeck()
	{
		//Save the deck data
		JSONObject results = new JSONObject(JSONObject.Type.ARRAY);

		for (int i = 0, iend = battleDeck.Count; i < iend; ++i)
		{
			var tuple = battleDeck[i];
			JSONObject card = new JSONObject();

			card.AddField("card", tuple.First.ToString());
			card.AddField("slot", tuple.Second);

			results.Add(card);
		}

		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/cardsystem/player_deck/" + GameManager.Instance.GetPlayerId(), new Hashtable() { { "data", results.ToString() } }, null));
	}

	/// <summary>
	/// Returns 0 for a card the player does not own; GetHealingCost returns null in the same case.
	/// </summary>
	internal static float GetHealingTime(eCardName member)
	{
		PlayerCard playerCard = GetPlayerCardWithName(member);
		if (playerCard == null)
			return 0;

		return playerCard.GetHealingTime();
	}

	internal static PriceData GetHealingCost(eCardName member)
	{
		PlayerCard playerCard = GetPlayerCardWithName(member);
		return GetHealingCost(playerCard);
	}

	internal static PriceData GetHealingCost(PlayerCard card)
	{
		return card == null ? null : card.GetHealingPrice();
	}

	/// <summary>
	/// Marks the deck as received even though it is now empty, so an empty replay deck counts as
	/// loaded.
	/// </summary>
	internal static void ClearReplayDeck()
	{
		replayCards.Clear();

		replayDeckReceived = true;
	}

	/// <summary>
	/// Tells the card views that cards were added; with replayDeck set, the replay card panel
	/// rebuilds on its next frame.
	/// </summary>
	internal static void UpdatePlayersCardData(bool replayDeck)
	{
		if (replayDeck)
			IsReplayCardDirty = true;
	}

	/// <summary>
	/// Gives every card its uses back for the next battle. A battle's uses live in its card
	/// buttons, which take a powerup card's uses from its level when the battle starts, so there
	/// is no count kept here to reset.
	/// </summary>
	internal static void ResetUses()
	{
	}

	/// <summary>
	/// Flags the cards that are ready for battle, those with no damage left, as new, so the card
	/// views point them out; listeners are told.
	/// </summary>
	internal static void HighlightTempCards()
	{
		for (int i = 0, iend = playersCards.Count; i < iend; ++i)
		{
			PlayerCard card = playersCards[i];
			if (card != null && !card.IsDamaged())
				card.IsNew = true;
		}

		if (OnPlayerCardsChanged != null)
			OnPlayerCardsChanged();
	}

	/// <summary>
	/// Re-sorts after each add: leaders first, then units, then powerups, and cards of the same
	/// type in eCardName order. For example, [POWERUP a, LEADER b, UNIT c] becomes b, c, a. The
	/// comparer looks up each card's CardData, so every replay card must already be in the
	/// catalogue.
	/// </summary>
	internal static void AddCardToReplayDeck(eCardName cardName, int amount, int level)
	{
		replayCards.Add(new PlayerCard(cardName, amount, level));

		replayDeckReceived = true;

		replayCards.Sort((PlayerCard left, PlayerCard right) =>
		{
			CardData leftData = CardManager.GetCardDataWithName(left.Name);
			CardData rightData = CardManager.GetCardDataWithName(right.Name);

			if ((leftData.GetCardType() != rightData.GetCardType()))
			{
				if (leftData.GetCardType() == eCardType.LEADER)
					return -1;
				else if ((leftData.GetCardType() == eCardType.UNIT) && (rightData.GetCardType() == eCardType.POWERUP))
					return -1;
				else
					return 1;
			}

			return leftData.GetCardName().CompareTo(rightData.GetCardName());
		});
	}

	internal static bool IsReplayDeckReceived()
	{
		return replayDeckReceived;
	}

	internal static void SetReplayDeckReceived(bool received)
	{
		replayDeckReceived = received;
	}
}
