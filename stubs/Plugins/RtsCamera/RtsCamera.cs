// Stand-in for the RTS Camera asset's RtsCamera component: an orbit camera around a look-at point.
// It keeps the wanted look-at point, distance, rotation (yaw) and tilt (pitch) within the limits
// the game sets, eases its current values toward them (or snaps when smoothing is off, on a snap
// or on ForcedUpdate), follows a target when asked, and places its transform from the current
// values each frame.
using UnityEngine;

[AddComponentMenu("Camera-Control/RtsCamera")]
public class RtsCamera : MonoBehaviour
{
	public static RtsCamera instance;

	/// <summary>The point the camera looks at (follows the target while following).</summary>
	public Vector3 LookAt;
	/// <summary>Added to the look-at point when the camera is placed.</summary>
	public Vector3 Offset;

	public float MinDistance = 4f;
	public float MaxDistance = 64f;
	public float MinTilt = 30f;
	public float MaxTilt = 85f;

	public bool Smoothing = true;
	public float MoveDampening = 5f;
	public float ZoomDampening = 5f;
	public float RotationDampening = 5f;
	public float TiltDampening = 5f;

	/// <summary>The input components leave the camera alone while this is set.</summary>
	public bool Freeze;
	/// <summary>Like Freeze, for the input components' next Update only (cleared after each frame's Updates).</summary>
	public bool FreezeForThisFrame;
	/// <summary>Set by input that moves the camera; cleared once the camera has settled.</summary>
	public bool moving;

	[SerializeField] private float distance = 16f;
	[SerializeField] private float rotation;
	[SerializeField] private float tilt = 45f;

	private Vector3 currLookAt;
	private float currDistance = 16f;
	private float currRotation;
	private float currTilt = 45f;
	private Transform followTarget;

	/// <summary>The wanted distance from the look-at point, kept within MinDistance..MaxDistance.</summary>
	public float Distance
	{
		get { return distance; }
		set { distance = Mathf.Clamp(value, MinDistance, MaxDistance); }
	}

	/// <summary>The wanted yaw in degrees.</summary>
	public float Rotation
	{
		get { return rotation; }
		set { rotation = value; }
	}

	/// <summary>The wanted pitch in degrees, kept within MinTilt..MaxTilt.</summary>
	public float Tilt
	{
		get { return tilt; }
		set { tilt = Mathf.Clamp(value, MinTilt, MaxTilt); }
	}

	/// <summary>The distance the camera is at now (eases toward Distance).</summary>
	public float CurrDistance
	{
		get { return currDistance; }
		set { currDistance = value; }
	}

	/// <summary>0 at MinDistance to 1 at MaxDistance, for the current distance.</summary>
	public float zoomFactor
	{
		get
		{
			float range = MaxDistance - MinDistance;
			return range <= 0f ? 0f : Mathf.Clamp01((currDistance - MinDistance) / range);
		}
	}

	public Transform FollowTarget
	{
		get { return followTarget; }
	}

	private void Awake()
	{
		instance = this;
		currLookAt = LookAt;
		currDistance = distance;
		currRotation = rotation;
		currTilt = tilt;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>Clears FreezeForThisFrame after each frame's Updates: a freeze set in a LateUpdate holds the next frame's input.</summary>
	private System.Collections.IEnumerator Start()
	{
		while (true)
		{
			yield return null;
			FreezeForThisFrame = false;
		}
	}

	private void LateUpdate()
	{
		Step(Time.deltaTime);
	}

	/// <summary>Moves the look-at point by (dx, dy, dz) in the frame of the camera's yaw.</summary>
	public void AddToPosition(float dx, float dy, float dz)
	{
		LookAt += Quaternion.Euler(0f, rotation, 0f) * new Vector3(dx, dy, dz);
	}

	public void JumpTo(Vector3 toPosition)
	{
		JumpTo(toPosition, false);
	}

	/// <summary>Stops following and looks at the position; snap moves there at once.</summary>
	public void JumpTo(Vector3 toPosition, bool snap)
	{
		EndFollow();
		LookAt = toPosition;
		if (snap)
		{
			currLookAt = LookAt;
		}
	}

	public void JumpTo(GameObject target, bool snap)
	{
		if (target != null)
		{
			JumpTo(target.transform.position, snap);
		}
	}

	/// <summary>Keeps the look-at point on the target until EndFollow; snap moves there at once.</summary>
	public void Follow(Transform target, bool snap)
	{
		followTarget = target;
		if (followTarget != null)
		{
			LookAt = followTarget.position;
			if (snap)
			{
				currLookAt = LookAt;
			}
		}
	}

	public void EndFollow()
	{
		followTarget = null;
	}

	/// <summary>Takes on the wanted values at once and places the camera now.</summary>
	public void ForcedUpdate()
	{
		if (followTarget != null)
		{
			LookAt = followTarget.position;
		}
		currLookAt = LookAt;
		currDistance = distance;
		currRotation = rotation;
		currTilt = tilt;
		Place();
	}

	private void Step(float deltaTime)
	{
		if (followTarget != null)
		{
			LookAt = followTarget.position;
		}
		if (Smoothing)
		{
			currLookAt = Vector3.Lerp(currLookAt, LookAt, Mathf.Clamp01(deltaTime * MoveDampening));
			currDistance = Mathf.Lerp(currDistance, distance, Mathf.Clamp01(deltaTime * ZoomDampening));
			currRotation = Mathf.LerpAngle(currRotation, rotation, Mathf.Clamp01(deltaTime * RotationDampening));
			currTilt = Mathf.Lerp(currTilt, tilt, Mathf.Clamp01(deltaTime * TiltDampening));
		}
		else
		{
			currLookAt = LookAt;
			currDistance = distance;
			currRotation = rotation;
			currTilt = tilt;
		}
		const float settled = 0.01f;
		if ((currLookAt - LookAt).magnitude < settled && Mathf.Abs(currDistance - distance) < settled
			&& Mathf.Abs(Mathf.DeltaAngle(currRotation, rotation)) < settled && Mathf.Abs(currTilt - tilt) < settled)
		{
			moving = false;
		}
		Place();
	}

	private void Place()
	{
		Quaternion orientation = Quaternion.Euler(currTilt, currRotation, 0f);
		transform.rotation = orientation;
		transform.position = currLookAt + Offset - orientation * Vector3.forward * currDistance;
	}
}
