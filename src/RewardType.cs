/// <summary>
/// The amounts of a gift building's "giftamounts" field, in that order (gold|rum|coins).
/// </summary>
public enum RewardType
{
	Gold,
	Rum,
	Coin
}
