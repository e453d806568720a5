/*
 * Turns the object every frame to face the main camera, using a chosen axis as the up reference.
 * Update aims at a point offset from the object by the axis in its original rotation and by the
 * camera's facing direction, which reverseFace flips and which is read only once in Awake. The
 * camera-rotated axis is used as up. The restriction can hold the target point at the object's
 * height, or skip turning altogether.
 */
using UnityEngine;

public class BillboardMesh : MonoBehaviour 
{
	public enum Axis
	{
		up,
		down,
		left,
		right,
		forward,
		back
	}
	
	public enum AxisRestriction
	{
		None,
		Horizontal,
		Vertical,
	}
	
	
	private Camera myCamera;
	public bool reverseFace;
	
	public Axis axis	= Axis.up;
	
	public AxisRestriction axisRestriction;
	
	Quaternion originalRotation;
	
	Vector3 lookAtDirection;
	
	public Vector3 GetAxis(Axis refAxis)
	{
		switch (refAxis)
		{
			case Axis.down:	
				return Vector3.down;	
			case Axis.forward:
				return Vector3.forward;	
			case Axis.back:	
				return Vector3.back;	
			case Axis.left:	
				return Vector3.left;	
			case Axis.right:	
				return Vector3.right;	
		}
		
		// Axis.up falls through to here.
		return Vector3.up;
	}
	
	void Awake ()
	{
		if ( !myCamera )
		{
			myCamera = Camera.main;
		}
		
		originalRotation = transform.rotation;
		lookAtDirection = reverseFace ? Vector3.forward : Vector3.back;
	}

	void Update ()
	{		
		Vector3 axis = GetAxis(this.axis);
		
		// The aim point is built from Awake's rotation and the camera's current rotation; the
		// object's own current rotation is not used.
		Vector3 worldPos = transform.position + (originalRotation * axis) + (myCamera.transform.rotation * lookAtDirection);
		Vector3 worldRot = myCamera.transform.rotation * axis;
		switch (axisRestriction)
		{
			case AxisRestriction.None:	
			{
				transform.LookAt(worldPos, worldRot);
				break;
			}case AxisRestriction.Horizontal:
			{
				worldPos.y = transform.position.y;
				transform.LookAt(worldPos, worldRot);
				break;
			}case AxisRestriction.Vertical:	
			{
				break;
			}
		}
	}
}
