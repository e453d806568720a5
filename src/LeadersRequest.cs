using Communication;
using System;
using System.Collections;

/// <summary>
/// The player id goes both into the path and into the parameters as "plrId".
/// </summary>
internal sealed class LeadersRequest : NetworkRequest
{
	internal LeadersRequest(string playerId, Hashtable parameters, Action<string> callback = null, bool flag = false)
	{
		this.za = "/leaders/" + playerId;
		this.zb = parameters;
		// The parameters must be non-null, and must not already hold "plrId", or Add throws.
		this.zb.Add("plrId", playerId);
		this.zc = flag;
		this.__n094f0877c8093ea9ccff3c20("data");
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
