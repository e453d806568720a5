using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A chest the card system handed out, as the server answers it:
/// {"chest_id": ..., "type": ..., "cards": [{"card": "SQUAD1", "amount": 2}, ...]}. The server
/// has already credited the cards; opening the chest shows them one by one in the chest opening
/// panel, which adds them to the player's collection when it closes.
/// </summary>
public class Chest
{
	/// <summary>
	/// The kind of chest; the values follow the order of the chests in the store (iron first),
	/// and the chest panels pick their art from it.
	/// </summary>
	public enum eChestType
	{
		NONE = 0,
		IRON = 1,
		GOLD = 2,
		RUBY = 3,
		FREE = 4,
		SKULL = 5
	}

	private readonly eChestType chestType = eChestType.NONE;

	private readonly bool fromPurchase;

	private readonly string location;

	/// <summary>
	/// The cards inside, each with how many copies it gives; entries without a known card or
	/// with no copies are left out.
	/// </summary>
	internal readonly List<Tuple<eCardName, int>> cardAmounts = new List<Tuple<eCardName, int>>();

	public Chest(JSONObject json, bool fromPurchase, string location)
	{
		this.fromPurchase = fromPurchase;
		this.location = location;
		if (json == null || !json.isContainer)
		{
			return;
		}

		chestType = json.GetEnum<eChestType>("type", eChestType.NONE);

		JSONObject cards = json.GetField("cards");
		if (!cards)
		{
			return;
		}
		for (int i = 0; i < cards.Count; i++)
		{
			JSONObject card = cards[i];
			if (!card)
			{
				continue;
			}
			eCardName name = card.GetEnum<eCardName>("card", eCardName.NONE);
			int amount = card.GetInt("amount", 0);
			if (name == eCardName.NONE || amount <= 0)
			{
				continue;
			}
			cardAmounts.Add(new Tuple<eCardName, int>(name, amount));
		}
	}

	public eChestType ChestType
	{
		get { return chestType; }
	}

	/// <summary>
	/// One card per entry, with its rarity and type from the card definitions and the number of
	/// copies as its amount, in the order of the chest.
	/// </summary>
	public List<CardBase> GetCardBaseList()
	{
		List<CardBase> list = new List<CardBase>(cardAmounts.Count);
		for (int i = 0; i < cardAmounts.Count; i++)
		{
			Tuple<eCardName, int> entry = cardAmounts[i];
			CardData data = CardManager.GetCardDataWithName(entry.First);
			CardBase card = data != null ? data.CreateCard() : new CardBase(entry.First, 1, eCardRarity.NONE, eCardType.NONE, 0);
			card.Amount = entry.Second;
			list.Add(card);
		}
		return list;
	}

	/// <summary>
	/// Opens the chest in the chest opening panel; onClose runs when the panel has closed. With
	/// keepHudHidden the HUD stays hidden afterwards, as when a level change follows. Without a
	/// panel the cards go to the collection at once.
	/// </summary>
	public void Open(bool keepHudHidden = false, Action onClose = null)
	{
		for (int i = 0; i < cardAmounts.Count; i++)
		{
			PirateEventCreator.CardReceived(cardAmounts[i].First.ToString(), cardAmounts[i].Second, location, fromPurchase);
		}

		UIPanel panel = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CHEST_OPENING, false);
		RewardPanel rewardPanel = panel != null ? panel.GetComponent<RewardPanel>() : null;
		if (rewardPanel == null)
		{
			for (int i = 0; i < cardAmounts.Count; i++)
			{
				CardManager.AddCardToPlayer(cardAmounts[i].First, cardAmounts[i].Second);
			}
			if (onClose != null)
			{
				onClose();
			}
			return;
		}

		rewardPanel.showHudAfter = !keepHudHidden;
		if (onClose != null)
		{
			rewardPanel.onClose += onClose;
		}
		rewardPanel.Init(this);
	}
}
