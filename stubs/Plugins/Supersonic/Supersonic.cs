// Stand-in for the Supersonic ads SDK (Supersonic.Agent, SupersonicEvents, SupersonicError): the
// agent starts and its ad units initialise, but it never has an ad to show. No interstitial is
// ever ready, no rewarded video is ever available, and each load or show request fails through
// the matching SupersonicEvents callback. (The SDK's SupersonicPlacement and SupersonicJSON sit in
// src and are compiled into this assembly, as Unity does with its Plugins folder.)
using System;
using System.Collections.Generic;
using UnityEngine;

public class SupersonicError
{
	private readonly int code;
	private readonly string description;

	public SupersonicError(int errorCode, string errorDescription)
	{
		code = errorCode;
		description = errorDescription;
	}

	public int getCode()
	{
		return code;
	}

	public string getDescription()
	{
		return description;
	}

	public override string ToString()
	{
		return code + " : " + description;
	}
}

/// <summary>The callbacks of the SDK; the component is where the native side would deliver them.</summary>
public class SupersonicEvents : MonoBehaviour
{
	public static event Action onInterstitialInitSuccessEvent;
	public static event Action<SupersonicError> onInterstitialInitFailedEvent;
	public static event Action onInterstitialReadyEvent;
	public static event Action<SupersonicError> onInterstitialLoadFailedEvent;
	public static event Action<SupersonicError> onInterstitialShowFailedEvent;

	public static event Action onOfferwallInitSuccessEvent;
	public static event Action<SupersonicError> onOfferwallInitFailEvent;
	public static event Action<SupersonicError> onOfferwallShowFailEvent;
	public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
	public static event Action<SupersonicError> onGetOfferwallCreditsFailEvent;

	public static event Action onRewardedVideoInitSuccessEvent;
	public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static event Action<bool> onVideoAvailabilityChangedEvent;
	public static event Action<SupersonicError> onRewardedVideoShowFailEvent;
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action onVideoStartEvent;
	public static event Action onVideoEndEvent;
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;

	internal static void InterstitialInitSuccess()
	{
		if (onInterstitialInitSuccessEvent != null) onInterstitialInitSuccessEvent();
	}

	internal static void InterstitialLoadFailed(SupersonicError error)
	{
		if (onInterstitialLoadFailedEvent != null) onInterstitialLoadFailedEvent(error);
	}

	internal static void InterstitialShowFailed(SupersonicError error)
	{
		if (onInterstitialShowFailedEvent != null) onInterstitialShowFailedEvent(error);
	}

	internal static void OfferwallInitSuccess()
	{
		if (onOfferwallInitSuccessEvent != null) onOfferwallInitSuccessEvent();
	}

	internal static void OfferwallShowFailed(SupersonicError error)
	{
		if (onOfferwallShowFailEvent != null) onOfferwallShowFailEvent(error);
	}

	internal static void RewardedVideoInitSuccess()
	{
		if (onRewardedVideoInitSuccessEvent != null) onRewardedVideoInitSuccessEvent();
	}

	internal static void VideoAvailabilityChanged(bool available)
	{
		if (onVideoAvailabilityChangedEvent != null) onVideoAvailabilityChangedEvent(available);
	}

	internal static void RewardedVideoShowFailed(SupersonicError error)
	{
		if (onRewardedVideoShowFailEvent != null) onRewardedVideoShowFailEvent(error);
	}
}

/// <summary>The agent of the SDK, reached through Supersonic.Agent.</summary>
public class Supersonic
{
	// Error codes of the SDK.
	private const int NoAdsToShow = 509;
	private const int NoOfferwallToShow = 1000;

	private static Supersonic agent;

	private bool started;

	public static Supersonic Agent
	{
		get
		{
			if (agent == null)
			{
				agent = new Supersonic();
			}
			return agent;
		}
	}

	public void start()
	{
		started = true;
	}

	public void onPause()
	{
	}

	public void onResume()
	{
	}

	public void initInterstitial(string appKey, string userId)
	{
		CheckStarted();
		SupersonicEvents.InterstitialInitSuccess();
	}

	public void initOfferwall(string appKey, string userId)
	{
		CheckStarted();
		SupersonicEvents.OfferwallInitSuccess();
	}

	/// <summary>Initialises, then reports that no video is available.</summary>
	public void initRewardedVideo(string appKey, string userId)
	{
		CheckStarted();
		SupersonicEvents.RewardedVideoInitSuccess();
		SupersonicEvents.VideoAvailabilityChanged(false);
	}

	private void CheckStarted()
	{
		if (!started)
		{
			Debug.LogWarning("Supersonic: init before start");
		}
	}

	public bool isInterstitialReady()
	{
		return false;
	}

	public bool isRewardedVideoAvailable()
	{
		return false;
	}

	public void loadInterstitial()
	{
		SupersonicEvents.InterstitialLoadFailed(new SupersonicError(NoAdsToShow, "No ads to show"));
	}

	public void showInterstitial()
	{
		SupersonicEvents.InterstitialShowFailed(new SupersonicError(NoAdsToShow, "No ads to show"));
	}

	public void showOfferwall()
	{
		SupersonicEvents.OfferwallShowFailed(new SupersonicError(NoOfferwallToShow, "No offers to show"));
	}

	public void showRewardedVideo()
	{
		showRewardedVideo(null);
	}

	// The stand-in is given no placement settings, so no placement is known.
	public SupersonicPlacement getPlacementInfo(string placementName)
	{
		return null;
	}

	public void showRewardedVideo(string placementName)
	{
		SupersonicEvents.RewardedVideoShowFailed(new SupersonicError(NoAdsToShow, "No ads to show"));
	}
}
