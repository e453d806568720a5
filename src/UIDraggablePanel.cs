/*
 * Adds ways to jump a scroll view straight to a local position, moving the clip region centre
 * along with it and refreshing the scrollbars without animation.
 */
using UnityEngine;

public class UIDraggablePanel : UIScrollView
{
	public void MoveTo(Vector3 offset)
	{
		mTrans.localPosition = offset;
		
		Vector4 cr = mPanel.baseClipRegion;
		cr.x = offset.x;
		cr.y = offset.y;
		mPanel.baseClipRegion = cr;
		
		UpdateScrollbars(false);
	}
	
	public void MoveToCR(Vector3 offset)
	{
		DisableSpring();
		mTrans.localPosition = offset;
		
		Vector4 cr = mPanel.baseClipRegion;
		cr.x = offset.x;
		cr.y = offset.y;
		// This variant also stops any spring motion and resets the clip offset.
		mPanel.clipOffset = Vector2.zero;
		mPanel.baseClipRegion = cr;
		
		UpdateScrollbars(false);
	}
}
