/*
 * Shows one purchasable offer at a time and lets the player page through the offers and buy the
 * one shown. Start stops early when there are no offers. Otherwise it loads the shared item
 * prefab, builds the first offer and wires the next, previous and buy buttons. Paging always calls
 * DeInit to destroy the shown reward items before InitOffer builds the items for the new
 * offerIndex. InitOffer also stores offer and, for hard-currency offers, purchaseId. BuyClicked
 * reads these later to choose between paying in game currency and starting a store purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OffersWindow : MonoBehaviour {

    public UIGrid _buildingGrid;
    public UILabel PriceLabel;

    public GameObject NextButton;
    public GameObject PrevButton;

    public GameObject BuyButton;

    public UISprite CurrencyIcon;

    public UILabel AddedValueLabel;

    public UILabel EndtimeLabel;
    public GameObject EndtimeContainer;
    public UILabel BundleNameLabel;

    /// <summary>
    /// Zero-based position in the manager's offer list, changed only by the paging buttons.
    /// InitOffer hides the previous button at 0 and the next button at the last index.
    /// </summary>
    int                         offerIndex;
    OffersManager.Offer         offer;
    /// <summary>
    /// Store product id that InitOffer copies from the store data. BuyWithHardCurrency does nothing
    /// while it is null.
    /// </summary>
    string                      purchaseId;

    /// <summary>
    /// Static, so the OfferItem prefab is loaded from Resources once and shared by every instance
    /// of the window.
    /// </summary>
    static GameObject           prefabOfferItem;
    GameObjectImageGenerator    chest3DGenerator;

    /// <summary>
    /// Reward items built for the current offer, kept so DeInit can destroy them before the next
    /// offer is built.
    /// </summary>
    List<GameObject>            offerItemObjects = new List<GameObject>();
    public EnableBuildingCamera Chest3DImage;
    public PebbleBar pebbleBar;
    public UITexture backgroundTexture;
    public GameObject newLayout, oldLayout;

    void Start() {

        // With no offers the window stays uninitialised: no buttons are wired and no items are
        // built.
        if (!OffersManager.Instance.HasOffers()) {
            return;
        }

        OffersManager.Instance.SetPendingEvent();

        if (prefabOfferItem == null) {
            prefabOfferItem = (GameObject) Resources.Load("GUI/Buttons/OfferItem");
        }

        InitOffer();

        if (NextButton) {
            UIEventListener.Get(NextButton).onClick += NextTile;
        }

        if (PrevButton) {
            UIEventListener.Get(PrevButton).onClick += PrevTile;
        }

        if (BuyButton) {
            UIEventListener.Get(BuyButton).onClick += BuyClicked;
        }

        // The page indicator shows only for two or more offers. For example, 3 offers give
        // PageCount 3 and pages 0 to 2, while a single offer hides the indicator.
        if(pebbleBar) {
            var count = OffersManager.Instance.GetNumberOfOffers();
            if ( count > 1) {
                NGUITools.SetActive(pebbleBar.gameObject, true);
                pebbleBar.PageCount = count;
            } else {
                NGUITools.SetActive(pebbleBar.gameObject, false);
            }
        }
    }

    void NextTile(GameObject btn) {

        // Only paging forward reports a "Next" event; PrevTile sends none.
        OffersManager.Instance.SendPendingEvent("Next");

        // The old offer's items must be destroyed before the index changes, so that InitOffer adds
        // only the new offer's rewards to the grid.
        DeInit();
        offerIndex++;
        InitOffer();      
    }

    void PrevTile(GameObject btn) {

        DeInit();
        offerIndex--;
        InitOffer();
    }



    void BuyClicked(GameObject btn) {

        if (offer == null) {
            return;
        }

        if (offer.SoftCurrency) {
            // Buy with soft currency           
            BuyWithSoftCurrency(offer);

        } else {
            // Buy with hard currency

            BuyWithHardCurrency();
        }

    }

    void BuyWithSoftCurrency(OffersManager.Offer offer) {

        var gameManager = GameManager.Instance;
        // Pays and fires the purchase callback only when the player can afford the price;
        // otherwise the click has no effect.
        if (gameManager.CanAfford(offer.Currency, offer.Price)) {

            GameManager.Instance.Pay(offer.Currency, offer.Price);

            OffersManager.onOfferPurchasedWithSoftCurrency(offer);
        }
    }

    void BuyWithHardCurrency() {

        if (purchaseId == null) {
            return;
        }

        // The purchase event is sent before the store purchase starts, whatever the store's
        // outcome.
        OffersManager.Instance.SendPendingEvent("Purchased");

        PurchaseManager.Instance.BuyProduct(purchaseId);
    }


    void OnDestroy() {
        DeInit();
    }

    void DeInit() {

        if (offerItemObjects == null) {
            return;
        }

        foreach (GameObject go in offerItemObjects) {
            GameObject toDestroy = go;
            Destroy(toDestroy);
        }

        offerItemObjects.Clear();
    }



    internal void InitOffer() {

        int currentOfferIndex;
        currentOfferIndex = offerIndex;

        // When no offer is returned for the index, nothing in the window is updated, neither the
        // items nor the paging buttons.
        offer = OffersManager.Instance.GetOfferAt(currentOfferIndex);
        if (offer == null) {
            return;
        }

        // Soft-currency offers show the raw price with the matching currency sprite. A currency
        // outside these three cases keeps the previous sprite name.
        if (offer.SoftCurrency) {
            PriceLabel.text = offer.Price.ToString();

            if (CurrencyIcon != null) {
                NGUITools.SetActive(CurrencyIcon.gameObject, true);
                switch (offer.Currency) {
                    case InGameCurrency.GOLD:
                        CurrencyIcon.spriteName = "coin_icon";
                        break;  
                    case InGameCurrency.RUM:
                        CurrencyIcon.spriteName = "rum_icon";
                        break;   
                    case InGameCurrency.SKULLS:
                        CurrencyIcon.spriteName = "skull_icon";
                        break; 
                }
               
            }

        } else {

            // Hard-currency offers take the product id and the formatted price from the store
            // entry. Without an entry the method stops before building items or updating the
            // buttons.
            var storeInfo = PurchaseManager.Instance.getStoreDataByItemID(offer.StoreId);

            if (storeInfo == null) {
                return;
            }

            purchaseId = storeInfo.productId;

            if (PriceLabel) {
                PriceLabel.text = storeInfo.formattedPrice;
            }
            if (CurrencyIcon != null) {
                NGUITools.SetActive(CurrencyIcon.gameObject, false);
            }
        }

        if(pebbleBar) {
            pebbleBar.Page = offerIndex;
        }

        if (BundleNameLabel != null) {
            BundleNameLabel.text = Language.Get(offer.LocalizationKey, "Text").ToUpper();
        }

        for (int i = 0; i < offer.Rewards.Count; i++) {

            // Each reward gets one OfferItem under the grid. Its own background shows only when
            // the offer has no image.
            GameObject go = NGUITools.AddChild(_buildingGrid.gameObject, prefabOfferItem);
            OfferItem offerItem = go.GetComponent<OfferItem>();

            if (offerItem) {
                offerItem.Init(offer.Rewards[i]);
                if(offerItem.Background) {
                    NGUITools.SetActive(offerItem.Background.cachedGameObject, offer.image == null);
                }
            }

            offerItemObjects.Add(go);
        }

        NGUITools.SetActive(PrevButton, offerIndex > 0);
        // For example, with 3 offers, index 0 shows only Next, index 1 shows both buttons and
        // index 2 shows only Prev.
        NGUITools.SetActive(NextButton, offerIndex < OffersManager.Instance.GetNumberOfOffers() - 1);

        // Lays out the new children at once without animation, then also flags the grid to
        // reposition again.
        _buildingGrid.animateSmoothly = false;
        _buildingGrid.Reposition();
        _buildingGrid.repositionNow = true;

        // An offer with its own image uses the new layout and that texture. Otherwise the old
        // layout shows the added value, the remaining time and a rendered 3D chest.
        if (offer.image) {
            backgroundTexture.mainTexture = offer.image;
            NGUITools.SetActive(newLayout, true);
            NGUITools.SetActive(oldLayout, false);
        } else {
            NGUITools.SetActive(newLayout, false);
            NGUITools.SetActive(oldLayout, true);
            if (AddedValueLabel) {
                AddedValueLabel.text = offer.AddedValue + "%";
            }

            // An end date already past hides the timer; otherwise the label shows the remaining
            // time, end date minus current UTC time.
            if (offer.EndDate < NetworkManager.GetCurrentUTCTime()) {
                NGUITools.SetActive(EndtimeContainer, false);
            } else {
                NGUITools.SetActive(EndtimeContainer, true);
                if (EndtimeLabel) {
                    EndtimeLabel.text = ToolKit.GetTimeAsShortString(offer.EndDate - NetworkManager.GetCurrentUTCTime(), false);
                }
            }

            SetGameObjectImageTexture(offer.Chest);
        }
    }

    void SetGameObjectImageTexture(int chestIndex) { 
        // Reuses a generator already in the scene, or else instantiates one from Resources. Both
        // branches configure the generator the same way.
        chest3DGenerator = FindObjectOfType<GameObjectImageGenerator>();

        if (chest3DGenerator) {
            chest3DGenerator.BackgroundColor = new Color(74.0f / 255.0f, 77.0f / 255.0f, 74 / 255.0f, 0f / 255);
            // The chest number is padded to two digits. For example, chest 3 loads
            // SpecialOffers/TreasureChest03_Prefab.
            chest3DGenerator.SetChest(string.Format("SpecialOffers/TreasureChest{0:00}_Prefab", chestIndex), 4, "Idle", offer);
        } else {
            UnityEngine.Object prefab = Resources.Load("GUI/GameObjectImage");
            if (prefab) {
                GameObject objectImageGenerator = (GameObject) Instantiate(prefab, new Vector3(10000, 10000, 10000), Quaternion.identity);

                chest3DGenerator = objectImageGenerator.GetComponent<GameObjectImageGenerator>();
                if (chest3DGenerator) {
                    chest3DGenerator.BackgroundColor = new Color(74.0f / 255.0f, 77.0f / 255.0f, 74 / 255.0f, 0f / 255);
                    chest3DGenerator.SetChest(string.Format("SpecialOffers/TreasureChest{0:00}_Prefab", chestIndex), 4, "Idle", offer);
                }
            } else {
                Debug.LogError("Missing GameObjectImage generator texture!");
            }
        }



        // Points the chest image display at the generator's camera, looking it up among the
        // siblings under the parent if it is not assigned.
        if (chest3DGenerator) {

            if (Chest3DImage == null) {
                Chest3DImage = transform.parent.GetComponentInChildren<EnableBuildingCamera>();
            }

            if (Chest3DImage) {
                Chest3DImage.buildingCamera = chest3DGenerator.rtsCamera;
                Chest3DImage.EnableMoving(0.5f);
            }
        }
    }
}
