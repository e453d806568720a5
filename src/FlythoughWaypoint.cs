/*
 * Editor-only marker for a flythrough waypoint: it draws an icon at its position and, when
 * selected, has the FlythoughController under its parent draw.
 */
using UnityEngine;

public class FlythoughWaypoint : MonoBehaviour
{

    public Vector3 CurrentPosition
    {
        get { return transform.position; }
    }	

	void OnDrawGizmos()
    {
        //GIzmosが背景に溶け込んで見えないものを避けるため、DrawCubeは避けるべし
        Gizmos.DrawIcon(transform.position, "Waypoint.tif", true);
    }

    void OnDrawGizmosSelected()
    {
        ((FlythoughController)transform.parent.GetComponentInChildren(typeof(FlythoughController))).DrawGizmoStuff();
    }

}
