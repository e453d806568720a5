/// <summary>
/// Tracks the place-defence achievement for one building type, or for the four defensive unit
/// buildings together when the type is NONE. LoadJson reads the type from building_type after the
/// base fields, and CreateData makes the required amount at least one.
/// </summary>
public class PlaceDefenceMission : BaseAchievement
{
    public eBuildingType building;
    
    public PlaceDefenceMission()
    {
        missionType = MissionManager.AchievementTypes.PLACE_DEFENCE;
    }

    public override int GetCurrentValue()
    {
        // NONE stands for every defensive unit, so the value is the sum of the scallywag,
        // scoundrel, clubber and seadog building counts.
        if (building == eBuildingType.NONE)
        {
            return BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.DEFENSIVE_UNIT_SCALLYWAG) +
                   BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.DEFENSIVE_UNIT_SCOUNDREL) +
                   BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.DEFENSIVE_UNIT_CLUBBER) +
                   BuildingManager.Instance.GetAmountOfBuilding(eBuildingType.DEFENSIVE_UNIT_SEADOG);
        }

        return BuildingManager.Instance.GetAmountOfBuilding(building);
    }

    public override JSONObject SaveJson()
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.AddField("id", Id);
        json.AddField("currentlevel", CurrentLevel);
        json.AddField("missiontype", missionType.ToString());

        json.AddField("fullycompleted", FullyCompleted.ToString());

        return json;
    }

    public override bool LoadJson(JSONObject json)
    {
        if (!base.LoadJson(json))
        {
            return false;
        }

        // Loading fails when building_type is missing or empty, or names no eBuildingType; the
        // literal DEFENSIVE_UNIT maps to NONE and WALL is stored as WALL_CORNER.
        string objValue = json.GetString("building_type");

        if (string.IsNullOrEmpty(objValue))
        {
            return false;
        }

        if (objValue == "DEFENSIVE_UNIT")
        {
            building = eBuildingType.NONE;
        }
        else if (!ToolKit.TryParseEnum(ref building, objValue))
        {
            return false;
        }
        else if (building == eBuildingType.WALL)
        {
            building = eBuildingType.WALL_CORNER;
        }

        return true;
    }

    protected override BaseAchievementData CreateData(JSONObject json)
    {
        BaseAchievementData result = new BaseAchievementData(json);
        // A parsed amount of 0 or below becomes 1, so the mission needs at least one building.
        result.amount = UnityEngine.Mathf.Max(1, result.amount);
        return result;
    }
}
