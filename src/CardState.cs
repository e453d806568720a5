/// <summary>
/// Where a chest-opening card is in its show: hidden, popping in, shown, counting its level up, or
/// popping out.
/// </summary>
public enum CardState
{
	DISABLED_STATE,
	POPPING_IN,
	IDLE,
	LEVELING_UP,
	POPPING_OUT
}
