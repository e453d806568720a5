/*
 * An achievement that compares a building's current level with the upgrade level in the current
 * mission data. For the lighthouse, both values are lowered by one. LoadJson needs the base load
 * to succeed and a building that is not NONE.
 */
using UnityEngine;
using System;

public class UpgradeMission : BaseAchievement 
{
	public eBuildingType building;

	public UpgradeMission ()
	{
		missionType = MissionManager.AchievementTypes.UPGRADE;
	}

	public override int GetCurrentValue() 
	{
		int num = BuildingManager.Instance.GetBuildingLevel( building );

		if( building == eBuildingType.LIGHTHOUSE )
		{
			// With the same shift applied in GetTargetValue, lighthouse level 3 against a target
			// of 4 compares as 2 against 3.
			num--;
		}


		return num;
	}

	public override int GetTargetValue()
	{
		UpgradeMissionData data = ((UpgradeMissionData)GetCurrentMissionData());
		if (data == null)
		{
			// Without mission data, the target is 0.
			return 0;
		}

		int num = data.upgradeLevel;
		
		if( building == eBuildingType.LIGHTHOUSE )
		{
			num--;
		}

		return num;
	}

	public override JSONObject SaveJson() 
	{
		JSONObject r = new JSONObject( JSONObject.Type.OBJECT );
		
		r.AddField("id", Id );
		r.AddField("currentlevel", CurrentLevel );
		
		r.AddField("missiontype", missionType.ToString() );
		
		r.AddField("building", building.ToString() );
		
		r.AddField("fullycompleted", FullyCompleted.ToString() );
		
		return r;
	}

	public override bool LoadJson( JSONObject json ) 
	{
		if( !base.LoadJson(json) )
		{
			return false;
		}

		// A missing or unreadable key falls back to NONE, which makes the load fail.
		building = json.GetEnum<eBuildingType>("upgrade_building", eBuildingType.NONE);
		
		if( building == eBuildingType.NONE )
		{
			return false;
		}
		
		return true;
	}

	/*			 OVERRIDES				*/
	protected override BaseAchievementData CreateData( JSONObject json )
	{
		UpgradeMissionData r = new UpgradeMissionData(json);
		
		return r;
	}
	/*			 END OVERRIDES			*/
	public class UpgradeMissionData : BaseAchievementData
	{
		public int upgradeLevel;
		
		public UpgradeMissionData( JSONObject json ):base (json)
		{
			// The field's current value is the default, so a missing "upgrade_level" leaves it
			// unchanged.
			upgradeLevel = json.GetInt("upgrade_level", upgradeLevel);
		}
	}
}
