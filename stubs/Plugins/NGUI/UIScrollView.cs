// Stands in for NGUI's UIScrollView: a panel whose content the player drags (through the
// UIDragScrollView of an item: see UICamera.DragTo). It moves the panel and its clip offset
// together, remembers where it started (ResetPosition goes back there), reports onDragStarted and
// onDragFinished, and after a drag lets its UICenterOnChild snap to the nearest child, or reports
// onStoppedMoving. There is no momentum and there are no scroll bars.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnDragNotification ();

	public Movement movement = Movement.Horizontal;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;

	/// <summary>Set by the UICenterOnChild of the content, if there is one.</summary>
	[HideInInspector] public UICenterOnChild centerOnChild = null;

	protected Transform mTrans;
	protected UIPanel mPanel;

	Vector3 mStartPosition;
	bool mPressed = false;
	bool mDragStarted = false;

	public UIPanel panel { get { return mPanel; } }
	public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
	public bool canMoveVertically { get { return movement != Movement.Horizontal; } }

	void Awake ()
	{
		mTrans = transform;
		mPanel = GetComponent<UIPanel>();
		mStartPosition = mTrans.localPosition;
	}

	/// <summary>Back to where the scroll view started; nothing while it is inactive.</summary>
	public void ResetPosition ()
	{
		if (!NGUITools.GetActive(this)) return;
		DisableSpring();
		MoveRelative(mStartPosition - mTrans.localPosition);
	}

	/// <summary>Moves the content by the offset: the panel moves and its clip region the other way.</summary>
	public virtual void MoveRelative (Vector3 relative)
	{
		mTrans.localPosition += relative;
		if (mPanel != null)
		{
			Vector2 co = mPanel.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			mPanel.clipOffset = co;
		}
		UpdateScrollbars(false);
	}

	/// <summary>
	/// Moves the content back inside the panel's clip region if it has left it (at once, or with a
	/// spring); false when it was inside.
	/// </summary>
	public bool RestrictWithinBounds (bool instant)
	{
		if (mPanel == null) return false;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
		Vector4 cr = mPanel.finalClipRegion;
		Vector2 minArea = new Vector2(cr.x - cr.z * 0.5f, cr.y - cr.w * 0.5f);
		Vector2 maxArea = new Vector2(cr.x + cr.z * 0.5f, cr.y + cr.w * 0.5f);
		Vector3 constraint = NGUIMath.ConstrainRect(b.min, b.max, minArea, maxArea);
		if (!canMoveHorizontally) constraint.x = 0f;
		if (!canMoveVertically) constraint.y = 0f;
		if (constraint.sqrMagnitude <= 0.1f) return false;
		if (instant) MoveRelative(constraint);
		else
		{
			Vector3 pos = mTrans.localPosition + constraint;
			pos.x = Mathf.Round(pos.x);
			pos.y = Mathf.Round(pos.y);
			SpringPanel.Begin(mPanel.gameObject, pos, 8f);
		}
		return true;
	}

	/// <summary>NGUI updates the scroll bars here; the stand-in has none.</summary>
	public void UpdateScrollbars (bool recalculateBounds) { }

	/// <summary>Stops the spring that moves the panel, if one runs.</summary>
	public void DisableSpring ()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	/// <summary>A finger went down on (true) or lifted from (false) the content.</summary>
	public void Press (bool pressed)
	{
		if (pressed)
		{
			DisableSpring();
			mPressed = true;
			mDragStarted = false;
			return;
		}
		if (!mPressed) return;
		mPressed = false;
		if (!mDragStarted) return;
		mDragStarted = false;
		if (onDragFinished != null) onDragFinished();
		if (centerOnChild != null) centerOnChild.Recenter();
		else if (onStoppedMoving != null) onStoppedMoving();
	}

	/// <summary>The held finger moved by delta (UI units): the content follows along its movement axes.</summary>
	public void Drag (Vector2 delta)
	{
		if (!mPressed) return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
		Vector3 offset = new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f);
		MoveRelative(offset);
	}
}
