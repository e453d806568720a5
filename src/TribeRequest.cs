/*
 * Fetches a tribe from "/tribes/{tribeId}" and answers from Cache only when useCache is set and an
 * entry exists. A network reply other than "offline" is stored for a duration of 60 whenever no
 * entry exists, even when useCache is off.
 */
using System;

internal sealed class TribeRequest : NetworkRequest
{
	private string tribeId;

	private bool useCache;

	internal TribeRequest(string tribeId, bool useCache, Action<string> callback)
	{
		this.tribeId = tribeId;
		this.useCache = useCache;
		this.Endpoint = "/tribes/" + tribeId;
		this.Parameters = null;
		this.Silent = false;
		this.Callback += callback;
		this.Enqueue();
	}

	internal override int SendRequest()
	{
		// The cache key is the bare tribe id, without the "cache_" prefix that the path-based
		// requests use.
		if (Cache.Has(this.tribeId) && this.useCache)
		{
			this.OnResponse(Cache.Get(this.tribeId));
			return -1;
		}
		return NetworkManager.Instance.BeginNetworkRequest(this.Endpoint, this.Parameters, new Action<string>(this.OnNetworkResponse), this.Silent, false, 0, false);
	}

	private void OnNetworkResponse(string response)
	{
		if (!Cache.Has(this.tribeId) && response != "offline")
		{
			Cache.Add(this.tribeId, response, 60);
		}
		this.OnResponse(response);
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
