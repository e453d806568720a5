/// <summary>
/// Works out the wall level of the loaded stronghold once its buildings are spawned: the lowest
/// level among its wall pieces. The wall corners then redo their connections, so the fillers
/// between them match the levels.
/// </summary>
public static class WallLevelCalculator
{
	/// <summary>
	/// The lowest level of the wall pieces found by the last OnBuildingsLoaded; 0 when there were
	/// none.
	/// </summary>
	public static int WallLevel { get; private set; }

	public static void OnBuildingsLoaded()
	{
		int level = 0;
		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			Building building = Building.AllInstances[i];
			if (building == null || building.Destroyed)
			{
				continue;
			}
			if (building.buildingType != eBuildingType.WALL && building.buildingType != eBuildingType.WALL_CORNER)
			{
				continue;
			}
			if (level == 0 || building.Level < level)
			{
				level = building.Level;
			}
		}
		WallLevel = level;
		BuildingWallCorner.UpdateAllConnections();
	}
}
