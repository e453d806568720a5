/// <summary>
/// Achievement for destroying buildings whose progress is read from the shared TOWERS_DESTROYED
/// stat instead of being counted here. Saving writes its id and current level, plus its mission
/// type and fully-completed flag as strings. Loading is left to the base class, and each level's
/// target amount comes from the towers_destroyed key, defaulting to 0.
/// </summary>
public class DestroyBuildingMission : BaseAchievement
{
    public DestroyBuildingMission()
    {
        missionType = MissionManager.AchievementTypes.DESTROY_BUILDING;
    }

    public override int GetCurrentValue()
    {
        return MissionManager.Instance.GetStat(MissionManager.StatsTypes.TOWERS_DESTROYED);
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

    public override bool LoadJson(JSONObject obj)
    {
        return base.LoadJson(obj);
    }

    protected override BaseAchievementData CreateData(JSONObject data)
    {
        var achievementData = new BaseAchievementData(data);
        achievementData.amount = data.GetInt("towers_destroyed", 0);
        return achievementData;
    }
}
