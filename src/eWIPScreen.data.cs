/// <summary>
/// WIP screen choices: WIP_SCREEN_NONE at 0, then three screens.
/// </summary>
public enum eWIPScreen
{
	WIP_SCREEN_NONE,
	WIP_SCREEN_STRONGHOLD,
	WIP_SCREEN_MAP,
	WIP_SCREEN_COLONY
}
