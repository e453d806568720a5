// Stands in for NGUI's UIDragDropItem: an object the player drags (see UICamera.Press / DragTo /
// Release) and drops onto a UIDragDropContainer, which becomes its parent; dropped elsewhere it
// goes back to its parent. While dragged it sits under the UIDragDropRoot, if any. With
// Restriction.PressAndHold the drag starts once the finger has been held for pressAndHoldDelay.
// Subclasses override the OnDragDrop* steps.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction
	{
		None,
		Horizontal,
		Vertical,
		PressAndHold,
	}

	/// <summary>The items being dragged.</summary>
	static public List<UIDragDropItem> draggedItems = new List<UIDragDropItem>();

	public Restriction restriction = Restriction.None;
	/// <summary>NGUI drags a copy when set; the game never sets it, and the stand-in always drags the item.</summary>
	public bool cloneOnDrag = false;
	[HideInInspector] public float pressAndHoldDelay = 1f;
	public bool interactable = true;

	[System.NonSerialized] protected Transform mTrans;
	[System.NonSerialized] protected Transform mParent;
	[System.NonSerialized] protected Collider mCollider;
	[System.NonSerialized] protected Collider2D mCollider2D;
	[System.NonSerialized] protected UIButton mButton;
	[System.NonSerialized] protected UIRoot mRoot;
	[System.NonSerialized] protected UIGrid mGrid;
	[System.NonSerialized] protected UITable mTable;
	[System.NonSerialized] protected float mDragStartTime = 0f;
	[System.NonSerialized] protected UIDragScrollView mDragScrollView = null;
	[System.NonSerialized] protected bool mPressed = false;
	[System.NonSerialized] protected bool mDragging = false;
	[System.NonSerialized] protected UICamera.MouseOrTouch mTouch;

	protected virtual void Awake ()
	{
		mTrans = transform;
		mCollider = GetComponent<Collider>();
		mCollider2D = GetComponent<Collider2D>();
	}

	protected virtual void OnDisable ()
	{
		if (mDragging) StopDragging(UICamera.hoveredObject);
	}

	protected virtual void Start ()
	{
		mButton = GetComponent<UIButton>();
		mDragScrollView = GetComponent<UIDragScrollView>();
	}

	protected virtual void OnPress (bool isPressed)
	{
		if (!interactable || UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3) return;
		if (isPressed)
		{
			if (!mPressed)
			{
				mTouch = UICamera.currentTouch;
				mDragStartTime = RealTime.time + pressAndHoldDelay;
				mPressed = true;
			}
		}
		else if (mPressed && mTouch == UICamera.currentTouch)
		{
			mPressed = false;
			mTouch = null;
		}
	}

	protected virtual void Update ()
	{
		if (restriction == Restriction.PressAndHold && mPressed && !mDragging && mDragStartTime < RealTime.time)
			StartDragging();
	}

	protected virtual void OnDragStart ()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		if (restriction == Restriction.Horizontal)
		{
			Vector2 delta = mTouch.totalDelta;
			if (Mathf.Abs(delta.x) < Mathf.Abs(delta.y)) return;
		}
		else if (restriction == Restriction.Vertical)
		{
			Vector2 delta = mTouch.totalDelta;
			if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) return;
		}
		else if (restriction == Restriction.PressAndHold) return;
		StartDragging();
	}

	/// <summary>Starts the drag; returns the dragged item.</summary>
	public virtual UIDragDropItem StartDragging ()
	{
		if (!interactable || mDragging || !mTrans || !mTrans.parent) return null;
		mDragging = true;
		OnDragDropStart();
		return this;
	}

	protected virtual void OnDrag (Vector2 delta)
	{
		if (!interactable || !mDragging || !enabled || mTouch != UICamera.currentTouch) return;
		OnDragDropMove(delta);
	}

	protected virtual void OnDragEnd ()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		StopDragging(UICamera.hoveredObject);
	}

	/// <summary>Ends the drag, dropping the item on go (null: on nothing).</summary>
	public void StopDragging (GameObject go)
	{
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(go);
	}

	/// <summary>The drag starts: the item leaves its grid or table for the drag root.</summary>
	protected virtual void OnDragDropStart ()
	{
		if (!draggedItems.Contains(this)) draggedItems.Add(this);

		if (mDragScrollView != null) mDragScrollView.enabled = false;
		if (mButton != null) mButton.isEnabled = false;
		else if (mCollider != null) mCollider.enabled = false;
		else if (mCollider2D != null) mCollider2D.enabled = false;

		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;

		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;

		TweenPosition tp = GetComponent<TweenPosition>();
		if (tp != null) tp.enabled = false;
		SpringPosition sp = GetComponent<SpringPosition>();
		if (sp != null) sp.enabled = false;

		NGUITools.MarkParentAsChanged(gameObject);

		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;
	}

	/// <summary>The item follows the finger.</summary>
	protected virtual void OnDragDropMove (Vector2 delta)
	{
		mTrans.localPosition += mTrans.InverseTransformDirection((Vector3)delta);
	}

	/// <summary>The item is dropped on surface: a container (or its reparent target) takes it, else its parent again.</summary>
	protected virtual void OnDragDropRelease (GameObject surface)
	{
		UIDragScrollView[] drags = GetComponentsInChildren<UIDragScrollView>();
		for (int i = 0; i < drags.Length; ++i) drags[i].scrollView = null;

		if (mButton != null) mButton.isEnabled = true;
		else if (mCollider != null) mCollider.enabled = true;
		else if (mCollider2D != null) mCollider2D.enabled = true;

		UIDragDropContainer container = surface ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;
		if (container != null)
		{
			mTrans.parent = (container.reparentTarget != null) ? container.reparentTarget : container.transform;
			Vector3 pos = mTrans.localPosition;
			pos.z = 0f;
			mTrans.localPosition = pos;
		}
		else mTrans.parent = mParent;

		mParent = mTrans.parent;
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

		if (mDragScrollView != null) StartCoroutine(EnableDragScrollView());

		NGUITools.MarkParentAsChanged(gameObject);

		if (mTable != null) mTable.repositionNow = true;
		if (mGrid != null) mGrid.repositionNow = true;

		OnDragDropEnd();
	}

	/// <summary>The drag is over.</summary>
	protected virtual void OnDragDropEnd ()
	{
		draggedItems.Remove(this);
	}

	/// <summary>Turns the item's UIDragScrollView back on at the end of the frame.</summary>
	protected IEnumerator EnableDragScrollView ()
	{
		yield return new WaitForEndOfFrame();
		if (mDragScrollView != null) mDragScrollView.enabled = true;
	}
}
