/*
 * Level data for a leader card, built from the level's items array into LeaderCardItem entries.
 * Lookups walk the items in order: the first non-null item gives the leader type, and the first
 * item of a type gives its unit level. Damage and hitpoints sum UnitManager stats over all items,
 * skipping any item without stats.
 */
using UnityEngine;

public class LeaderCardLevelData : CardLevelData
{
	public LeaderCardLevelData(JSONObject levelObj) : base(levelObj)
	{
	}

	public override void LoadItems(JSONObject levelObj)
	{
		var itemsList = levelObj.GetField("items");
		// Without an items array the level stays empty, so GetLeaderType returns NONE and both
		// sums return 0.
		if (!itemsList)
		{
			Debug.LogError("Items not found");
			return;
		}
		var count = itemsList.Count;
		for (int i = 0; i < count; i++)
		{
			var item = new LeaderCardItem(itemsList[i]);
			_items.Add(item);
		}
	}

	public int GetUnitLevel(UnitTypes unitType)
	{
		var numItems = _items.Count;
		for (int i = 0; i < numItems; i++)
		{
			var item = (LeaderCardItem)_items[i];
			if (item == null) { continue; }
			if (unitType == item.Type) { return item.Level; }
		}
		return 0;
	}

	public UnitTypes GetLeaderType()
	{
		var numItems = _items.Count;
		for (int i = 0; i < numItems; i++)
		{
			var item = (LeaderCardItem)_items[i];
			if (item == null) { continue; }
			return item.Type;
		}
		return UnitTypes.NONE;
	}

	public int GetDamage()
	{
		int amount = 0;
		var numItems = _items.Count;
		for (int i = 0; i < numItems; i++)
		{
			var item = (LeaderCardItem)_items[i];
			if (item == null) { continue; }

			var unitStats = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
			if (unitStats == null) { continue; }

			// Negative damage from healing units lowers the total.
			amount += unitStats.damage;
		}
		return amount;
	}

	public int GetHitpoints()
	{
		int amount = 0;
		var numItems = _items.Count;
		for (int i = 0; i < numItems; i++)
		{
			var item = (LeaderCardItem)_items[i];
			if (item == null) { continue; }

			var unitStats = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
			if (unitStats == null) { continue; }

			amount += unitStats.maxHitpoints;
		}
		return amount;
	}
}
