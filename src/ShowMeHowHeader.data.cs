/// <summary>
/// Explicitly numbered show-me-how headers, with NONE at 0 as the default.
/// </summary>
public enum ShowMeHowHeader
{
    NONE = 0,
    STRONGHOLD = 1,
    MISSIONS = 2,
}
