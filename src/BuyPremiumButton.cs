using UnityEngine;

/// <summary>
/// Buy button of a store row. On a pearl shop card the card buys itself. On a construction-store
/// or event-store row (ShopItem) the row's price is paid in its currency: money through
/// PurchaseManager, skulls, pearls or event tokens from the player's balance, refused when short;
/// then the row's yield is given. A disabled button buys nothing.
/// </summary>
public class BuyPremiumButton : MonoBehaviour
{
	/// <summary>
	/// The currency the shop shows on this button.
	/// </summary>
	public StoreCurrency currency = StoreCurrency.SKULLS;

	internal PearlShopItem parentPearlShopItem;

	private void OnClick()
	{
		if (!enabled)
		{
			return;
		}
		if (parentPearlShopItem != null)
		{
			parentPearlShopItem.Buy();
			return;
		}

		ShopItem item = NGUITools.FindInParents<ShopItem>(gameObject);
		if (item == null)
		{
			return;
		}

		if (item.currency == StoreCurrency.MONEY)
		{
			if (PurchaseManager.Instance != null)
			{
				PurchaseManager.Instance.BuyProduct(item.productId);
			}
			return;
		}

		int price = Mathf.Max(0, (int)item.GetDiscountedPrice());
		if (!Pay(item, price))
		{
			return;
		}
		Give(item, price);

		GameManager.Instance.SavePlayerData(true);
		if (BuildingMenu.onStoreRefresh != null)
		{
			BuildingMenu.onStoreRefresh();
		}
	}

	/// <summary>
	/// Takes the price from the balance of the row's currency; when it is short, the matching
	/// dialog is shown and nothing is taken.
	/// </summary>
	private bool Pay(ShopItem item, int price)
	{
		GameManager gameManager = GameManager.Instance;
		switch (item.currency)
		{
		case StoreCurrency.SKULLS:
			if (gameManager.GetSkullAmount() < price)
			{
				GUIManager.Instance.ShowNotEnoughSkullsDialog(price - gameManager.GetSkullAmount());
				return false;
			}
			gameManager.Pay(InGameCurrency.SKULLS, price);
			EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, price, "Buy premium item - " + item.category));
			return true;
		case StoreCurrency.PEARLS:
			if (gameManager.GetPearls() < price)
			{
				string title = Language.Get("NOT_ENOUGH_PEARLS_TITLE", "Store");
				string body = Language.Get("NOT_ENOUGH_PEARLS_MESSAGE", "Store").Replace("{X}", string.Empty + (price - gameManager.GetPearls()));
				GUIManager.Instance.ShowOkDialog(title, body, Language.Get("PURCHASE_BUTTON", "Store"), null, null, 4);
				return false;
			}
			gameManager.Pay(InGameCurrency.PEARLS, price);
			return true;
		case StoreCurrency.SPECIAL:
			if (gameManager.LocalPlayerData.GetTokens() < price)
			{
				string title = Language.Get("EASTER_NOT_ENOUGH_EGGS_TITLE", "Events");
				string body = Language.Get("EASTER_NOT_ENOUGH_EGGS_MESSAGE", "Events").Replace("{X}", string.Empty + (price - gameManager.LocalPlayerData.GetTokens()));
				GUIManager.Instance.ShowOkDialog(title, body, Language.Get("PURCHASE_BUTTON", "Store"), null, null, 4);
				return false;
			}
			gameManager.LocalPlayerData.SetTokens(gameManager.LocalPlayerData.GetTokens() - price);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gives the row's yield: a gold or rum pack with the black-market bonus (an event row gives
	/// a production boost instead), skulls, pearls, event tokens, a chest or a shield.
	/// </summary>
	private void Give(ShopItem item, int price)
	{
		GameManager gameManager = GameManager.Instance;
		bool eventItem = item.category == StoreCategory.EVENT || item.category == StoreCategory.EVENT_EASTER;
		switch (item.yieldtype)
		{
		case InGameCurrency.GOLD:
			if (eventItem)
				gameManager.SetSpecialGoldBuff(item.yield);
			else
				gameManager.AddGold(item.yield + item.GetBlackMarketBonus(), false);
			break;
		case InGameCurrency.RUM:
			if (eventItem)
				gameManager.SetSpecialRumBuff(item.yield);
			else
				gameManager.AddRum(item.yield + item.GetBlackMarketBonus(), false);
			break;
		case InGameCurrency.SKULLS:
			gameManager.SetSkullAmount(gameManager.GetSkullAmount() + item.yield);
			break;
		case InGameCurrency.PEARLS:
			gameManager.ChangePearls(item.yield, GameManager.PearlSource.GIFT);
			break;
		case InGameCurrency.SPECIAL:
			gameManager.LocalPlayerData.SetTokens(gameManager.LocalPlayerData.GetTokens() + item.yield);
			break;
		case InGameCurrency.CHEST:
			if (price > 0)
			{
				EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.Chest, price, false, string.Empty, eBuildingType.NONE, -1, item.chest));
			}
			// The chest arrives from the server, which shows the purchase message. The daily
			// chest's state is asked for once it is here: asked with the claim, the answer could
			// come from before the claim and offer the chest again.
			if (item.localizationKey == "DAILY_CHEST")
			{
				ChestManager.onChestReceived += DailyChestReceived;
			}
			ChestManager.PurchaseChest(item.chest);
			return;
		default:
			if (item.category == StoreCategory.SHIELD)
			{
				// A shield row yields its days of immunity; a free one is the cooldown offer.
				gameManager.ActivateShield(item.yield, price <= 0, 0);
			}
			break;
		}
		GUIManager.Instance.ShowPurchaseResults(true, null);
	}

	private static void DailyChestReceived(Chest chest)
	{
		ChestManager.onChestReceived -= DailyChestReceived;
		BuildingMenu.RequestDailyChest(false);
	}
}
