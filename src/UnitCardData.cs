/*
 * Unit card definition that builds one UnitCardLevelData per entry of the JSON "levels" array and
 * answers stat queries for a card level by delegating to that level's data. Each query fetches the
 * level through the inherited GetLevelData and falls back to a default when it returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitCardData : CardData
{
    public override void LoadLevels(JSONObject levelsObj)
    {
        JSONObject _levelsObj = levelsObj.GetField("levels");
        for (int i = 0; i < _levelsObj.Count; i++)
        {
            JSONObject _levelObj = _levelsObj[i];
            UnitCardLevelData level = new UnitCardLevelData(_levelObj);
            // Items are loaded right after construction, so a level's totals only mean something
            // once LoadItems has run on the same JSON entry.
            level.LoadItems(_levelObj);
            _levels.Add(level);
        }
    }

    public override int GetDamage(int level)
    {
        UnitCardLevelData data = (UnitCardLevelData)GetLevelData(level);
        if (data == null) return 0;

        return data.GetDamage();
    }

    public override int GetHealing(int level)
    {
        UnitCardLevelData data = (UnitCardLevelData)GetLevelData(level);
        if (data == null) return 0;

        return data.GetHealing();
    }

    public override int GetHitPoints(int level)
    {
        UnitCardLevelData data = (UnitCardLevelData)GetLevelData(level);
        if (data == null) return 0;

        return data.GetHitpoints();
    }

    public override int GetUnitLevel(UnitTypes type, int cardLevel)
    {
        UnitCardLevelData data = (UnitCardLevelData)GetLevelData(cardLevel);
        // A missing card level reports unit level 1, whereas a level that exists but lacks the
        // type reports 0 from UnitCardLevelData.GetUnitLevel.
        if (data == null) return 1;

        return data.GetUnitLevel(type);
    }

    public override int GetUnitAmount(UnitTypes type, int cardLevel)
    {
        UnitCardLevelData data = (UnitCardLevelData)GetLevelData(cardLevel);
        if (data == null) return 0;

        return data.GetUnitAmount(type);
    }



    public List<UnitTypes> GetUnits(int cardLevel)
    {
        UnitCardLevelData data = (UnitCardLevelData)GetLevelData(cardLevel);
        // A missing card level yields a new empty list rather than null, so callers can iterate
        // the result directly.
        if (data == null) return new List<UnitTypes>();

        return data.GetUnits();
    }
}
