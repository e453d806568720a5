/*
 * Fetches an endpoint with a shared Cache in front of the network. A cached reply goes straight to
 * OnResponse and SendRequest returns -1. Otherwise the network reply is stored under the key for
 * the given duration and then passed on. The callback receives the reply either way.
 */
using System;

internal sealed class CacheableDataRequest : NetworkRequest
{
	private string cacheKey;

	private int cacheDuration;

	internal CacheableDataRequest(string path, System.Collections.Hashtable parameters = null, Action<string> callback = null, bool flag = false, int duration = 60)
	{
		// The key drops every slash, so the paths "/a/b" and "/ab" share the key "cache_ab".
		this.cacheKey = "cache_" + path.Replace("/", string.Empty);
		this.cacheDuration = duration;
		this.Endpoint = path;
		this.Parameters = parameters;
		this.Silent = flag;
		this.ProtectParameter("data");
		this.Callback += callback;
		this.Enqueue();
	}

	internal override int SendRequest()
	{
		if (Cache.Has(this.cacheKey))
		{
			this.OnResponse(Cache.Get(this.cacheKey));
			return -1;
		}
		return NetworkManager.Instance.BeginNetworkRequest(this.Endpoint, this.Parameters, new Action<string>(this.OnNetworkResponse), this.Silent, false, 0, false);
	}

	private void OnNetworkResponse(string response)
	{
		// A reply of "offline" is never cached; an existing entry is not overwritten.
		if (!Cache.Has(this.cacheKey) && response != "offline")
		{
			Cache.Add(this.cacheKey, response, this.cacheDuration);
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
