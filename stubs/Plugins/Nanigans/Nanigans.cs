// Stand-in for the Nanigans ad-attribution SDK: each tracked event (kind and user id) is written to
// the log; nothing is sent.
using UnityEngine;

public static class Nanigans
{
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
		Debug.Log("[Nanigans] " + kind + " " + userId);
	}
}
