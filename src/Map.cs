using UnityEngine;

/// <summary>
/// One region map opened from the MapMenu. Populate shows it and sets up its pirate camps from the
/// player's colony progress; CenterColony moves the map so a camp sits in the middle of the view.
/// </summary>
public class Map : MonoBehaviour
{
	public MAP_TYPE tileType;

	/// <summary>
	/// Each MapVillageSpawn below the map is one camp. Its colony record is fetched (and created,
	/// saved when the camp starts unlocked, for a camp the player has not met yet); locked camps
	/// stay hidden in the fog, and each camp's icon gets the data its radial menu needs.
	/// </summary>
	public void Populate()
	{
		NGUITools.SetActive(base.gameObject, true);

		MapVillageSpawn[] spawns = base.GetComponentsInChildren<MapVillageSpawn>(true);
		for (int i = 0; i < spawns.Length; i++)
		{
			MapVillageSpawn spawn = spawns[i];
			if (spawn == null || spawn.type != LevelType.EVIL_PIRATE_CAMP)
			{
				continue;
			}

			ColonyData data = GameManager.Instance.GetColonyForSceneWithName(spawn.levelName, spawn.UniqueIDString, spawn.Difficulty, spawn.DefaultUnlocked);
			bool unlocked = data.IsUnlocked || spawn.DefaultUnlocked;

			NGUITools.SetActive(spawn.gameObject, unlocked);
			spawn.SetEnabled(unlocked);
			if (!unlocked)
			{
				continue;
			}

			// A conquered camp shows its destroyed sprite when it has one.
			UISprite sprite = spawn.GetComponentInChildren<UISprite>(true);
			if (sprite != null)
			{
				string spriteName = (data.IsConquered && !string.IsNullOrEmpty(spawn.SpritenameDestroyed)) ? spawn.SpritenameDestroyed : spawn.Spritename;
				if (!string.IsNullOrEmpty(spriteName))
				{
					sprite.spriteName = spriteName;
				}
			}

			OpenMapMenu icon = spawn.GetComponentInChildren<OpenMapMenu>(true);
			if (icon != null)
			{
				icon.m_MVS = spawn;
				icon.sceneDifficulty = data.Difficulty;
				icon.colonyID = data.ColonyId;
				icon.colonySceneID = data.SceneId;
				icon.colonySceneString = "Load ID";
				// A spawn named "Default" shows the colony id instead of a localized name.
				icon.targetName = (spawn.name == "Default") ? data.ColonyId : Language.Get(spawn.name, "Text");
				icon.ChooseMapMenuMode(MapRadialMenuMode.EvilPirateCamp);
			}
		}
	}

	/// <summary>
	/// localPosition is the camp's position in the map's own space; the map is moved by the scaled
	/// opposite so that point ends up on the map's origin. Depth is kept.
	/// </summary>
	public void CenterColony(Vector3 localPosition)
	{
		Transform mapTransform = base.transform;
		Vector3 scale = mapTransform.localScale;
		Vector3 position = mapTransform.localPosition;
		position.x = -localPosition.x * scale.x;
		position.y = -localPosition.y * scale.y;
		mapTransform.localPosition = position;
	}
}
