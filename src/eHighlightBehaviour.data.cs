/// <summary>
/// There are different possible behaviours for the effect, mainly related to what happens
/// when player clicks on the screen. You can also affect lifetime of the effect here
/// </summary>
public enum eHighlightBehaviour
{
	/// <summary>
	/// DEFAULT is 0, so an unset field gets the default behaviour.
	/// </summary>
	DEFAULT,
	ONLY_IF_NO_WINDOW_VISIBLE,
	ONLY_IF_NOT_SELECTED,
	TWEEN_PUMP
}
