using Communication;
using System;
using System.Collections;

/// <summary>
/// The colony id goes both into the path and into the parameters.
/// </summary>
internal sealed class ColonyRequest : NetworkRequest
{
	internal ColonyRequest(string colonyId, Hashtable parameters, Action<string> callback = null, bool flag = false)
	{
		this.za = "/colonies/" + colonyId;
		this.zb = parameters;
		// The parameters must be non-null, and must not already hold "colonyId", or Hashtable.Add
		// throws.
		this.zb.Add("colonyId", colonyId);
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
