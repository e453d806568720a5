/*
 * A DEFEND mission whose progress is the mission manager's ATTACKS_DEFENDED stat. It saves id,
 * level, type and the completion flag as a JSON object, and leaves loading to the base class.
 */
using System;
public class DefendMission : BaseAchievement
{
	public DefendMission()
	{
		missionType = MissionManager.AchievementTypes.DEFEND;
	}

	public override int GetCurrentValue()
	{
		return MissionManager.Instance.GetStat(MissionManager.StatsTypes.ATTACKS_DEFENDED);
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
