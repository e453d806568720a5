/*
 * Two separate classes. AdServiceListener forwards Java ad-service callbacks to its DeltaDNA.Ads
 * owner. JailbreakWarningOverlay initialises JailbreakDetector on Awake and draws a text label for
 * each check that reports true.
 */
using System.Collections.Generic;



using UnityEngine;

/// <summary>
/// Java calls these methods by name through the proxy, so the lowercase names must stay matched to
/// the Java interface even though the methods are private.
/// </summary>
internal sealed class AdServiceListener : UnityEngine.AndroidJavaProxy {
    private DeltaDNA.Ads ads;
    internal AdServiceListener(DeltaDNA.Ads owner) : base("com.deltadna.android.sdk.ads.AdServiceListener") {
        ads = owner;
    }
    private void onRegisteredForAds() {
        ads.HandleRegisteredForAds();
    }
    private void onFailedToRegisterForAds(string reason) {
        ads.HandleFailedToRegisterForAds(reason);
    }
    private void onAdOpened() {
        ads.HandleAdOpened();
    }
    private void onAdFailedToOpen() {
        ads.HandleAdFailedToOpen();
    }
    private void onAdClosed() {
        ads.HandleAdClosed();
    }
    private string toString() {
        return "AdListener";
    }
    private void onRecordEvent(string eventName, string json) {
        // A payload that is not a JSON object yields null here, and null is then passed on to
        // HandleRecordEvent.
        System.Collections.Generic.Dictionary<string, object> parameters = DeltaDNA.MiniJSON.Json.Deserialize(json) as System.Collections.Generic.Dictionary<string, object>;
        ads.HandleRecordEvent(eventName, parameters);
    }
}
internal sealed class JailbreakWarningOverlay : UnityEngine.MonoBehaviour {
    private void Awake() {
        // Initialised in Awake so that the checks are ready before the first OnGUI call.
        JailbreakDetector.InitJailBreakDetect();
    }
    private void OnGUI() {
        // Each check is independent, and the labels stack 30 pixels apart in a column 200 pixels
        // wide, so several can show at once.
        if (JailbreakDetector.IsHaveCydia()) {
            UnityEngine.GUI.Label(new UnityEngine.Rect(0f, 0f, 200f, 30f), "Device jail braked.");
        }
        if (JailbreakDetector.IsHaveAdBlocker()) {
            UnityEngine.GUI.Label(new UnityEngine.Rect(0f, 30f, 200f, 30f), "Cydia detected.");
        }
        if (JailbreakDetector.IsHaveEvasion()) {
            UnityEngine.GUI.Label(new UnityEngine.Rect(0f, 60f, 200f, 30f), "Evasi0n detected.");
        }
        if (JailbreakDetector.IsDeviceCracked()) {
            UnityEngine.GUI.Label(new UnityEngine.Rect(0f, 90f, 200f, 30f), "AppCake3 detected.");
        }
        if (JailbreakDetector.IsHaveAppCake()) {
            UnityEngine.GUI.Label(new UnityEngine.Rect(0f, 120f, 200f, 30f), "AdBlocker detected.");
        }
    }
}
