/*
 * Loads buildings into the scene as coroutines. spawnBuildings sorts a BuildingData list, waits
 * for scene-placed buildings to start and for player building data to arrive, creates each
 * building, then sets the loaded flags and raises the load events. rebuildBuildings drives the
 * player's own stronghold: it runs spawnBuildings on dataList and then creates each default
 * building whose bit in buildingsFlags is clear. spawnFriendBuildings does the same for a friend's
 * stronghold from JSON and switches the results to friend mode. optimizerDestroyBuildings replaces
 * the previous merged-mesh object with one built from all initialized, unmerged buildings.
 * mainBarracks and onBuildingsLoaded are shared across these paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BuildingManager : MonoBehaviour
{
	/// <summary>
	/// Bit flags, one per default building; each value is a distinct power of two so they combine,
	/// e.g. Lighthouse|Barracks = 17 leaves the Carpenter, Mansion, Distillery and Mermaid bits
	/// clear, and rebuildBuildings considers creating only those.
	/// </summary>
	[Flags]
	public enum BuildingsFlags
	{
		None = 0,
		Lighthouse = 1,
		Carpenter = 2,
		Mansion = 4,
		Distillery = 8,
		Barracks = 16,
		Mermaid = 32
	}

	/// <summary>
	/// Spawns the listed buildings in importance order; on hostile levels gift signs, gift barrels
	/// and special gifts are skipped.
	/// </summary>
	private IEnumerator spawnBuildings(List<BuildingData> list)
	{
		// Cleared so that only a barracks from this list can become mainBarracks.
		BuildingManager.mainBarracks = null;
		if ((bool)TutorialBuildings.instance)
		{
			TutorialBuildings.instance.Init();
		}
		// List.Sort reorders the caller's list in place, and the loop below places buildings in
		// that order, so mainBarracks goes to the first qualifying barracks after sorting.
		list.Sort(SortByImportance);
		bool is_hostile = GameManager.Instance.CurrentLevel.IsHostile();
		yield return StartCoroutine(InitSpecialBuildings(list));
		// Placement waits for player building data even when the list holds other data, as it does
		// when spawnFriendBuildings calls this.
		while (!PlayerBuildingsReceived)
		{
			yield return null;
		}
		for (int l = 0; l < list.Count; l++)
		{
			BuildingData building_data = list[l];
			if (building_data != null)
			{
				if (is_hostile && (building_data.Type == eBuildingType.GIFT_SIGN || building_data.Type == eBuildingType.GIFT_BARREL || building_data.Type == eBuildingType.SPECIAL_GIFT))
				{
					continue;
				}
				// The mermaid's stored position and rotation are replaced by the default location
				// when GetDefaultTransformFor reports one; the scale it fills is not used.
				if (building_data.Type == eBuildingType.BRAWL_MERMAID)
				{
					Vector3 cur_position = building_data.Position;
					Quaternion cur_rotation = building_data.Rotation;
					Vector3 cur_scale = Vector3.one;
					if (DefaultBuildingLocation.GetDefaultTransformFor(eBuildingType.BRAWL_MERMAID, ref cur_position, ref cur_rotation, ref cur_scale))
					{
						building_data.Position = cur_position;
						building_data.Rotation = cur_rotation;
					}
				}
				GameObject go = RequestBuilding(building_data);
				if ((bool)go)
				{
					Building building = go.GetComponent<Building>();
					if ((bool)building)
					{
						// Only the first BASIC_BARRACKS that has a training queue becomes
						// mainBarracks.
						if (building_data.Type == eBuildingType.BASIC_BARRACKS && mainBarracks == null && building_data.HasTrainingQueue())
						{
							mainBarracks = building;
						}
						building.Placed = true;
						building.UpdateData();
					}
				}
			}
		}
		buildingsCreated = true;
		// Set to false for every other level type, so a true left over from an earlier load does
		// not persist.
		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
		{
			playerStrongholdIsLoaded = true;
		}
		else
		{
			playerStrongholdIsLoaded = false;
		}
		// Raised after every spawn, whatever the level type.
		GameManager.onPlayerStrongholdLoaded?.Invoke();
		yield return null;
		// For friend and player strongholds onBuildingsLoaded is left to the calling coroutine,
		// which raises it after its own follow-up work; other level types get it here with the
		// hostile flag.
		switch (GameManager.Instance.CurrentLevel.LevelType)
		{
		case LevelType.FRIEND_STRONGHOLD:
		case LevelType.PLAYER_STRONGHOLD:
			break;
		default:
			if (onBuildingsLoaded != null)
			{
				onBuildingsLoaded(is_hostile);
			}
			break;
		}
		yield return null;
	}

	/// <summary>
	/// Does nothing unless the current level is a friend stronghold.
	/// </summary>
	private IEnumerator spawnFriendBuildings(JSONObject friendStateArray)
	{
		if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
		{
			while (!BlockerManager.Instance.BlockersReceived)
			{
				yield return null;
			}
			yield return null;
			yield return null;
			yield return null;
			List<BuildingData> friendList = new List<BuildingData>();
			// With no friend state (a null reference or a JSON null) no building is spawned;
			// onBuildingsLoaded gets true and the loading screen is hidden.
			if (friendStateArray == null || friendStateArray.type == JSONObject.Type.NULL)
			{
				if (onBuildingsLoaded != null)
				{
					onBuildingsLoaded(true);
				}
				GUIManager.Instance.HideLoadingScreen();
				yield break;
			}
			LoadBuildingDataFromList(ref friendList, friendStateArray);
			yield return StartCoroutine(spawnBuildings(friendList));
			// Every building instance, including scene-placed ones, is switched to friend mode
			// after spawning.
			foreach (Building item in Building.AllInstances)
			{
				item.SetFriend();
			}
			yield return null;
			// Wall corner connections are recomputed only after a frame has passed with all walls
			// present.
			BuildingWallCorner.UpdateAllConnections();
			InitFriendBuildings();
			if (onBuildingsLoaded != null)
			{
				onBuildingsLoaded(false);
			}
			GUIManager.Instance.HideLoadingScreen();
		}
	}

	private IEnumerator rebuildBuildings()
	{
		if ((bool)LoadingScreen.instance)
		{
			LoadingScreen.instance.Begin("SpawningBuildings");
		}
		// The boost request is not awaited. When its reply has key BARRACKS_TRAINING_BOOST and a
		// non-empty value array, barracksTrainingBoost is replaced by those numbers in order, e.g.
		// three entries give a float[3]; otherwise the existing array stays.
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BARRACKS_TRAINING_BOOST", delegate(string result)
		{
			JSONObject resultObject = new JSONObject(result);
			string key = resultObject.GetString("key");
			if (key == "BARRACKS_TRAINING_BOOST")
			{
				JSONObject values = resultObject.GetField("value");
				if ((bool)values && values.Count > 0)
				{
					barracksTrainingBoost = new float[values.Count];
					int i = 0;
					for (int count = values.Count; i < count; i++)
					{
						JSONObject entry = values.list[i];
						barracksTrainingBoost[i] = entry.n;
					}
				}
			}
		}, true));
		// The waits run in order: a current level exists, it is the player stronghold, blockers
		// have arrived, player building data has arrived; only then are buildings spawned.
		while (GameManager.Instance.CurrentLevel == null)
		{
			yield return null;
		}
		while (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			yield return null;
		}
		while (!BlockerManager.Instance.BlockersReceived)
		{
			yield return null;
		}
		while (!PlayerBuildingsReceived)
		{
			yield return null;
		}
		yield return StartCoroutine(spawnBuildings(dataList));
		// Each default building is created only when its flag bit is clear, and its data is
		// appended to dataList when it has any.
		if ((buildingsFlags & BuildingsFlags.Lighthouse) == BuildingsFlags.None)
		{
			Building lighthouse = CreateDefaultBuilding(eBuildingType.LIGHTHOUSE, false, true, true);
			if ((bool)lighthouse && lighthouse.HasData)
			{
				dataList.Add(lighthouse.Data);
			}
		}
		if ((buildingsFlags & BuildingsFlags.Carpenter) == BuildingsFlags.None)
		{
			Building carpenter = CreateDefaultBuilding(eBuildingType.CARPENTER);
			if ((bool)carpenter && carpenter.HasData)
			{
				dataList.Add(carpenter.Data);
			}
		}
		if ((buildingsFlags & BuildingsFlags.Mansion) == BuildingsFlags.None)
		{
			Building mansion = CreateDefaultBuilding(eBuildingType.MANSION);
			if ((bool)mansion && mansion.HasData)
			{
				dataList.Add(mansion.Data);
			}
		}
		if ((buildingsFlags & BuildingsFlags.Distillery) == BuildingsFlags.None)
		{
			Building distillery = CreateDefaultBuilding(eBuildingType.DISTILLERY);
			if ((bool)distillery && distillery.HasData)
			{
				dataList.Add(distillery.Data);
			}
		}
		// mainBarracks, either the one found during spawning or else this new default barracks,
		// gets a training queue.
		if ((buildingsFlags & BuildingsFlags.Barracks) == 0)
		{
			Building barracks = CreateDefaultBuilding(eBuildingType.BASIC_BARRACKS);
			if ((bool)barracks && barracks.HasData)
			{
				dataList.Add(barracks.Data);
			}
			if (mainBarracks == null)
			{
				mainBarracks = barracks;
			}
			if (mainBarracks != null)
			{
				mainBarracks.Data.CreateTrainingQueue();
			}
		}
		// The mermaid is created only when tournaments are enabled, and its data is not added to
		// dataList.
		if ((buildingsFlags & BuildingsFlags.Mermaid) == 0 && NetworkManager.TournamentsEnabled)
		{
			CreateDefaultBuilding(eBuildingType.BRAWL_MERMAID, false, false, false);
		}
		// Once the main tutorials are done and the reply is non-empty with a value field,
		// foodRaceIsRunning takes that boolean, and a true value also creates the special shop.
		NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("SPECIAL_EVENT_RUNNING_ALTERNATE", delegate(string result)
		{
			if (!TutorialsManager.Instance.AnyMainTutorialsLeftToDo() && !string.IsNullOrEmpty(result))
			{
				JSONObject resultObject = new JSONObject(result);
				if (resultObject.HasField("value"))
				{
					GameManager.Instance.foodRaceIsRunning = resultObject["value"].b;
					if (resultObject["value"].b)
					{
						CreateDefaultBuilding(eBuildingType.SPECIAL_SHOP, false, false, false);
					}
				}
			}
		}, true));
		InvalidateStorages();
		yield return null;
		BuildingWallCorner.UpdateAllConnections();
		// The carpenter's sleep state is reset, then recomputed from the number of buildings under
		// construction; with zero, the reset state stands.
		BuildingManager.Instance.ResetCarpenterAsleep();
		int playerBuildingsBuilding = BuildingManager.Instance.GetPlayerBuildingsBuilding();
		if (playerBuildingsBuilding > 0)
		{
			BuildingManager.Instance.UpdateCarpenterAsleep(playerBuildingsBuilding);
		}
		if (onBuildingsLoaded != null)
		{
			onBuildingsLoaded(false);
		}
		if ((bool)LoadingScreen.instance)
		{
			LoadingScreen.instance.Finish("SpawningBuildings");
		}
		GUIManager.Instance.HideLoadingScreen();
	}

	/// <summary>
	/// Runs only one at a time: a call while optimizerRunning is set returns at once.
	/// </summary>
	private IEnumerator optimizerDestroyBuildings()
	{
		if (optimizerRunning)
		{
			yield break;
		}
		SetOptimizerRunning(true);
		bool isEvilPirateCamp = GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP;
		if (isEvilPirateCamp)
		{
			while (!EvilCampBuildingsReceived)
			{
				yield return null;
			}
		}
		// Previous optimizer objects are destroyed before merging again, so old merged meshes are
		// not kept alongside the new one.
		for (int k = 0; k < with3DModels.Count; k++)
		{
			GameObject optimizedBuilding = with3DModels[k];
			if (!(optimizedBuilding == null))
			{
				Destroy(optimizedBuilding);
			}
		}
		with3DModels.Clear();
		yield return null;
		List<GameObject> newList = new List<GameObject>();
		for (int l = 0; l < Building.AllInstances.Count; l++)
		{
			Building building = Building.AllInstances[l];
			if (building == null || building.merged)
			{
				continue;
			}
			// Each building must be initialized before its GameObject joins the merge list.
			while (building != null && !building.Initialized)
			{
				yield return null;
			}
			newList.Add(building.cachedGameObject);
		}
		yield return null;
		// The new holder object is recorded in with3DModels so the next run destroys it.
		GameObject obj = new GameObject("Building Optimizer");
		MeshMerger mesher = obj.AddComponent<MeshMerger>();
		mesher.OptimizeAnimatedBuildings(newList);
		with3DModels.Add(obj);
		// Unused assets are unloaded and a collection is forced after merging to release memory.
		Resources.UnloadUnusedAssets();
		GC.Collect();
		SetOptimizerRunning(false);
	}

	/// <summary>
	/// Buildings placed in the scene itself (tavern, statue, special shop) come without data and
	/// start on their own; placement of the listed buildings waits until they have started.
	/// </summary>
	private IEnumerator InitSpecialBuildings(List<BuildingData> list)
	{
		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			Building building = Building.AllInstances[i];
			if (building == null || building.HasData)
			{
				continue;
			}
			// Disabled buildings are not waited for, so an inactive scene building cannot stall
			// the loop.
			while (building != null && building.isActiveAndEnabled && !building.Initialized)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// The friend's boosts are fetched so the friend's buildings show them.
	/// </summary>
	private void InitFriendBuildings()
	{
		if (BuffManager.Instance != null && GameManager.Instance.CurrentLevel != null)
		{
			BuffManager.Instance.RequestActiveBuffsForPlayer(GameManager.Instance.CurrentLevel.PlayerId);
		}
	}
}
