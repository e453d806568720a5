/// <summary>
/// Four reward event sources, RAT through SEAGULL, numbered 0 to 3.
/// </summary>
public enum RewardEventTypes
{
    RAT,
    CHEST,
    AD,
    SEAGULL,
}
