/// <summary>
/// Achievement of type GIFT whose progress is the GIFTS_GIVEN stat. SaveJson writes the id, current
/// level, mission type name and completion flag as a string, and loading is left to the base class.
/// </summary>
public class GiftMission : BaseAchievement
{
    public GiftMission()
    {
        missionType = MissionManager.AchievementTypes.GIFT;
    }

    public override int GetCurrentValue()
    {
        return MissionManager.Instance.GetStat(MissionManager.StatsTypes.GIFTS_GIVEN);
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
        return base.LoadJson(json);
    }

}
