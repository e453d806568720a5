/// <summary>
/// One unit entry of a card level: which unit type, how many copies and at what unit level.
/// </summary>
public class UnitCardItem : CardItem
{
    private UnitTypes _type;
    private int _amount;
    private int _level;

    public UnitTypes Type { get { return _type; } }
    public int Amount { get { return _amount; } }
    public int Level { get { return _level; } }

    /// <summary>
    /// Reads one entry such as {"type": "SCALLYWAG", "amount": 4, "level": 1}; an unknown type is
    /// NONE and a missing level is 1.
    /// </summary>
    public UnitCardItem(JSONObject itemObj)
    {
        _type = itemObj.GetEnum<UnitTypes>("type", UnitTypes.NONE);
        _amount = itemObj.GetInt("amount", 0);
        _level = itemObj.GetInt("level", 1);
    }
}
