using System;
using UnityEngine;

/// <summary>
/// Turns screen touches (or the left mouse button) into world touches: on press and release it
/// casts a ray from the main camera, keeps what it hit, raises onPress / onRelease with the hit
/// object and sends that object the OnPress / OnRelease message. Touches that begin over the GUI
/// are kept as TouchOnGUI and reach no world object.
/// </summary>
public class TouchManager : MonoBehaviour
{
	private static TouchManager instance;
	public static TouchManager Instance
	{
		get { return instance; }
	}

	public static Action<GameObject> onPress;
	public static Action<GameObject> onRelease;

	/// <summary>The nearest hit of the last press or release.</summary>
	public RaycastHit HitData;
	/// <summary>The nearest hit of the same ray that is not a building or a touchable object.</summary>
	public RaycastHit HitDataGround;
	public GameObject hitObject;

	/// <summary>The ground point under the finger while it is held.</summary>
	public Vector3 HitPointOnHeld;
	public Vector3 HitPointOnRelease;
	public Vector3 MousePosOnRelease;

	public bool IsPressed;
	public bool TouchOnGUI;

	public Vector3 HitPoint
	{
		get { return HitData.point; }
	}

	public Vector3 HitPointGround
	{
		get { return HitDataGround.point; }
	}

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Update()
	{
		Vector3 screenPosition;
		bool down;
		bool up;
		bool held;
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			screenPosition = touch.position;
			down = touch.phase == TouchPhase.Began;
			up = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			held = !up;
		}
		else
		{
			screenPosition = Input.mousePosition;
			down = Input.GetMouseButtonDown(0);
			up = Input.GetMouseButtonUp(0);
			held = Input.GetMouseButton(0);
		}

		if (down)
		{
			IsPressed = true;
			TouchOnGUI = UICamera.isOverUI;
			Cast(screenPosition);
			HitPointOnHeld = HitPointGround;
			if (!TouchOnGUI)
			{
				Press();
			}
		}
		else if (IsPressed && held)
		{
			RaycastHit ground;
			if (CastGround(screenPosition, out ground))
			{
				HitPointOnHeld = ground.point;
			}
		}

		if (up && IsPressed)
		{
			IsPressed = false;
			MousePosOnRelease = screenPosition;
			bool pressedOnGUI = TouchOnGUI;
			TouchOnGUI = pressedOnGUI || UICamera.isOverUI;
			Cast(screenPosition);
			HitPointOnRelease = (HitDataGround.collider != null) ? HitDataGround.point : HitData.point;
			if (!TouchOnGUI)
			{
				Release();
			}
		}
	}

	/// <summary>
	/// Uses a hit found elsewhere (a tutorial forwarding a touch) as the current touch.
	/// </summary>
	public void OverrideHitData(RaycastHit hit)
	{
		HitData = hit;
		HitDataGround = hit;
		hitObject = (hit.collider != null) ? hit.collider.gameObject : null;
		HitPointOnHeld = hit.point;
		HitPointOnRelease = hit.point;
		TouchOnGUI = false;
	}

	private void Press()
	{
		if (onPress != null)
		{
			onPress(hitObject);
		}
		if (hitObject != null)
		{
			hitObject.SendMessage("OnPress", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void Release()
	{
		if (onRelease != null)
		{
			onRelease(hitObject);
		}
		if (hitObject != null)
		{
			hitObject.SendMessage("OnRelease", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Casts the ray through a screen point and keeps the nearest hit and the nearest ground hit.
	/// </summary>
	private void Cast(Vector3 screenPosition)
	{
		HitData = new RaycastHit();
		HitDataGround = new RaycastHit();
		hitObject = null;
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}
		Ray ray = camera.ScreenPointToRay(screenPosition);
		RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity);
		float nearest = Mathf.Infinity;
		float nearestGround = Mathf.Infinity;
		for (int i = 0; i < hits.Length; i++)
		{
			RaycastHit hit = hits[i];
			// A marker of the GUI (its colliders are the GUI camera's) is not in the island's world.
			if (hit.collider == null || NGUITools.FindInParents<UIRoot>(hit.collider.gameObject) != null)
			{
				continue;
			}
			if (hit.distance < nearest)
			{
				nearest = hit.distance;
				HitData = hit;
			}
			if (hit.distance < nearestGround && IsGround(hit.collider))
			{
				nearestGround = hit.distance;
				HitDataGround = hit;
			}
		}
		if (HitData.collider != null)
		{
			hitObject = HitData.collider.gameObject;
		}
	}

	private bool CastGround(Vector3 screenPosition, out RaycastHit ground)
	{
		ground = new RaycastHit();
		Camera camera = Camera.main;
		if (camera == null)
		{
			return false;
		}
		RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(screenPosition), Mathf.Infinity);
		float nearest = Mathf.Infinity;
		bool found = false;
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].collider != null && hits[i].distance < nearest && IsGround(hits[i].collider))
			{
				nearest = hits[i].distance;
				ground = hits[i];
				found = true;
			}
		}
		return found;
	}

	/// <summary>
	/// Ground is whatever is neither part of a building nor a touchable object.
	/// </summary>
	private static bool IsGround(Collider collider)
	{
		return collider.GetComponentInParent<Building>() == null && collider.GetComponentInParent<TouchableObject>() == null;
	}
}
