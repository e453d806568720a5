using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sells the store's products. A product priced in skulls or pearls is paid from the player's
/// balance and refused when that is short. A product priced in money goes through the platform's
/// store backend (a BaseStore), which rewards it only once the platform has taken the payment and
/// the game server has found the receipt valid; the backend then calls
/// finalizePurchaseAfterStoreValidation. Lives in the management scene and survives level loads.
/// </summary>
public class PurchaseManager : MonoBehaviour
{
	public static PurchaseManager Instance;

	/// <summary>
	/// Raised for every rewarded money purchase.
	/// </summary>
	public static Action<PurchaseInformation> onPurchase;

	/// <summary>
	/// Set while a money purchase may still be rewarded: from the moment it is sent to the store
	/// until it is rewarded or its failure has been shown. A restart waits for it.
	/// </summary>
	internal static bool validateReceiptInProgress;

	/// <summary>
	/// Seconds a restart still waits for the flags above and below.
	/// </summary>
	internal static float validateReceiptWait;

	/// <summary>
	/// Set while the platform's purchase flow is open and the store waits for its answer.
	/// </summary>
	internal static bool jui;

	/// <summary>
	/// Set while the platform's own purchase form covers the game, so returning to the game does
	/// not restart it.
	/// </summary>
	internal static bool appleFormIsOpen;

	private BaseStore store;

	private bool storeStarted;

	private List<string> restoredProducts = new List<string>();

	/// <summary>
	/// The money purchase waiting for the store, and what its buyer gives once it is paid (null
	/// when the store item's own yield is the reward).
	/// </summary>
	private string pendingProductId;

	private Action pendingOnPaid;

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		ToolKit.DontDestroyOnLoad(gameObject);

		if (GetAppType() == StoreType.Google_Play_Store)
		{
			store = gameObject.AddComponent<GoogleStore>();
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// The store backend starts once the store data has arrived, since the products it sells come
	/// from it; after that it is moved along every frame.
	/// </summary>
	private void Update()
	{
		if (store == null || store.isDisabled())
		{
			return;
		}
		if (!storeStarted)
		{
			if (GameManager.Instance == null || !GameManager.Instance.isStoreDataLoaded)
			{
				return;
			}
			storeStarted = true;
			store.InitializeStore();
		}
		store.Poll();
		store.Check();
		store.UpdateStore();
		store.UpdateRestore(ref restoredProducts);
	}

	/// <summary>
	/// The platform the game sells through.
	/// </summary>
	internal static StoreType GetAppType()
	{
		return Config.GetStoreType();
	}

	/// <summary>
	/// True when products can be bought for money: a store backend runs and knows its products.
	/// </summary>
	internal static bool IsStoreEnabled()
	{
		return Instance != null && Instance.store != null && !Instance.store.isDisabled() && Instance.store.storeInitialized;
	}

	/// <summary>
	/// Shuts the store backend down before the game restarts.
	/// </summary>
	internal void juo()
	{
		if (store != null)
		{
			store.Dispose();
			Destroy(store);
			store = null;
		}
		storeStarted = false;
		jui = false;
		validateReceiptInProgress = false;
		pendingProductId = null;
		pendingOnPaid = null;
	}

	/// <summary>
	/// Closes a purchase error: nothing of that purchase is waited for any more.
	/// </summary>
	internal static void hideOkDialog(OkDialog dialog)
	{
		jui = false;
		validateReceiptInProgress = false;
	}

	/// <summary>
	/// The store item with this product id, or null.
	/// </summary>
	internal StoreData getStoreDataByItemID(string productId)
	{
		StoreCategory category;
		return FindStoreData(productId, out category);
	}

	private static StoreData FindStoreData(string productId, out StoreCategory category)
	{
		category = StoreCategory.PREMIUM_CURRENCY;
		if (string.IsNullOrEmpty(productId) || GameManager.Instance == null)
		{
			return null;
		}
		foreach (KeyValuePair<StoreCategory, List<StoreData>> pair in GameManager.Instance.StoreDatas)
		{
			for (int i = 0; i < pair.Value.Count; i++)
			{
				if (pair.Value[i] != null && pair.Value[i].productId == productId)
				{
					category = pair.Key;
					return pair.Value[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Buys the store item with this product id at its price: money through the store backend,
	/// skulls or pearls from the player's balance. Once it is paid, onPaid gives the reward when
	/// the buyer has its own; otherwise the item's yield is given.
	/// </summary>
	internal void BuyProduct(string productId, Action onPaid = null)
	{
		StoreCategory category;
		StoreData data = FindStoreData(productId, out category);
		if (data == null)
		{
			Debug.LogError("Store item not found " + productId);
			GUIManager.Instance.ShowPurchaseResults(false, null);
			return;
		}

		int price = Mathf.CeilToInt(data.price);
		switch (data.currency)
		{
		case StoreCurrency.MONEY:
			BuyWithStore(productId, onPaid);
			break;
		case StoreCurrency.SKULLS:
			if (!GameManager.Instance.CanAfford(InGameCurrency.SKULLS, price))
			{
				GUIManager.Instance.ShowNotEnoughSkullsDialog(price - GameManager.Instance.GetSkullAmount());
				return;
			}
			GameManager.Instance.Pay(InGameCurrency.SKULLS, price);
			EventManager.Instance.AddEvent(PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, price, "Buy premium item - " + category));
			RewardPurchase(data, category, false, onPaid);
			break;
		case StoreCurrency.PEARLS:
			if (!GameManager.Instance.CanAfford(InGameCurrency.PEARLS, price))
			{
				string title = Language.Get("NOT_ENOUGH_PEARLS_TITLE", "Store");
				string body = Language.Get("NOT_ENOUGH_PEARLS_MESSAGE", "Store").Replace("{X}", string.Empty + (price - GameManager.Instance.GetPearls()));
				GUIManager.Instance.ShowOkDialog(title, body, Language.Get("PURCHASE_BUTTON", "Store"), null, null, 4);
				return;
			}
			GameManager.Instance.Pay(InGameCurrency.PEARLS, price);
			RewardPurchase(data, category, false, onPaid);
			break;
		default:
			Debug.LogError("Store item " + productId + " can't be bought with " + data.currency);
			GUIManager.Instance.ShowPurchaseResults(false, null);
			break;
		}
	}

	/// <summary>
	/// Buys the item that pays for the player's new name (GameManager.nameForTutorial); the name
	/// is taken once the item is paid, and the change is told.
	/// </summary>
	internal void PurchaseVirtualItem(string productId)
	{
		BuyProduct(productId, TakeNewName);
	}

	private void TakeNewName()
	{
		if (!string.IsNullOrEmpty(GameManager.Instance.nameForTutorial))
		{
			GameManager.Instance.LocalPlayerData.SetPlayerName(GameManager.Instance.nameForTutorial);
			GameManager.Instance.nameForTutorial = string.Empty;
			GUIManager.Instance.ShowNameChangeSuccess();
		}
	}

	private void BuyWithStore(string productId, Action onPaid)
	{
		if (jui)
		{
			return;
		}
		if (!IsStoreEnabled())
		{
			GUIManager.Instance.ShowOkDialog(Language.Get("PURCHASE_FAILED_TITLE", "Store"), Language.Get("PURCHASE_FAILED_MESSAGE", "Store"), Language.Get("IDLE_BUTTON", "Backend"), hideOkDialog, hideOkDialog);
			return;
		}
		jui = true;
		validateReceiptInProgress = true;
		pendingProductId = productId;
		pendingOnPaid = onPaid;
		GUIManager.Instance.ShowPurchaseConnectingDialog();
		store.ConfirmPurchase(productId);
	}

	/// <summary>
	/// Called by the store backend once a money purchase has been paid and its receipt found
	/// valid: the product's reward is given and saved. An offer's rewards are given by
	/// OffersManager.
	/// </summary>
	internal void finalizePurchaseAfterStoreValidation(string productID, bool restored)
	{
		StoreCategory category;
		StoreData data = FindStoreData(productID, out category);
		Action onPaid = productID == pendingProductId ? pendingOnPaid : null;
		pendingProductId = null;
		pendingOnPaid = null;
		jui = false;
		if (data == null)
		{
			Debug.LogError("Paid store item not found " + productID);
			validateReceiptInProgress = false;
			return;
		}
		if (data.offer)
		{
			if (OffersManager.onOfferPurchased != null)
			{
				OffersManager.onOfferPurchased(data);
			}
			GameManager.Instance.SavePlayerData(true);
		}
		else
		{
			RewardPurchase(data, category, restored, onPaid);
		}
		validateReceiptInProgress = false;
	}

	/// <summary>
	/// Gives what a paid store item yields, or lets its buyer give it, saves the player and shows
	/// the result.
	/// </summary>
	private void RewardPurchase(StoreData data, StoreCategory category, bool restored, Action onPaid)
	{
		if (onPaid != null)
		{
			onPaid();
			GameManager.Instance.SavePlayerData(true);
			return;
		}

		switch (data.yieldType)
		{
		case InGameCurrency.SKULLS:
			GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() + data.yield);
			break;
		case InGameCurrency.GOLD:
			GameManager.Instance.AddGold(data.yield, false);
			break;
		case InGameCurrency.RUM:
			GameManager.Instance.AddRum(data.yield, false);
			break;
		case InGameCurrency.PEARLS:
			GameManager.Instance.ChangePearls(data.yield, GameManager.PearlSource.GIFT);
			break;
		case InGameCurrency.SPECIAL:
			GameManager.Instance.LocalPlayerData.SetTokens(GameManager.Instance.LocalPlayerData.GetTokens() + data.yield);
			break;
		case InGameCurrency.CHEST:
			ChestManager.PurchaseChest(data.chest);
			break;
		default:
			if (category == StoreCategory.SHIELD)
			{
				// A shield item yields its days of immunity.
				GameManager.Instance.ActivateShield(data.yield, false, 0);
			}
			break;
		}

		GameManager.Instance.SavePlayerData(true);

		if (BuildingMenu.onStoreRefresh != null)
		{
			BuildingMenu.onStoreRefresh();
		}
		if (!restored && data.yieldType != InGameCurrency.CHEST)
		{
			GUIManager.Instance.ShowPurchaseResults(true, null);
		}
	}
}
