/*
 * Builds waypoints from this object's children and makes laterally offset ship paths from them. It
 * also moves registered followers along their own paths during play. Optionally the first child is
 * appended again to close the loop. Each follower gets a separate path from GetPath, offset within
 * the road width, and a random start progress. Update advances every live follower with
 * Spline.MoveOnPath each frame.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ShipPathCreator : MonoBehaviour {

	public int Subdivision = 4;

	public Transform[] WayPoints;

	public List<ShipPathFollower> allFollowers = new List<ShipPathFollower>();

	private float spline_time = 0.0f;
	
	public bool ShowRoadInEditor = false;
	public bool ForceUpdate = false;
	public bool PathTest = false;
	public bool RandomPathGeneration = false;

	private int tempPoints_Count = -1;
	private bool dirty = false;
	private bool isClosed = false;
	private int number_of_points = 0;

	/// <summary>
	/// Returns the fractional part: 2.7 gives 0.7, and -0.3 gives 0.7 because the floor is -1.
	/// </summary>
	private float nextwaypoint(float val){ 

		int w = Mathf.FloorToInt(val);
		
		return val - w;

	}

	private bool IsValid() {
		if(WayPoints == null)
			return false;
		
		if(WayPoints.Length == 0)
			return false;
		
		// The array goes stale when children are added or removed, since its expected length is
		// the child count plus one when closed.
		if(dirty || WayPoints.Length != (transform.childCount + System.Convert.ToInt32(isClosed)))
			return false;
		
		return true;
	}
	
	private void ApplyChanges() {
		int currIndex = 0;
		int extraIndex = System.Convert.ToInt32(isClosed);
		WayPoints = new Transform[transform.childCount + extraIndex];
		
		// Children are copied in hierarchy order, which sets the path order.
		foreach(Transform t in transform)
			WayPoints[currIndex++] = t;
		
		if(isClosed)
			WayPoints[currIndex++] = transform.GetChild(0);
		
		dirty = false;
	}

	public void UpdateSpline()
	{
		if (!IsValid())
		{
			ApplyChanges();
			if(!IsValid())
				return;
		}
		
		if (spline_time >= 1.0f && isClosed == true)
			spline_time = 0;
	}

	private void DrawWidth(GameObject go, float newwidth)
	{
		RoadData roadData;
		// A RoadData component is added and its width set only when none exists; an existing width
		// is left alone.
		if(go.GetComponent(typeof(RoadData)) == false)
		{
			go.AddComponent(typeof(RoadData));	
			roadData = go.GetComponent(typeof(RoadData)) as RoadData;
			roadData.Width = newwidth;
		}
	}

	public ShipPathFollower AddFollower(GameObject target) {
		if(!target)
			return null;
		
		int currIndex = GetFollowerIndex(target);
		
		// Duplicate targets return the existing follower, so one object never runs on two paths.
		if(currIndex != -1)
			return allFollowers[currIndex];
		
		ShipPathFollower s = new ShipPathFollower();
		// A random start spreads followers along the loop. The object is snapped to that spot on
		// its own offset path.
		s.Progress = Random.Range(0f, 1f);
		s.path = GetPath();
		s.obj = target;
		s.transform = target.transform;
		s.transform.position = Spline.Interp(s.path.WayPoints, s.Progress, EasingType.Linear);

		allFollowers.Add(s);
		return s;
	}
	
	public void RemoveFollower(GameObject target) {
		if(!target)
			return;
		
		int currIndex = GetFollowerIndex(target);
		
		if(currIndex == -1)
			return;
		
		allFollowers.RemoveAt(currIndex);
	}
	
	public int GetFollowerIndex(GameObject target) {
		for(int i = 0; i < allFollowers.Count; i++) {
			ShipPathFollower f = allFollowers[i];
			
			if(f.obj == target)
				return i;
		}
		
		return -1;
	}

	private void Update(){ 

		if(!UnityEngine.Application.isPlaying)
			return;

		for(int i = 0, count = allFollowers.Count ; i < count ; ++i) {
			ShipPathFollower f = allFollowers[i];
			
			// Destroyed followers are skipped but stay in the list until RemoveFollower is called.
			if(!f.obj)
				continue;
			
			Quaternion newRotation = f.transform.rotation;
			
			f.transform.position = Spline.MoveOnPath(f.path.WayPoints, f.transform.position, ref f.Progress, ref newRotation, f.speed, 100,
			                                         EasingType.Linear, true, false);
			
			f.transform.rotation = newRotation;
		}
	}

	private Vector3 GetPlace(Vector3 origin){ 

		return Vector3.zero;

	}

	public ShipPath GetPath()
	{ 

		int i;
		Vector3[] posArray;
		int count;
		Vector3 rotated_angle;
	
		// The tangent for point i runs from WayPoints[count] to WayPoints[next]. Count starts at
		// the last index and then trails as the previous i; next starts at 2 and wraps to 0. At
		// least three waypoints are needed.
		count = WayPoints.Length - 1;
		
		int next = 2;

		
		posArray = new Vector3[WayPoints.Length];
		
		Vector3 leftNormal, rightNormal, d;
		float val = Random.Range(0f, 1f);
		
		for(i = 0; i < WayPoints.Length-1; i++)
		{

			rotated_angle = (WayPoints[next].position - WayPoints[count].position).normalized;
			
			rotateByY(ref rotated_angle, 90f * Mathf.Deg2Rad);
			
			// The lateral offset is half this child's RoadData width, so every child must have
			// that component.
			d = rotated_angle * ((RoadData)transform.GetChild(i).GetComponent(typeof(RoadData))).Width / 2f;
			
			rightNormal = d;
				
			// Negating x and z mirrors the right offset across the path's centre line to give the
			// left one.
			leftNormal = rightNormal;
			
			leftNormal.x *= -1;
			leftNormal.z *= -1;
			posArray[i] = WayPoints[i].position;
			
			// A random offset per point gives a wandering lane. Otherwise one shared val keeps a
			// steady lane: width 4 and val 0.25 put the ship 1 unit right of centre.
			if(RandomPathGeneration)
				posArray[i] += RotateWayPoints(rightNormal, leftNormal);
			else
				posArray[i] += ToAddToWayPoint(rightNormal, leftNormal, val);
			
			if(next < WayPoints.Length-1)
			{next ++;}
			else
			{next = 0;}
			count = (i);
		
		}


		// The last point copies the first, so the path ends where it starts.
		posArray[WayPoints.Length-1] = posArray[0];

		ShipPath returnPath = new ShipPath(posArray);

		return returnPath;
	}

	private Vector3 ToAddToWayPoint(Vector3 rightNormal, Vector3 leftNormal, float val){ 
		
		val = Mathf.Max(Mathf.Min(1, val), 0);
		
		Vector3 returnvale = new Vector3(Mathf.Lerp(rightNormal.x, leftNormal.x, val),
		                                 Mathf.Lerp(rightNormal.y, leftNormal.y, val),
		                                 Mathf.Lerp(rightNormal.z, leftNormal.z, val));		
		
		return returnvale;		
		
	}

	private Vector3 RotateWayPoints(Vector3 rightNormal, Vector3 leftNormal){ 
		
		Vector3 returnvale = new Vector3(Random.Range(rightNormal.x, leftNormal.x),
		                                 Random.Range(rightNormal.y, leftNormal.y),
		                                 Random.Range(rightNormal.z, leftNormal.z));
		return returnvale;		
		
	}

	private void rotateByY(ref Vector3 input, float radian)
	{
		float s = Mathf.Sin(radian);
		float c = Mathf.Cos(radian);

		float x = input.x;
		float z = input.z;

		// A quarter turn (s=1, c=0) gives x'=z and z'=-x, so forward (0,0,1) becomes (1,0,0).
		input.x = c * x + s * z;
		input.z = c * z -  s * x;
	}

	private void rotateByX(ref Vector3 input, float radian)
	{
		float s = Mathf.Sin(radian);
		float c = Mathf.Cos(radian);
		
		float y = input.y;
		float z = input.z;
		
		input.y = c * y -s * z;
		input.z = c * z + s * y;
	}

	private void rotateByZ(ref Vector3 input, float radian)
	{
		float s = Mathf.Sin(radian);
		float c = Mathf.Cos(radian);
		
		float x = input.x;
		float y = input.y;
		
		input.x = c * x - s * y;
		input.y =  c * y + s * x;
	}

	public class ShipPathFollower
	{
		public GameObject obj;
		public Transform transform;
		public float speed = 2f;
		public float Progress = 0;
		public ShipPath path;
	}

}
