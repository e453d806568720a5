using Communication;
using System;
using System.Collections;

internal sealed class LeagueSkullsRequest : NetworkRequest
{
	internal LeagueSkullsRequest(Action<string> callback = null, Hashtable parameters = null, bool flag = false)
	{
		// The path segment is read once, at construction, not at each fetch.
		this.za = "/collect_league_skulls/" + GameManager.Instance.flm();
		this.zb = parameters;
		this.zc = flag;
		this.zf += callback;
		this.zh();
	}

	internal override int Fetch()
	{
		return NetworkManager.Instance.igq(this.za, this.zb, new Action<string>(this.OnResponse), this.zc, false, 0, false);
	}

	protected override void OnResponse(string response)
	{
		// Only the callback is invoked; the base handler is not called.
		if (this.zf != null)
		{
			this.zf(response);
		}
	}
}
