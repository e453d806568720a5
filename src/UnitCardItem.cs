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
}
