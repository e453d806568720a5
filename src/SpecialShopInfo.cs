/*
 * Hides the watch-ad container at start, because the flag it is given is false.
 */
using UnityEngine;

public class SpecialShopInfo : MonoBehaviour {

    public GameObject watchAdContainer;
    void Start () {
        bool activateTrove = false;
        if(watchAdContainer != null)
        {
            NGUITools.SetActive(watchAdContainer, activateTrove);
        }
	}
}
