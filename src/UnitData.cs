/// <summary>
/// Holds a unit's type and a data version number through internal accessors; UNIT_DATA_VERSION is a
/// shared static starting at 2.
/// </summary>
public class UnitData
{
    private int _version;
    private UnitTypes _type;

    public static int UNIT_DATA_VERSION = 2;

    internal int GetVersion()
    {
        return _version;
    }

    internal void SetVersion(int returnValue)
    {
        _version = returnValue;
    }

    internal UnitTypes GetUnitType()
    {
        return _type;
    }

    internal void SetUnitType(UnitTypes returnValue)
    {
        _type = returnValue;
    }
}
