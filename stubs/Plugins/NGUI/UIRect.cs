// Stands in for NGUI's UIRect: base of widgets and panels, with cached object references, alpha and
// the four edge anchors. Nothing is drawn; anchored widgets take their rectangle from the anchor
// targets each frame, as NGUI lays them out.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>
	/// One edge anchor: the target transform, the relative point on the target's side (0 = left or
	/// bottom, 1 = right or top) and an absolute offset in pixels.
	/// </summary>
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint () { }
		public AnchorPoint (float relative) { this.relative = relative; }

		/// <summary>
		/// The target's sides (left, top, right, bottom) in relativeTo's space, or null when the
		/// target is no widget or panel (then only its position counts).
		/// </summary>
		public Vector3[] GetSides (Transform relativeTo)
		{
			if (target == null) return null;
			UIRect rect = target.GetComponent<UIRect>();
			return (rect != null) ? rect.GetSides(relativeTo) : null;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	public abstract float alpha { get; set; }

	public bool isAnchored
	{
		get
		{
			return leftAnchor.target || rightAnchor.target || topAnchor.target || bottomAnchor.target;
		}
	}

	/// <summary>Sides of this rectangle (left, top, right, bottom) in relativeTo's space.</summary>
	public abstract Vector3[] GetSides (Transform relativeTo);

	/// <summary>Anchors all four edges to the whole rectangle of the given object.</summary>
	public void SetAnchor (GameObject go)
	{
		Transform t = (go != null) ? go.transform : null;
		leftAnchor.target = t;
		rightAnchor.target = t;
		topAnchor.target = t;
		bottomAnchor.target = t;
		ResetAnchors();
		UpdateAnchors();
	}

	/// <summary>
	/// Anchor targets are looked up afresh on each update, so nothing is cached to reset; targets
	/// that were destroyed are dropped.
	/// </summary>
	public void ResetAnchors ()
	{
		if (!leftAnchor.target) leftAnchor.target = null;
		if (!rightAnchor.target) rightAnchor.target = null;
		if (!topAnchor.target) topAnchor.target = null;
		if (!bottomAnchor.target) bottomAnchor.target = null;
	}

	/// <summary>Applies the anchors now.</summary>
	public void UpdateAnchors ()
	{
		if (isAnchored) OnAnchor();
	}

	/// <summary>Moves and sizes this rectangle to its anchors.</summary>
	protected virtual void OnAnchor () { }

	protected virtual void Update ()
	{
		UpdateAnchors();
	}

	/// <summary>Edge position of an anchor in the parent's space (x for left/right, y for bottom/top).</summary>
	protected static float AnchorEdge (AnchorPoint ac, Transform parent, bool horizontal)
	{
		Vector3[] sides = ac.GetSides(parent);
		if (sides != null)
		{
			return horizontal ?
				Mathf.Lerp(sides[0].x, sides[2].x, ac.relative) + ac.absolute :
				Mathf.Lerp(sides[3].y, sides[1].y, ac.relative) + ac.absolute;
		}
		Vector3 lp = (parent != null) ? parent.InverseTransformPoint(ac.target.position) : ac.target.position;
		return (horizontal ? lp.x : lp.y) + ac.absolute;
	}
}
