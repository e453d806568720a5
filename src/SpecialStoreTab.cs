/*
 * Builds a horizontal row of shop items for the event store category. Products are sorted by
 * priority, and money items with a negative price or hidden items are skipped. Each remaining
 * product is instantiated under the grid with its name, icon, description and price copied from
 * the store data. Special-currency items act as boosts that show a countdown instead of the buy
 * button while the matching gold or rum boost runs, and other items get a skull-currency buy
 * button. Created items are tracked so a rebuild or destroy removes them, and RefreshItems
 * recolors special prices against the token balance.
 */
using System;
using System.Collections.Generic;


using UnityEngine;

public class SpecialStoreTab : MonoBehaviour 
{
	public GameObject _buildingListPanel;
	public UIDraggablePanel _buildingScrollPanel;
	public UIGrid _buildingGrid;
	
	public GameObject _shopItemPrefab;
	
	/// <summary>
	/// Holds every item CreateCompanyItems made; cleared before each rebuild and on destroy.
	/// </summary>
	List<GameObject> _buildings = new List<GameObject>();
	
	/// <summary>
	/// The scroll position captured at Start; the panel is returned to it before and after each
	/// rebuild.
	/// </summary>
	Vector3 _move = Vector3.zero;
	
	/// <summary>
	/// x of the first visible item and the spacing between neighbouring items.
	/// </summary>
	public int _startX = -550;
	public int _stepsX = 525;
	
	void Start(){
		_move = _buildingScrollPanel.transform.localPosition;
		CreateCompanyItems();
	}
	
	void OnDestroy()
	{
		DestroyCompanyItems();
	}
	
	private void DestroyCompanyItems()
	{
		if(_buildings == null)
			return;
		
		foreach (GameObject item in _buildings)
		{
			Destroy(item);
		}
		_buildings.Clear();
	}
	
	
	internal void CreateCompanyItems()
	{
		DestroyCompanyItems();
		_buildingScrollPanel.MoveToCR(_move);
		
		// Sort reorders in place the list held by GameManager.Instance.StoreDatas.
		List<StoreData> products = GameManager.Instance.StoreDatas[StoreCategory.EVENT_EASTER];
		products.Sort(SortCompany);
		
		int hiddenItems = 0;
		for(int i = 0; i < products.Count; i++)
		{
			// Skipped without counting in hiddenItems, so their slot in the row stays empty, while
			// hidden items close the gap.
			if(products[i].currency == StoreCurrency.MONEY && products[i].price < 0)
			{
				continue;
			}
			if(!products[i].showInStore)
			{
				hiddenItems++;
				continue;
			}
			
			GameObject _shopItem = Instantiate(_shopItemPrefab) as GameObject;
			_shopItem.transform.parent = _buildingGrid.transform;
			_shopItem.transform.localScale = Vector3.one;
			// x is _startX + _stepsX * (i - hiddenItems); with shown, hidden and then shown
			// products, the third sits at -550 + 525 * (2 - 1) = -25.
			_shopItem.transform.localPosition = new Vector3(_startX + _stepsX * (i-hiddenItems), 0, 0); // centra en pantalla
			ShopItem _SIComponent = _shopItem.GetComponent<ShopItem>();
			if(_shopItem != null)
			{
				if(_SIComponent != null)
				{
					_SIComponent.Name = Language.Get(products[i].localizationKey, "Store");
				}
			}
			// The icon sprite comes from GetSprite only when the icon carries
			// KeepSpriteAspectRatio, whose Init then runs.
			if(_shopItem != null && _SIComponent != null && _SIComponent._icon.gameObject.GetComponent("KeepSpriteAspectRatio") != null)
			{
				_SIComponent._icon.spriteName = GetSprite(products[i].localizationKey);
				((KeepSpriteAspectRatio) _SIComponent._icon.gameObject.GetComponent("KeepSpriteAspectRatio")).Init();
			}
			if(_shopItem != null && _SIComponent != null)
			{
				_SIComponent.Info = Language.Get(products[i].localizationKey+"_DESC", "Store");
			}
			
			NGUITools.SetActive(_SIComponent._constructionTimeLabel.gameObject, false);
			NGUITools.SetActive(_SIComponent._amount.gameObject, false);
			
			NGUITools.SetActive(_SIComponent._disabled.gameObject, false);
			NGUITools.SetActive(_SIComponent._stupidRequirementLabel.gameObject, false);
			
			if(_SIComponent)
			{
				_SIComponent.category = StoreCategory.EVENT_EASTER;
				_SIComponent.yield = products[i].yield;
				_SIComponent.currency = products[i].currency;
				_SIComponent.yieldtype = products[i].yieldType;
				_SIComponent.price = products[i].price;
				_SIComponent.formattedPrice = products[i].formattedPrice;
				
				_SIComponent.localizationKey = products[i].localizationKey;
				
				_SIComponent.productId = products[i].productId;
			}
			
			if(_shopItem != null && _SIComponent != null && _SIComponent._buildButton != null)
			{
				// Special-currency products are boosts; a running boost of the same yield type
				// replaces the buy button with its time left.
				if(_SIComponent.currency == StoreCurrency.SPECIAL)
				{
					// Active while the boost end time is later than the current UTC time; the
					// label shows the remainder in hours and minutes.
					if(_SIComponent.yieldtype == InGameCurrency.GOLD && GameManager.Instance.LocalPlayerData.GetSpecialCoinBoostEndTime() > NetworkManager.GetCurrentUTCTime())
					{
						NGUITools.SetActive(_SIComponent._durationContainer, true);
						NGUITools.SetActive(_SIComponent._buildButton, false);
						TimeSpan timeLeft = GameManager.Instance.LocalPlayerData.GetSpecialCoinBoostEndTime().Subtract(NetworkManager.GetCurrentUTCTime());
						_SIComponent._durationLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timeLeft);
					}
					else if(_SIComponent.yieldtype == InGameCurrency.RUM && GameManager.Instance.LocalPlayerData.GetSpecialRumBoostEndTime() > NetworkManager.GetCurrentUTCTime())
					{
						NGUITools.SetActive(_SIComponent._durationContainer, true);
						NGUITools.SetActive(_SIComponent._buildButton, false);
						TimeSpan timeLeft = GameManager.Instance.LocalPlayerData.GetSpecialRumBoostEndTime().Subtract(NetworkManager.GetCurrentUTCTime());
						_SIComponent._durationLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timeLeft);
					}
					else
					{
						NGUITools.SetActive(_SIComponent._durationContainer, false);
						NGUITools.SetActive(_SIComponent._buildButton, true);
						
						// Each item is a fresh prefab instance, so the purchase component is added
						// once per item.
						BuyPremiumButton bb = _SIComponent._buildButton.AddComponent<BuyPremiumButton>();
						if(bb)
							bb.currency = StoreCurrency.SPECIAL;
					
						UIPlaySound _buildSound = _SIComponent._buildButton.GetComponent<UIPlaySound>();
						if(_buildSound)
						{
							string sfx = string.Empty;
							if(_SIComponent.yieldtype == InGameCurrency.GOLD)
								sfx = "SFX/gold_boost";
							else if(_SIComponent.yieldtype == InGameCurrency.RUM)
								sfx = "SFX/rum_boost";
							// Only gold and rum boosts get a sound; other yield types keep the
							// prefab's clip.
							if(sfx != string.Empty)
								_buildSound.audioClip = Resources.Load(sfx) as AudioClip;
						}
					}
					int val = _SIComponent.yield;
					if(val > 0)
					{
						NGUITools.SetActive(_SIComponent._blackMarketAmount.gameObject, true);					
						// Special yields read as percentages such as "+25%", while other yields
						// further down show as a plain number.
						_SIComponent._blackMarketAmount.text = "+"+val.ToString()+"%";
					}
					else
						NGUITools.SetActive(_SIComponent._blackMarketAmount.gameObject, false);
				}
				else
				{
					NGUITools.SetActive(_SIComponent._durationContainer, false);
					NGUITools.SetActive(_SIComponent._buildButton, true);
					
					int val = _SIComponent.yield;
					if(val > 0)
					{
						NGUITools.SetActive(_SIComponent._blackMarketAmount.gameObject, true);					
						_SIComponent._blackMarketAmount.text = val.ToString();
					}
					else
					NGUITools.SetActive(_SIComponent._blackMarketAmount.gameObject, false);
					
					BuyPremiumButton bb = _SIComponent._buildButton.AddComponent<BuyPremiumButton>();
					if(bb)
						bb.currency = StoreCurrency.SKULLS;
					
					UIPlaySound _buildSound = _SIComponent._buildButton.GetComponent<UIPlaySound>();
					if(_buildSound)
						_buildSound.audioClip = Resources.Load("SFX/easter_purchase_eggs") as AudioClip;
				}
			}
			
			// Money items show a skull icon and turn red when the price exceeds the player's gold
			// amount; special items compare against tokens instead.
			if(_SIComponent.currency == StoreCurrency.MONEY)
			{
				if(_SIComponent.Price)
				{
					_SIComponent._currencyIcon.spriteName = "skull_icon";
					_SIComponent._buttonBG.spriteName = "BUTTON_RectangleButtonPurple";
					_SIComponent.Price.text = _SIComponent.price.ToString();
					if(_SIComponent.price > GameManager.Instance.LocalPlayerGoldAmount())
						_SIComponent.Price.color = Color.red;
					else
						_SIComponent.Price.color = Color.white;
				}
			}
			else if(_SIComponent.currency == StoreCurrency.SPECIAL)
			{
				if(_SIComponent.Price)
				{
					_SIComponent._currencyIcon.spriteName = "Easter_Currency_Icon";
					_SIComponent._buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
					_SIComponent.Price.text = _SIComponent.price.ToString();
					if(_SIComponent.price > GameManager.Instance.LocalPlayerData.GetTokens())
						_SIComponent.Price.color = Color.red;
					else
						_SIComponent.Price.color = Color.white;
				}                  
			}
		    _buildings.Add(_shopItem);
		}
		
		_buildingGrid.repositionNow = true;
		_buildingScrollPanel.MoveToCR(_move);
	}
	
	/// <summary>
	/// Ascending priority: a priority of 1 sorts before 3, since 1 - 3 = -2.
	/// </summary>
	int SortCompany(StoreData a, StoreData b)
	{
		int elements = a.priority - b.priority;
		return elements;
	}

    /// <summary>
    /// Maps a product's localization key to its icon sprite, and unknown keys fall back to a
    /// default sprite.
    /// </summary>
    public static string GetSprite(string a)
    {
        switch (a)
        {
            case "PILE_OF_EASTER_EGGS":
                {
                    return "Easter_PileOfEggs_Icon";
                }
            case "BASKET_OF_EASTER_EGGS":
                {
                    return "Easter_BasketOfEggs_Icon";
                }
            case "SACK_OF_EASTER_EGGS":
                {
                    return "Easter_SackOfEggs_Icon";
                }
            case "EASTER_GOLD_BOOST":
                {
                    return "Easter_GoldBoost_Icon";
                }
            case "EASTER_RUM_BOOST":
                {
                    return "Easter_RumBoost_Icon";
                }
            default:
                {
                    return "market_gold_3";
                }
        }
    }

    /// <summary>
    /// Recolors only special-currency prices, red when above the current token count, so items made
    /// earlier track balance changes.
    /// </summary>
    public void RefreshItems()
    {
        ShopItem sc = null;
        foreach (GameObject item in _buildings)
        {
            sc = item.GetComponent<ShopItem>();
            if (sc != null && sc.currency == StoreCurrency.SPECIAL && sc.Price != null)
            {
                if (sc.price > GameManager.Instance.LocalPlayerData.GetTokens())
                    sc.Price.color = Color.red;
                else
                    sc.Price.color = Color.white;
            }
            sc = null;
        }
    }
}
