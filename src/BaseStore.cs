using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Base for store backends; the flags are plain state that derived stores set and read, and
/// ResetState clears all of them except disabled.
/// </summary>
public class BaseStore : MonoBehaviour
{
	internal bool disabled;
	internal bool itemDetailsRequested;
	internal bool purchaseInProgress;
	internal bool itemDetailsReceived;
	internal eInitializationState initializationState = eInitializationState.NONE;

	/// <summary>
	/// The billing platform this backend sells through; sent along with receipts.
	/// </summary>
	internal StoreType store = StoreType.NONE;
	/// <summary>
	/// Set once the products are known and priced, so purchases can be made.
	/// </summary>
	internal bool storeInitialized;
	internal bool storeInitializationInProgress;
	internal bool purchasesRestored;
	internal bool purchasesRestorationInProgress;

    public BaseStore()
    {
    }

    internal eInitializationState GetInitializationState()
    {
		return initializationState;
    }

	internal bool isDisabled()
    {
        return disabled;
    }

	internal virtual void ResetState()
	{
		itemDetailsRequested = false;
		purchaseInProgress = false;
		itemDetailsReceived = false;
	}

	internal virtual void Initialize()
	{
	}

	internal virtual void Dispose()
	{
	}

    internal virtual void OnDestroy()
    {
        releaseProductDetailsRequest();
    }

	internal virtual void RestorePurchases()
	{
	}

	/// <summary>
	/// Starting a details request marks any earlier received details as stale until a new reply
	/// arrives.
	/// </summary>
	internal virtual void GetItemListDetails(ref List<string> itemIDs)
	{
		itemDetailsRequested = true;
		itemDetailsReceived = false;
	}

	internal virtual void MakePurchase(string productId)
	{
	}

	internal void releaseProductDetailsRequest()
	{
		if(GUIManager.purchaseConnectingDialog != null)
		{
			Destroy(GUIManager.purchaseConnectingDialog.gameObject);
		}
	}

	internal virtual void Refresh()
	{
	}

	/// <summary>
	/// Starts the platform's billing; PurchaseManager calls it once the backend is added.
	/// </summary>
	internal virtual void InitializeStore()
	{
	}

	internal virtual void Poll()
	{
	}

	internal virtual void Check()
	{
	}

	/// <summary>
	/// Called every frame by PurchaseManager to move a running purchase or start-up along.
	/// </summary>
	internal virtual void UpdateStore()
	{
	}

	/// <summary>
	/// Called every frame by PurchaseManager; a backend that restores purchases adds their product
	/// ids to result.
	/// </summary>
	internal virtual void UpdateRestore(ref List<string> result)
	{
	}

	/// <summary>
	/// Buys the product with the given store product id through the platform.
	/// </summary>
	internal virtual void ConfirmPurchase(string productID)
	{
	}

	/// <summary>
	/// The platform has answered the purchase: the store no longer waits for the player, and the
	/// connecting dialog goes away.
	/// </summary>
	internal void disableStoreWait()
	{
		PurchaseManager.jui = false;
		if (GUIManager.purchaseConnectingDialog != null)
		{
			Destroy(GUIManager.purchaseConnectingDialog.gameObject);
			GUIManager.purchaseConnectingDialog = null;
		}
	}
}
