using UnityEngine;

/// <summary>
/// Helpers on navmesh links.
/// </summary>
public static class OffMeshLinkExtensions
{
	/// <summary>
	/// The end of the link (start or end transform) nearer to position; null when it has neither.
	/// </summary>
	public static Transform GetClosestLink(this OffMeshLink link, Vector3 position)
	{
		Transform start = link.startTransform;
		Transform end = link.endTransform;
		if (!start)
		{
			return end;
		}
		if (!end)
		{
			return start;
		}
		return (start.position - position).sqrMagnitude <= (end.position - position).sqrMagnitude ? start : end;
	}
}
