// Stands in for NGUI's UIDragScrollView: on an item of a scroll view, passes the presses and drags
// it gets (see UICamera.DragTo) to that scroll view (the nearest one above it, found when enabled).
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnEnable ()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void OnPress (bool pressed)
	{
		if (scrollView != null && NGUITools.GetActive(this)) scrollView.Press(pressed);
	}

	void OnDrag (Vector2 delta)
	{
		if (scrollView != null && NGUITools.GetActive(this)) scrollView.Drag(delta);
	}
}
