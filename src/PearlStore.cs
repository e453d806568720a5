/*
 * Builds and maintains the pearl shop's row of offers from GameManager's PEARL store data.
 * FillAvailableItems runs from Start. It sorts the entries by priority and instantiates one prefab
 * per shown entry. It then fills each PearlShopItem and sets its button state from the player's
 * active pearl boosts, buildable decorations and currency balance, keeping every created object in
 * productContainers. RefreshItems later walks that list when the watch-ad event fires, switching
 * boost offers into popup mode and recolouring prices. OnDestroy destroys the list and
 * unsubscribes both events, and a separate buildings-loaded handler recomputes the mini-ship
 * resource index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PearlStore : MonoBehaviour
{
    public GameObject _buildingListPanel;
    public UIDraggablePanel _buildingScrollPanel;
    public UIGrid _buildingGrid;
    public GameObject _shopItemPrefab;

    /// <summary>
    /// Holds each shop item object created by FillAvailableItems; RefreshItems reads it and
    /// CleanShopItems destroys and empties it.
    /// </summary>
    List<GameObject> productContainers = new List<GameObject>();
    /// <summary>
    /// The scroll panel's local position captured in Start, so each fill begins and ends with the
    /// list scrolled back to it.
    /// </summary>
    private Vector3 defaultScrollerPos = Vector3.zero;

    /// <summary>
    /// Horizontal layout: the first placed item sits at x = _startX and each later slot _stepsX
    /// further right.
    /// </summary>
    public int _startX = -550;
    public int _stepsX = 525;

    // Use this for initialization
    void Start()
    {
        // The handler is subscribed only when a BuildingManager exists at Start; OnDestroy makes
        // the same check before unsubscribing.
        if (BuildingManager.Instance != null)
        {
            BuildingManager.onBuildingsLoaded += BuildingManager_onBuildingsLoaded;
        }

        // Must be read before FillAvailableItems, which scrolls to this position.
        defaultScrollerPos = _buildingScrollPanel.transform.localPosition;

        FillAvailableItems();
        // RefreshItems takes an optional string parameter, which lets it be attached to this
        // event.
        GameManager.onWatchAdButtonClicked += RefreshItems;
    }

    void OnDestroy()
    {
        CleanShopItems();
        GameManager.onWatchAdButtonClicked -= RefreshItems;
        if (BuildingManager.Instance != null)
        {
            BuildingManager.onBuildingsLoaded -= BuildingManager_onBuildingsLoaded;
        }
    }

    /// <summary>
    /// On a loaded, not new, game with a lighthouse, the mini-ship resource index becomes the
    /// number of MINIATURE_SHIP2 and MINIATURE_SHIP3 that CanBuild rejects at level 0. It is reset
    /// to 0, then one is added per rejection. If SHIP2 is blocked and SHIP3 is buildable the index
    /// ends at 1, and with both blocked it ends at 2. Nothing changes for a new game.
    /// </summary>
    void BuildingManager_onBuildingsLoaded(bool newGame)
    {
        if (!newGame)
        {
            if (BuildingManager.Instance != null && BuildingManager.Instance.HasLighthouse())
            {
                GameManager.Instance.SetMiniShipBuildingResourceIndex(0);
                if (!BuildingManager.Instance.CanBuild(eBuildingType.MINIATURE_SHIP2, 0))
                {
                    GameManager.Instance.SetMiniShipBuildingResourceIndex(GameManager.Instance.GetMiniShipBuildingResourceIndex() + 1);
                }
                if (!BuildingManager.Instance.CanBuild(eBuildingType.MINIATURE_SHIP3, 0))
                {
                    GameManager.Instance.SetMiniShipBuildingResourceIndex(GameManager.Instance.GetMiniShipBuildingResourceIndex() + 1);
                }
            }
        }
    }

    /// <summary>
    /// Destroys every tracked item object and empties the list, leaving the row ready for a fresh
    /// fill.
    /// </summary>
    private void CleanShopItems()
    {
        if (productContainers != null)
        {
            foreach (GameObject product in productContainers)
            {
                GameObject productToDestroy = product;
                Destroy(productToDestroy);
            }
            productContainers.Clear();
        }
    }

    /// <summary>
    /// New items are appended to productContainers without clearing the entries already there.
    /// </summary>
    internal void FillAvailableItems()
    {
        _buildingScrollPanel.MoveToCR(defaultScrollerPos);

        if (GameManager.Instance.StoreDatas.ContainsKey(StoreCategory.PEARL))
        {
            PearlShopItem itemComponent;
            var sds = GameManager.Instance.StoreDatas[StoreCategory.PEARL];
            // Sorts the store list held by GameManager in place, ascending by priority, so the new
            // order stays in that shared data.
            sds.Sort((a, b) =>
            {
                return a.priority - b.priority;
            });

            // Atlases for the skull and pearl currency icons; if either fails to load, the icon
            // keeps its prefab atlas and only its sprite name changes.
            GameObject _buildingsAtlasObj = Resources.Load("Atlas/GUIAtlasNew") as GameObject;
            GameObject _miscObj = Resources.Load("Atlas/MiscAtlas") as GameObject;

            UIAtlas currencyAtlas = null;
            UIAtlas pearlsAtlas = null;
            if (_buildingsAtlasObj != null)
            {
                currencyAtlas = _buildingsAtlasObj.GetComponent<UIAtlas>();
            }

            if (_miscObj != null)
            {
                pearlsAtlas = _miscObj.GetComponent<UIAtlas>();
            }

            // Counts hidden entries so they leave no gap in the x positions; with one hidden entry
            // before i = 2, that item lands at -550 + 525 × 1 = -25.
            int index = 0;
            for (int i = 0; i < sds.Count; i++)
            {
                // Pearl-priced entries with a negative price are skipped without being counted in
                // index, so each still takes up a slot in the x spacing.
                if (sds[i].currency == StoreCurrency.PEARLS && sds[i].price < 0)
                {
                    continue;
                }

                if (!sds[i].showInStore)
                {
                    index++;
                    continue;
                }

                // The x position set below uses (i - index); the grid is asked to reposition its
                // children once the loop ends.
                GameObject _shopItem = Instantiate(_shopItemPrefab) as GameObject;
                _shopItem.transform.parent = _buildingGrid.transform;
                _shopItem.transform.localScale = Vector3.one;
                _shopItem.transform.localPosition = new Vector3(_startX + _stepsX * (i - index), 0f, 0f);
                itemComponent = _shopItem.GetComponent<PearlShopItem>();

                if (_shopItem != null && itemComponent != null)
                {
                    // The localized name is looked up from the entry's key in the Store sheet.
                    itemComponent.Name = Language.Get(sds[i].localizationKey, "Store");
                }

                // The icon sprite is changed only when the icon carries KeepSpriteAspectRatio,
                // whose Init is rerun after the new sprite name is set.
                if (_shopItem != null && itemComponent != null && itemComponent._icon.gameObject.GetComponent<KeepSpriteAspectRatio>() != null)
                {
                    itemComponent._icon.spriteName = GetSprite(sds[i].localizationKey);
                    itemComponent._icon.gameObject.GetComponent<KeepSpriteAspectRatio>().Init();
                }

                if (itemComponent)
                {
                    itemComponent.category = StoreCategory.PEARL;
                    itemComponent.yield = sds[i].yield;
                    itemComponent.currency = sds[i].currency;
                    itemComponent.yieldtype = sds[i].yieldType;
                    itemComponent.price = sds[i].price;
                    itemComponent.formattedPrice = sds[i].formattedPrice;
                    itemComponent.localizationKey = sds[i].localizationKey;
                    itemComponent.productId = sds[i].productId;

                    itemComponent.boostDurationHour = sds[i].duration;

                    // The pack size is derived only once, from substrings of the key; LESSER,
                    // BASKET and MINIATURE_SHIP2 give 1, and GREATER, SACK and MINIATURE_SHIP3 give 2.
                    if (itemComponent.itemCount == 0)
                    {
                        if (itemComponent.localizationKey.Contains("LESSER"))
                        {
                            itemComponent.itemCount = 1;
                        }
                        else if (itemComponent.localizationKey.Contains("GREATER"))
                        {
                            itemComponent.itemCount = 2;
                        }
                        else if (itemComponent.localizationKey.Contains("BASKET"))
                        {
                            itemComponent.itemCount = 1;
                        }
                        else if (itemComponent.localizationKey.Contains("SACK"))
                        {
                            itemComponent.itemCount = 2;
                        }
                        else if (itemComponent.localizationKey.Contains(((eBuildingType)eBuildingType.MINIATURE_SHIP2).ToString()))
                        {
                            itemComponent.itemCount = 1;
                        }
                        else if (itemComponent.localizationKey.Contains(((eBuildingType)eBuildingType.MINIATURE_SHIP3).ToString()))
                        {
                            itemComponent.itemCount = 2;
                        }
                    }
                }
                if (_shopItem != null && itemComponent != null)
                {
                    // Boost descriptions share one template per resource, with {X} replaced by the
                    // yield as a percentage, so a yield of 25 reads "25%". Any other key uses its
                    // own key plus "_DESC".
                    if (sds[i].localizationKey.Contains("GOLD_BOOST"))
                    {
                        itemComponent.Info = Language.Get("GOLD_BOOST_DESC", "Store").Replace("{X}", itemComponent.yield.ToString() + "%");
                    }
                    else if (sds[i].localizationKey.Contains("RUM_BOOST"))
                    {
                        itemComponent.Info = Language.Get("RUM_BOOST_DESC", "Store").Replace("{X}", itemComponent.yield.ToString() + "%");
                    }
                    else if (sds[i].localizationKey.Contains("LEADERXP_BOOST"))
                    {
                        itemComponent.Info = Language.Get("LEADERXP_BOOST_DESC", "Store").Replace("{X}", itemComponent.yield.ToString() + "%");
                    }
                    else
                    {
                        itemComponent.Info = Language.Get(sds[i].localizationKey + "_DESC", "Store");
                    }
                }

                // alreadyHasThatBoost marks a boost of the same resource but a different strength
                // as running; isTimerActive marks this very offer's boost as running.
                bool alreadyHasThatBoost = false;
                bool isTimerActive = false;
                if (_shopItem != null && itemComponent != null && itemComponent._buildButton != null)
                {
                    if (itemComponent.currency == StoreCurrency.PEARLS)
                    {
                        // The active boost amount is stored as a fraction and compared as a whole
                        // percentage. An amount of 0.25 becomes 25, so the offer with yield 25
                        // shows its remaining time while a yield-50 offer is flagged as blocked by
                        // the other boost.
                        if (itemComponent.yieldtype == InGameCurrency.GOLD && GameManager.Instance.LocalPlayerData.GetPearlCoinBoostEndTime() > NetworkManager.GetCurrentUTCTime())
                        {
                            if ((int)(GameManager.Instance.LocalPlayerData.GetPearlCoinBoostAmount() * 100) == itemComponent.yield)
                            {
                                isTimerActive = true;
                                var timerSpan = GameManager.Instance.LocalPlayerData.GetPearlCoinBoostEndTime().Subtract(NetworkManager.GetCurrentUTCTime());
                                itemComponent._durationLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timerSpan);
                            }
                            else
                            {
                                alreadyHasThatBoost = true;
                            }
                        }
                        else if (itemComponent.yieldtype == InGameCurrency.RUM && GameManager.Instance.LocalPlayerData.GetPearlRumBoostEndTime() > NetworkManager.GetCurrentUTCTime())
                        {
                            if ((int)(GameManager.Instance.LocalPlayerData.GetPearlRumBoostAmount() * 100) == itemComponent.yield)
                            {
                                isTimerActive = true;
                                var timerSpan = GameManager.Instance.LocalPlayerData.GetPearlRumBoostEndTime().Subtract(NetworkManager.GetCurrentUTCTime());
                                itemComponent._durationLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timerSpan);
                            }
                            else
                            {
                                alreadyHasThatBoost = true;
                            }
                        }
                        else if (itemComponent.yieldtype == InGameCurrency.SKULLS)
                        {
                            NGUITools.SetActive(itemComponent._durationContainer, false);
                            NGUITools.SetActive(itemComponent._buildButton, true);
                        }
                        else if (itemComponent.yieldtype == InGameCurrency.DECORATIVE)
                        {
                            eBuildingType buildingType = eBuildingType.NONE;

                            // When the key does not parse as a building type, the PearlShopItem
                            // component is destroyed and the rest of setup is skipped, so that
                            // object is never added to productContainers.
                            if (!ToolKit.TryParseEnum<eBuildingType>(ref buildingType, itemComponent.localizationKey))
                            {
                                Destroy(itemComponent);
                                continue;
                            }
                            itemComponent.buildingType = buildingType;

                            // A decoration that CanBuild rejects at level 0 has its buy button
                            // hidden and the disabled overlay and "already built" label shown.
                            if (!BuildingManager.Instance.CanBuild(buildingType, 0))
                            {
                                NGUITools.SetActive(itemComponent._durationContainer, false);
                                NGUITools.SetActive(itemComponent._buildButton, false);

                                if (itemComponent._disabled)
                                {
                                    NGUITools.SetActive(itemComponent._disabled.gameObject, true);
                                }

                                if (itemComponent._alreadyBuiltLabel)
                                {
                                    NGUITools.SetActive(itemComponent._alreadyBuiltLabel.gameObject, true);
                                    itemComponent._alreadyBuiltLabel.text = Language.Get("BUILDING_ALREADY_BUILD", "Sheet1");
                                }
                            }
                            else
                            {
                                NGUITools.SetActive(itemComponent._durationContainer, false);
                                NGUITools.SetActive(itemComponent._buildButton, true);
                            }

                            // Decorations get a BuildSpecialButton on the buy button rather than a
                            // BuyPremiumButton.
                            BuildSpecialButton specialButton = itemComponent._buildButton.AddComponent<BuildSpecialButton>();
                            if (specialButton)
                            {
                                specialButton.shopItem = itemComponent;
                                if (itemComponent.localizationKey == ((eBuildingType)eBuildingType.MINIATURE_SHIP2).ToString())
                                {
                                    specialButton.buildingType = eBuildingType.MINIATURE_SHIP2;
                                }
                                else if (itemComponent.localizationKey == ((eBuildingType)eBuildingType.MINIATURE_SHIP3).ToString())
                                {
                                    specialButton.buildingType = eBuildingType.MINIATURE_SHIP3;
                                }
                                else
                                {
                                    // Any other decorative key uses the building type parsed from
                                    // its key.
                                    specialButton.buildingType = buildingType;
                                }

                                specialButton.ClickParticleResource = Resources.Load("/Particles/Easter/UpgradeEasterButtomParticle.prefab") as GameObject;
                            }
                        }
                        else
                        {
                            NGUITools.SetActive(itemComponent._durationContainer, false);
                            NGUITools.SetActive(itemComponent._buildButton, true);
                        }

                        // Non-decorative pearl offers show their yield as "+N%".
                        if (itemComponent.yieldtype != InGameCurrency.DECORATIVE)
                        {
                            NGUITools.SetActive(itemComponent._blackMarketAmount.gameObject, true);
                            itemComponent._blackMarketAmount.text = "+" + itemComponent.yield + "%";

                            // The running boost's own offer shows its countdown, hides the buy
                            // button and shows the "in use" label. It still receives a
                            // BuyPremiumButton below, on the now hidden button.
                            if (isTimerActive)
                            {
                                NGUITools.SetActive(itemComponent._durationContainer, true);
                                NGUITools.SetActive(itemComponent._buildButton, false);

                                if (itemComponent._disabled)
                                {
                                    NGUITools.SetActive(itemComponent._disabled.gameObject, true);
                                }

                                if (itemComponent._alreadyBuiltLabel)
                                {
                                    NGUITools.SetActive(itemComponent._alreadyBuiltLabel.gameObject, true);
                                    itemComponent._alreadyBuiltLabel.text = Language.Get("BUFF_IN_USE", "Store");
                                }
                            }

                            // An offer blocked by a different active boost gets no purchase
                            // component, and its button opens the buff popup instead.
                            if (alreadyHasThatBoost)
                            {
                                SetShopItemAndShowBuffPopup(itemComponent);
                            }
                            else
                            {
                                BuyPremiumButton buyButton = itemComponent._buildButton.AddComponent<BuyPremiumButton>();
                                if (buyButton)
                                {
                                    buyButton.currency = StoreCurrency.PEARLS;
                                    buyButton.parentPearlShopItem = itemComponent;
                                }
                            }
                        }
                        // Gold and rum offers swap in their own click sound; other yield types
                        // keep the prefab's clip.
                        if (itemComponent._buildButton.GetComponent<UIPlaySound>())
                        {
                            string sfxName = string.Empty;
                            if (itemComponent.yieldtype == InGameCurrency.GOLD)
                            {
                                sfxName = "SFX/gold_boost";
                            }
                            else if (itemComponent.yieldtype == InGameCurrency.RUM)
                            {
                                sfxName = "SFX/rum_boost";
                            }

                            if (sfxName != string.Empty)
                            {
                                itemComponent._buildButton.GetComponent<UIPlaySound>().audioClip = Resources.Load(sfxName) as AudioClip;
                            }
                        }
                    }
                    else
                    {
                        // An offer in any currency other than pearls shows its plain yield and
                        // gets a purchase button set to skulls.
                        NGUITools.SetActive(itemComponent._durationContainer, false);
                        NGUITools.SetActive(itemComponent._buildButton, true);
                        NGUITools.SetActive(itemComponent._blackMarketAmount.gameObject, true);
                        itemComponent._blackMarketAmount.text = itemComponent.yield.ToString();

                        BuyPremiumButton buyButton = itemComponent._buildButton.AddComponent<BuyPremiumButton>();
                        if (buyButton)
                        {
                            buyButton.currency = StoreCurrency.SKULLS;
                            buyButton.parentPearlShopItem = itemComponent;
                        }
                    }
                }

                // Price styling depends on currency: skulls use the currency atlas and a purple
                // button, pearls the misc atlas and a green button. The price turns red only when
                // it exceeds the balance, so a price of 30 is red against 20 pearls and white
                // against 30.
                if ((int)itemComponent.currency == (int)StoreCurrency.SKULLS)
                {
                    if (itemComponent.Price)
                    {
                        if (currencyAtlas != null)
                        {
                            itemComponent._currencyIcon.atlas = currencyAtlas;
                        }
                        itemComponent._currencyIcon.spriteName = "skull_icon";
                        itemComponent._buttonBG.spriteName = "BUTTON_RectangleButtonPurple";
                        itemComponent.Price.text = itemComponent.price.ToString();
                        if (itemComponent.price > GameManager.Instance.GetSkullAmount())
                        {
                            itemComponent.Price.color = Color.red;
                        }
                        else
                        {
                            itemComponent.Price.color = Color.white;
                        }
                    }
                }
                else if (itemComponent.currency == StoreCurrency.PEARLS)
                {
                    if (itemComponent.Price)
                    {
                        if (pearlsAtlas != null)
                        {
                            itemComponent._currencyIcon.atlas = pearlsAtlas;
                        }
                        itemComponent._currencyIcon.spriteName = "PearlShop_Pearl_Currency";
                        itemComponent._buttonBG.spriteName = "BUTTON_RectangleButtonGreen";
                        itemComponent.Price.text = itemComponent.price.ToString();
                        if (itemComponent.price > GameManager.Instance.GetPearls())
                        {
                            itemComponent.Price.color = Color.red;
                        }
                        else
                        {
                            itemComponent.Price.color = Color.white;
                        }
                    }
                }

                itemComponent.parentTab = this;

                productContainers.Add(_shopItem);
            }
        }

        // Once all items exist, asks the grid to reposition its children and scrolls back to the
        // stored start position.
        _buildingGrid.repositionNow = true;
        _buildingScrollPanel.MoveToCR(defaultScrollerPos);
    }

    /// <summary>
    /// Puts an offer into popup mode by hiding the countdown and showing the buy button. Any
    /// BuyPremiumButton it carries is disabled, and ShowPearlBuffOnPopup is added only if absent,
    /// so repeated RefreshItems calls do not stack components.
    /// </summary>
    void SetShopItemAndShowBuffPopup(PearlShopItem item)
    {
        NGUITools.SetActive(item._durationContainer, false);
        NGUITools.SetActive(item._buildButton, true);

        if (item != null)
        {
            if (item._buildButton != null)
            {
                BuyPremiumButton buyButton = item._buildButton.GetComponent<BuyPremiumButton>();
                if (buyButton != null)
                {
                    buyButton.enabled = false;
                }
                if (item._buildButton.GetComponent<ShowPearlBuffOnPopup>() == null)
                {
                    item._buildButton.AddComponent<ShowPearlBuffOnPopup>();
                }
            }
        }
    }

    /// <summary>
    /// Maps a store key to its icon sprite name by exact match only, so any other key, including a
    /// different letter case, falls back to "market_gold_3".
    /// </summary>
    public static string GetSprite(string sdLocalizationKey)
    {
        switch (sdLocalizationKey)
        {
            case "MINIATURE_SHIP2":
                return "PearlShop_MiniatureShip02";
            case "MINIATURE_SHIP3":
                return "PearlShop_MiniatureShip03";
            case "PEARLS_LESSER_GOLD_BOOST":
                return "PearlShop_GoldBoost1";
            case "PEARLS_GREATER_GOLD_BOOST":
                return "PearlShop_GoldBoost2";
            case "PEARLS_LESSER_RUM_BOOST":
                return "PearlShop_RumBoost1";
            case "PEARLS_GREATER_RUM_BOOST":
                return "PearlShop_RumBoost2";
            case "BASKET_OF_PEARLS":
                return "PearlShop_Pearls2";
            case "SACK_OF_PEARLS":
                return "PearlShop_Pearls1";
            default:
                return "market_gold_3";
        }
    }

    /// <summary>
    /// Only moves offers into popup mode, never back out of it. A gold or rum pearl offer whose
    /// yield differs from the running boost's percentage is switched; a running 0.25 gold boost
    /// (25) switches the yield-50 gold offer. Prices of pearl-currency offers are recoloured
    /// against the current pearl balance, and other currencies keep their colour.
    /// </summary>
    public void RefreshItems(string adConfigName = "")
    {
        bool goldBoostActive = GameManager.Instance.LocalPlayerData.GetPearlCoinBoostEndTime() > NetworkManager.GetCurrentUTCTime();
        bool rumBoostActive = GameManager.Instance.LocalPlayerData.GetPearlRumBoostEndTime() > NetworkManager.GetCurrentUTCTime();
        // These hold the boost amounts as whole percentages, not durations.
        int goldBoostDuration = (int)(GameManager.Instance.LocalPlayerData.GetPearlCoinBoostAmount() * 100);
        int rumBoostDuration = (int)(GameManager.Instance.LocalPlayerData.GetPearlRumBoostAmount() * 100);
        PearlShopItem shopItem = null;
        foreach (GameObject container in productContainers)
        {
            shopItem = container.GetComponent<PearlShopItem>();
            if (shopItem && shopItem.currency == StoreCurrency.PEARLS)
            {
                if (shopItem.yieldtype == InGameCurrency.GOLD)
                {
                    if (goldBoostActive && goldBoostDuration != shopItem.yield)
                    {
                        SetShopItemAndShowBuffPopup(shopItem);
                    }
                }

                if (shopItem.yieldtype == InGameCurrency.RUM)
                {
                    if (rumBoostActive && rumBoostDuration != shopItem.yield)
                    {
                        SetShopItemAndShowBuffPopup(shopItem);
                    }
                }

                //Set price color
                if (shopItem.Price)
                {
                    if (shopItem.price > GameManager.Instance.GetPearls())
                    {
                        shopItem.Price.color = Color.red;
                    }
                    else
                    {
                        shopItem.Price.color = Color.white;
                    }
                }
            }
            shopItem = null;
        }
    }
}
