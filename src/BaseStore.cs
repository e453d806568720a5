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
		if(GUIManager.Instance != null)
		{
			Destroy(GUIManager.Instance.gameObject);
		}
	}

	internal virtual void Refresh()
	{
	}
}
