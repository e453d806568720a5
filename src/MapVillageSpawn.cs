/*
 * Marks a village spawn point on the map; SetEnabled switches its FOWRevealer on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class MapVillageSpawn : MonoBehaviour
{
	public int Difficulty;

	public int UnlockProgression;

	public LevelType type;

	public string levelName;

	public new string name;

	public List<GameObject> UnlockMaps;

	public bool DefaultUnlocked;

	public string UniqueIDString;

	public string Spritename;

	public string SpritenameDestroyed;

	private FOWRevealer m_intel;

	private void Start()
	{
		// ExecuteInEditMode makes Start run in the editor too, so the check applies only in play,
		// where a spawn with an empty UniqueIDString is logged and destroyed.
		if (Application.isPlaying && this.UniqueIDString == string.Empty)
		{
			Debug.LogError("Map spawn found without Unique ID! Please generate one in the editor!", base.gameObject);
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public void SetEnabled(bool isEnabled)
	{
		// Returns early when this component or its object has already been destroyed.
		if (this == null || base.gameObject == null)
		{
			return;
		}
		this.m_intel = base.gameObject.GetComponent<FOWRevealer>();
		if (this.m_intel != null)
		{
			this.m_intel.isActive = isEnabled;
		}
	}
}
