// Stands in for NGUI's UICamera: the event system that sends touch messages to the object under a
// finger. There is no screen input; a player stand-in or test delivers touches through these entry
// points, which send the messages NGUI sends (to the object's scripts by name, with SendMessage):
//
//   UICamera.Press(go)          a finger goes down on go: OnPress(true), then OnSelect (false to the
//                               object selected before, true to go).
//   UICamera.DragTo(surface)    the held finger moves over surface: OnDragStart (first move), OnDrag(delta).
//   UICamera.Release()          the finger lifts: OnDragEnd (after a drag), OnPress(false), then OnClick
//                               (no drag) or OnDrop(dragged) to the surface (after a drag).
//
// UIEventListener delegates and UIButton onClick lists are reached through those messages. An
// object that is inactive or whose collider is off (one without a collider: that holds a UIButton
// with isEnabled false) gets nothing (Press returns false), as a touch would miss it. Around each delivery,
// currentTouch and currentTouchID (0, the first finger) are set;
// hoveredObject is the object under the finger until it lifts (isOverUI: one under a UIRoot);
// lastEventPosition, lastWorldPosition and lastHit keep the touch's last place. Between
// Press and DragTo the host may run frames, so press-and-hold drags (UIDragDropItem) can start.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>State of one finger (or the mouse) over its press.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public bool dragStarted = false;
	}

	/// <summary>Every enabled UICamera.</summary>
	static public List<UICamera> list = new List<UICamera>();

	static public MouseOrTouch currentTouch = null;
	static public int currentTouchID = -100;
	static public GameObject hoveredObject = null;
	static public Vector2 lastEventPosition = Vector2.zero;
	static public Vector3 lastWorldPosition = Vector3.zero;
	static public RaycastHit lastHit;

	static MouseOrTouch mTouch = null;
	static GameObject mSelected = null;

	/// <summary>True while the touch is over an object of a UI hierarchy (one under a UIRoot).</summary>
	static public bool isOverUI
	{
		get { return hoveredObject != null && NGUITools.FindInParents<UIRoot>(hoveredObject) != null; }
	}

	/// <summary>The selected object (the last one pressed, or an input field that was selected).</summary>
	static public GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject before = mSelected;
			mSelected = value;
			if (before != null) Notify(before, "OnSelect", false);
			if (value != null) Notify(value, "OnSelect", true);
		}
	}

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	void OnEnable () { if (!list.Contains(this)) list.Add(this); }
	void OnDisable () { list.Remove(this); }

	/// <summary>Sends a message to the object's scripts, as NGUI does.</summary>
	static public void Notify (GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy) return;
		if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>A finger goes down on go (a held touch lifts first). False when go can't be touched.</summary>
	static public bool Press (GameObject go)
	{
		if (mTouch != null) Release();
		if (!CanTouch(go)) return false;
		MouseOrTouch touch = new MouseOrTouch();
		touch.pos = ScreenPosition(go);
		touch.pressed = go;
		touch.current = go;
		mTouch = touch;
		Begin(go);
		try
		{
			Notify(go, "OnPress", true);
			selectedObject = go;
		}
		finally { End(); }
		return true;
	}

	/// <summary>The held finger moves over surface (null: off every object).</summary>
	static public void DragTo (GameObject surface)
	{
		MouseOrTouch touch = mTouch;
		if (touch == null) return;
		Vector2 pos = (surface != null) ? ScreenPosition(surface) : touch.pos;
		touch.delta = pos - touch.pos;
		touch.totalDelta += touch.delta;
		touch.pos = pos;
		touch.current = surface;
		Begin(surface);
		try
		{
			if (!touch.dragStarted)
			{
				touch.dragStarted = true;
				touch.dragged = touch.pressed;
				Notify(touch.dragged, "OnDragStart", null);
			}
			Notify(touch.dragged, "OnDrag", touch.delta);
		}
		finally { End(); }
	}

	/// <summary>The held finger lifts where it is.</summary>
	static public void Release ()
	{
		MouseOrTouch touch = mTouch;
		if (touch == null) return;
		Begin(touch.current);
		try
		{
			if (touch.dragStarted) Notify(touch.dragged, "OnDragEnd", null);
			Notify(touch.pressed, "OnPress", false);
			if (!touch.dragStarted)
			{
				if (touch.pressed == touch.current) Notify(touch.pressed, "OnClick", null);
			}
			else Notify(touch.current, "OnDrop", touch.dragged);
		}
		finally
		{
			End();
			touch.dragStarted = false;
			touch.pressed = null;
			touch.dragged = null;
			mTouch = null;
			hoveredObject = null;
		}
	}

	static bool CanTouch (GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		// NGUI's ray hits an enabled collider, whatever the object's button component says; an
		// object without one is touched unless its button is off.
		Collider col = go.GetComponent<Collider>();
		if (col != null) return col.enabled;
		UIButton[] buttons = go.GetComponents<UIButton>();
		for (int i = 0; i < buttons.Length; ++i)
			if (!buttons[i].isEnabled) return false;
		return true;
	}

	static void Begin (GameObject go)
	{
		currentTouch = mTouch;
		currentTouchID = 0;
		hoveredObject = go;
		lastEventPosition = mTouch.pos;
		if (go != null)
		{
			lastWorldPosition = go.transform.position;
			RaycastHit hit = new RaycastHit();
			hit.collider = go.GetComponent<Collider>();
			hit.point = lastWorldPosition;
			lastHit = hit;
		}
	}

	static void End ()
	{
		currentTouch = null;
		currentTouchID = -100;
	}

	/// <summary>The UICamera whose camera sees the layer, if any.</summary>
	static UICamera FindCameraFor (int layer)
	{
		int mask = 1 << layer;
		for (int i = 0; i < list.Count; ++i)
		{
			Camera cam = list[i].cachedCamera;
			if (cam != null && (cam.cullingMask & mask) != 0) return list[i];
		}
		return null;
	}

	/// <summary>Where go shows on the screen: through the UI camera that sees it, or its x and y.</summary>
	static Vector2 ScreenPosition (GameObject go)
	{
		UICamera uic = FindCameraFor(go.layer);
		Camera cam = (uic != null) ? uic.cachedCamera : null;
		Vector3 pos = go.transform.position;
		return (cam != null) ? (Vector2)cam.WorldToScreenPoint(pos) : new Vector2(pos.x, pos.y);
	}
}
