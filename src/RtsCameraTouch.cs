/*
 * Turns touch gestures (or mouse drags and the scroll wheel, when SimulateWithMouse is set) into
 * movement of the RtsCamera on the same GameObject. The gesture handlers, subscribed in OnEnable,
 * store the latest drag deltas, finger count, pinch and twist magnitudes in fields. Update reads
 * those fields once per frame and applies zoom, pan or tilt/rotation to the camera. It then zeroes
 * them, so each event affects only the next frame. While fingers are reported, Update scales the
 * camera's four dampening values, which Start cached, by DampeningCoeffWhenMoving.
 */
using System.Linq;
using UnityEngine;

[AddComponentMenu("Camera-Control/RtsCamera-Touch")]
public class RtsCameraTouch : MonoBehaviour
{
	// control flags
	public bool AllowPan;
	public bool PanBreaksFollow;
	public float PanSpeed;

	public bool AllowRotate;
	public float RotateSpeed;

	public bool AllowTilt;
	public float TiltSpeed;

	public bool AllowZoom;
	public float ZoomSpeed;
	public bool SimulateWithMouse;
	
	// misc
	public bool OneFingerPan = true;
	/// <summary>
	/// Multiplies the camera's move, rotation, zoom and tilt dampening for every frame in which at
	/// least one finger was reported.
	/// </summary>
	public float DampeningCoeffWhenMoving = 2.0f;
	/// <summary>
	/// When set, pan speed is scaled by a lerp between MinimumCoefficient and MaximumCoefficient
	/// driven by the zoom distance; with both at 1 the scaling has no effect.
	/// </summary>
	public bool DistanceDependantSpeed = true;
	public float MinimumCoefficient = 1.0f;
	public float MaximumCoefficient = 1.0f;
	
	// internal
	private RtsCamera m_Camera;
	/// <summary>
	/// Written by the gesture handlers and zeroed at the end of every Update.
	/// </summary>
	private float m_PanX; //VALUES FOR DRAGGING. START WITH 0.
	private float m_PanY; //VALUES FOR DRAGGING. START WITH 0.
	private int m_FingerCount;
	public float m_PinchMagnitude;
	public float m_RotateMagnitude;
	private float m_MoveDampening;
	private float m_RotationDampening;
	private float m_ZoomDampening;
	private float m_TiltDampening;
	
	protected void Reset()
	{
		OneFingerPan = true;
		AllowPan = true;
		PanBreaksFollow = true;
		PanSpeed = 50;

		AllowRotate = true;
		RotateSpeed = 360;

		AllowTilt = true;
		TiltSpeed = 200;

		AllowZoom = true;
		ZoomSpeed = 500f;

		SimulateWithMouse = false;

		m_PanX = 0;
		m_PanY = 0;
		m_FingerCount = Input.touchCount;
		m_PinchMagnitude = 0;
		m_RotateMagnitude = 0;
		m_MoveDampening = 5;
		m_RotationDampening = 5;
		m_ZoomDampening = 5;
		m_TiltDampening = 5;
	}

	protected void Start()
	{
		// get our RtsCamera component
		m_Camera = this.gameObject.GetComponent<RtsCamera>();

		// Cached so Update can restore these values after scaling them while fingers are down.
		m_MoveDampening = m_Camera.MoveDampening;
		m_RotationDampening = m_Camera.RotationDampening;
		m_ZoomDampening = m_Camera.ZoomDampening;
		m_TiltDampening = m_Camera.TiltDampening;
	}
	
	// Update is called once per frame
	protected void Update()
	{
		// safety
		if (m_Camera == null)
			return;

		//control the dumping coefficient
		float coefficient = 1.0f;
		if (DistanceDependantSpeed)
		{
			//get absolute coefficient
			float curDist = m_Camera.CurrDistance - m_Camera.MinDistance;
			if (curDist < 0)
			{
				curDist = 0;
			}
			if (curDist > m_Camera.MaxDistance)
			{
				curDist = m_Camera.MaxDistance;
			}
			// Example: MinDistance 10, MaxDistance 50, CurrDistance 30 gives curDist 20 and ab
			// 20/40 = 0.5, halfway between the coefficients; Mathf.Lerp clamps ab above 1 to 1.
			float ab = curDist / (m_Camera.MaxDistance - m_Camera.MinDistance);

			//get scaled coefficient
			coefficient = Mathf.Lerp(MinimumCoefficient, MaximumCoefficient, ab);
		}


		// When frozen, input is skipped, but the dampening update and the field reset below still
		// run.
		if (!m_Camera.FreezeForThisFrame && !m_Camera.Freeze)
		{   
			// With smoothing on, dt stays 1 and per-frame deltas are used unscaled; otherwise
			// RealTime.deltaTime is used, capped at 0.1.
			float dt = 1;
			if (!m_Camera.Smoothing)
			{
				dt = Mathf.Min(0.1f, RealTime.deltaTime);
			}

			if (AllowZoom)
			{
				if (SimulateWithMouse)
				{
					// Replaces any pinch value with the scroll wheel reading, scaled by 10.
					m_PinchMagnitude = Input.GetAxis("Mouse ScrollWheel") * 10;
				}

				if (Mathf.Abs(m_PinchMagnitude) > 0.01f)
				{
					// A positive magnitude lowers Distance; values within 0.01 of zero are
					// ignored.
					m_Camera.Distance -= m_PinchMagnitude * ZoomSpeed * dt;
					m_Camera.moving = true;
				}
			}

			// OneFingerPan swaps the roles: one finger pans and two or more rotate/tilt, or two
			// pan and one or more rotate/tilt.
			int finger_for_pan = OneFingerPan ? 1 : 2;
			int finger_for_rotate_tilt = OneFingerPan ? 2 : 1;

			if (m_FingerCount > 0)
			{
				if (AllowPan && m_FingerCount == finger_for_pan)
				{
					//Calculate movement
					float moveX = Mathf.Clamp(-1 * m_PanX * PanSpeed * coefficient * dt, -5, 5);
					float moveZ = Mathf.Clamp(-1 * m_PanY * PanSpeed * coefficient * dt, -5, 5);

					m_Camera.AddToPosition(moveX, 0, moveZ);

					// if we moved, then stop following someone
					if (Mathf.Abs(moveX) > 0.01f || Mathf.Abs(moveZ) > 0.01f)
					{
						if (PanBreaksFollow)
							m_Camera.EndFollow();
						m_Camera.moving = true;
					}
				}
				else if (m_FingerCount >= finger_for_rotate_tilt)
				{
					// handle camera tilt
					if (AllowTilt)
					{
						if (Mathf.Abs(m_PanY) > 0.01f)
						{
							float enhancedY;

							enhancedY = m_PanY;


							m_Camera.Tilt -= enhancedY * TiltSpeed * dt;
							m_Camera.moving = true;
						}
					}

					// handle camera rotation
					if (AllowRotate)
					{
						//choose the giver or bigger angle
						float yaw = m_PanX;
						// Uses whichever is larger in magnitude, the horizontal drag or the twist
						// gesture.
						if (Mathf.Abs(m_RotateMagnitude) > Mathf.Abs(m_PanX))
						{
							yaw = m_RotateMagnitude;
						}

						if (Mathf.Abs(yaw) > 0.01f)
						{
							//Calculate rotate
							float rotation = Mathf.Clamp(yaw * RotateSpeed * dt, -10, 10);

							m_Camera.Rotation += rotation;
							m_Camera.moving = true;
						}
					}
				}
			}
		}

		//process dampening
		if (m_FingerCount > 0)
		{
			m_Camera.MoveDampening = m_MoveDampening * DampeningCoeffWhenMoving;
			m_Camera.RotationDampening = m_RotationDampening * DampeningCoeffWhenMoving;
			m_Camera.ZoomDampening = m_ZoomDampening * DampeningCoeffWhenMoving;
			m_Camera.TiltDampening = m_TiltDampening * DampeningCoeffWhenMoving;
		}
		else
		{
			m_Camera.MoveDampening = m_MoveDampening;
			m_Camera.RotationDampening = m_RotationDampening;
			m_Camera.ZoomDampening = m_ZoomDampening;
			m_Camera.TiltDampening = m_TiltDampening;
		}

		//reset for next round
		m_PanX = 0;
		m_PanY = 0;
		m_FingerCount = 0;
		m_PinchMagnitude = 0;
		m_RotateMagnitude = 0;
	}

	private void OnEnable()
    {
		// Single- and multi-finger drags share one handler; OnDisable removes every subscription
		// so the static events stop calling a disabled component.
		Gesture.onDraggingE += OnDraggerE;
		Gesture.onMFDraggingE += OnDraggerE;
		Gesture.onPinchE += OnPinchE;
		Gesture.onRotateE += OnRotateE;
    }
    
	private void OnDisable()
	{
		Gesture.onDraggingE -= OnDraggerE;
		Gesture.onMFDraggingE -= OnDraggerE;
		Gesture.onPinchE -= OnPinchE;
		Gesture.onRotateE -= OnRotateE;
	}
    
	void OnDraggerE(DragInfo e)
    {
		// Mouse drags count only when simulating; for touch, only drag index 0 is used.
		if (e.isMouse && !SimulateWithMouse)
			return;
		
		if (!e.isMouse && e.index > 0)
			return;
		
		m_PanX = e.delta.x * 0.02f;
		m_PanY = e.delta.y * 0.02f;
		m_FingerCount = e.fingerCount;
		if (e.isMouse)
		{
			// For the mouse, index 0 acts as one finger and index 1 as two.
			m_FingerCount = e.index + 1;
		}
    }

	void OnPinchE(PinchInfo e)
	{
		m_PinchMagnitude = e.magnitude * -0.02f;
	}

	void OnRotateE(RotateInfo e)
	{
		m_RotateMagnitude = e.magnitude * -0.2f;
		// Forces the finger count that selects the rotate/tilt branch in Update.
		m_FingerCount = OneFingerPan ? 2 : 1;
	}

	//JUMP TO LOCATION
	void TapE(Tap e)
	{
		// Jumps only on a one-finger tap with count of at least 2; raycasts up to 200 units from
		// the tap through this object's Camera.
		if (e.count < 2)
			return;
		
		if (e.fingerCount > 1)
			return;
		
		if (m_Camera == null)
			return;

		Ray ray = this.GetComponent<Camera>().ScreenPointToRay(e.pos);
		RaycastHit hitinfo;
		if (Physics.Raycast(ray, out hitinfo, 200))
		{
			m_Camera.JumpTo(hitinfo.point);
		}
	}

}
