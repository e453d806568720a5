using Communication;
using System;
using System.Collections;

/// <summary>
/// Cached request whose cache key comes from the first path segment alone.
/// </summary>
internal sealed class CachedPathRequest : NetworkRequest
{
	private string cacheKey;

	private int cacheDuration;

	internal CachedPathRequest(string path, string subPath, int duration, Hashtable parameters, Action<string> callback)
	{
		// subPath and parameters are not in the key, so requests differing only there share one
		// entry.
		this.cacheKey = "cache_" + path;
		this.cacheDuration = duration;
		this.za = "/" + path + "/" + subPath;
		this.zb = parameters;
		this.zc = false;
		this.zf += callback;
		this.zh();
	}

	internal CachedPathRequest(string path, int duration, Action<string> callback)
	{
		this.cacheKey = "cache_" + path;
		this.cacheDuration = duration;
		this.za = "/" + path;
		this.zb = null;
		this.zc = false;
		this.zf += callback;
		this.zh();
	}

	internal override int Fetch()
	{
		if (Cache.Has(this.cacheKey))
		{
			this.OnResponse(Cache.Get(this.cacheKey));
			return -1;
		}
		// A cache hit returns -1 and skips the network.
		return NetworkManager.Instance.igq(this.za, this.zb, new Action<string>(this.OnNetworkResponse), this.zc, false, 0, false);
	}

	private void OnNetworkResponse(string response)
	{
		// A reply of "offline" is never cached; an existing entry is never replaced.
		if (!Cache.Has(this.cacheKey) && response != "offline")
		{
			Cache.Add(this.cacheKey, response, this.cacheDuration);
		}
		this.OnResponse(response);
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
