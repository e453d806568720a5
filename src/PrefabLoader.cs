using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills a scene with prefabs from Resources, one per frame, under this object, then merges the
/// static meshes of the objects marked with StaticBatcher through the MeshMerger on this object.
/// AmountOfBatchers drops by one while a loader works, so it is below zero until all are done.
/// </summary>
public class PrefabLoader : MonoBehaviour
{
	public static int AmountOfBatchers;

	public string[] prefabs;

	private bool working;

	private IEnumerator Start()
	{
		working = true;
		AmountOfBatchers--;
		if (prefabs != null)
		{
			for (int i = 0; i < prefabs.Length; i++)
			{
				GameObject prefab = Resources.Load(prefabs[i]) as GameObject;
				if (prefab == null)
				{
					Debug.LogError("PrefabLoader: missing prefab " + prefabs[i]);
					continue;
				}
				GameObject go = Instantiate(prefab) as GameObject;
				go.transform.parent = transform;
				yield return null;
			}
		}
		MeshMerger merger = GetComponent<MeshMerger>();
		if (merger != null)
		{
			List<GameObject> targets = new List<GameObject>();
			StaticBatcher[] batchers = GetComponentsInChildren<StaticBatcher>();
			for (int i = 0; i < batchers.Length; i++)
			{
				Transform target = (batchers[i].MergeOnParent && batchers[i].transform.parent != null) ? batchers[i].transform.parent : batchers[i].transform;
				if (!targets.Contains(target.gameObject))
				{
					targets.Add(target.gameObject);
				}
			}
			if (targets.Count > 0)
			{
				merger.OptimizeStaticObjects(targets);
			}
		}
		Finish();
	}

	private void Finish()
	{
		if (working)
		{
			working = false;
			AmountOfBatchers++;
		}
	}

	private void OnDestroy()
	{
		// A loader removed before it finished no longer holds the level load back.
		Finish();
	}
}
