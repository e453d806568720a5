/// <summary>
/// Two app markets: GooglePlay at 0 and AmazonAppstore at 1.
/// </summary>
public enum UniRateMarketType
{
    GooglePlay,
    AmazonAppstore,
}
