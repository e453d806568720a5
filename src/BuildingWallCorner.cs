/*
 * Wall corner pieces link to neighbouring corners on a grid, show filler pieces between linked
 * pairs, move as a group and can extend themselves automatically. Each corner is in the static
 * allCorners list from Awake to OnDestroy. UpdateAllConnections rebuilds every corner's four
 * neighbour slots through GetConnections, then CheckFillerObjects decides which side of each
 * linked pair shows the filler. SelectConnected fills the static selectedWalls list, which
 * CanPlace, StartMove and MoveTo then treat as one unit. Placing a level 0 corner while in the
 * player stronghold starts a coroutine that pays for another corner and places it one grid step
 * away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingWallCorner : BuildingWall
{
	public string[] fillerPrefabsString;
	/// <summary>
	/// Neighbour slots, filled by GetConnections: 0 is toward negative x, 1 toward positive x, 2
	/// toward negative z and 3 toward positive z.
	/// </summary>
	protected BuildingWallCorner[] connections = new BuildingWallCorner[4];
	/// <summary>
	/// Corners that sit diagonally closer than one grid step, rebuilt by each GetConnections call
	/// and turned into blockers by _AttachAnchors.
	/// </summary>
	protected List<Building> failedConnections = new List<Building>();
	/// <summary>
	/// Filler instances per neighbour slot, created on first use by ShowFillerObject and left null
	/// until then or after RemoveFillerObject with destroy set.
	/// </summary>
	protected GameObject[] fillerObjects = new GameObject[4];
	/// <summary>
	/// Local filler positions, in the same slot order as connections.
	/// </summary>
	public Vector3[] fillerOffsets = new Vector3[]
	{
		new Vector3(-1.5f, 0, 0),
		new Vector3(1.5f, 0, 0),
		new Vector3(0, 0, -1.5f),
		new Vector3(0, 0, 1.5f)
	};

	/// <summary>
	/// Position the auto-placement chain last extended from. Vector3.zero means unknown, and
	/// _AutoPlaceWalls then takes a direction from a neighbour or from nearby buildings.
	/// </summary>
	protected static Vector3 PreviousPosition = Vector3.zero;
	private static List<BuildingWallCorner> allCorners = new List<BuildingWallCorner>();

	public static List<BuildingWallCorner> selectedWalls = new List<BuildingWallCorner>();
	/// <summary>
	/// Set whenever a corner is disabled or destroyed and cleared by UpdateAllConnections.
	/// </summary>
	public static bool connectionsDirty = false;

	protected override void Awake()
	{
		base.Awake();
		allCorners.Add(this);
	}

	public override void OnDestroy()
	{
		allCorners.Remove(this);
		base.OnDestroy();
		// Cleared so the next auto-placement picks its direction from scratch instead of from a
		// removed corner.
		PreviousPosition = Vector3.zero;
		connectionsDirty = true;
	}

	public override void OnDisable()
	{
		base.OnDisable();
		connectionsDirty = true;
		// Fillers are hidden, not destroyed, so a corner that is enabled again can reuse them.
		RemoveFillerObject(0);
		RemoveFillerObject(1);
		RemoveFillerObject(2);
		RemoveFillerObject(3);
	}

	public override void PlaceBuilding(bool animate = false, bool showHUD = false)
	{
		bool autoPlacing = false;
		if (GameManager.Instance.IsInPlayerStronghold())
		{
			// Level is read before base.PlaceBuilding runs, and only a level 0 corner starts the
			// auto-extension.
			autoPlacing = (Level == 0);

			// Neighbour slots are refreshed first because _AutoPlaceWalls reads them to choose a
			// direction.
			if (animate) UpdateAllConnections();
		}

		base.PlaceBuilding(animate, showHUD);

		if (autoPlacing)
		{
			StartCoroutine(_AutoPlaceWalls());
		}
	}

	private IEnumerator _AutoPlaceWalls()
	{
		string outMessage = string.Empty;
		bool placementValid = true;
		if (placementValid)
		{
			placementValid = BuildingManager.Instance.CanBuild(eBuildingType.WALL_CORNER, 0, ref outMessage, true);
		}

		if (!placementValid) yield break;

		Vector3 position = cachedTransform.position;
		Vector3 forward = cachedTransform.forward;
		// With no stored position, the last non-null neighbour in slot order supplies one.
		if (PreviousPosition.Compare(Vector3.zero))
		{
			for (int i = 0; i < 4; i++)
			{
				BuildingWall wall = connections[i];
				if (!wall) continue;
				PreviousPosition = wall.cachedTransform.position;
			}
		}

		if (PreviousPosition.Compare(Vector3.zero))
		{
			// No known previous corner: the step runs across the dominant axis of the offset to
			// nearby buildings. With that offset at (5,0,-2), |x| wins and forward becomes
			// (0,0,-1). When no building is in range, the centre is the zero vector, so the offset
			// is just -position.
			Vector3 sentryCenter = _GetSentryCenter(20f);
			forward = sentryCenter - position;
			if (Mathf.Abs(forward.x) >= Mathf.Abs(forward.z))
			{
				forward = new Vector3(0, 0, Mathf.Sign(-forward.x));
			}
			else
			{
				forward = new Vector3(Mathf.Sign(-forward.z), 0, 0);
			}
		}
		else
		{
			// The chain continues along the dominant axis, and the sign is flipped so the step
			// leads away from the previous corner: a previous corner at offset (-3,0,0) gives
			// forward (1,0,0).
			forward = PreviousPosition - position;
			if (Mathf.Abs(forward.x) >= Mathf.Abs(forward.z))
			{
				forward = new Vector3(Mathf.Sign(-forward.x), 0, 0);
			}
			else
			{
				forward = new Vector3(0, 0, Mathf.Sign(-forward.z));
			}
		}

		bool freeSpaceFound = false;
		Quaternion rotation90 = Quaternion.Euler(0, 90, 0);
		// The chosen direction is tried first, then up to three more 90 degree turns. The first
		// direction whose next cell is free wins.
		for (int i = 0; i < 4; i++)
		{
			if (_IsLongFreeSpace(forward))
			{
				freeSpaceFound = true;
				break;
			}

			forward = (rotation90 * forward).NormalizeXZ();
		}

		if (!freeSpaceFound) yield break;

		// Waits for the payment coroutine to finish, then checks affordability again before
		// placing anything.
		yield return StartCoroutine(BuildingManager.Instance.TryPayForBuild(eBuildingType.WALL_CORNER, 1));

		if (!placementValid || !BuildingManager.Instance.CanAfford(eBuildingType.WALL_CORNER, 1))
		{
			yield break;
		}

		// Rounding after the rotations can leave tiny non-zero components, and these would push
		// the new corner off the grid axis.
		if (Mathf.Abs(forward.x) < 0.5f) forward.x = 0;
		if (Mathf.Abs(forward.z) < 0.5f) forward.z = 0;

		// Translate position
		position += forward * Mathf.CeilToInt(cachedCollider.bounds.size.x);
		// The new corner continues from this one, so the chain keeps growing away from it.
		PreviousPosition = cachedTransform.position;

		Quaternion rotation = Quaternion.identity;
		Vector3 newSize = Vector3.one;

		// RequestBuilding receives position, rotation and size by ref and may change them before
		// the move below uses the position.
		GameObject newWallObject = BuildingManager.Instance.RequestBuilding(eBuildingType.WALL_CORNER, ref position, ref rotation, ref newSize);
		if (!newWallObject) yield break;

		BuildingWall newWall = newWallObject.GetComponent<BuildingWall>();
		if (!newWall)
		{
			Destroy(newWallObject);
			yield break;
		}

		// Hit points come from this corner's buildingType at level 1, not from the new component's
		// own data.
		newWall.Hitpoints = newWall.maxHitpoints = BuildingManager.Instance.GetBuildingHitPointsMax(buildingType, 1);

		BuildingManager.Instance.MoveBuilding(newWall);
		newWall.MoveTo(position, false, true, true);

		BuildingManager.Instance.CheckPowerTilePurchases(true);
	}

	private bool _IsLongFreeSpace(Vector3 direction)
	{
		// The step is the collider width rounded up: a width of 2.6 checks the cell 3 units away
		// along direction.
		float size = cachedCollider.bounds.size.x;

		Vector3 position = cachedTransform.position + (direction * Mathf.CeilToInt(size));
		AreaSubGrid grid = BlockerManager.Instance.GetReservedAreaFor(position, size);
		bool freeSpace = BlockerManager.Instance.IsGridFree(grid);
		return freeSpace;
	}

	/// <summary>
	/// Averages the positions of the active non-wall buildings within threshold on the XZ plane,
	/// excluding this one. It returns Vector3.zero when none qualify.
	/// </summary>
	private Vector3 _GetSentryCenter(float threshold)
	{
		float thresholdSquared = threshold * threshold;
		Vector3 center = Vector3.zero;
		int count = 0;

		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			Building m_Attachment = Building.AllInstances[i];
			if (!m_Attachment) continue;
			if (m_Attachment == this) continue;
			if (m_Attachment.buildingType == eBuildingType.WALL || m_Attachment.buildingType == eBuildingType.WALL_CORNER) continue;
			if (!m_Attachment.cachedGameObject.activeSelf) continue;

			float distanceSquared = ToolKit.SqrDistance2D(cachedTransform.position, m_Attachment.cachedTransform.position);
			if (distanceSquared > thresholdSquared) continue;

			center += m_Attachment.cachedTransform.position;
			count++;
		}
		if (count > 0)
		{
			center *= 1f / (float)count;
		}

		return center;
	}

	public override bool CanPlace()
	{
		// One blocked member blocks the whole selection, and this corner's own flag is checked
		// last.
		for (int i = 0; i < selectedWalls.Count; i++)
		{
			BuildingWallCorner wall = selectedWalls[i];
			if (!wall.canPlace)
			{
				return false;
			}
		}
		return canPlace;
	}

	protected override void _AttachAnchors()
	{
		base._AttachAnchors();

		// A diagonal near-overlap makes this corner unplaceable and lists the overlapping corners
		// as blockers.
		if (failedConnections.Count > 0)
		{
			buildingBlockers.AddRange(failedConnections);
			canPlace = false;
		}

		// Stored after the failed-connection check so that it matches the final canPlace value.
		prevCanPlace = canPlace;
	}

	public override void MoveTo(Vector3 pos, bool forceHeightToGround = false, bool checkPlacement = true, bool playRandomLand = true)
	{
		// Offsets are taken relative to this corner, the one being dragged, so every follower
		// keeps its place in the group.
		if (selectedWalls.Count > 0)
		{
			// Offsets are captured before the move. Their indices match selectedWalls, with a
			// zero placeholder for each null entry.
			List<Vector3> offsets = new List<Vector3>();
			for (int i = 0; i < selectedWalls.Count; i++)
			{
				BuildingWallCorner wall = selectedWalls[i];
				if (!wall) { offsets.Add(Vector3.zero); continue; }

				offsets.Add(wall.cachedTransform.position - cachedTransform.position);
			}

			Vector3 oldPos = cachedTransform.position;
			base.MoveTo(pos, forceHeightToGround, checkPlacement, playRandomLand);

			// A move shorter than 1 unit on the XZ plane leaves the followers, PreviousPosition
			// and the connections untouched.
			if (ToolKit.Distance2D(oldPos, cachedTransform.position) < 1) return;

			for (int i = 0; i < selectedWalls.Count; i++)
			{
				BuildingWallCorner wall = selectedWalls[i];
				if (!wall) continue;
				if (wall == this) continue;

				Vector3 wallPos = cachedTransform.position + offsets[i];
				// Followers are placed directly and then re-checked, without going through
				// base.MoveTo.
				wall.cachedTransform.position = wallPos;
				wall.position = wallPos;
				wall.CheckPlacement();
			}
		}
		else
		{
			Vector3 oldPos = cachedTransform.position;
			base.MoveTo(pos, forceHeightToGround, checkPlacement, playRandomLand);

			if (ToolKit.Distance2D(oldPos, cachedTransform.position) < 1) return;
		}

		PreviousPosition = Vector3.zero;
		// Connections are rebuilt because the corner moved by at least one unit.
		UpdateAllConnections();
	}

	public override void StartMove()
	{
		base.StartMove();

		for (int i = 0; i < selectedWalls.Count; i++)
		{
			BuildingWallCorner wall = selectedWalls[i];
			if (!wall) continue;
			if (wall == this) continue;
			// Each follower's grid area is released and put into active move mode, so the later
			// CheckPlacement calls in MoveTo do not see the old footprint as blocked.
			BlockerManager.Instance.MarkBuildingAreaAsFree(wall);
			BuildingManager.Instance.MoveBuilding(wall);
			wall.MoveMode = eBuildingMoveMode.MOVE_ACTIVE;
			wall.requestOpenBuildingWindow = false;
		}
	}

	public static void ClearSelected()
	{
		selectedWalls.Clear();
	}

	/// <summary>
	/// Collects the chains along both axes and keeps the longer one, with a tie going to the x
	/// chain. This corner joins the list only if a neighbour's recursive search adds it.
	/// </summary>
	public void SelectConnected()
	{
		ClearSelected();

		List<BuildingWallCorner> results = new List<BuildingWallCorner>();
		List<BuildingWallCorner> otherresults = new List<BuildingWallCorner>();
		SelectConnected(true, ref results);
		SelectConnected(false, ref otherresults);

		selectedWalls = results.Count < otherresults.Count ? otherresults : results;
	}

	/// <summary>
	/// Flood fill over corners that share this corner's z (limitX) or x coordinate exactly and lie
	/// within the rounded collider size along the other axis. With an x size of 2.4 the limit is 3,
	/// so corners at x = 0, 3 and 6 on the same z chain together. The return value counts the
	/// corners added.
	/// </summary>
	public int SelectConnected(bool limitX, ref List<BuildingWallCorner> results)
	{
		if (results == null) return 0;

		float gridSize = limitX ? cachedCollider.bounds.size.x : cachedCollider.bounds.size.z;
		float roundedGridSize = Mathf.CeilToInt(gridSize);
		int count = 0;

		for (int i = 0; i < allCorners.Count; i++)
		{
			BuildingWallCorner wallCorner = allCorners[i];
			if (!wallCorner) continue;
			if (wallCorner == this) continue;
			if (results.Contains(wallCorner)) continue;

			float posX = limitX ? cachedTransform.position.z : cachedTransform.position.x;
			float posC = limitX ? wallCorner.cachedTransform.position.z : wallCorner.cachedTransform.position.x;

			float diff;

			// Exact float equality, so corners must sit on exactly the same grid line.
			if (posX != posC) continue;

			diff = limitX ? cachedTransform.position.x - wallCorner.cachedTransform.position.x : cachedTransform.position.z - wallCorner.cachedTransform.position.z;
			diff = Mathf.Abs(diff);

			if (diff > roundedGridSize) continue;

			results.Add(wallCorner);
			count++;
			count += wallCorner.SelectConnected(limitX, ref results);
		}

		return count;
	}

	/// <summary>
	/// Reuses the slot's filler when it exists and moves it back to height 0 if it was hidden.
	/// Otherwise it loads the prefab for Level minus 1, clamped to the last entry: Level 5 with
	/// three prefab names uses index 2, and Level 0 or 1 uses index 0.
	/// </summary>
	public void ShowFillerObject(int index)
	{
		GameObject fillerObject = fillerObjects[index];
		if (fillerObject != null)
		{
			if (!fillerObject.activeSelf)
			{
				fillerObject.SetActive(true);
				Vector3 position = fillerObject.transform.localPosition;
				position.y = 0;
				fillerObject.transform.localPosition = position;
			}
			return;
		}

		string assetBundleName = LoadFromAssetBundle ? "buildings" : null;
		int filterLevel = Mathf.Max(0, Level - 1);
		GameObject fillerPrefab;
		if (fillerPrefabsString.Length <= filterLevel)
		{
			fillerPrefab = ResourceManager.Load(fillerPrefabsString[fillerPrefabsString.Length - 1], assetBundleName) as GameObject;
		}
		else
		{
			fillerPrefab = ResourceManager.Load(fillerPrefabsString[filterLevel], assetBundleName) as GameObject;
		}
		if (!fillerPrefab) return;

		fillerObject = Instantiate(fillerPrefab) as GameObject;
		fillerObject.transform.localScale = fillerPrefab.transform.localScale;
		fillerObject.transform.parent = cachedTransform;
		CalculateNormals(fillerObject);

		fillerObject.transform.localPosition = fillerOffsets[index];

		// Slots 2 and 3 join neighbours along z, so their fillers are turned 90 degrees.
		if (index == 2 || index == 3)
		{
			fillerObject.transform.rotation = Quaternion.Euler(0, 90, 0);
		}

		fillerObjects[index] = fillerObject;
	}

	public void RemoveFillerObject(int index, bool destroy = false)
	{
		GameObject fillerObject = fillerObjects[index];
		if (fillerObject == null) return;

		// With destroy set, the slot is emptied so the next ShowFillerObject makes a new instance,
		// while this one is still hidden below.
		if (destroy) fillerObjects[index] = null;
		
		fillerObject.SetActive(false);

		Vector3 position = fillerObject.transform.localPosition;
		// Parked far below the corner, and ShowFillerObject resets y to 0 when it reactivates the
		// filler.
		position.y = -10000;
		fillerObject.transform.localPosition = position;
	}

	public bool FillerObjectEnabled(int index)
	{
		GameObject filler = fillerObjects[index];
		if (filler == null) return false;
		return filler.activeSelf;
	}

	/// <summary>
	/// Every corner's slots are rebuilt before any filler is evaluated, because CheckFillerObjects
	/// reads both sides of each pair.
	/// </summary>
	public static void UpdateAllConnections()
	{
		for (int i = 0; i < allCorners.Count; i++)
		{
			BuildingWallCorner wall = allCorners[i];
			if (!wall) continue;

			wall.UpdateConnections();
		}

		CheckFillerObjects();

		connectionsDirty = false;
	}

	public static void CheckFillerObjects()
	{
		// Maps a slot to the slot on the neighbour that points back: -x to +x and -z to +z.
		int[] oppositeConnection = new int[] { 1, 0, 3, 2 };

		for (int i = 0; i < allCorners.Count; i++)
		{
			BuildingWallCorner wall = allCorners[i];
			if (!wall) continue;

			for (int ii = 0; ii < 4; ii++)
			{
				BuildingWallCorner connection = wall.connections[ii];
				if (connection && wall.buildingType == eBuildingType.WALL_CORNER && connection.buildingType == eBuildingType.WALL_CORNER)
				{
					// At equal levels this side shows the filler unless the neighbour already
					// shows its matching one. At different levels the lower-level corner shows it
					// and the higher-level one hides its own.
					if (wall.Level == connection.Level)
					{
						if (!connection.FillerObjectEnabled(oppositeConnection[ii])) wall.ShowFillerObject(ii);
					}
					else if (wall.Level < connection.Level)
					{
						connection.RemoveFillerObject(oppositeConnection[ii]);
						wall.ShowFillerObject(ii);
					}
					else
					{
						wall.RemoveFillerObject(ii);
						connection.ShowFillerObject(oppositeConnection[ii]);
					}
				}
				else
				{
					// Slots with no neighbour, or where either side is not a corner type, hide
					// their filler.
					wall.RemoveFillerObject(ii);
				}
			}
		}
	}

	public void UpdateConnections(bool recursive = false)
	{
		// Slots are cleared first because GetConnections only fills empty slots and skips walls
		// already in a slot.
		connections[0] = null;
		connections[1] = null;
		connections[2] = null;
		connections[3] = null;

		GetConnections(recursive, null);
	}

	public void GetConnections(bool recursive = false, List<BuildingWallCorner> results = null)
	{
		// The reach is the smaller collider side rounded up: 2.2 by 1.8 gives 2. A corner at
		// offset (2,0,0) fills slot 1, one at (1,0,1) goes to failedConnections, and one at
		// (2,0,2) is ignored.
		float min = Mathf.CeilToInt(Mathf.Min(cachedCollider.bounds.size.x, cachedCollider.bounds.size.z));

		failedConnections.Clear();
		for (int i = 0; i < allCorners.Count; i++)
		{
			BuildingWallCorner wall = allCorners[i];
			if (!wall) continue;
			if (wall == this) continue;
			if (connections[0] == wall || connections[1] == wall || connections[2] == wall || connections[3] == wall) continue;

			float distanceX = wall.cachedTransform.position.x - cachedTransform.position.x;
			float distanceZ = wall.cachedTransform.position.z - cachedTransform.position.z;
			float absDistanceX = Mathf.Abs(distanceX);
			float absDistanceZ = Mathf.Abs(distanceZ);

			if (absDistanceX > min || absDistanceZ > min) continue;

			if (absDistanceX > 0 && absDistanceZ > 0)
			{
				if (absDistanceX < min || absDistanceZ < min) failedConnections.Add(wall);
				continue;
			}

			if (absDistanceX > 0)
			{
				// A second corner on the same side finds its slot already taken and is dropped.
				if (connections[0] == null && distanceX < 0.1f)
				{
					connections[0] = wall;
				}
				else if (connections[1] == null && distanceX > 0.1f)
				{
					connections[1] = wall;
				}
			}
			else if (absDistanceZ > 0f)
			{
				if (connections[2] == null && distanceZ < 0.1f)
				{
					connections[2] = wall;
				}
				else if (connections[3] == null && distanceZ > 0.1f)
				{
					connections[3] = wall;
				}
			}

			// All four slots are filled, so scanning further cannot change anything.
			if (connections[0] != null && connections[1] != null && connections[2] != null && connections[3] != null) break;
		}

		if (recursive)
		{
			// results is the visited set, so each corner in the connected group runs
			// GetConnections once.
			if (results == null) results = new List<BuildingWallCorner>();
			results.Add(this);

			for (int i = 0; i < connections.Length; i++)
			{
				BuildingWallCorner wall = connections[i];
				if (!wall) continue;
				if (results.Contains(wall)) continue;

				wall.GetConnections(recursive, results);
			}
		}
	}

	protected override void SwitchModel(int model)
	{
		base.SwitchModel(model);

		// A model change throws away the current fillers so they are rebuilt from the prefab for
		// the new level.
		if (data == null || data.Level != model)
		{
			for (int i = 0; i < fillerObjects.Length; i++)
			{
				RemoveFillerObject(i, true);
			}

			CheckFillerObjects();
		}

		// Corners always keep identity rotation and the WALL_CORNER type, whatever the base model
		// switch set.
		cachedTransform.rotation = Quaternion.identity;
		buildingType = eBuildingType.WALL_CORNER;
		UpdateData(false, false);
	}
}
