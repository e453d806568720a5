/// <summary>
/// Explicitly numbered show-me-how action types, NONE at 0 through COLLECT at 5.
/// </summary>
public enum ShowMeHowType
{
    NONE = 0,
    SHOW = 1,
    SUGGEST = 2,
    FINISH_NOW = 3,
    BUY_NOW = 4,
    COLLECT = 5,
}
