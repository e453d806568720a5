/*
 * Fetches "/path" or "/path/subPath" and answers from Cache when an entry exists. Otherwise it
 * sends the network request and stores the reply for the given duration, unless the reply is
 * "offline" or an entry already exists. Both routes end in OnResponse, which forwards the reply to
 * the callback; the second constructor sends no parameters.
 */
using System;
using System.Collections;

internal sealed class CachedPathRequest : NetworkRequest
{
	private string cacheKey;

	private int cacheDuration;

	internal CachedPathRequest(string path, string subPath, int duration, Hashtable parameters, Action<string> callback)
	{
		// The key ignores subPath. Path "shop" with subPaths "1" and "2" both use "cache_shop", so
		// the second request gets the first one's cached reply while that entry lasts.
		this.cacheKey = "cache_" + path;
		this.cacheDuration = duration;
		this.Endpoint = "/" + path + "/" + subPath;
		this.Parameters = parameters;
		this.Silent = false;
		this.Callback += callback;
		this.Enqueue();
	}

	internal CachedPathRequest(string path, int duration, Action<string> callback)
	{
		this.cacheKey = "cache_" + path;
		this.cacheDuration = duration;
		this.Endpoint = "/" + path;
		this.Parameters = null;
		this.Silent = false;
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
