/// <summary>
/// Four purchase states with BOUGHT as zero, so a default value reads as bought.
/// </summary>
public enum BuyStates
{
    BOUGHT = 0,
    UNLOCKED,
    LOCKED,
    COMINGSOON
}
