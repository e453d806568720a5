/*
 * Sends a request to "/missions/{missionPath}" with the caller's parameters and passes the reply
 * to the callback after the base handling.
 */
using System;
using System.Collections;

internal sealed class MissionsRequest : NetworkRequest
{
	internal MissionsRequest(string missionPath, Hashtable parameters, Action<string> callback = null, bool flag = false)
	{
		// missionPath is appended as given, so any slashes in it become further path segments.
		this.Endpoint = "/missions/" + missionPath;
		this.Parameters = parameters;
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
