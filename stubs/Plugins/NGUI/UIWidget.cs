// Stands in for NGUI's UIWidget: a rectangle with colour, alpha, depth, size and pivot. Nothing is
// drawn; the values are kept and the rectangle's corners and centre are worked out from them.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(value, minWidth); }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(value, minHeight); }
	}

	/// <summary>Changing the pivot keeps the rectangle where it is, as NGUI does.</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector3 before = worldCorners[0];
			mPivot = value;
			Vector3 after = worldCorners[0];
			Transform t = cachedTransform;
			Vector3 pos = t.position;
			float z = t.localPosition.z;
			pos.x += (before.x - after.x);
			pos.y += (before.y - after.y);
			t.position = pos;
			pos = t.localPosition;
			pos.z = z;
			t.localPosition = pos;
		}
	}

	/// <summary>Pivot as a fraction of the size: (0, 0) bottom left, (1, 1) top right.</summary>
	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	/// <summary>Local rectangle (x0, y0, x1, y1) the widget covers.</summary>
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	/// <summary>Local corners: bottom left, top left, top right, bottom right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i) corners[i] = t.TransformPoint(corners[i]);
			return corners;
		}
	}

	public Vector3 localCenter
	{
		get
		{
			Vector3[] corners = localCorners;
			return Vector3.Lerp(corners[0], corners[2], 0.5f);
		}
	}

	public Vector3 worldCenter { get { return cachedTransform.TransformPoint(localCenter); } }

	public override Vector3[] GetSides (Transform relativeTo)
	{
		Vector2 offset = pivotOffset;
		float x0 = -offset.x * mWidth;
		float y0 = -offset.y * mHeight;
		float x1 = x0 + mWidth;
		float y1 = y0 + mHeight;
		float cx = (x0 + x1) * 0.5f;
		float cy = (y0 + y1) * 0.5f;
		Transform t = cachedTransform;
		Vector3[] sides = new Vector3[]
		{
			t.TransformPoint(x0, cy, 0f),
			t.TransformPoint(cx, y1, 0f),
			t.TransformPoint(x1, cy, 0f),
			t.TransformPoint(cx, y0, 0f),
		};
		if (relativeTo != null)
			for (int i = 0; i < 4; ++i) sides[i] = relativeTo.InverseTransformPoint(sides[i]);
		return sides;
	}

	/// <summary>Nothing is cached for drawing, so there is nothing to recompute.</summary>
	public void Invalidate (bool includeChildren) { }

	/// <summary>Asks for the widget to be drawn again; nothing is drawn, so there is nothing to do.</summary>
	public void SetDirty () { }

	/// <summary>Rounds the position to whole pixels.</summary>
	public virtual void MakePixelPerfect ()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		t.localPosition = pos;
	}

	protected override void OnAnchor ()
	{
		Transform t = cachedTransform;
		Transform parent = t.parent;
		Vector3 pos = t.localPosition;
		Vector2 pvt = pivotOffset;

		float lt = leftAnchor.target ? AnchorEdge(leftAnchor, parent, true) : pos.x - pvt.x * mWidth;
		float rt = rightAnchor.target ? AnchorEdge(rightAnchor, parent, true) : pos.x - pvt.x * mWidth + mWidth;
		float bt = bottomAnchor.target ? AnchorEdge(bottomAnchor, parent, false) : pos.y - pvt.y * mHeight;
		float tt = topAnchor.target ? AnchorEdge(topAnchor, parent, false) : pos.y - pvt.y * mHeight + mHeight;

		Vector3 newPos = new Vector3(Mathf.Round(Mathf.Lerp(lt, rt, pvt.x)), Mathf.Round(Mathf.Lerp(bt, tt, pvt.y)), pos.z);
		if (Vector3.SqrMagnitude(pos - newPos) > 0.001f) t.localPosition = newPos;
		mWidth = Mathf.Max(Mathf.FloorToInt(rt - lt + 0.5f), minWidth);
		mHeight = Mathf.Max(Mathf.FloorToInt(tt - bt + 0.5f), minHeight);
	}
}
