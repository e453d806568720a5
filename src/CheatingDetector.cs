/*
 * Keeps one scene component that stores a single cheating callback. RunCheck invokes the callback
 * and then, depending on the inherited dispose flag, either shuts the detector down or clears the
 * callback. The static helpers all go through GetInstance, which returns the cached instance or
 * else finds or creates a GameObject carrying the component. Awake is where the cached instance is
 * set. Only the first registered callback is kept until it is cleared.
 */
using System;
using UnityEngine;

[AddComponentMenu("")]
internal sealed class CheatingDetector : SingletonBehaviour
{
    /// <summary>
    /// Static and shared by every instance; while it is true, SetCallback ignores any new callback.
    /// </summary>
    internal static bool IsCallbackSet;

    // instance handling
    private static CheatingDetector
        instance;

    [HideInInspector]
    public float Epsilon = 0.0001f;

    [HideInInspector]
    public float CheckInterval = 0.1f;

    [HideInInspector]
    public float ReportInterval = 0.1f;

    [HideInInspector]
    public float SampleInterval = 0.1f;

    private CheatingDetector()
    {
    }

    public static CheatingDetector GetInstance()
    {
        if (instance == null)
        {
            // try to find an instance in the scene
            CheatingDetector detectorInScene = (CheatingDetector)
                FindObjectOfType(typeof(CheatingDetector));

            // no instance in scene? create it
            if (detectorInScene == null)
            {
                GameObject detectorObject = new GameObject("Obscured Cheating Detector");
                detectorInScene = detectorObject.AddComponent<CheatingDetector>();
            }
            return detectorInScene;
        }
        else
        {
            return instance;
        }
    }

    public static void RegisterCallback(System.Action _onCheatingCallback)
    {
        GetInstance().SetCallback(_onCheatingCallback);
    }

    public static void ClearCallbackStatic()
    {
        GetInstance().ClearCallback();
    }

    public static void ShutdownDetector()
    {
        GetInstance().Shutdown();
    }

    // unity's instance handling
    private void Awake()
    {
        // The static instance is claimed only when this check, called with the current instance
        // and the object name, returns true.
        if (__nd12db43d5e9c604e526fcef0(instance, "Obscured Cheating Detector"))
        {
            instance = this;
        }
    }

    // stored listeners
    private void SetCallback(System.Action _onCheatingCallback)
    {
        if (CheatingDetector.IsCallbackSet)
            return;

        actionForDetection = _onCheatingCallback;
        CheatingDetector.IsCallbackSet = true;
    }

    protected override void ClearCallback()
    {
        if (CheatingDetector.IsCallbackSet)
        {
            actionForDetection = null;
            CheatingDetector.IsCallbackSet = false;
        }
    }

    protected override void Shutdown()
    {
        base.Shutdown();

        instance = null;
    }

    internal void RunCheck()
    {
        // With no callback stored RunCheck does nothing. On the clear path IsCallbackSet goes back
        // to false, so RegisterCallback will accept a new callback.
        if (actionForDetection != null)
        {
            actionForDetection();

            if (dispose)
                CheatingDetector.ShutdownDetector();
            else
                CheatingDetector.ClearCallbackStatic();
        }
    }
}
