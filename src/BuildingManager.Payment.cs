/*
 * Checks, charges and tops up building prices in gold, rum, skulls and pearls against the local
 * player's balances held by GameManager. Each method reads a price with GetPriceForLevel or the
 * building's upgrade price, then pulls the per-currency amounts with TryGetPrice. PayForBuilding
 * hands each deduction to SpendCurrency and then uses up an offer token. TryPayForBuild is a
 * coroutine that shows shortage dialogs and yields frames until they close, without deducting
 * anything itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public partial class BuildingManager : MonoBehaviour
{
	internal void ShowCancelUpgradeDialog(Building building, Action<OkDialog> onConfirm)
	{
		// A null building, or one that is not upgrading, shows nothing, so onConfirm is never
		// reached.
		if (building == null)
		{
			return;
		}
		if (building.Upgrading)
		{
			int gold;
			int rum;
			PriceData price = building.GetUpgradePriceToLevel(building.Level + 1);
			price.TryGetPrice(InGameCurrency.RUM, out rum);
			price.TryGetPrice(InGameCurrency.GOLD, out gold);
			// Shows half of the next-level upgrade price; integer division truncates, so 75 gold
			// becomes 37.
			gold /= 2;
			rum /= 2;
			// The free amount is the difference between the two GameManager values, and a storage
			// warning is appended when either halved amount exceeds its difference.
			int freeGoldStorage = GameManager.Instance.GetFreeGoldSpace() - GameManager.Instance.LocalPlayerGoldAmount();
			int freeRumStorage = GameManager.Instance.GetFreeRumSpace() - GameManager.Instance.LocalPlayerRumAmount();
			string message;
			// The gold line comes first and the rum line is added below it only when rum is
			// positive; with zero gold only the rum line is used, even when rum is also zero.
			if (gold > 0)
			{
				message = Language.Get("UI_CONFIRM_CANCEL_MESSAGE", "Text").Replace("{X}", gold.ToString());
				if (rum > 0)
				{
					message += "\n";
					message += Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", rum.ToString());
				}
			}
			else
			{
				message = Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", rum.ToString());
			}
			if (gold > freeGoldStorage || rum > freeRumStorage)
			{
				message = message + "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
			}
			// onConfirm is passed to the dialog, so any cancellation happens there and not in this
			// method.
			GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"), message, Language.Get("UI_CONFIRM", "Text"), onConfirm, null, 4);
		}
	}

	/// <summary>
	/// Tutorial helper: for each currency where the price exceeds the player's amount, AddMissingCurrencyAmount is
	/// called with the full price, not the shortfall, and the reward is always logged with the full
	/// price values.
	/// </summary>
	internal void GrantMissingCurrency(eBuildingType type, int level)
	{
		PriceData price = GetPriceForLevel(type, level, true);
		int gold = 0;
		int rum = 0;
		int skulls = 0;
		int pearls = 0;
		// A null price leaves all four amounts at zero, so nothing is granted and zeros are
		// logged.
		if (price != null)
		{
			price.TryGetPrice(InGameCurrency.RUM, out rum);
			price.TryGetPrice(InGameCurrency.GOLD, out gold);
			price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
			price.TryGetPrice(InGameCurrency.PEARLS, out pearls);
		}
		if (gold > GameManager.Instance.LocalPlayerGoldAmount())
		{
			AddMissingCurrencyAmount(InGameCurrency.GOLD, gold);
		}
		if (rum > GameManager.Instance.LocalPlayerRumAmount())
		{
			AddMissingCurrencyAmount(InGameCurrency.RUM, rum);
		}
		if (skulls > GameManager.Instance.GetSkullAmount())
		{
			AddMissingCurrencyAmount(InGameCurrency.SKULLS, skulls);
		}
		if (pearls > GameManager.Instance.GetPearls())
		{
			AddMissingCurrencyAmount(InGameCurrency.PEARLS, pearls);
		}
		PirateEventCreator.CollectReward("Tutorial related", gold, rum, skulls, pearls, 0);
	}

	internal bool CanAfford(eBuildingType type, int level)
	{
		PriceData price = GetPriceForLevel(type, level, true);
		// A level with no price counts as free and is always affordable.
		if (price == null)
		{
			return true;
		}
		int gold = 0;
		int rum = 0;
		int skulls = 0;
		int pearls = 0;
		price.TryGetPrice(InGameCurrency.RUM, out rum);
		price.TryGetPrice(InGameCurrency.GOLD, out gold);
		price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
		price.TryGetPrice(InGameCurrency.PEARLS, out pearls);
		// All four currencies must be covered, and an exact match counts as affordable.
		return gold <= GameManager.Instance.LocalPlayerGoldAmount() && rum <= GameManager.Instance.LocalPlayerRumAmount() && skulls <= GameManager.Instance.GetSkullAmount() && pearls <= GameManager.Instance.GetPearls();
	}

	internal void PayForBuilding(eBuildingType type, int level)
	{
		PriceData price = GetPriceForLevel(type, level, true);
		if (price != null)
		{
			int gold;
			int rum;
			int skulls;
			int pearls;
			price.TryGetPrice(InGameCurrency.RUM, out rum);
			price.TryGetPrice(InGameCurrency.GOLD, out gold);
			price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
			price.TryGetPrice(InGameCurrency.PEARLS, out pearls);
			SpendCurrency(InGameCurrency.GOLD, gold);
			SpendCurrency(InGameCurrency.RUM, rum);
			SpendCurrency(InGameCurrency.SKULLS, skulls);
			SpendCurrency(InGameCurrency.PEARLS, pearls);
		}
		// Token removal runs after payment: level 1 or below uses up the free-building token,
		// higher levels use up the upgrade token, each only when the player holds one.
		if (level <= 1)
		{
			if (OffersManager.Instance.HasFreeBuildingToken(type))
			{
				OffersManager.Instance.RemoveFreeBuildingToken(type);
			}
		}
		else if (level > 1 && OffersManager.Instance.HasBuildingUpgradeToken(type))
		{
			OffersManager.Instance.RemoveFreeBuildingUpgradeToken(type);
		}
	}

	private void SpendCurrency(InGameCurrency currency, int amount)
	{
		// Zero or negative amounts are skipped, and SPECIAL or any other value is never charged.
		switch (currency)
		{
		case InGameCurrency.GOLD:
			if (amount > 0)
			{
				GameManager.Instance.RemoveGold(amount);
			}
			break;
		case InGameCurrency.RUM:
			if (amount > 0)
			{
				GameManager.Instance.RemoveRum(amount);
			}
			break;
		case InGameCurrency.SKULLS:
			if (amount > 0)
			{
				GameManager gameManager = GameManager.Instance;
				// Skulls are written back as the current balance minus the amount, with no lower
				// bound applied here.
				gameManager.SetSkullAmount(gameManager.GetSkullAmount() - amount);
			}
			break;
		case InGameCurrency.PEARLS:
			if (amount > 0)
			{
				GameManager.Instance.ChangePearls(amount, GameManager.PearlSource.BUILDING);
			}
			break;
		case InGameCurrency.SPECIAL:
			break;
		}
	}

	internal IEnumerator TryPayForBuild(eBuildingType type, int level)
	{
		string note = string.Empty;
		PriceData price = BuildingManager.Instance.GetPriceForLevel(type, level, true);
		int gold = 0;
		int rum = 0;
		int skulls = 0;
		if (price != null)
		{
			price.TryGetPrice(InGameCurrency.RUM, out rum);
			price.TryGetPrice(InGameCurrency.GOLD, out gold);
			price.TryGetPrice(InGameCurrency.SKULLS, out skulls);
		}
		// A price in gold or rum takes this branch, and skulls are checked only when both are
		// zero; CanAfford here also covers skulls and pearls.
		if (gold > 0 || rum > 0)
		{
			if (!BuildingManager.Instance.CanAfford(type, level))
			{
				int playerGold = GameManager.Instance.LocalPlayerGoldAmount();
				int playerRum = GameManager.Instance.LocalPlayerRumAmount();
				// Each shortfall is price minus balance: a price of 100 gold and 40 rum against 30
				// gold and 50 rum passes 70 and -10.
				UIPanel panelGold = GUIManager.Instance.ShowNotEnoughResourcesDialog(gold - playerGold, rum - playerRum);
				// Yields one frame at a time until the dialog flag clears, then destroys the panel
				// if it still exists.
				while (GUIManager.Instance.NotEnoughDialogOpen)
				{
					yield return null;
				}
				if (panelGold)
				{
					UnityEngine.Object.Destroy(panelGold.gameObject);
				}
			}
		}
		else
		{
			int playerSkulls = GameManager.Instance.GetSkullAmount();
			if (skulls > playerSkulls)
			{
				UIPanel panelSkulls = GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - playerSkulls);
				while (GUIManager.Instance.NotEnoughDialogOpen)
				{
					yield return null;
				}
				if (panelSkulls)
				{
					UnityEngine.Object.Destroy(panelSkulls.gameObject);
				}
				// The skull balance is read again after the dialog, so skulls gained while it was
				// open count, and the message appears only if the player is still short.
				playerSkulls = GameManager.Instance.GetSkullAmount();
				if (skulls > playerSkulls)
				{
					note = Language.Get("NOT_ENOUGH_SKULLS_01", "Sheet1");
				}
			}
		}
		if (note.Length > 0)
		{
			GUIManager.Instance.ShowImportantMessage(note);
		}
	}
}
