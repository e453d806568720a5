/// <summary>
/// Event kinds, numbered explicitly from NONE at 0 through EASTER at 3.
/// </summary>
public enum eEventType
{
    NONE = 0,
    VALENTINE = 1,
    ST_PATRICK = 2,
    EASTER = 3
}
