/// <summary>
/// One row of the "xplevels" dataset: the XP a level needs and what reaching it gives.
/// </summary>
public class XpLevel
{
	public int xplevel;

	public int requiredxp;

	public int mansionlevel;

	public int rewardgold;

	public int rewardrum;

	public int rewardskulls;
}
