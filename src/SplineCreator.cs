/*
 * Builds a road mesh along a path through this object's child transforms, which are gathered as
 * waypoints in sibling order, with the first child repeated at the end when closedLoop is set.
 * CreateRoad raises needsRebuild and calls UpdateSpline, which re-collects the waypoints, then
 * samples Spline.Interp to emit one left and right vertex pair per step and assigns the mesh to
 * this object's MeshFilter and MeshRenderer. AddWayPoint adds child waypoints carrying a RoadData
 * width, which CreateRoad reads.
 */
using System;
using UnityEngine;
[ExecuteInEditMode]
public partial class SplineCreator : MonoBehaviour
{
	private Transform[] wayPoints;
	private float progress;
	private bool needsRebuild;
	private bool closedLoop;
	public Material RoadMaterial;
	private int currentSegment;
	public int Subdivision = 4;
	private float tension = 0.5f;
	private int lastWayPointIndex = -1;
	public bool ShowRoadInEditor;
	public bool ForceUpdate;
	public bool AutoCreateRoad;
	private Mesh roadMesh;
	private void Start()
	{
		if (Application.isPlaying && AutoCreateRoad)
		{
			CreateRoad();
		}
	}
	/// <summary>
	/// Keeps only the part above the floor: 2.75 gives 0.75, and -0.25 floors to -1 and gives 0.75.
	/// </summary>
	private float Fraction(float value)
	{
		int num = Mathf.FloorToInt(value);
		return value - (float)num;
	}
	private bool IsWayPointCacheValid()
	{
		if (this.wayPoints == null)
		{
			return false;
		}
		if (this.wayPoints.Length < 1)
		{
			return false;
		}
		if (this.needsRebuild)
		{
			return false;
		}
		// With closedLoop the cache holds one extra entry, so 3 children need a length of 4.
		if (this.wayPoints.Length != base.transform.childCount + Convert.ToInt32(this.closedLoop))
		{
			return false;
		}
		return true;
	}
	private float GetTotalLength()
	{
		float num = 0f;
		// Sums straight-line distances between consecutive waypoints, not the curve length; in a
		// closed loop this includes the closing edge.
		for (int i = 0; i < this.wayPoints.Length - 1; i++)
		{
			num += Vector3.Distance(this.wayPoints[i].position, this.wayPoints[i + 1].position);
		}
		return num;
	}
	private Vector3[] GetPositions(Transform[] points)
	{
		if (points == null)
		{
			points = this.wayPoints;
		}
		Vector3[] array = new Vector3[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			array[i] = points[i].position;
		}
		return array;
	}
	private float[] GetSegmentLengths(Vector3[] positions)
	{
		if (positions == null)
		{
			positions = this.GetPositions(this.wayPoints);
		}
		// The array has one slot per position, so its last entry stays 0.
		float[] array = new float[positions.Length];
		for (int i = 0; i < positions.Length - 1; i++)
		{
			array[i] = Vector3.Distance(positions[i], positions[i + 1]);
		}
		return array;
	}
	private void CollectWayPoints()
	{
		int loopSlots = Convert.ToInt32(this.closedLoop);
		this.wayPoints = new Transform[base.transform.childCount + loopSlots];
		int index = 0;
		foreach (Transform transform in base.transform)
		{
			this.wayPoints[index++] = transform;
		}
		if (this.closedLoop)
		{
			this.wayPoints[index++] = base.transform.GetChild(0);
		}
		// Clearing the flag here is what lets IsWayPointCacheValid pass afterwards.
		this.needsRebuild = false;
	}
	public void UpdateSpline()
	{
		if (!this.IsWayPointCacheValid())
		{
			this.CollectWayPoints();
			if (!this.IsWayPointCacheValid())
			{
				// Still invalid after a rebuild, for example with no children, so there is nothing
				// to update.
				return;
			}
		}
		if (this.progress >= 1f && this.closedLoop)
		{
			this.progress = 0f;
		}
	}
	private void AttachRoadData(GameObject roadPiece, float width)
	{
		// An existing RoadData keeps its own width; the argument is used only when the component
		// is added.
		if (!roadPiece.GetComponent(typeof(RoadData)))
		{
			roadPiece.AddComponent(typeof(RoadData));
			RoadData roadData = roadPiece.GetComponent(typeof(RoadData)) as RoadData;
			roadData.Width = width;
		}
	}
	/// <summary>
	/// Builds a flat strip mesh along the spline through the child waypoints: Subdivision steps per
	/// segment, each as wide as the RoadData of the waypoint the step starts from. The mesh is
	/// drawn with RoadMaterial.
	/// </summary>
	public void CreateRoad()
	{
		// Forces the waypoints to be re-collected, so children added or reordered since the last
		// build are used.
		this.needsRebuild = true;
		this.UpdateSpline();
		if (!this.IsWayPointCacheValid() || this.wayPoints.Length < 2)
		{
			return;
		}
		Vector3[] positions = this.GetPositions(this.wayPoints);
		int segments = positions.Length - 1;
		// Three waypoints with Subdivision 4 give 2 segments, 8 steps, 18 vertices and 48 triangle
		// indices.
		int steps = Mathf.Max(1, this.Subdivision) * segments;
		float totalLength = Mathf.Max(this.GetTotalLength(), 0.0001f);
		Vector3[] vertices = new Vector3[(steps + 1) * 2];
		Vector2[] uv = new Vector2[vertices.Length];
		int[] triangles = new int[steps * 6];
		for (int i = 0; i <= steps; i++)
		{
			float t = (float)i / (float)steps;
			Vector3 point = Spline.Interp(positions, t);
			// Samples one step ahead and one behind, clamped at the ends. Y is dropped so the
			// road's sides stay horizontal, and coincident samples give a zero side vector and a
			// zero-width point.
			Vector3 forward = Spline.Interp(positions, Mathf.Min(1f, t + 1f / steps)) - Spline.Interp(positions, Mathf.Max(0f, t - 1f / steps));
			forward.y = 0f;
			Vector3 side = Vector3.Cross(Vector3.up, forward.normalized);
			// Width comes from the waypoint that starts the current segment: with 2 segments,
			// t=0.5 picks index 1, and t=1 would pick 2, so it is clamped to 1.
			RoadData roadData = this.wayPoints[Mathf.Min(Mathf.FloorToInt(t * segments), segments - 1)].GetComponent(typeof(RoadData)) as RoadData;
			float halfWidth = ((roadData != null) ? roadData.Width : 2f) * 0.5f;
			// The mesh is in this object's local space, so world points are converted.
			vertices[i * 2] = base.transform.InverseTransformPoint(point - side * halfWidth);
			vertices[i * 2 + 1] = base.transform.InverseTransformPoint(point + side * halfWidth);
			// The texture repeats once per road width along the length: total 20, width 4, t=0.5
			// gives v=2.5.
			float v = t * totalLength / (halfWidth * 2f);
			uv[i * 2] = new Vector2(0f, v);
			uv[i * 2 + 1] = new Vector2(1f, v);
			if (i < steps)
			{
				int k = i * 6;
				// Even indices are left edge vertices and odd ones right; each step joins its pair
				// to the next pair with two triangles.
				triangles[k] = i * 2;
				triangles[k + 1] = i * 2 + 2;
				triangles[k + 2] = i * 2 + 1;
				triangles[k + 3] = i * 2 + 1;
				triangles[k + 4] = i * 2 + 2;
				triangles[k + 5] = i * 2 + 3;
			}
		}
		if (this.roadMesh == null)
		{
			this.roadMesh = new Mesh();
			this.roadMesh.name = "Road";
		}
		// Clearing first stops the new vertex array being checked against the old triangle
		// indices.
		this.roadMesh.Clear();
		this.roadMesh.vertices = vertices;
		this.roadMesh.uv = uv;
		this.roadMesh.triangles = triangles;
		this.roadMesh.RecalculateNormals();
		MeshFilter meshFilter = base.GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			meshFilter = base.gameObject.AddComponent<MeshFilter>();
		}
		meshFilter.sharedMesh = this.roadMesh;
		MeshRenderer meshRenderer = base.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
		}
		meshRenderer.sharedMaterial = this.RoadMaterial;
	}
	public void AddWayPoint(Vector3 position, float width = 2f)
	{
		GameObject gameObject = new GameObject("RoadPiece");
		gameObject.transform.position = position;
		gameObject.transform.parent = base.transform;
		this.AttachRoadData(gameObject, width);
	}
}
