using UnityEngine;

/// <summary>
/// A piece of wall. Walls belong to the WALL class, stand only square to the grid and are never
/// built up with scaffolds.
/// </summary>
public class BuildingWall : Building
{
	protected override void Awake()
	{
		base.Awake();
		buildingClass = eBuildingClass.WALL;
	}

	/// <summary>
	/// Turns the wall to the nearest quarter turn before it is set down.
	/// </summary>
	public override void PlaceBuilding(bool snapToGrid = false, bool toServer = false)
	{
		float angle = cachedTransform.eulerAngles.y;
		cachedTransform.rotation = Quaternion.Euler(0f, Mathf.Round(angle / 90f) * 90f, 0f);
		base.PlaceBuilding(snapToGrid, toServer);
	}
}
