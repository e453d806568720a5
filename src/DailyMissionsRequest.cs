using Communication;
using System;

internal sealed class DailyMissionsRequest : NetworkRequest
{
	internal DailyMissionsRequest(string playerId, Action<string> callback = null, bool flag = false)
	{
		// A missing id is only logged; the request is still built with a path ending in
		// "/dailyMissions_v2/".
		if (string.IsNullOrEmpty(playerId))
		{
			Debug.LogError("Player id missing", 0);
		}
		this.za = "/dailyMissions_v2/" + playerId;
		this.zb = null;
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
		base.OnResponse(response);
		if (this.zf != null)
		{
			this.zf(response);
		}
	}
}
