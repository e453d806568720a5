/*
 * An achievement whose progress is a 0/1 flag: at level 1 it checks for a lighthouse, and at any
 * other level it checks for a linked account. The target amount is fixed at 1, so a single true
 * flag completes a level. Saving writes the id, level, type and completed flag, with the last two
 * as text; loading is handled by the base class.
 */
using UnityEngine;

public class BeSocialMission : BaseAchievement 
{
	public BeSocialMission ()
		: base()
	{
		this.missionType = MissionManager.AchievementTypes.BE_SOCIAL;
	}
	
	public override int GetCurrentValue ()
	{
		return this.CurrentLevel == 1 ? (BuildingManager.Instance.HasLighthouse() ? 1 : 0) : (GameManager.Instance.LocalPlayerData.GetLinkedAccountType() != string.Empty ? 1 : 0);
	}
	
	public override JSONObject SaveJson ()
	{
		JSONObject result = new JSONObject(JSONObject.Type.OBJECT);
		result.AddField("id",this.Id);
		result.AddField("currentlevel",this.CurrentLevel);
		result.AddField("missiontype",this.missionType.ToString());
		result.AddField("fullycompleted",this.FullyCompleted.ToString());
		return result;
	}

	public override bool LoadJson(JSONObject saved)
	{
		return base.LoadJson(saved);
	}
	
	protected override BaseAchievementData CreateData (JSONObject data)
	{
		BaseAchievementData itemData = base.CreateData(data);
		itemData.amount = 1;
		return itemData;
	}
}
