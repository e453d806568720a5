/*
 * An achievement whose progress is the player's troop level, or 0 when there is no GameManager. It
 * saves its id, level, type and completion to JSON and loads through the base class.
 */
using UnityEngine;

public class NotorietyMission : BaseAchievement
{
	public NotorietyMission()
	{
		this.missionType = MissionManager.AchievementTypes.NOTORIETY;
	}

	public override int GetCurrentValue()
	{
		return (!(GameManager.Instance != null)) ? 0 : GameManager.Instance.GetTroopLevel();
	}

	public override JSONObject SaveJson()
	{
		JSONObject jsonobject = new JSONObject(JSONObject.Type.OBJECT);
		jsonobject.AddField("id", this.Id);
		jsonobject.AddField("currentlevel", this.CurrentLevel);
		jsonobject.AddField("missiontype", this.missionType.ToString());
		// The flag is stored as the string "True" or "False", not as a JSON boolean.
		jsonobject.AddField("fullycompleted", this.FullyCompleted.ToString());
		return jsonobject;
	}

	public override bool LoadJson(JSONObject json)
	{
		return base.LoadJson(json);
	}
}
