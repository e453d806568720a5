/*
 * Declares native entry points for jailbreak and crack checks, but its public methods return
 * constants rather than calling them. Every check returns false, GetAviableCrackNames returns an
 * empty string and InitJailBreakDetect does nothing.
 */
using UnityEngine;
using System.Runtime.InteropServices;

internal sealed class JailbreakDetector
{
    /// <summary>
    /// "__Internal" binds each extern to code linked statically into the app binary, as on iOS,
    /// rather than to a separately loaded library.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "_isHaveCydia")]
    private static extern bool _isHaveCydia();

    [DllImport("__Internal", EntryPoint = "_InitJailBreakDetect")]
    private static extern void _InitJailBreakDetect();

    [DllImport("__Internal", EntryPoint = "_GetAviableCrackNames")]
    private static extern string _GetAviableCrackNames();

    [DllImport("__Internal", EntryPoint = "_isHaveAdBlocker")]
    private static extern bool _isHaveAdBlocker();

    [DllImport("__Internal", EntryPoint = "_isHaveEvasion")]
    private static extern bool _isHaveEvasion();

    [DllImport("__Internal", EntryPoint = "_isHaveAppCake")]
    private static extern bool _isHaveAppCake();

    [DllImport("__Internal", EntryPoint = "_isDeviceCracked")]
    private static extern bool _isDeviceCracked();



    public static bool IsHaveCydia()
    {
        return false;
    }

    public static bool IsHaveAdBlocker()
    {
        return false;
    }

    public static bool IsHaveEvasion()
    {
        return false;
    }

    public static bool IsHaveAppCake()
    {
        return false;
    }

    public static bool IsDeviceCracked()
    {
        return false;
    }

    public static void InitJailBreakDetect()
    {
    }

    public static string GetAviableCrackNames()
    {
        return string.Empty;
    }
}
