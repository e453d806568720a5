/*
 * Keeps a name-keyed cache of loaded Unity objects with last-use times, and loads assets either
 * from Resources or from an already loaded asset bundle. Load checks the cache first, then any
 * finished Preload request for the same id, and otherwise loads synchronously; each result it
 * produces is added to the cache. Preload starts an async load and parks the request in
 * _resourcesPreload until Load takes it. Purge drops entries unused for a given time and Clear
 * drops everything; both then ask Unity to unload unused assets and run the garbage collector.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class ResourceManager
{
    /// <summary>
    /// Cached entries in insertion order; lookups scan the list linearly, and names stay unique
    /// because AddObject ignores repeats.
    /// </summary>
    private static List<ObjectData> _objects = new List<ObjectData>();
    /// <summary>
    /// Async requests started by Preload and not yet taken by Load, keyed by id with ordinal
    /// comparison.
    /// </summary>
    private static Dictionary<string, AsyncOperation> _resourcesPreload = new Dictionary<string, AsyncOperation>(StringComparer.Ordinal);

    public static bool GetObject(string name, out ObjectData objd)
    {
        int i = 0, n;
        ObjectData obj;
        for (n = _objects.Count; i < n; ++i)
        {
            obj = _objects[i];

            if (obj.name == name)
            {
                // ObjectData is a struct, so the timestamp is refreshed on a copy and must be
                // written back into the list; otherwise Purge would still see the old time.
                obj.UpdateTimestamp();
                _objects[i] = obj;
                objd = obj;
                return true;
            }
        }
        objd = default(ObjectData);
        return false;
    }

    public static bool HasObject(string name)
    {
        int i = 0, n;
        for (n = _objects.Count; i < n; ++i)
        {
            // Unlike GetObject, this lookup leaves the timestamp untouched, so checking for an
            // entry does not keep it alive against Purge.
            if (_objects[i].name == name)
                return true;
        }
        return false;
    }

    public static void AddObject(string name, UnityEngine.Object a)
    {
        int i = 0, n;
        for (n = _objects.Count; i < n; ++i)
        {
            // The first object stored under a name wins; a later call with the same name changes
            // nothing.
            if (_objects[i].name == name)
                return;
        }

        _objects.Add(new ObjectData(name, a));
    }

    public static void Clear()
    {
        _objects.Clear();
        _resourcesPreload.Clear();
        
        // Emptying the collections only drops references; the unload and collection let Unity free
        // the assets nothing else references.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    public static int Purge(float time = 2.0f * 60.0f)
    {
        float t = Time.realtimeSinceStartup;
        // Entries last used before this moment are removed; for example, with t = 500 and the
        // default 120 seconds, purgeTime is 380, so a timestamp of 300 is purged and 400 stays.
        float purgeTime = t - time;
        int purged = 0;
        StringBuilder sb = new StringBuilder();

        // Walking backwards keeps RemoveAt from shifting entries that have not been visited yet.
        for (int i = _objects.Count - 1; i >= 0; --i)
        {
            var d = _objects[i];
            if (d.timestamp < purgeTime)
            {
                _objects.RemoveAt(i);
                purged++;
                sb.Append("Purged ").Append(d.name).Append(" Not used in (")
                    .Append((t - d.timestamp).ToString("0.00")).Append(" seconds)").AppendLine();
            }
        }
        if (purged > 0)
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
        sb.Append("Total purged: ").AppendNumber(purged);
        return purged;
    }

	public static AsyncOperation Preload(string id, string path = null)
	{
		if(string.IsNullOrEmpty(id))
			return null;
		
		// Nothing is started when the id is already cached or already has a pending request; null
		// is returned then.
		if(!HasObject(id) && !_resourcesPreload.ContainsKey(id))
		{
			AsyncOperation req = null;
			
			if(!string.IsNullOrEmpty(path))
			{
				AssetBundle loadedBundle;	
				if(AssetBundleRequest.allLoadedBundles.TryGetValue(path, out loadedBundle))
				{
					// A registered but destroyed bundle leaves req null, so nothing is recorded
					// and null is returned.
					if(loadedBundle)
					{
						// Bundle assets are looked up by a lowercased prefab path, for example id
						// "Hero" becomes "assets/prefabs/hero.prefab".
						string bundlePath = "assets/prefabs/" + id.ToLower() + ".prefab";
						req = loadedBundle.LoadAssetAsync(bundlePath);
					}
				}
				else
				{
					UnityEngine.Debug.LogError("Trying to preload " + id + " but assetbundle not loaded :" + path);
					return null;
				}
			}
			else
			{
				req = UnityEngine.Resources.LoadAsync(id);
			}
			
			if(req != null)
			{
				_resourcesPreload.Add(id, req);
			}
			return req;
		}
		return null;
	}

    public static UnityEngine.Object Load(string id, string path = null)
    {
        if(string.IsNullOrEmpty(id))
			return null;
		
        UnityEngine.Object r = null;
        ObjectData objd;
        AsyncOperation req = null;
        // GetObject also refreshes the entry's timestamp on a hit.
        if (GetObject(id, out objd))
        {
            return objd.obj;
        }
        if(_resourcesPreload.TryGetValue(id, out req))
        {
            // An unfinished request is not waited on; the code falls through to the synchronous
            // load below.
            if(req.isDone)
            {
                ResourceRequest resReq = req as ResourceRequest;
				if(resReq != null)
					r = resReq.asset;
                else
                {
                    UnityEngine.AssetBundleRequest bundleReq = req as UnityEngine.AssetBundleRequest;
					if(bundleReq != null)
						r = bundleReq.asset;
                }
				
                // The finished request's asset is cached under id and its pending entry dropped,
                // so later calls hit the cache.
                AddObject(id, r);
                _resourcesPreload.Remove(id);
				return r;
            }
            
        }

		if(!string.IsNullOrEmpty(path))
		{
			string bundlePath;
			AssetBundle loadedBundle;
			if(AssetBundleRequest.allLoadedBundles.TryGetValue(path, out loadedBundle))
			{
				bundlePath = "assets/prefabs/" + id.ToLower() + ".prefab"; ;
				if(loadedBundle)
				{
					r = loadedBundle.LoadAsset(bundlePath);
					if(!r)
					{
						UnityEngine.Debug.LogWarning("Trying to load " + bundlePath + " but it wasn't found");
					}
				}
				else
				{
					UnityEngine.Debug.LogWarning("Bundle was null " + bundlePath);
				}
			}
			else
			{
				UnityEngine.Debug.LogError("Trying to load " + id + " but assetbundle not loaded :" + path);
			}
		}
		else
		{
			r = UnityEngine.Resources.Load(id);
		}
		
        // req is non-null here only when a preload was pending but unfinished; its entry is
        // removed because the synchronous load has replaced it.
        if(req != null)
			_resourcesPreload.Remove(id);
		
        // Stored with a fresh timestamp, so the next Load for this id returns from the cache.
        AddObject(id, r);
        return r;
    }

    public struct ObjectData
    {
        public string name;
        public UnityEngine.Object obj;
        /// <summary>
        /// Seconds since startup of the last store or GetObject hit; Purge compares against it.
        /// </summary>
        public float timestamp;

        public ObjectData(string n, UnityEngine.Object o)
        {
            name = n;
            obj = o;
            timestamp = Time.realtimeSinceStartup;
        }

        public void UpdateTimestamp()
        {
            timestamp = Time.realtimeSinceStartup;
        }
    }
}
