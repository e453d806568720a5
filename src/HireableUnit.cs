/// <summary>
/// Holds a hireable unit's type behind a read-write property.
/// </summary>
public class HireableUnit
{
    private UnitTypes unit_type;
    
    public UnitTypes UnitType { get =>  this.unit_type; set =>  this.unit_type = value; }
}
