// Stand-in for the Nanigans ad-attribution SDK: each tracked event (kind and user id) is kept in
// memory and written to the log; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public static class Nanigans
{
	private static readonly List<KeyValuePair<string, string>> trackedEvents = new List<KeyValuePair<string, string>>();

	/// <summary>Every tracked event as (kind, user id), oldest first.</summary>
	public static IList<KeyValuePair<string, string>> TrackedEvents
	{
		get { return trackedEvents.AsReadOnly(); }
	}

	public static void TrackInstall(string userId)
	{
		Track("install", userId);
	}

	public static void TrackDau(string userId)
	{
		Track("dau", userId);
	}

	private static void Track(string kind, string userId)
	{
		trackedEvents.Add(new KeyValuePair<string, string>(kind, userId));
		Debug.Log("[Nanigans] " + kind + " " + userId);
	}
}
