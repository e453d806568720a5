/// <summary>
/// Explicitly numbered show-me-how instigators, from NONE at 0 up to OUTPOST at 10.
/// </summary>
public enum ShowMeHowInstigator
{
    NONE = 0,
    DAILY_MISSIONS = 1,
    CARPENTER = 2,
    BARRACKS = 3,
    SHOOTING_RANGE = 4,
    MAD_ALCHEMIST = 5,
    BLACKSMITH = 6,
    NEW_CARPENTER = 7,
    LEADER = 8,
    COIN_SMITH = 9,
	OUTPOST = 10
}
