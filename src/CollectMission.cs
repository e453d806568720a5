/*
 * Defines a collect-type achievement whose progress is read from the global gold or rum collected
 * stat chosen by collectType, and whose state round-trips through JSON. LoadJson has to run the
 * base loader first, and it rejects any record that has no usable collect type.
 */
using System;

public class CollectMission : BaseAchievement
{
	public MissionManager.CollectType collectType;

	public CollectMission()
	{
		this.missionType = MissionManager.AchievementTypes.COLLECT;
	}

	public override int GetCurrentValue()
	{
		int result = 0;
		// Any collect type other than GOLD or RUM, including NONE, reports 0.
		if (this.collectType == MissionManager.CollectType.GOLD)
		{
			result = MissionManager.Instance.GetStat(MissionManager.StatsTypes.GOLD_COLLECTED);
		}
		else if (this.collectType == MissionManager.CollectType.RUM)
		{
			result = MissionManager.Instance.GetStat(MissionManager.StatsTypes.RUM_COLLECTED);
		}
		return result;
	}

	public override JSONObject SaveJson()
	{
		bool flag = (this.FullyCompleted);
		JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
		jsonObject.AddField("id", this.Id);
		jsonObject.AddField("currentlevel", this.CurrentLevel);
		jsonObject.AddField("missiontype", this.missionType.ToString());
		jsonObject.AddField("collecttype", this.collectType.ToString());
		jsonObject.AddField("fullycompleted", flag.ToString());
		return jsonObject;
	}

	public override bool LoadJson(JSONObject obj)
	{
		if (!base.LoadJson(obj))
		{
			return false;
		}
		this.collectType = obj.GetEnum<MissionManager.CollectType>("collect_thing", MissionManager.CollectType.NONE);
		// NONE is both the default for a missing field and the failure marker, so a record without
		// a valid collect type is refused.
		return this.collectType != MissionManager.CollectType.NONE;
	}
}
