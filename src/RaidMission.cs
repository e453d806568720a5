/*
 * Tracks a raid achievement. CreateData builds each level's data from JSON as RaidMissionData,
 * which reads a raid target. GetCurrentValue turns that target into one MissionManager stat
 * counter. SaveJson writes only the id, current level, mission type and completion flag, so the
 * target is not part of the saved state.
 */
using UnityEngine;

public class RaidMission : BaseAchievement
{
	public class RaidMissionData : BaseAchievement.BaseAchievementData
	{
		public RaidTarget target;

		public RaidMissionData(JSONObject json)
			: base(json)
		{
			// The current target is passed as the fallback, and at this point it still holds the
			// enum default, NONE.
			target = json.GetEnum("raid_target", target);
		}
	}

	public enum RaidTarget
	{
		NONE,
		EASY_COLONY,
		MEDIUM_COLONY,
		HARD_COLONY,
		EVIL_PIRATE,
		ENEMY_STRONGHOLD
	}

	public RaidMission()
	{
		missionType = MissionManager.AchievementTypes.RAID;
	}

	public override int GetCurrentValue()
	{
		RaidMissionData raidMissionData = (RaidMissionData)GetCurrentMissionData();
		// There is no current level data, so there is nothing to count yet.
		if (raidMissionData == null)
		{
			return 0;
		}
		switch (raidMissionData.target)
		{
		case RaidTarget.EASY_COLONY:
			return MissionManager.Instance.GetStat(MissionManager.StatsTypes.EASY_COLONY_RAIDED);
		case RaidTarget.MEDIUM_COLONY:
			return MissionManager.Instance.GetStat(MissionManager.StatsTypes.MEDIUM_COLONY_RAIDED);
		case RaidTarget.HARD_COLONY:
			return MissionManager.Instance.GetStat(MissionManager.StatsTypes.HARD_COLONY_RAIDED);
		case RaidTarget.EVIL_PIRATE:
			return MissionManager.Instance.GetStat(MissionManager.StatsTypes.EVIL_PIRATES_RAIDED);
		case RaidTarget.ENEMY_STRONGHOLD:
			return MissionManager.Instance.GetStat(MissionManager.StatsTypes.ENEMIES_RAIDED);
		// NONE, or any target without a stat case, counts as zero progress.
		default:
			return 0;
		}
	}

	public override JSONObject SaveJson()
	{
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		jSONObject.AddField("id", Id);
		jSONObject.AddField("currentlevel", CurrentLevel);
		jSONObject.AddField("missiontype", missionType.ToString());
		// The completion flag is stored as its string form ("True"/"False"), not as a JSON bool.
		jSONObject.AddField("fullycompleted", FullyCompleted.ToString());
		return jSONObject;
	}

	public override bool LoadJson(JSONObject json)
	{
		return base.LoadJson(json);
	}

	protected override BaseAchievementData CreateData(JSONObject data)
	{
		RaidMissionData result = new RaidMissionData(data);
		return result;
	}
}
