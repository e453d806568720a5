/*
 * Wraps UnityEngine.Resources with a path-keyed cache, so repeated Load calls for the same path
 * return the object from the first load. UnloadAsset removes the matching cache entry before
 * unloading, and ClearCache destroys every cached object and empties the cache.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Resources
{
    private static Dictionary<string, Object> _cache = new Dictionary<string, Object>(64);

    public static void ClearCache()
    {
        foreach (Object c in _cache.Values)
        {
            if (c != null)
                UnityEngine.Object.Destroy(c);
        }
        _cache.Clear();
    }

    public static Object Load(string path)
    {
        Object prefab;
        if(!_cache.TryGetValue(path, out prefab))
        {
            prefab = UnityEngine.Resources.Load(path);
            // The result is stored even when null, and both Load overloads share this cache keyed
            // only by path, so the requested type does not tell entries apart.
            _cache.Add(path, prefab);
        }
        return prefab;
    }

    public static Object Load(string path, System.Type systemTypeInstance)
    {
        Object prefab;
        if (!_cache.TryGetValue(path, out prefab))
        {
            prefab = UnityEngine.Resources.Load(path, systemTypeInstance);
            _cache.Add(path, prefab);
        }
        return prefab;
    }

    public static void UnloadAsset(Object o)
    {
        foreach(var kvp in _cache)
        {
            if(kvp.Value == o)
            {
                _cache.Remove(kvp.Key);
                // The loop must stop right after Remove, because changing a dictionary invalidates
                // the enumerator walking it.
                break;
            }
        }
        UnityEngine.Resources.UnloadAsset(o);
    }
    
    public static AsyncOperation UnloadUnusedAssets()
    {
        return UnityEngine.Resources.UnloadUnusedAssets();
    }
}
