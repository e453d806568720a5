/*
 * Sends a request to "/colonies/{colonyId}" with the caller's parameters and passes the raw reply
 * to the callback after the base handling.
 */
using System;
using System.Collections;

internal sealed class ColonyRequest : NetworkRequest
{
	internal ColonyRequest(string colonyId, Hashtable parameters, Action<string> callback = null, bool flag = false)
	{
		this.Endpoint = "/colonies/" + colonyId;
		this.Parameters = parameters;
		// Adds to the caller's Hashtable in place. A null table throws, and a table that already
		// holds "colonyId" throws on the duplicate key.
		this.Parameters.Add("colonyId", colonyId);
		this.Silent = flag;
		this.ProtectParameter("data");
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
