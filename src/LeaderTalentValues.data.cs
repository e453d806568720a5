/// <summary>
/// Holds one talent's numbers: floats for damage, healing, area, cooldown, duration, range and
/// speed, and ints for hitpoints, amount and finalDamage.
/// </summary>
public class LeaderTalentValues
{
    public TalentTypes talent;
    public float baseDamage;
    public float heal;
    public float receivedDamage;
    public float area;
    public float cooldown;
    public float damage;
    public float duration;
    public float range;
    public float speedUp;
    public int hitpoints;
    public int amount;

    public int finalDamage;
}
