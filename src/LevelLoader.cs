/*
 * Loads a named level scene additively behind the loading screen, first fetching its shared asset
 * bundle when the level is bundle-based. Awake picks the path: bundle levels go through an
 * AssetBundleRequest whose OnLoaded callback, OnBundleLoaded, starts the LoadLevelAdditive
 * coroutine, while other levels start it at once. The coroutine loads the scene, alternates asset
 * unloading with garbage collection, copies baked lightmap data from prototype objects onto their
 * copies, releases the bundle, then sets done and hides the loading screen.
 * GameManager.isLoadingLevel stays true for the whole coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelLoader : MonoBehaviour
{
	public static LevelLoader instance = null;

	/// <summary>
	/// Must be set before Awake runs, since an empty name skips loading and the loading screen
	/// entirely.
	/// </summary>
	public string level = string.Empty;

	AssetBundleRequest assetBundleRequest = null;
	/// <summary>
	/// Set true at the end of LoadLevelAdditive, even when nothing was loaded; not serialized, so
	/// it starts false.
	/// </summary>
	[System.NonSerialized]
	public bool done = false;

	public string assetBundleName = null;


	/// <summary>
	/// Non-prototype LightmapDataPrototype objects grouped by their name without the "(Clone)"
	/// suffix.
	/// </summary>
	Dictionary<string, List<GameObject>> newLightmapObjectsDictionary = new Dictionary<string, List<GameObject>>(System.StringComparer.Ordinal);
	/// <summary>
	/// One prototype per name; the first one found is kept.
	/// </summary>
	Dictionary<string, GameObject> prototypeLightmapObjectsDictionary = new Dictionary<string, GameObject>(System.StringComparer.Ordinal);


	void Awake()
	{
		instance = this;
		if (Application.isPlaying)
		{
			if (!string.IsNullOrEmpty(level))
			{
				GUIManager.Instance.ShowLoadingScreen();
				if (BuildScenes.Instance.IsAssetBundleLevel(level))
				{
					assetBundleName = BuildScenes.Instance.GetSharedAssetBundleForLevel(level);

					assetBundleRequest = this.gameObject.AddComponent<AssetBundleRequest>();
					assetBundleRequest.Initialize(assetBundleName);
					assetBundleRequest.OnLoaded += new AssetBundleRequest.BundleDelegate(OnBundleLoaded);
					assetBundleRequest.LoadBundleAsync();
				}
				else
				{
					StartCoroutine(LoadLevelAdditive());
				}
			}
		}
	}

	void OnDestroy()
	{
		instance = null;
	}


	/// <summary>
	/// For each LODGroup, takes the MeshRenderers on the group object, or on its children when it
	/// has none, and copies the first renderer's lightmap index and scale offset onto the rest;
	/// groups with fewer than two renderers are skipped.
	/// </summary>
	void AddLightmapEntriesForFern()
	{
		LODGroup[] lodGroups = FindObjectsOfType<LODGroup>();
		foreach (LODGroup lodGroup in lodGroups)
		{
			MeshRenderer[] renders = lodGroup.GetComponents<MeshRenderer>();
			if (renders == null || renders.Length == 0)
				renders = lodGroup.GetComponentsInChildren<MeshRenderer>();

			if (renders == null || renders.Length <= 1)
				continue;

			for (int i = 1; i < renders.Length; ++i)
			{
				renders[i].lightmapIndex = renders[0].lightmapIndex;
				renders[i].lightmapScaleOffset = renders[0].lightmapScaleOffset;
			}
		}
	}
	
	void OnBundleLoaded(AssetBundleRequest req)
	{
		// Unity's bool check is false once this component is destroyed, so a bundle that finishes
		// after the loader is gone starts nothing.
		if (this)
		{
			req.LoadResource(this.level);
			// Removing a freshly built delegate works because delegates compare by target and
			// method.
			req.OnLoaded -= new AssetBundleRequest.BundleDelegate(OnBundleLoaded);
			StartCoroutine(LoadLevelAdditive());
		}
	}

	IEnumerator LoadLevelAdditive()
	{
		GameManager.isLoadingLevel = true;

		if (Application.isPlaying)
		{
			if (!string.IsNullOrEmpty(level))
			{
				yield return Application.LoadLevelAdditiveAsync(level);

				yield return Resources.UnloadUnusedAssets();
				System.GC.Collect();

				// Repeats unloading and collection once per frame until
				// PrefabLoader.AmountOfBatchers is no longer negative; while it stays negative the
				// coroutine does not finish.
				while (PrefabLoader.AmountOfBatchers < 0)
				{
					yield return Resources.UnloadUnusedAssets();
					System.GC.Collect();
					yield return null;
				}

				yield return Resources.UnloadUnusedAssets();
				System.GC.Collect();
				yield return null;
			
				newLightmapObjectsDictionary.Clear();
				prototypeLightmapObjectsDictionary.Clear();
				UpdateLightmaps();

				yield return Resources.UnloadUnusedAssets();
				System.GC.Collect();
				yield return null;
			
				// Only bundle levels create a request, so plain scenes skip this.
				if (this.assetBundleRequest != null)
				{
					this.assetBundleRequest.Unload(false);
					Destroy(this.assetBundleRequest);
				}

				yield return Resources.UnloadUnusedAssets();
				System.GC.Collect();
				yield return null;
			}
		}
		done = true;

		GameManager.isLoadingLevel = false;
		GUIManager.Instance.HideLoadingScreen();
	}



	void UpdateLightmaps()
	{
		LightmapDataPrototype[] lightmapDataPrototypes = FindObjectsOfType(typeof(LightmapDataPrototype)) as LightmapDataPrototype[];
		newLightmapObjectsDictionary.Clear();
		prototypeLightmapObjectsDictionary.Clear();
		
		foreach (LightmapDataPrototype lp in lightmapDataPrototypes)
		{
			// A copy and its source share a key, e.g. "Palm(Clone)" and "Palm" both map to "Palm".
			string modelName = lp.gameObject.name.Replace("(Clone)", string.Empty);
			if (lp.isProto)
			{
				if (!prototypeLightmapObjectsDictionary.ContainsKey(modelName))
					prototypeLightmapObjectsDictionary.Add(modelName, lp.gameObject);
				continue;
			}

			if (newLightmapObjectsDictionary.ContainsKey(modelName))
			{
				newLightmapObjectsDictionary[modelName].Add(lp.gameObject);
			}
			else
			{
				newLightmapObjectsDictionary.Add(modelName, new List<GameObject>());
				newLightmapObjectsDictionary[modelName].Add(lp.gameObject);
			}
		}
		
		foreach (KeyValuePair<string, GameObject> kvp in prototypeLightmapObjectsDictionary)
		{
			if (!newLightmapObjectsDictionary.ContainsKey(kvp.Key)) continue;
			
			foreach (GameObject go in newLightmapObjectsDictionary[kvp.Key])
			{
				Renderer[] baseRenderer = kvp.Value.GetComponentsInChildren<Renderer>(true);
				Renderer[] modelRendererList = go.GetComponentsInChildren<Renderer>(true);
				int length = baseRenderer.Length;
				// Renderers are paired by hierarchy order, so a copy whose renderer count differs
				// from the prototype's is left untouched and is not reparented.
				if (modelRendererList.Length != baseRenderer.Length) continue;
				
				for (int i = 0; i < length; i++)
				{
					Renderer modelRenderer = modelRendererList[i];

					modelRenderer.lightmapIndex = baseRenderer[i].lightmapIndex;
					modelRenderer.lightmapScaleOffset = baseRenderer[i].lightmapScaleOffset;
				}
				
				go.transform.parent = this.transform;
			}
		}
		
		Renderer[] renderer = FindObjectsOfType<Renderer>();
		foreach(Renderer r in renderer)
		{
			r.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		}

		if (!QualitySetter.Instance.MetalSupported)
		{
			// disable all dynamic lights to increase performance on iOS platforms without Metal
			Light[] lights = FindObjectsOfType(typeof(Light)) as Light[];
			foreach (Light l in lights)
			{
				l.enabled = false;
			}
		}
	}

}
