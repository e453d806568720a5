// Stands in for NGUI's UIPanel: the container that would draw its widgets. Nothing is drawn; alpha,
// depth and the clip region with its offset are kept.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] Vector2 mClipOffset = Vector2.zero;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>Offset of the clip region, moved by scroll views as they scroll.</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>Clip region (centre x, centre y, width, height) before the offset.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>Clip region with the offset applied.</summary>
	public Vector4 finalClipRegion
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
	}

	public override Vector3[] GetSides (Transform relativeTo)
	{
		Vector4 cr = finalClipRegion;
		float x0 = cr.x - 0.5f * cr.z;
		float y0 = cr.y - 0.5f * cr.w;
		float x1 = x0 + cr.z;
		float y1 = y0 + cr.w;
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
}
