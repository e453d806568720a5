/// <summary>
/// Tracks the place-decoration achievement: its current value counts the decorative and pearl-shop
/// building entries whose type has a level above zero. Saving writes id, current level, mission
/// type and the completion flag, and loading defers entirely to BaseAchievement.
/// </summary>
public class PlaceDecorationMission : BaseAchievement
{
    public PlaceDecorationMission()
    {
        missionType = MissionManager.AchievementTypes.PLACE_DECORATION;
    }

    public override int GetCurrentValue()
    {
        int currentValue = 0;

        // get the decorative buildings
        var buildingData = new System.Collections.Generic.List<BuildingBaseData>();
        // Both categories are requested into the same list, which the loop then scans entry by
        // entry.
        BuildingManager.Instance.GetBuildingsByShopCategory(ref buildingData, eBuildingShopCategory.DECORATIVE);
        BuildingManager.Instance.GetBuildingsByShopCategory(ref buildingData, eBuildingShopCategory.PEARLSHOP);

        for (int i = 0; i < buildingData.Count; i++)
        {
            BuildingBaseData data = buildingData[i];

            if (BuildingManager.Instance.GetBuildingLevel(data.BuildingType) > 0)
            {
                currentValue++;
            }
        }
        return currentValue;
    }

    public override JSONObject SaveJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.AddField("id", Id);
        json.AddField("currentlevel", CurrentLevel);
        json.AddField("missiontype", missionType.ToString());

        // The flag is stored in its string form, "True" or "False", not as a JSON boolean.
        json.AddField("fullycompleted", FullyCompleted.ToString());

        return json;
    }

    public override bool LoadJson(JSONObject json)
    {
        return base.LoadJson(json);
    }
}
