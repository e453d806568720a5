/*
 * Keeps one persistent object that downloads the asset bundle catalog from the server and answers
 * which bundle holds a scene, along with that bundle's CRC, its hash and whether it is local.
 * Awake subscribes OnCatalogDownloaded to the static OnCatalogReceived event and starts
 * DownloadCatalogRoutine. That routine waits for NetworkManager, fetches catalog.txt with retries
 * and passes the text to ParseCatalog. ParseCatalog fills crc and hash on the entries already in
 * allAssetBundles, then sets HasLoadedCatalog and raises the event, which starts the "buildings"
 * and "music" bundle loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;


public class BuildScenes : MonoBehaviour
{
	/// <summary>
	/// Bit flags, so one value can name several platforms. All is 7, the union of Standalone (1),
	/// iOS (2) and Android (4).
	/// </summary>
	[Flags]
	public enum Target
	{
		None = 0,
		Standalone = 1,
		iOS = 2,
		Android = 4,
		All = 7
	}


	/// <summary>
	/// One entry per bundle. The scene list and localBundles come from this object's serialized
	/// data, while ParseCatalog overwrites crc and hash.
	/// </summary>
	[Serializable]
	public class AssetBundleData
	{
		public string bundleName;
		public List<string> scenes = new List<string>();
		public Hash128 hash = new Hash128();
		public uint crc;
		public uint localCrc;
		public Target localBundles;


		/// <summary>
		/// A bundle is local only when the catalog CRC is unset (0) or equals localCrc, and the
		/// running platform's flag is set. Example: localBundles = iOS | Android (6) on a desktop
		/// player tests Standalone (1); 6 &amp; 1 = 0, so the result is false. Any platform other
		/// than iPhone and Android counts as Standalone.
		/// </summary>
		public bool IsLocal()
		{
			if (crc != 0 && crc != localCrc)
			{
				return false;
			}

			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
					return (localBundles & Target.iOS) == Target.iOS;
				case RuntimePlatform.Android:
					return (localBundles & Target.Android) == Target.Android;
				default:
					return (localBundles & Target.Standalone) == Target.Standalone;
			}
		}
	}


	/// <summary>
	/// This flag is static. Awake and OnRestart reset it to false, and the catalog routine sets it
	/// to true on success or after a failed attempt.
	/// </summary>
	public static bool HasLoadedCatalog = false;

	public string[] scenes;

	/// <summary>
	/// Raised each time HasLoadedCatalog turns from false to true.
	/// </summary>
	public static Action OnCatalogReceived;

	public List<AssetBundleData> allAssetBundles = new List<AssetBundleData>();


	private static BuildScenes instance;
	/// <summary>
	/// Creates a GameObject carrying this component when none exists. AddComponent runs Awake,
	/// which registers the new object as instance.
	/// </summary>
	public static BuildScenes Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("BuildScenes").AddComponent<BuildScenes>();
            }
            return instance;
        }
    }


	/// <summary>
	/// The this == null test uses Unity's destroyed-object comparison, so a destroyed component
	/// does nothing. The handler unsubscribes itself, so the initial downloads start only once per
	/// subscription.
	/// </summary>
	private void OnCatalogDownloaded()
	{
		if (this == null)
		{
			return;
		}

		OnCatalogReceived -= OnCatalogDownloaded;

		StartCoroutine(DownloadInitialAssetBundles());
	}


	/// <summary>
	/// Waits one frame at a time for NetworkManager, then starts both bundle loads, which run side
	/// by side.
	/// </summary>
	private IEnumerator DownloadInitialAssetBundles()
	{
		while (!NetworkManager.m_Initialized)
		{
			yield return null;
		}

		DownloadUIAssetBundle();
		DownloadMusicAssetBundle();
	}


	/// <summary>
	/// Each load is a separate AssetBundleRequest component on this GameObject. The handler is
	/// attached before LoadBundleAsync starts the load.
	/// </summary>
	private void DownloadUIAssetBundle()
	{
		var request = gameObject.AddComponent<AssetBundleRequest>();
		request.Initialize("buildings");
		request.OnLoaded += OnUIBundleLoaded;
		request.LoadBundleAsync();
	}


	private void OnUIBundleLoaded(AssetBundleRequest request)
	{
		if (this == null)
		{
			return;
		}

		request.OnLoaded -= OnUIBundleLoaded;

		ResourceManager.Preload("Buildings/UpgradeSign/UpgradeSign", "buildings");
		ResourceManager.Preload("Buildings/UpgradeSign/UpgradeSign_Mines", "buildings");
		Destroy(request);
	}


	private void DownloadMusicAssetBundle()
	{
		var request = gameObject.AddComponent<AssetBundleRequest>();
		request.Initialize("music");
		request.OnLoaded += OnMusicBundleLoaded;
		request.LoadBundleAsync();
	}


	private void OnMusicBundleLoaded(AssetBundleRequest request)
	{
		if (this == null)
		{
			return;
		}

		request.OnLoaded -= OnMusicBundleLoaded;
		Destroy(request);
	}


	/// <summary>
	/// Only the registered instance clears the static reference and unsubscribes, so destroying a
	/// rejected duplicate leaves the live instance working.
	/// </summary>
	private void OnDestroy()
	{
		if (instance == this)
		{
			OnCatalogReceived -= OnCatalogDownloaded;

			instance = null;
		}
	}


	/// <summary>
	/// A later copy destroys its own GameObject. The handler is attached before DownloadCatalog, so
	/// the first catalog event reaches it.
	/// </summary>
	private void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}

		instance = this;

		ToolKit.DontDestroyOnLoad(gameObject);

		HasLoadedCatalog = false;

		OnCatalogReceived += OnCatalogDownloaded;

		DownloadCatalog();
	}


	/// <summary>
	/// id must be a valid index into scenes; the only case handled here is a null array, which
	/// returns an empty string.
	/// </summary>
	public string GetSceneNameByID(int id)
	{
		if (scenes == null)
		{
			return string.Empty;
		}
		return scenes[id];
	}


	/// <summary>
	/// A match is a substring test, not equality: level "Level1" also matches an entry named
	/// "Level10".
	/// </summary>
	public bool IsAssetBundleLevel(string level)
	{
		if (allAssetBundles == null)
		{
			return false;
		}

		for (int iBundle=0; iBundle<allAssetBundles.Count; iBundle++)
		{
			AssetBundleData ab = allAssetBundles[iBundle];

			for (int iLevel=0; iLevel<ab.scenes.Count; iLevel++)
			{
				if (ab.scenes[iLevel].Contains(level))
				{
					return true;
				}
			}
		}

		return false;
	}


	/// <summary>
	/// Uses the same substring test and returns the first bundle in list order that matches, or an
	/// empty string.
	/// </summary>
	public string GetAssetBundleForLevel(string level)
	{
		if (allAssetBundles == null)
		{
			return string.Empty;
		}

		for (int iBundle=0; iBundle<allAssetBundles.Count; iBundle++)
		{
			AssetBundleData ab = allAssetBundles[iBundle];

			for (int iLevel=0; iLevel<ab.scenes.Count; iLevel++)
			{
				if (ab.scenes[iLevel].Contains(level))
				{
					return ab.bundleName;
				}
			}
		}

		return string.Empty;
	}


	/// <summary>
	/// The bundle name must contain "_scenes", and the part before the first underscore is kept.
	/// Example: "island_scenes" has its first '_' at index 6, which gives "island" + "_shared" =
	/// "island_shared".
	/// </summary>
	public string GetSharedAssetBundleForLevel(string level)
	{
		string bundleName = GetAssetBundleForLevel(level);

		if (bundleName == string.Empty || !bundleName.Contains("_scenes"))
		{
			return string.Empty;
		}

		int index = bundleName.IndexOf('_');
		if (index < 0)
		{
			return string.Empty;
		}

		bundleName = bundleName.Substring(0, index) + "_shared";

		return bundleName;
	}


	private AssetBundleData GetAssetBundleData(string bundleName)
	{
		int i;
		for(i = 0; i < allAssetBundles.Count; i++)
		{
			if(allAssetBundles[i].bundleName == bundleName)
				return allAssetBundles[i];
		}
		
		return null;
	}


	/// <summary>
	/// An unknown bundle gets a default Hash128, the same value ParseCatalog sets when it resets an
	/// entry.
	/// </summary>
	public Hash128 GetBundleHash(string bundleName)
	{
		AssetBundleData bundleData = GetAssetBundleData(bundleName);
		if(bundleData != null)
		{
			return bundleData.hash;
		}
		return new Hash128();
	}


	public bool IsLocalBundle(string bundleName)
	{
		AssetBundleData bundleData = GetAssetBundleData(bundleName);

		return bundleData != null && bundleData.IsLocal();
	}


	/// <summary>
	/// An unknown bundle logs an error and returns 0, which is also the value stored when a CRC
	/// line fails to parse.
	/// </summary>
	public uint GetBundleCRC(string bundleName)
	{
		AssetBundleData bundleData = GetAssetBundleData(bundleName);
		if(bundleData != null)
		{
			return bundleData.crc;
		}
		Debug.LogError("Assetbundle data for " + bundleName + " not found!");
		return 0;
	}


	/// <summary>
	/// Compares names exactly, unlike the substring test above.
	/// </summary>
	public int GetIndexOfLevel(string level)
	{
		if (scenes == null)
		{
			return -1;
		}

		for (int i=0; i<scenes.Length; i++)
		{
			if (scenes[i] == level)
			{
				return i;
			}
		}

		return -1;
	}


	public void DownloadCatalog()
	{
		if (!HasLoadedCatalog)
		{
			// Load from server
			StartCoroutine(DownloadCatalogRoutine());
		}
	}


	/// <summary>
	/// Clears the flag so that the next DownloadCatalog call fetches the catalog again.
	/// </summary>
	public void OnRestart()
	{
		AssetBundleRequest.CancelAll();
		ResourceManager.Clear();
		HasLoadedCatalog = false;
	}


	/// <summary>
	/// Tries up to NetworkManager.MaxErrors times. After the first timeout or error, the flag is
	/// set and the event is raised so loading goes on, while later attempts can still fetch and
	/// parse the catalog.
	/// </summary>
	private IEnumerator DownloadCatalogRoutine()
	{
		while (!NetworkManager.m_Initialized)
		{
			yield return null;
		}

		// Download catalog from main server
		string catalogUrl = NetworkManager.generalURL +
			AssetBundleRequest.bundleLocation + "catalog.txt";

		if (LoadingScreen.instance)
		{
			LoadingScreen.instance.Begin("CatalogLoaded", 2f);
		}

		WWW www = null;

		for (int iRequest=1; iRequest<=NetworkManager.MaxErrors; iRequest++)
		{
			www = new WWW(catalogUrl);

			// The timeout grows with each attempt and stops at 60 s. With a TimeoutStep of 15, the
			// attempts allow 15, 30, 45, 60 and 60 s.
			float timeOutSec = Mathf.Min(60f, NetworkManager.TimeoutStep * iRequest);
			// The timeout measures stalls, not total time: the clock restarts whenever upload or
			// download progress changes.
			float lastTimeAnyDataReceivedOnCatalog = Time.realtimeSinceStartup;
			float lastRecordedUploadProgress = 0f;
			float lastRecordedDownloadProgress = 0f;
			while (www != null && !www.isDone)
			{
				if (www.uploadProgress != lastRecordedUploadProgress || www.progress != lastRecordedDownloadProgress)
				{
					lastTimeAnyDataReceivedOnCatalog = Time.realtimeSinceStartup;
					lastRecordedDownloadProgress = www.progress;
					lastRecordedUploadProgress = www.uploadProgress;
				}

				if (Time.realtimeSinceStartup - lastTimeAnyDataReceivedOnCatalog > timeOutSec)
				{
					// It's timed out
					UnityEngine.Debug.LogError("Catalog timed out (" + iRequest + ")");
					NetworkManager.DestroyDownload(www);
					// Setting www to null ends the wait loop and keeps this attempt from being
					// parsed.
					www = null;

					// Load catalog from different sources
					if (!BuildScenes.HasLoadedCatalog)
					{
						Debug.LogError("Failed to load catalog. Marking as loaded and continuing with loading process anyhow.");
						BuildScenes.HasLoadedCatalog = true;
						if (BuildScenes.OnCatalogReceived != null)
						{
							BuildScenes.OnCatalogReceived();
						}
					}
				}

				yield return null;
			}

			if (www != null && !string.IsNullOrEmpty(www.error))
			{
				// A 403 or 404 ends the retries, while other errors lead to another attempt.
				var stopRetrying = www.error.Contains("403") || www.error.Contains("404");
				Debug.LogError("Catalog returned error: " + www.error);
				NetworkManager.DestroyDownload(www);
				www = null;

				// Load catalog from different sources
				if (!BuildScenes.HasLoadedCatalog)
				{
					Debug.LogError("Failed to load catalog. Marking as loaded and continuing with loading process anyhow.");
					BuildScenes.HasLoadedCatalog = true;
					if (BuildScenes.OnCatalogReceived != null)
					{
						BuildScenes.OnCatalogReceived();
					}
				}

				if (stopRetrying)
				{
					break;
				}
			}
			else
			{
				if (www != null && www.isDone)
				{
					break;
				}
			}
		}

		if (LoadingScreen.instance)
		{
			LoadingScreen.instance.Finish("CatalogLoaded");
		}

		// At this point www is non-null only if an attempt finished without an error.
		if (www != null)
		{
			ParseCatalog(www.text);

			if (!BuildScenes.HasLoadedCatalog)
			{
				BuildScenes.HasLoadedCatalog = true;

				if (BuildScenes.OnCatalogReceived != null)
				{
					BuildScenes.OnCatalogReceived();
				}
			}

			NetworkManager.DestroyDownload(www);
		}
	}

	/// <summary>
	/// Reads blocks of three lines: "[name]", then the CRC, then the hash. Substring(1, Length-2)
	/// drops the first and last character, so "[music]" becomes "music". A name not found in
	/// allAssetBundles still uses up its two lines but changes nothing.
	/// </summary>
	private static void ParseCatalog(string catalog)
	{
		string[] lines = catalog.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

		bool parseCRC = false;
		bool parseHash = false;
		AssetBundleData currentBundle = null;
		for(int i = 0; i < lines.Length; i++)
		{
			if(!parseCRC && !parseHash)
			{
				if(lines[i].StartsWith("["))
				{
					parseCRC = true;
					string bundleName = lines[i].Substring(1, lines[i].Length-2);
					currentBundle = Instance.GetAssetBundleData(bundleName);
					if(currentBundle != null)
					{
						// Resets the entry before parsing, so a bad CRC line leaves 0 rather than
						// the previous catalog's value.
						currentBundle.crc = 0;
						currentBundle.hash = new Hash128();
					}

					continue;
				}
			}
			else if(parseCRC)
			{
				parseHash = true;
				parseCRC = false;
				if(currentBundle != null && !uint.TryParse(lines[i], out currentBundle.crc))
				{
					Debug.LogError("Critical error in AssetBundles, TryParse failed the CRC conversion : " + currentBundle.bundleName);
					currentBundle.crc = 0;
				}

				continue;
			}
			else if(parseHash)
			{
				parseHash = false;
				if(currentBundle != null)
				{
					currentBundle.hash = Hash128.Parse(lines[i]);
				}

				continue;
			}
		}
		

		if (!HasLoadedCatalog)
		{
			HasLoadedCatalog = true;

			if (OnCatalogReceived != null)
			{
				OnCatalogReceived();
			}
		}

		if (LoadingScreen.instance)
		{
			LoadingScreen.instance.Finish("CatalogLoaded");
		}
	}
}
