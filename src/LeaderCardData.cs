/*
 * Card data for a leader card. Each entry in the JSON's levels array becomes a
 * LeaderCardLevelData, and its items are loaded at once. The stat getters take the leader type
 * from the card level's first item and the unit level from the item of that type. They then read
 * UnitManager's stats for that pair, returning 0 when the type is NONE or the stats are missing.
 */
using UnityEngine;

public class LeaderCardData : CardData
{
	public override void LoadLevels(JSONObject levelsObj)
	{
		var levelsList = levelsObj.GetField("levels");
		var numLevels = levelsList.Count;
		for (int i = 0; i < numLevels; i++)
		{
			var levelObj = levelsList[i];
			var level = new LeaderCardLevelData(levelObj);
			level.LoadItems(levelObj);
			_levels.Add(level);
		}
	}

	public override int GetHitPoints(int level)
	{
		var leaderType = GetLeaderType(level);
		if (leaderType == UnitTypes.NONE) { return 0; }

		var unitlevel = GetUnitLevel(leaderType, level);
		var unitLevelStats = UnitManager.Instance.GetUnitLevelStats(leaderType, unitlevel);
		if (unitLevelStats == null) { return 0; }
		return unitLevelStats.maxHitpoints;
	}

	public override int GetDamage(int level)
	{
		var leaderType = GetLeaderType(level);
		if (leaderType == UnitTypes.NONE) { return 0; }

		var unitlevel = GetUnitLevel(leaderType, level);
		var unitLevelStats = UnitManager.Instance.GetUnitLevelStats(leaderType, unitlevel);
		if (unitLevelStats == null || unitLevelStats.damage <= 0) { return 0; }
		return unitLevelStats.damage;
	}

	public override int GetHealing(int level)
	{
		var leaderType = GetLeaderType(level);
		if (leaderType == UnitTypes.NONE) { return 0; }

		var unitlevel = GetUnitLevel(leaderType, level);
		var unitLevelStats = UnitManager.Instance.GetUnitLevelStats(leaderType, unitlevel);
		// Healing is stored as negative damage, so only a negative value yields healing. For
		// example, damage -30 returns 30 here, while GetDamage returns 0 for it.
		if (unitLevelStats == null || unitLevelStats.damage >= 0) { return 0; }
		return Mathf.Abs(unitLevelStats.damage);
	}

	public override float GetAuraEffect(int level)
	{
		var leaderType = GetLeaderType(level);
		if (leaderType == UnitTypes.NONE) { return 0.0f; }

		var unitlevel = GetUnitLevel(leaderType, level);
		var unitLevelStats = UnitManager.Instance.GetUnitLevelStats(leaderType, unitlevel);
		if (unitLevelStats == null) { return 0.0f; }
		return unitLevelStats.auraEffect;
	}

	public override int GetUnitLevel(UnitTypes type, int cardLevel)
	{
		var data = (LeaderCardLevelData)GetLevelData(cardLevel);
		// A missing card level falls back to unit level 1, while a level with no matching item
		// gives 0.
		if (data == null) { return 1; }
		return data.GetUnitLevel(type);
	}
	public override int GetUnitAmount(UnitTypes type, int cardLevel)
	{
		// A leader card always counts as one unit.
		return 1;
	}
	public UnitTypes GetLeaderType(int cardLevel)
	{
		var data = (LeaderCardLevelData)GetLevelData(cardLevel);
		if (data == null) { return UnitTypes.NONE; }
		return data.GetLeaderType();
	}
}
