using UnityEngine;

/// <summary>
/// Marks an object that ToolKit.DontDestroyOnLoad keeps across scene loads; a restart finds these
/// marks to tear the persistent objects down.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour
{
}
