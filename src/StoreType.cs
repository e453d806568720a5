using UnityEngine;

/// <summary>
/// Internal store enum whose NONE is last, with value 3, not zero.
/// </summary>
internal enum StoreType //billing platforms
{
    App_Store = 0,
    Google_Play_Store,
    Samsung_Store,
    NONE
}
