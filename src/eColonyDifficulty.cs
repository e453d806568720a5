/// <summary>
/// Three colony difficulties, from EASY at 0 to HARD at 2.
/// </summary>
public enum eColonyDifficulty
{
    EASY,
    MEDIUM,
    HARD,
}
