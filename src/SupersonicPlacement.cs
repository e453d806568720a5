/// <summary>
/// Holds one ad placement's reward. Values are set only in the constructor and are only read
/// afterwards.
/// </summary>
public class SupersonicPlacement
{
    private string rewardName;
    private int rewardAmount;
    private string placementName;

    /// <summary>
    ///   <para>Construct SupersonicPlacement.</para>
    /// </summary>
    /// <param name="placementName">Placement Name.</param>
    /// <param name="rewardName">Reward Name.</param>
    /// <param name="rewardAmount">Reward Amount.</param>
    public SupersonicPlacement(string placementName, string rewardName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    /// <summary>
    ///   <para>Returns reward name.</para>
    /// </summary>
    public string getRewardName()
    {
        return this.rewardName;
    }

    /// <summary>
    ///   <para>Returns reward amount.</para>
    /// </summary>
    public int getRewardAmount()
    {
        return this.rewardAmount;
    }

    /// <summary>
    ///   <para>Returns placement name.</para>
    /// </summary>
    public string getPlacementName()
    {
        return this.placementName;
    }

    /// <summary>
    ///   <para>Returns a nicely formatted string for the current Placement.</para>
    /// </summary>
    public override string ToString()
    {
        // Format is placement : reward : amount, e.g. "Main : Gems : 5".
        return this.placementName + " : " + this.rewardName + " : " + this.rewardAmount;
    }
}
