using System;
using UnityEngine;

/// <summary>
/// One offer in the construction and store window: a building to build, a currency pack, a
/// chest or a shield. It holds the store data of the offer and the widgets that show it.
/// </summary>
public class ShopItem : MonoBehaviour
{
	public StoreCategory category;
	public StoreCurrency currency;
	public float price;
	public string formattedPrice = string.Empty;
	public int yield;
	public InGameCurrency yieldtype;
	public string localizationKey = string.Empty;
	public string productId = string.Empty;
	public string chest = string.Empty;
	public Chest.eChestType chestType;

	public UILabel _name;
	public UILabel _info;
	public UILabel _price;
	public UILabel _free;
	public UILabel _amount;
	public UILabel _stupidRequirementLabel;
	public UILabel _constructionTimeLabel;
	public UILabel _durationLabel;
	public UILabel _blackMarketAmount;
	public UILabel _bonusLabel;
	public UILabel _cooldownRemaining;
	public UILabel _immunityRemaining;
	public UILabel _chestTotalCardAmount;
	public UILabel _chestGuaranteedType;
	public UILabel _chestGuaranteedTypeAmount;
	public UILabel _chestCardTypeAmount;
	public UISprite _icon;
	public UISprite _currencyIcon;
	public UISprite _buttonBG;
	public UISprite _disabled;
	public UISprite _banderoll;
	public GameObject _buildButton;
	public GameObject _durationContainer;
	public GameObject _immunityContainer;
	public GameObject _bonus;
	public GameObject[] _glowObjects;

	private DateTime rewardDate = DateTime.MinValue;

	public string Name
	{
		get { return (_name != null) ? _name.text : string.Empty; }
		set
		{
			if (_name != null)
			{
				_name.text = value;
			}
		}
	}

	public string Info
	{
		get { return (_info != null) ? _info.text : string.Empty; }
		set
		{
			if (_info != null)
			{
				_info.text = value;
			}
		}
	}

	public UILabel Price
	{
		get { return _price; }
	}

	public UILabel Free
	{
		get { return _free; }
	}

	public UILabel CooldownRemaining
	{
		get { return _cooldownRemaining; }
	}

	public UILabel ImmunityRemaining
	{
		get { return _immunityRemaining; }
	}

	public GameObject ImmunityContainer
	{
		get { return _immunityContainer; }
	}

	public string Amount
	{
		set
		{
			if (_amount != null)
			{
				_amount.text = value;
			}
		}
	}

	public string Requirement
	{
		set
		{
			if (_stupidRequirementLabel != null)
			{
				_stupidRequirementLabel.text = value;
			}
		}
	}

	public string ConstructionTimeLabel
	{
		set
		{
			if (_constructionTimeLabel != null)
			{
				_constructionTimeLabel.text = value;
			}
		}
	}

	/// <summary>
	/// The price to pay. A gold or rum pack costs only for the part of its yield that fits into
	/// the free storage, rounded up; a pack that no longer fits at all costs nothing.
	/// </summary>
	public float GetDiscountedPrice()
	{
		if (BuildingManager.Instance == null || yield <= 0)
		{
			return price;
		}
		int free;
		if (yieldtype == InGameCurrency.GOLD)
		{
			free = BuildingManager.Instance.GoldStorageSpace - BuildingManager.Instance.GetGoldAmountInStorages();
		}
		else if (yieldtype == InGameCurrency.RUM)
		{
			free = BuildingManager.Instance.RumStorageSpace - BuildingManager.Instance.GetRumAmountInStorages();
		}
		else
		{
			return price;
		}
		if (free >= yield)
		{
			return price;
		}
		return Mathf.Ceil(price * Mathf.Max(free, 0) / yield);
	}

	/// <summary>
	/// The extra gold or rum a pack gives on top of its yield while an offer boost for that
	/// resource runs.
	/// </summary>
	public int GetBlackMarketBonus()
	{
		if (BuffManager.Instance == null)
		{
			return 0;
		}
		if (yieldtype == InGameCurrency.GOLD)
		{
			return Mathf.FloorToInt(yield * (BuffManager.Instance.GetBuffValue(true, BuffID.OFFER_GOLD_BOOST) - 1f));
		}
		if (yieldtype == InGameCurrency.RUM)
		{
			return Mathf.FloorToInt(yield * (BuffManager.Instance.GetBuffValue(true, BuffID.OFFER_RUM_BOOST) - 1f));
		}
		return 0;
	}

	/// <summary>
	/// Shows the offer as a free bundle: the free label instead of the price, on a green button.
	/// </summary>
	public void AddFreeBundle()
	{
		if (_free != null)
		{
			_free.text = Language.Get("LEADER_SELECT_FREE");
			_free.color = Color.white;
			NGUITools.SetActive(_free.cachedGameObject, true);
		}
		if (_price != null)
		{
			NGUITools.SetActive(_price.cachedGameObject, false);
		}
		if (_currencyIcon != null)
		{
			NGUITools.SetActive(_currencyIcon.cachedGameObject, false);
		}
		if (_buttonBG != null)
		{
			_buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
		}
	}

	/// <summary>
	/// Colours the price by whether the player holds enough of its currency.
	/// </summary>
	public void RefreshButton()
	{
		if (_price == null || GameManager.Instance == null)
		{
			return;
		}
		int needed = (int)GetDiscountedPrice();
		bool affordable = true;
		if (currency == StoreCurrency.SKULLS)
		{
			affordable = GameManager.Instance.CanAfford(InGameCurrency.SKULLS, needed);
		}
		else if (currency == StoreCurrency.PEARLS)
		{
			affordable = GameManager.Instance.CanAfford(InGameCurrency.PEARLS, needed);
		}
		_price.color = affordable ? Color.white : Color.red;
	}

	/// <summary>
	/// The offer becomes available again at next; until then its button is hidden and the time
	/// left counts down.
	/// </summary>
	public void UpdateRewardDate(TimeSpan remaining, DateTime next)
	{
		rewardDate = next;
		if (_buildButton != null)
		{
			NGUITools.SetActive(_buildButton, remaining <= TimeSpan.Zero);
		}
		if (_cooldownRemaining != null)
		{
			_cooldownRemaining.text = ToolKit.GetTimeAsString(remaining);
		}
	}

	private void Update()
	{
		if (rewardDate == DateTime.MinValue)
		{
			return;
		}
		TimeSpan remaining = rewardDate - NetworkManager.GetCurrentUTCTime();
		if (remaining <= TimeSpan.Zero)
		{
			rewardDate = DateTime.MinValue;
			remaining = TimeSpan.Zero;
		}
		UpdateRewardDate(remaining, rewardDate);
	}
}
