/// <summary>
/// Which counter of the reward screen a reward event feeds.
/// </summary>
public enum REWARD_SCREEN_ITEM_TYPE
{
	BIG_PEARLS
}
