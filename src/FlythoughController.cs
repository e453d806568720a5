using UnityEngine;

/// <summary>
/// Holds a camera fly-through path made of the FlythoughWaypoint objects beside it (under the same
/// parent), in hierarchy order, and draws that path in the editor.
/// </summary>
public class FlythoughController : MonoBehaviour
{
	public Color pathColor = Color.cyan;

	private FlythoughWaypoint[] Waypoints()
	{
		Transform root = (transform.parent != null) ? transform.parent : transform;
		return root.GetComponentsInChildren<FlythoughWaypoint>();
	}

	/// <summary>
	/// Draws a line from each waypoint to the next.
	/// </summary>
	public void DrawGizmoStuff()
	{
		FlythoughWaypoint[] waypoints = Waypoints();
		Gizmos.color = pathColor;
		for (int i = 1; i < waypoints.Length; i++)
		{
			Gizmos.DrawLine(waypoints[i - 1].CurrentPosition, waypoints[i].CurrentPosition);
		}
	}

	private void OnDrawGizmosSelected()
	{
		DrawGizmoStuff();
	}
}
