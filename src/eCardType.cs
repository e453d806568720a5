/// <summary>
/// Card kinds: NONE 0, UNIT 1, POWERUP 2, LEADER 3.
/// </summary>
public enum eCardType
{
    NONE = 0,
    UNIT = 1,
    POWERUP = 2,
    LEADER = 3
}
