/// <summary>
/// Reports every change of the player's skulls to the server's skull track (POST
/// /skull_track/&lt;playerId&gt;): a gain as a positive change, a use as a negative one named after
/// what the skulls were spent on.
/// </summary>
internal static class TrackCurrencies
{
	internal static void TrackSkullGain(int amount)
	{
		Send("gain", amount);
	}

	internal static void TrackSkullUsage(string target, int amount)
	{
		Send(target, -amount);
	}

	private static void Send(string type, int change)
	{
		if (NetworkManager.Instance == null || string.IsNullOrEmpty(GameManager.Instance.GetPlayerId()))
		{
			return;
		}
		NetworkManager.Instance.BeginNetworkRequest(new SkullTrackRequest(type, change));
	}
}
