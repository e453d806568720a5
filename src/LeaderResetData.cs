/// <summary>
/// Holds three public integer reset price fields: base 10, maximum 200, increment 20.
/// </summary>
public class LeaderResetData {
    public int resetPriceBase = 10;
    public int resetPriceMax = 200;
    public int resetPriceInc = 20;
}
