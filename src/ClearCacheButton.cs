/*
 * Shows this button only in development builds; clicking it clears the asset bundle cache.
 */
using UnityEngine;

public class ClearCacheButton : MonoBehaviour
{
	void Awake ()
	{
		NGUITools.SetActive(this.gameObject, Config.IsDevelopmentBuild());
	}
	
	void OnClick ()
	{
		AssetBundleRequest.ClearCache();
	}
}
