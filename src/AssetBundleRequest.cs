using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads one content pack (asset bundle) named in the catalog, from the app's own files when the
/// catalog marks it local, else from the content server through the download cache. Loaded packs
/// are kept in allLoadedBundles by name for ResourceManager and the scene loads. This class shares
/// its name with UnityEngine.AssetBundleRequest; code that means the engine type names it in full.
/// </summary>
public class AssetBundleRequest : MonoBehaviour
{
	public delegate void BundleDelegate(AssetBundleRequest request);

	/// <summary>
	/// Raised once the load has ended, also when it failed (Bundle is null then), so nothing waits
	/// forever on a missing pack.
	/// </summary>
	public event BundleDelegate OnLoaded;

	/// <summary>
	/// Every loaded pack under its name, and under the extra names given to LoadResource.
	/// </summary>
	public static Dictionary<string, AssetBundle> allLoadedBundles = new Dictionary<string, AssetBundle>();

	private static readonly List<AssetBundleRequest> activeRequests = new List<AssetBundleRequest>();

	private string bundleName;

	private AssetBundle bundle;

	private WWW www;

	private AssetBundleCreateRequest localRequest;

	private Coroutine loadRoutine;

	private bool finished;

	/// <summary>
	/// The platform folder of the packs, relative to the content server's root (and to the
	/// streaming assets for local packs), ending in a slash.
	/// </summary>
	public static string bundleLocation
	{
		get
		{
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
					return "iOS/";
				case RuntimePlatform.Android:
					return "Android/";
				default:
					return "Standalone/";
			}
		}
	}

	public AssetBundle Bundle
	{
		get
		{
			return bundle;
		}
	}

	private string Url
	{
		get
		{
			return NetworkManager.generalURL + bundleLocation + bundleName;
		}
	}

	public void Initialize(string name)
	{
		bundleName = name;
	}

	private static bool TryGetLoaded(string name, out AssetBundle loaded)
	{
		return allLoadedBundles.TryGetValue(name, out loaded) && loaded != null;
	}

	/// <summary>
	/// True when the pack needs no download: it is loaded already, ships with the app, or its
	/// catalog version is in the download cache.
	/// </summary>
	public bool IsCached()
	{
		if (string.IsNullOrEmpty(bundleName))
		{
			return false;
		}
		AssetBundle loaded;
		if (TryGetLoaded(bundleName, out loaded))
		{
			return true;
		}
		if (BuildScenes.Instance.IsLocalBundle(bundleName))
		{
			return true;
		}
		Hash128 hash = BuildScenes.Instance.GetBundleHash(bundleName);
		return hash.isValid && Caching.IsVersionCached(Url, hash);
	}

	/// <summary>
	/// Starts the load; a request that is loading or has its pack does nothing.
	/// </summary>
	public void LoadBundleAsync()
	{
		if (loadRoutine != null || (finished && bundle != null) || string.IsNullOrEmpty(bundleName))
		{
			return;
		}
		finished = false;
		loadRoutine = StartCoroutine(LoadRoutine());
	}

	private IEnumerator LoadRoutine()
	{
		activeRequests.Add(this);
		AssetBundle loaded;
		if (TryGetLoaded(bundleName, out loaded))
		{
			bundle = loaded;
		}
		else if (BuildScenes.Instance.IsLocalBundle(bundleName))
		{
			string path = Path.Combine(Application.streamingAssetsPath, bundleLocation + bundleName);
			localRequest = AssetBundle.LoadFromFileAsync(path);
			yield return localRequest;
			bundle = localRequest.assetBundle;
			localRequest = null;
			if (bundle == null)
			{
				Debug.LogError("Content pack " + bundleName + " could not be opened from " + path);
			}
		}
		else
		{
			Hash128 hash = BuildScenes.Instance.GetBundleHash(bundleName);
			// Without a catalog version the pack is fetched uncached.
			www = hash.isValid ? WWW.LoadFromCacheOrDownload(Url, hash, BuildScenes.Instance.GetBundleCRC(bundleName)) : new WWW(Url);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("Content pack " + bundleName + " failed to download: " + www.error);
			}
			else
			{
				bundle = www.assetBundle;
			}
			www.Dispose();
			www = null;
		}
		if (bundle != null)
		{
			allLoadedBundles[bundleName] = bundle;
		}
		finished = true;
		loadRoutine = null;
		activeRequests.Remove(this);
		if (OnLoaded != null)
		{
			OnLoaded(this);
		}
	}

	/// <summary>
	/// Load progress from 0 to 1; 1 once the load has ended.
	/// </summary>
	public float GetProgress()
	{
		if (finished)
		{
			return 1f;
		}
		if (www != null)
		{
			return www.progress;
		}
		if (localRequest != null)
		{
			return localRequest.progress;
		}
		return 0f;
	}

	/// <summary>
	/// Makes the loaded pack available under resourceName too (a level name, or a level's shared
	/// part), which is the name ResourceManager and the level loads look it up by.
	/// </summary>
	public void LoadResource(string resourceName)
	{
		if (bundle == null || string.IsNullOrEmpty(resourceName))
		{
			return;
		}
		allLoadedBundles[resourceName] = bundle;
	}

	/// <summary>
	/// Unloads the pack and drops every name it was kept under. unloadAllLoadedObjects also destroys
	/// the objects taken from it.
	/// </summary>
	public void Unload(bool unloadAllLoadedObjects)
	{
		if (bundle == null)
		{
			return;
		}
		List<string> names = new List<string>();
		foreach (KeyValuePair<string, AssetBundle> pair in allLoadedBundles)
		{
			if (pair.Value == bundle)
			{
				names.Add(pair.Key);
			}
		}
		for (int i = 0; i < names.Count; i++)
		{
			allLoadedBundles.Remove(names[i]);
		}
		bundle.Unload(unloadAllLoadedObjects);
		bundle = null;
		finished = false;
	}

	/// <summary>
	/// Stops a running load; OnLoaded is not raised for it.
	/// </summary>
	public void CancelDownload()
	{
		if (loadRoutine != null)
		{
			StopCoroutine(loadRoutine);
			loadRoutine = null;
		}
		if (www != null)
		{
			www.Dispose();
			www = null;
		}
		localRequest = null;
		activeRequests.Remove(this);
	}

	/// <summary>
	/// Stops every running load, as on a restart.
	/// </summary>
	public static void CancelAll()
	{
		AssetBundleRequest[] requests = activeRequests.ToArray();
		for (int i = 0; i < requests.Length; i++)
		{
			if (requests[i] != null)
			{
				requests[i].CancelDownload();
			}
		}
		activeRequests.Clear();
	}

	/// <summary>
	/// Stops the loads, unloads every pack and empties the download cache, so the packs are fetched
	/// again.
	/// </summary>
	public static void ClearCache()
	{
		CancelAll();
		HashSet<AssetBundle> bundles = new HashSet<AssetBundle>(allLoadedBundles.Values);
		allLoadedBundles.Clear();
		foreach (AssetBundle loaded in bundles)
		{
			if (loaded != null)
			{
				loaded.Unload(false);
			}
		}
		Caching.CleanCache();
	}

	private void OnDestroy()
	{
		CancelDownload();
	}
}
