using System.Collections.Generic;

/// <summary>
/// One entry of a card's "levels" array: the card level it describes and the items it holds,
/// which each kind of card reads in LoadItems.
/// </summary>
public abstract class CardLevelData
{
	protected List<CardItem> _items = new List<CardItem>();

	private int _level;

	/// <summary>
	/// Reads the card level; a level without one is 0, which no card level lookup asks for.
	/// </summary>
	public CardLevelData(JSONObject levelObj)
	{
		_level = levelObj.GetInt("level", 0);
	}

	public int Level
	{
		get { return _level; }
	}

	public abstract void LoadItems(JSONObject levelObj);
}
