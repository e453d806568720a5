/// <summary>
/// Tutorial guides: NONE at 0, then four guides numbered 1 to 4.
/// </summary>
public enum eTutorialGuide
{
    NONE,
    CREEPY_GUY,
    EVIL_PIRATE,
    SCALLYWAG,
    EVENT
}
