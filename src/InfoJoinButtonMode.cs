/// <summary>
/// What the join button of a tribe's info shows: nothing, leave (the player's own tribe), apply
/// (another tribe, hidden as well) or join.
/// </summary>
public enum InfoJoinButtonMode
{
	HIDE,
	LEAVE,
	APPLY,
	JOIN
}
