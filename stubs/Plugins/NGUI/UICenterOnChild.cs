// Stands in for NGUI's UICenterOnChild: on the content of a scroll view, springs the view so that
// one child sits in the middle of the panel (CenterOn, or the nearest active child after a drag:
// Recenter), reports it to onCenter and passes onFinished to the spring. maxPerPage and rowCount
// keep the game's page layout.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback (GameObject centeredObject);

	public float springStrength = 8f;
	public int maxPerPage = 0;
	public int rowCount = 0;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	UIScrollView mScrollView;
	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	void Start () { Recenter(); }

	void OnEnable ()
	{
		if (FindScrollView()) Recenter();
	}

	void OnDisable ()
	{
		if (mScrollView != null && mScrollView.centerOnChild == this) mScrollView.centerOnChild = null;
	}

	bool FindScrollView ()
	{
		if (mScrollView == null) mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (mScrollView == null) return false;
		mScrollView.centerOnChild = this;
		return mScrollView.panel != null;
	}

	Vector3 PanelCenter ()
	{
		Vector3[] sides = mScrollView.panel.GetSides(null);
		return (sides[0] + sides[2]) * 0.5f;
	}

	/// <summary>Centres the active child nearest to the panel's centre.</summary>
	public void Recenter ()
	{
		if (!FindScrollView()) return;
		Transform trans = transform;
		Vector3 panelCenter = PanelCenter();
		float min = float.MaxValue;
		Transform closest = null;
		for (int i = 0, imax = trans.childCount; i < imax; ++i)
		{
			Transform t = trans.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float sqrDist = Vector3.SqrMagnitude(t.position - panelCenter);
			if (sqrDist < min)
			{
				min = sqrDist;
				closest = t;
			}
		}
		CenterOn(closest, panelCenter);
	}

	/// <summary>Springs the scroll view so that target sits in the middle of the panel.</summary>
	public void CenterOn (Transform target)
	{
		if (FindScrollView()) CenterOn(target, PanelCenter());
	}

	void CenterOn (Transform target, Vector3 panelCenter)
	{
		if (target == null || mScrollView == null || mScrollView.panel == null)
		{
			mCenteredObject = null;
			return;
		}
		Transform panelTrans = mScrollView.panel.cachedTransform;
		mCenteredObject = target.gameObject;
		Vector3 localOffset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint(panelCenter);
		if (!mScrollView.canMoveHorizontally) localOffset.x = 0f;
		if (!mScrollView.canMoveVertically) localOffset.y = 0f;
		localOffset.z = 0f;
		SpringPanel.Begin(mScrollView.panel.cachedGameObject, panelTrans.localPosition - localOffset, springStrength).onFinished = onFinished;
		if (onCenter != null) onCenter(mCenteredObject);
	}
}
