using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of effect prefabs. An instance goes back to the pool by deactivating itself
/// (the particle prefabs do so when they finish); a destroyed one is simply forgotten.
/// </summary>
public static class ObjectPoolManager
{
	private static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

	/// <summary>
	/// An inactive pooled instance of the prefab placed at position and rotation and switched on,
	/// or a new instance when none is free. Null for a null prefab.
	/// </summary>
	public static GameObject CreatePooled(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
		{
			return null;
		}
		List<GameObject> pool;
		if (!pools.TryGetValue(prefab, out pool))
		{
			pool = new List<GameObject>();
			pools.Add(prefab, pool);
		}
		for (int i = pool.Count - 1; i >= 0; i--)
		{
			GameObject pooled = pool[i];
			if (pooled == null)
			{
				pool.RemoveAt(i);
				continue;
			}
			if (!pooled.activeSelf)
			{
				Transform t = pooled.transform;
				t.position = position;
				t.rotation = rotation;
				t.localScale = prefab.transform.localScale;
				pooled.SetActive(true);
				return pooled;
			}
		}
		GameObject created = Object.Instantiate(prefab, position, rotation) as GameObject;
		if (created != null)
		{
			pool.Add(created);
		}
		return created;
	}

	/// <summary>
	/// CreatePooled for a particle effect, scaled by scale relative to the prefab, with every
	/// particle system on it restarted.
	/// </summary>
	public static GameObject CreatePooledParticle(GameObject prefab, Vector3 position, Quaternion rotation, float scale = 1f)
	{
		GameObject go = CreatePooled(prefab, position, rotation);
		if (go == null)
		{
			return null;
		}
		go.transform.localScale = prefab.transform.localScale * scale;
		ParticleSystem[] systems = go.GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].Clear();
			systems[i].Play();
		}
		return go;
	}
}
