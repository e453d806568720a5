/*
 * Requests leader data at "/leaders/{playerId}", adds the id as "plrId" to the given parameters,
 * and passes the reply to the callback after the base handling.
 */
using System;
using System.Collections;

internal sealed class LeadersRequest : NetworkRequest
{
	internal LeadersRequest(string playerId, Hashtable parameters, Action<string> callback = null, bool flag = false)
	{
		this.Endpoint = "/leaders/" + playerId;
		this.Parameters = parameters;
		// Writes into the caller's Hashtable. A null table throws, and an existing "plrId" key
		// throws on Add.
		this.Parameters.Add("plrId", playerId);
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
