/*
 * Collects league skulls for the current player, whose id is read from GameManager when the
 * request is built, and hands the reply to the callback.
 */
using System;
using System.Collections;

internal sealed class LeagueSkullsRequest : NetworkRequest
{
	internal LeagueSkullsRequest(Action<string> callback = null, Hashtable parameters = null, bool flag = false)
	{
		this.Endpoint = "/collect_league_skulls/" + GameManager.Instance.GetPlayerId();
		this.Parameters = parameters;
		this.Silent = flag;
		this.Callback += callback;
		this.Enqueue();
	}

	internal override int SendRequest()
	{
		return NetworkManager.Instance.BeginNetworkRequest(this.Endpoint, this.Parameters, new Action<string>(this.OnResponse), this.Silent, false, 0, false);
	}

	/// <summary>
	/// Only forwards the reply to the callback. Unlike the other requests here, it does not call
	/// base.OnResponse first.
	/// </summary>
	protected override void OnResponse(string response)
	{
		if (this.Callback != null)
		{
			this.Callback(response);
		}
	}
}
