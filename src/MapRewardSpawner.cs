/*
 * Start scatters ten treasure chests. Each is an instance of the Resources prefab
 * Map/TreasureButton, named Treasure Chest and parented to this object's parent at unit local
 * scale. It is placed at a point drawn uniformly on each axis inside this object's collider
 * bounds.
 */
using System;
using UnityEngine;

public class MapRewardSpawner : MonoBehaviour
{
	private void Start()
	{
		for (int i = 0; i < 10; i++)
		{
			this.SpawnTreasure();
		}
	}

	private void SpawnTreasure()
	{
		Bounds bounds = base.gameObject.GetComponent<Collider>().bounds;
		Vector3 min = bounds.min;
		Vector3 max = base.gameObject.GetComponent<Collider>().bounds.max;
		Vector3 position = new Vector3(UnityEngine.Random.Range(min.x, max.x), UnityEngine.Random.Range(min.y, max.y), UnityEngine.Random.Range(min.z, max.z));
		string objectname = "Treasure Chest";
		GameObject original = Resources.Load("Map/TreasureButton") as GameObject;
		GameObject gameObject = UnityEngine.Object.Instantiate(original) as GameObject;
		gameObject.name = objectname;
		gameObject.transform.parent = base.transform.parent;
		gameObject.transform.position = position;
		gameObject.transform.localScale = Vector3.one;
	}
}
