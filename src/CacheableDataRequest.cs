using Communication;
using System;

/// <summary>
/// Answers from the cache while an entry exists; otherwise asks the network and stores the answer.
/// </summary>
internal sealed class CacheableDataRequest : NetworkRequest
{
	private string cacheKey;

	private int cacheDuration;

	internal CacheableDataRequest(string path, System.Collections.Hashtable parameters = null, Action<string> callback = null, bool flag = false, int duration = 60)
	{
		// Every slash is removed, so "/misc/x" becomes "cache_miscx", and "a/b" and "ab" share one
		// entry.
		this.cacheKey = "cache_" + path.Replace("/", string.Empty);
		this.cacheDuration = duration;
		this.za = path;
		this.zb = parameters;
		this.zc = flag;
		this.__n094f0877c8093ea9ccff3c20("data");
		this.zf += callback;
		this.zh();
	}

	internal override int Fetch()
	{
		if (Cache.Has(this.cacheKey))
		{
			this.OnResponse(Cache.Get(this.cacheKey));
			// A cache hit answers synchronously and returns -1 without a network call.
			return -1;
		}
		return NetworkManager.Instance.igq(this.za, this.zb, new Action<string>(this.OnNetworkResponse), this.zc, false, 0, false);
	}

	private void OnNetworkResponse(string response)
	{
		// An existing entry is not overwritten.
		if (!Cache.Has(this.cacheKey))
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
