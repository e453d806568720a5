using UnityEngine;

public class ClearCacheButton : MonoBehaviour
{
	void Awake ()
	{
		// Shown only in development builds; hidden otherwise at load.
		NGUITools.SetActive(this.gameObject, NetworkManager.DEVELOPMENT);
	}
	
	void OnClick ()
	{
		AssetBundleRequest.ClearCache();
	}
}
