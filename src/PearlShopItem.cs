/*
 * Represents one entry in the pearl store, with its price, currency, yield and optional labels.
 * Buy checks and charges skulls or pearls, or passes money purchases to PurchaseManager, and then
 * calls DoPurchase. DoPurchase applies the yield only for the PEARL category: a timed gold or rum
 * boost, added pearls, or a decoration marked as built. Afterwards the item updates its own
 * widgets and asks parentTab to refresh. Except for decorations, it also shows the purchase
 * result.
 */
using System;
using UnityEngine;
public class PearlShopItem : MonoBehaviour
{
	internal int buildingId;

	internal eBuildingType buildingType;

	public StoreCategory category = StoreCategory.PEARL;

	public StoreCurrency currency = StoreCurrency.PEARLS;

	public float price;

	public string formattedPrice = string.Empty;

	public int yield;

	public InGameCurrency yieldtype = InGameCurrency.PEARLS;

	public string localizationKey = string.Empty;

	public string productId = string.Empty;

	public UILabel _name;

	public UILabel _info;

	public UILabel _blackMarketAmount;

	public UILabel _price;

	public UISprite _icon;

	public UISprite _currencyIcon;

	public UISprite _buttonBG;

	public UISprite _disabled;

	public GameObject _buildButton;

	public GameObject _durationContainer;

	public UILabel _durationLabel;

	public UILabel _alreadyBuiltLabel;

	public PearlStore parentTab;

	/// <summary>
	/// Purchase events are sent only when this is positive; with pearl currency a zero count skips
	/// the whole purchase.
	/// </summary>
	internal int itemCount;

	/// <summary>
	/// How many hours a gold or rum boost bought here lasts.
	/// </summary>
	internal int boostDurationHour;

	public string Name
	{
		get
		{
			if (this._name != null)
			{
				return this._name.text;
			}
			return string.Empty;
		}
		set
		{
			if (this._name != null)
			{
				this._name.text = value;
			}
		}
	}

	public string Info
	{
		get
		{
			if (this._info != null)
			{
				return this._info.text;
			}
			return string.Empty;
		}
		set
		{
			if (this._info != null)
			{
				this._info.text = value;
			}
		}
	}

	public UILabel Price
	{
		get
		{
			if (this._price != null)
			{
				return this._price;
			}
			return null;
		}
	}

	internal void Buy()
	{
		if (this.currency == StoreCurrency.SKULLS)
		{
			// The skull cost is the float price truncated to int, so 12.9 costs 12.
			int num = (int)this.CalculatePrice();
			if (GameManager.Instance.GetSkullAmount() >= num)
			{
				if (this.yieldtype == InGameCurrency.PEARLS)
				{
					GameManager instance = GameManager.Instance;
					instance.ChangePearls(1, GameManager.PearlSource.GIFT);
					EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.Pearls, num, false, string.Empty, eBuildingType.NONE, -1, string.Empty));
				}
				EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, num, "Buy premium item - " + this.category));
				if (this.itemCount > 0)
				{
					EventManager.Instance.AddAPIEvent(PirateEventCreator.PearlShopPurchase(this.category, this.yieldtype, this.itemCount, num));
				}
				GameManager instance2 = GameManager.Instance;
				// Skulls are deducted before DoPurchase applies the yield. For example, 50 skulls
				// and a cost of 30 leave 20.
				instance2.SetSkullAmount(instance2.GetSkullAmount() - num);
				this.DoPurchase();
			}
			else
			{
				// The dialog receives the shortfall, so a cost of 30 with 12 skulls passes 18.
				GUIManager.Instance.ShowNotEnoughSkullsDialog(num - GameManager.Instance.GetSkullAmount());
			}
		}
		else if (this.currency == StoreCurrency.PEARLS)
		{
			int num2 = (int)this.price;
			if (GameManager.Instance.GetPearls() >= num2)
			{
				// Decorative items are neither charged nor granted on this path, even when
				// affordable; they go through BuildItemClicked.
				if (this.yieldtype != InGameCurrency.DECORATIVE && this.itemCount > 0)
				{
					EventManager.Instance.AddAPIEvent(PirateEventCreator.PearlShopPurchase(this.category, this.yieldtype, this.itemCount, num2));
					// The price is passed as a positive amount tagged STORE_PURCHASE.
					GameManager.Instance.ChangePearls(num2, GameManager.PearlSource.STORE_PURCHASE);
					this.DoPurchase();
				}
			}
			else
			{
				string title = Language.Get("NOT_ENOUGH_PEARLS_TITLE", "Store");
				// {X} becomes the missing pearls; for example, a price of 40 with 25 pearls shows
				// 15.
				string body = Language.Get("NOT_ENOUGH_PEARLS_MESSAGE", "Store").Replace("{X}", string.Empty + (num2 - GameManager.Instance.GetPearls()));
				string ok = Language.Get("PURCHASE_BUTTON", "Store");
				GUIManager.Instance.ShowOkDialog(title, body, ok, null, null, 4);
			}
		}
		else
		{
			// Paid for with money: the item is given once the store reports the payment.
			PurchaseManager.Instance.BuyProduct(this.productId, this.DoPurchase);
		}
	}

	private void DoPurchase()
	{
		// For any other category, DoPurchase changes nothing.
		if (this.category == StoreCategory.PEARL)
		{
			this.DoPearlPurchase();
		}
	}

	private void DoPearlPurchase()
	{
		if (this.yieldtype == InGameCurrency.GOLD)
		{
			GameManager.Instance.SetPearlGoldBuff(this.yield, this.boostDurationHour);
			DateTime t = GameManager.Instance.LocalPlayerData.GetPearlCoinBoostEndTime();
			// The label shows the time left until the stored boost end, measured against
			// NetworkManager's UTC time.
			TimeSpan timeSpan = t.Subtract(NetworkManager.GetCurrentUTCTime());
			this._durationLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timeSpan);
		}
		else if (this.yieldtype == InGameCurrency.RUM)
		{
			GameManager.Instance.SetPearlRumBuff(this.yield, this.boostDurationHour);
			TimeSpan timeSpan2 = GameManager.Instance.LocalPlayerData.GetPearlRumBoostEndTime().Subtract(NetworkManager.GetCurrentUTCTime());
			this._durationLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timeSpan2);
		}
		else if (this.yieldtype == InGameCurrency.PEARLS)
		{
			GameManager.Instance.ChangePearls(this.yield, GameManager.PearlSource.GIFT);
		}
		else if (this.yieldtype == InGameCurrency.DECORATIVE)
		{
			// A bought decoration hides its duration and build button and shows the disabled
			// overlay and the already-built text, so it cannot be bought again from this item.
			NGUITools.SetActive(this._durationContainer, false);
			NGUITools.SetActive(this._buildButton, false);
			if (this._disabled != null)
			{
				NGUITools.SetActive(this._disabled.gameObject, true);
			}
			if (this._alreadyBuiltLabel)
			{
				NGUITools.SetActive(this._alreadyBuiltLabel.gameObject, true);
				this._alreadyBuiltLabel.text = Language.Get("BUILDING_ALREADY_BUILD", "Sheet1");
			}
			GameManager instance = GameManager.Instance;
			// Counts every decoration purchase made through this item.
			instance.NumPearlDecoBoughtThisTrip = instance.NumPearlDecoBoughtThisTrip + 1;
		}
		// Timed yields switch the item to the in-use state with its duration visible. This
		// includes LEADERXP, which has no grant branch above.
		if (this.yieldtype == InGameCurrency.GOLD || this.yieldtype == InGameCurrency.RUM || this.yieldtype == InGameCurrency.LEADERXP)
		{
			NGUITools.SetActive(this._durationContainer, true);
			NGUITools.SetActive(this._buildButton, false);
			if (this._disabled != null)
			{
				NGUITools.SetActive(this._disabled.gameObject, true);
			}
			if (this._alreadyBuiltLabel)
			{
				NGUITools.SetActive(this._alreadyBuiltLabel.gameObject, true);
				this._alreadyBuiltLabel.text = Language.Get("BUFF_IN_USE", "Store");
			}
		}
		// The parent tab rebuilds its items so other entries reflect the new state.
		if (this.parentTab)
		{
			this.parentTab.RefreshItems(string.Empty);
		}
		// Decorations show no result dialog because their purchase completes at placement.
		if (this.yieldtype != InGameCurrency.DECORATIVE)
		{
			GUIManager.Instance.ShowPurchaseResults(true, null);
		}
	}

	/// <summary>
	/// The decorative building bought here has been placed; its pearls are paid by the placement,
	/// so only the purchase is recorded and the item shown as built.
	/// </summary>
	internal void BuildItemClicked()
	{
		// The logged cost is the price truncated to int.
		EventManager.Instance.AddAPIEvent(PirateEventCreator.PearlShopPurchase(this.category, this.yieldtype, this.itemCount, (int)this.price));
		this.DoPurchase();
	}

	/// <summary>
	/// Used by Buy only for the skull cost; it returns price unchanged.
	/// </summary>
	internal float CalculatePrice()
	{
		return this.price;
	}
}
