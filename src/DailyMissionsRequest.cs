/*
 * Requests a player's daily missions from "/dailyMissions_v2/{playerId}" with no parameters and
 * passes the reply to the callback.
 */
using System;

internal sealed class DailyMissionsRequest : NetworkRequest
{
	internal DailyMissionsRequest(string playerId, Action<string> callback = null, bool flag = false)
	{
		// A null or empty id is only logged. The request is still queued, with the path ending in
		// the slash.
		if (string.IsNullOrEmpty(playerId))
		{
			UnityEngine.Debug.LogError("Player id missing");
		}
		this.Endpoint = "/dailyMissions_v2/" + playerId;
		this.Parameters = null;
		this.Silent = flag;
		this.Callback += callback;
		this.Enqueue();
	}

	internal override int SendRequest()
	{
		return NetworkManager.Instance.BeginNetworkRequest(this.Endpoint, this.Parameters, new Action<string>(this.OnResponse), this.Silent, false, 0, false);
	}

	protected override void OnResponse(string response)
	{
		base.OnResponse(response);
		if (this.Callback != null)
		{
			this.Callback(response);
		}
	}
}
