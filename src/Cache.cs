/*
 * A shared, static cache of strings keyed by string, where each entry has its own expiry time. An
 * expired entry is removed only when Get, Has or Add finds it, so stale entries stay in memory
 * until that key is touched again. Add never overwrites an entry that has not expired.
 */
using System;
using System.Collections.Generic;

public class Cache
{
	/// <summary>
	/// Pairs the cached string with the absolute local time after which it counts as expired.
	/// </summary>
	private struct CacheEntry
	{
		public string Value;
		public System.DateTime Expiry;
	}

	/// <summary>
	/// Static, so every caller shares it; the ordinal comparer treats keys that differ only in case
	/// as different keys.
	/// </summary>
	private static Dictionary<string, Cache.CacheEntry> theirDictionary = new Dictionary<string, Cache.CacheEntry>(StringComparer.Ordinal);

	public static string Get(string key)
	{
		if (!Cache.theirDictionary.ContainsKey(key))
		{
			return null;
		}
		Cache.CacheEntry entry = Cache.theirDictionary[key];
		// The check is strict, so at exactly Expiry the value is still returned.
		if (DateTime.Now > entry.Expiry)
		{
			Cache.theirDictionary.Remove(key);
			return null;
		}
		return entry.Value;
	}

	public static bool Has(string key)
	{
		if (!Cache.theirDictionary.ContainsKey(key))
		{
			return false;
		}
		Cache.CacheEntry entry = Cache.theirDictionary[key];
		if (DateTime.Now > entry.Expiry)
		{
			Cache.theirDictionary.Remove(key);
			return false;
		}
		return true;
	}

	public static void Add(string key, string value, TimeSpan validFor)
	{
		// An unexpired entry wins: adding "a" for 60 seconds and adding "a" again 10 seconds later
		// leaves the first value in place.
		if (Cache.theirDictionary.ContainsKey(key))
		{
			DateTime now = DateTime.Now;
			Cache.CacheEntry existing = Cache.theirDictionary[key];
			if (now > existing.Expiry)
			{
				Cache.theirDictionary.Remove(key);
			}
			else
			{
				return;
			}
		}
		Cache.CacheEntry st = default(Cache.CacheEntry);
		st.Value = value;
		DateTime now2 = DateTime.Now;
		st.Expiry = now2.Add(validFor);
		Cache.theirDictionary.Add(key, st);
	}

	public static void Add(string key, string value, int expiredIn)
	{
		// expiredIn is in seconds: 90 becomes a TimeSpan of 1 minute 30 seconds.
		TimeSpan validFor = new TimeSpan(0, 0, expiredIn);
		Cache.Add(key, value, validFor);
	}

	public static void Remove(string key)
	{
		if (Cache.theirDictionary.ContainsKey(key))
		{
			Cache.theirDictionary.Remove(key);
		}
	}
}
