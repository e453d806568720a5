/*
 * One level of a unit card, whose items are read from the JSON "items" array as UnitCardItem
 * entries, each a unit type, count and unit level. The damage, healing and hit point totals look
 * up each item's per-level stats from UnitManager and multiply them by the item's amount, skipping
 * items or stats that are null. Type queries return the first matching item, and GetUnits expands
 * every item into one list entry per unit.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitCardLevelData : CardLevelData
{
    public UnitCardLevelData(JSONObject levelObj) : base(levelObj)
    {
    }

    public override void LoadItems(JSONObject levelObj)
    {
        JSONObject itemsObj = levelObj.GetField("items");
        if (!itemsObj)
        {
            // With no items array the level stays empty, so every total it reports is 0 and
            // GetUnits returns an empty list.
            Debug.LogError("Items not found");
            return;
        }

        for (int i = 0; i < itemsObj.Count; i++)
        {
            UnitCardItem item = new UnitCardItem(itemsObj[i]);
            _items.Add(item);
        }
    }

    public int GetDamage()
    {
        int value = 0;
        for (int i = 0; i < _items.Count; i++)
        {
            UnitCardItem item = (UnitCardItem)_items[i];
            if (item == null) continue;

            UnitLevelStat unitLevelStat = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
            if (unitLevelStat == null) continue;

            // Only positive damage counts here, and negative damage is counted as healing by
            // GetHealing, so a unit adds to at most one of the two totals.
            if (unitLevelStat.damage > 0)
            {
                value += unitLevelStat.damage * item.Amount;
            }
        }
        return value;
    }

    public int GetHealing()
    {
        int value = 0;
        for (int i = 0; i < _items.Count; i++)
        {
            UnitCardItem item = (UnitCardItem)_items[i];
            if (item == null) continue;

            UnitLevelStat unitLevelStat = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
            if (unitLevelStat == null) continue;

            if (unitLevelStat.damage < 0)
            {
                value += unitLevelStat.damage * item.Amount;
            }
        }
        // Negative damage sums to a negative value, so it is flipped: 3 units at damage -5 give
        // -15, reported as 15.
        return Mathf.Abs(value);
    }

    public int GetHitpoints()
    {
        int value = 0;
        for (int i = 0; i < _items.Count; i++)
        {
            UnitCardItem item = (UnitCardItem)_items[i];
            if (item == null) continue;

            UnitLevelStat unitLevelStat = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
            if (unitLevelStat == null) continue;

            value += unitLevelStat.maxHitpoints * item.Amount;
        }
        return value;
    }

    public int GetUnitLevel(UnitTypes type)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            UnitCardItem item = (UnitCardItem)_items[i];
            if (item == null) continue;

            if (type == item.Type)
            {
                return item.Level;
            }
        }
        return 0;
    }

    public int GetUnitAmount(UnitTypes type)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            UnitCardItem item = (UnitCardItem)_items[i];
            if (item == null) continue;

            if (type == item.Type)
            {
                return item.Amount;
            }
        }
        return 0;
    }

    public List<UnitTypes> GetUnits()
    {
        List<UnitTypes> units = new List<UnitTypes>();
        for (int i = 0; i < _items.Count; i++)
        {
            UnitCardItem item = (UnitCardItem)_items[i];
            if (item == null) continue;

            // Amounts expand into repeated entries: 2 of one type and 1 of another give a list of
            // three, in item order.
            for (int j = 0; j < item.Amount; j++)
            {
                units.Add(item.Type);
            }
        }

        return units;
    }
}
