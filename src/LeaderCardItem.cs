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
}
