using UnityEngine;

public class LeaderCardItem : CardItem
{
	private UnitTypes _type;
	private int _level;

	/// <summary>
	/// Read-only view of the unit type and level for one card item.
	/// </summary>
	public UnitTypes Type { get { return _type; } }
	public int Level { get { return _level; } }

	/// <summary>
	/// Reads one entry such as {"type": "LEADER_...", "level": 2}; an unknown type is NONE and a
	/// missing level is 1.
	/// </summary>
	public LeaderCardItem(JSONObject itemObj)
	{
		_type = itemObj.GetEnum<UnitTypes>("type", UnitTypes.NONE);
		_level = itemObj.GetInt("level", 1);
	}
}
