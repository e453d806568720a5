// Stand-in for the DeltaDNA SDK's Ads: the handlers that the ad service's listener calls, each
// raising its event. No ad network is present, so no ad is ever registered or shown by it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
	public class Ads
	{
		public event Action OnDidRegisterForAds;
		public event Action<string> OnDidFailToRegisterForAds;
		public event Action OnAdOpened;
		public event Action OnAdFailedToOpen;
		public event Action OnAdClosed;

		public void HandleRegisteredForAds()
		{
			if (OnDidRegisterForAds != null)
			{
				OnDidRegisterForAds();
			}
		}

		public void HandleFailedToRegisterForAds(string reason)
		{
			Debug.Log("[DDNA] failed to register for ads: " + reason);
			if (OnDidFailToRegisterForAds != null)
			{
				OnDidFailToRegisterForAds(reason);
			}
		}

		public void HandleAdOpened()
		{
			if (OnAdOpened != null)
			{
				OnAdOpened();
			}
		}

		public void HandleAdFailedToOpen()
		{
			if (OnAdFailedToOpen != null)
			{
				OnAdFailedToOpen();
			}
		}

		public void HandleAdClosed()
		{
			if (OnAdClosed != null)
			{
				OnAdClosed();
			}
		}

		/// <summary>An event the ad service reports is recorded like the game's own.</summary>
		public void HandleRecordEvent(string eventName, Dictionary<string, object> eventParams)
		{
			DDNA.Instance.RecordEvent(eventName, eventParams);
		}
	}
}
